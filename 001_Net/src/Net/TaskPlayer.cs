/*
 * Runs registered ActionTask objects one step per frame, with at most TASK_ACTIVE_MAX (3) running
 * at once and at most TASK_NUM (16) registered. RegistTask appends a waiting item and returns its
 * id. Each Update first steps every running item with MoveNext and marks it End when that returns
 * false, then starts waiting items in list order until the running count reaches the limit.
 * Finished items stay listed, so IsEndTask still reports them and RetryTask can requeue them,
 * until RegistTask needs room or Unregist removes them. Every static method goes through Instance,
 * so the first component must have run Awake before any call.
 */
using UnityEngine;

namespace Net {
	/// <summary>
	/// タスク実行サポートクラス.
	/// タスクを大量に生成しても一度に３個しか実行しない.
	/// 完了していないタスクを破棄しない
	/// </summary>
	public class TaskPlayer : MonoBehaviour {
		/// <summary>
		/// Set by the first Awake only; Update and all the static methods reach the list through
		/// it.
		/// </summary>
		static private TaskPlayer Instance = null;//インスタンス
		bool m_IsInitialize = false;

		/// <summary>
		/// List order decides which waiting item starts first; RetryTask moves a retried item to
		/// the end.
		/// </summary>
		System.Collections.Generic.List<ActionTaskItem> m_TaskList;		//タスクリスト

		// 同時実行制御
		static private readonly int TASK_NUM = 16;	//タスク登録最大数
		/// <summary>
		/// Update counts running items only after stepping them, so a task that finishes this frame
		/// frees its slot in the same frame.
		/// </summary>
		static private readonly int TASK_ACTIVE_MAX = 3;	//タスク同時実行数

		// タスク識別用
		int	m_task_counter = 0;

		/// <summary>
		/// 初期化.
		/// </summary>
		void Awake() {
			// A second TaskPlayer returns here, so only the first one's list is ever used.
			if( Instance != null ) {
				return;
			}
			Instance = this;
			m_IsInitialize = true;
			m_TaskList	=		new System.Collections.Generic.List<ActionTaskItem>( TASK_NUM );
		}

		/// <summary>
		/// 稼動処理.
		/// </summary>
		void Update() {
			// Counts items still running after this frame's step; e.g. with 3 running and 2
			// finishing now, activeNum ends at 1 and up to 2 waiting items may start.
			int activeNum = 0;
			for(int i = 0; i < Instance.m_TaskList.Count; ++i ) {
				ActionTaskItem item = Instance.m_TaskList[i];
				if( item.state != TaskState.Access ) {
					continue;
				}

				bool active = item.task.MoveNext();
				if( active == true ) {
					++ activeNum;
				} else {
					item.state = TaskState.End;
				}
			}
			// Promoted items are not stepped until the next Update.
			for(int i = 0; i < Instance.m_TaskList.Count && activeNum < TASK_ACTIVE_MAX; ++i ) {
				ActionTaskItem item = Instance.m_TaskList[i];
				if( item.state != TaskState.ParameterSet ) {
				} else {
					item.state = TaskState.Access;
					++ activeNum;
				}
			}
		}

		// タスクの登録
		public static int RegistTask(ActionTask _task ) {
			// When full, at most one finished item is removed to make room; -1 is returned if none
			// has finished.
			if (Instance.m_TaskList.Count >= TASK_NUM) {
				// 終了から削除しても無理
				for(int i = 0; i < Instance.m_TaskList.Count; ++i ) {
					if( Instance.m_TaskList[i].state == TaskState.End ) {
						Instance.m_TaskList.RemoveAt(i);
						break;
					}
				}

				if( Instance.m_TaskList.Count >= TASK_NUM ) {
					return -1;
				}
			}

			ActionTaskItem item = new ActionTaskItem();
			item.task = _task;
			// Ids start at 1 and rise by one per registration.
			item.task_id = ++Instance.m_task_counter;
			item.state = TaskState.ParameterSet;

			Instance.m_TaskList.Add( item );
			return item.task_id;
		}

		// 再試行
		// 終了状態のタスクの状態を初期化する
		// 終了していないタスクの場合は何もしません
		public static void RetryTask(int _task_id) {
			for(int i = 0; i < Instance.m_TaskList.Count; ++i ) {
				ActionTaskItem item = Instance.m_TaskList[i];
				if( item.task_id == _task_id ) {
					// 終了していないタスクは再試行できない
					if( item.state == TaskState.End ) {
						// Removing and re-adding puts the item at the end of the list, so it waits
						// behind items queued before it.
						Instance.m_TaskList.RemoveAt(i);
						item.state = TaskState.ParameterSet;
						item.task.Reset();
						Instance.m_TaskList.Add( item );
					}
					break;
				}
			}
		}

		// タスクの解除(すぐに削除)
		public static void Unregist(int _task_id ) {
			for(int i = 0; i < Instance.m_TaskList.Count; ++i ) {
				ActionTaskItem item = Instance.m_TaskList[i];
				// The item is removed at once whatever its state, even while running, and its task
				// is then reset.
				if( item.task_id == _task_id ) {
					// 登録解除は削除のみ
					Instance.m_TaskList.RemoveAt(i);
					item.state = TaskState.ParameterSet;
					item.task.Reset();
					break;
				}
			}
		}

		// タスクが終了しているかどうか
		public static bool IsEndTask(int _task_id) {
			for(int i = 0; i < Instance.m_TaskList.Count; ++i ) {
				ActionTaskItem item = Instance.m_TaskList[i];
				if( item.task_id == _task_id ) {
					// Waiting and running tasks report false.
					return item.state == TaskState.End;
				}
			}
			//見つからないなら終了
			return true;
		}

		// タスク(CoroutineのIEnumerate)
		private class ActionTaskItem {
			public TaskState state;		//状態
			public int task_id;			//タスク登録時のID
			public ActionTask task;		//タスク要素
		}
	    /// <summary>
	    /// RegistTask and RetryTask set ParameterSet, Update moves it to Access and then to End.
	    /// </summary>
	    private enum TaskState {
	        None = 0,			//なし
			ParameterSet,		//パラメーター設定完了(未起動)
			Access,				//稼動中

			End,				//終了
		};
	}
}
