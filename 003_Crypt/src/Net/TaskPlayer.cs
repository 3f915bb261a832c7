/*
 * Runs registered ActionTask objects one step per frame, with at most three in the Access state
 * after each Update. RegistTask queues a task as ParameterSet in a list capped at sixteen entries
 * and returns its ID. Update first advances every Access task with MoveNext, marking it End when
 * MoveNext returns false, then promotes waiting tasks in list order until three are active.
 * Callers poll IsEndTask with the ID and may requeue a finished task with RetryTask. The static
 * entry points all work through the Instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Net
{
	// 非同期通信処理
	public class TaskPlayer : MonoBehaviour
	{
		//============================================================================
		// 定数
		//============================================================================
		private static readonly int TASK_NUM		= 16;	// タスク数
		private static readonly int TASK_ACTIVE_MAX	=  3;	// 動作中アクションタスク数

		//============================================================================
		// インスタンス
		//============================================================================
		private static TaskPlayer	Instance;

		//============================================================================
		// メンバー
		//============================================================================
		private bool				m_IsInitialize;		// 初期化完了フラグ
		private List<ActionTaskItem>m_TaskList;			// アクションタスクリスト
		private int					m_task_counter;		// アサインカウンタ

		//============================================================================
		// システム処理
		//============================================================================
		private void Awake()
		{
			// Only the first TaskPlayer becomes Instance; later ones return without creating a
			// list. The static methods need Awake to have run on some instance first.
			if ( Instance != null ) {
				return;
			}

			Instance		= this;
			m_IsInitialize	= true;
			m_TaskList		= new List<ActionTaskItem>( TASK_NUM );
		}

		void Update()
		{
			int active_num = 0;

			// アクセス処理
			for ( int i = 0; i < Instance.m_TaskList.Count; i++ ) {
				ActionTaskItem task = Instance.m_TaskList[i];

				if ( task.state != TaskState.Access ) {
					continue;
				}

				// A task promoted in this frame is not stepped until the next Update, because
				// promotion happens after this loop.
				bool contin = task.task.MoveNext();
				if ( contin == true ) {
					active_num++;
					continue;
				}

				// 処理終了
				task.state = TaskState.End;
			}

			// タスク開始
			for ( int i = 0; i < Instance.m_TaskList.Count && active_num < TASK_ACTIVE_MAX; i++ ) {
				ActionTaskItem task = Instance.m_TaskList[i];

				if ( task.state != TaskState.ParameterSet ) {
					continue;
				}
				task.state = TaskState.Access;
				active_num++;
			}
		}

		//============================================================================
		// パブリック
		//============================================================================
		// 登録
		public static int RegistTask( ActionTask _task )
		{
			// 登録数オーバー
			if ( Instance.m_TaskList.Count >= TASK_NUM ) {
				// 解放フィルタ
				for ( int i = 0; i < Instance.m_TaskList.Count; i++ ) {
					// 終了後以外は無視
					if ( Instance.m_TaskList[ i ].state != TaskState.End ) {
						continue;
					}
					// Only the first End entry is removed, which frees one slot. If no task has
					// ended, the list stays full and the call returns -1.
					Instance.m_TaskList.RemoveAt( i );
					break;
				}

				// 最大数超過は無条件リジェクト
				if ( Instance.m_TaskList.Count >= TASK_NUM ) {
					return -1;
				}
			}

			// Add New Task
			ActionTaskItem node = new ActionTaskItem() { task = _task, task_id = ++Instance.m_task_counter, state = TaskState.ParameterSet };
			// IDs come from a pre-incremented counter, so the first ID is 1.
			Instance.m_TaskList.Add( node );
			return node.task_id;
		}
		
		// 再実行
		public static void RetryTask( int _task_id )
		{
			for ( int i = 0; i < Instance.m_TaskList.Count; i++ ) {
				ActionTaskItem node = Instance.m_TaskList[ i ];
				if ( node.task_id != _task_id ) {
					continue;
				}
				// 処理中は無視
				if ( node.state != TaskState.End ) {
					break;
				}

				// 再セットして同じ要素を最後尾に追加
				Instance.m_TaskList.RemoveAt( i );
				node.state = TaskState.ParameterSet;
				node.task.Reset();
				Instance.m_TaskList.Add( node );

				break;
			}
		}

		// 終了チェック
		public static bool IsEndTask( int _task_id )
		{
			for ( int i = 0; i < Instance.m_TaskList.Count; i++ ) {
				ActionTaskItem node = Instance.m_TaskList[ i ];
				if ( node.task_id != _task_id ) {
					continue;
				}
				return node.state == TaskState.End;
			}

			// An unknown ID, such as one whose End entry RegistTask has removed, counts as
			// finished.
			return true;
		}

		//============================================================================
		// private
		//============================================================================
		// ステート
		private enum TaskState
		{
			None	= 0,
			ParameterSet,
			Access,
			End,
		}

		// タスクアイテム
		private class ActionTaskItem
		{
			public TaskState	state;
			public int			task_id;
			public ActionTask	task;
		}
	}
}
