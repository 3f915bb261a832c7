/*
 * MonoBehaviour that tracks asset load requests for one character object and registers itself with
 * CharaManager while it exists. LoadRequest queues an Info, asks AssetLoader to load, and runs the
 * caller's callback on completion. An entry whose callback returns true has its handle deleted and
 * is removed. Otherwise it stays until UpdateLoader, called from outside, retries the callback.
 * When UpdateLoader finds no entries left, it fires the combined load-end callbacks once with
 * false and clears them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CharaLoader : MonoBehaviour
{
	/// <summary>
	/// One pending request: type groups requests for the per-type queries, hdl is the AssetLoader
	/// handle, and callback decides whether the entry can be dropped.
	/// </summary>
	public class Info
	{
		public int type;
		public int hdl;
		public Func<Info, bool> callback;
		public bool isDone;
		public bool isError;
	}
	Action<GameObject, bool> m_funcLoadEnd = null;//ロード完了時に呼ばれる関数

	LinkedList<Info> m_listLoading = new LinkedList<Info>();

	public int LoadingCount		{get{return m_listLoading.Count;}}

	static public CharaLoader GetLoader(GameObject _obj)
	{
		CharaLoader loader = _obj.GetComponent<CharaLoader>();
		if (loader == null)
		{
			loader = _obj.AddComponent<CharaLoader>();
		}
		return loader;
	}

	static public T GetAsset<T>(int _hdl) where T : UnityEngine.Object
	{
		return AssetLoader.GetAsset<T>(_hdl);
	}

	//=============================================================================
	/*
	 * @brief	コンストラクタ
	 */
	//=============================================================================
	void Awake()
	{
		//ローダーの初期化
		CharaManager.AddCharaLoader(this);
	}

	//=============================================================================
	/*
	 * @brief	デストラクタ
	 */
	//=============================================================================
	void OnDestroy()
	{
		// When the object is a game character, its weapon objects are destroyed with the loader.
		// Pending handles are then deleted and the loader is unregistered.
		GameCharaLogic gameObj = GetComponent<GameCharaLogic>();

		//武器破棄
		if (gameObj != null)
		{
			Log.PrintChara("Delete Game Chara Weapon", Log.Level.Error);

			if (gameObj.wepObj != null)
			{
				GameObject.Destroy(gameObj.wepObj);
			}
			if (gameObj.wepObj2 != null)
			{
				GameObject.Destroy(gameObj.wepObj2);
			}
		}

		DeleteLoadInfoAll();
		CharaManager.DeleteCharaLoader(this);
	}

	/*
	 * @brief	更新
	 */
	public void UpdateLoader()
	{
		// The successor is read before a node is removed, so the walk continues after a removal.
		for(LinkedListNode<Info> node = m_listLoading.First; node != null; )
		{
			Info info = node.Value;
			if(info.isDone && Callback(info))
			{
				if(info != null)
				{
					AssetLoader.Delete( info.hdl );
					LinkedListNode<Info> next = node.Next;
					m_listLoading.Remove(node);
					node = next;
					continue;
				}
				break;
			}
			node = node.Next;
		}

		// Runs after the walk, so the notice fires only once no entry remains. Clearing it means
		// later loads need a new AddFuncLoadEnd to be notified.
		if(LoadingCount <= 0  && m_funcLoadEnd != null)
		{
			//ロード完了通知
			m_funcLoadEnd(gameObject, false);
			m_funcLoadEnd = null;
		}
	}

	/*
	 * @brief	ロード完了通知
	 */
	private bool Callback( Info _info )
	{
		// An entry with no callback counts as finished, so it is removed as soon as it completes.
		bool ret = true;
		if(_info.callback != null)
		{
			ret = _info.callback(_info);
		}
		return ret;
	}

	/*
	 * @brief	ロード要求
	 * @param	_onLoadFunc		ロードが完了した時に呼ばれるfunc
	 *		(Boolean)true:リストから消して大丈夫(lapから抜かなくていい) false:今は消さないが次カウントを待つ(lap停止時に抜く)
	 */
	public int LoadRequest(int _type, string _path, Func<Info, bool> _onLoadFunc = null)
	{
		Info info = new Info();
		info.callback = _onLoadFunc;
		info.type = _type;
		m_listLoading.AddLast(info);

		//ロード要求
		Action<int, bool> ondone = (_hdl, _error) =>
			{
				info.hdl = _hdl;
				info.isDone = true;
				info.isError = _error;
				if(Callback(info) && info != null)
				{
					AssetLoader.Delete( info.hdl );
					m_listLoading.Remove(info);
				}
			};
		// The handle returned here is stored in info and returned to the caller.
		info.hdl = AssetLoader.LoadRequest(_path, ondone, 10);
		return info.hdl;
	}

	//対象タイプの情報を全削除
	public void DeleteLoadInfoFromType(int _type)
	{
		for(LinkedListNode<Info> node = m_listLoading.First; node != null; )
		{
			LinkedListNode<Info> next = node.Next;
			if(node.Value.type == _type)
			{
				AssetLoader.Delete( node.Value.hdl );
				m_listLoading.Remove(node);
			}
			node = next;
		}
	}

	//情報を全削除
	public void DeleteLoadInfoAll()
	{
		for(LinkedListNode<Info> node = m_listLoading.First; node != null; )
		{
			LinkedListNode<Info> next = node.Next;
			AssetLoader.Delete( node.Value.hdl );
			m_listLoading.Remove(node);
			node = next;
		}
	}

	//指定タイプの情報が存在するか調べる
	public bool IsExistLoadInfoFromType(int _type)
	{
		for (LinkedListNode<Info> node = m_listLoading.First; node != null; node = node.Next)
		{
			if (node.Value.type == _type)
			{
				return true;
			}
		}
		return false;
	}

	public int GetExistLoadInfoNumFromType(int _type)
	{
		int cnt = 0;
		for (LinkedListNode<Info> node = m_listLoading.First; node != null; node = node.Next)
		{
			if (node.Value.type == _type)
			{
				++cnt;
			}
		}

		return cnt;
	}

	//指定タイプより上のタイプの情報が存在するか調べる
	public bool IsExistLoadInfoFromPrevType(int _type)
	{
		// A smaller type number counts as earlier: with pending types 0 and 2, asking for 2
		// returns true and asking for 0 returns false.
		for (LinkedListNode<Info> node = m_listLoading.First; node != null; node = node.Next)
		{
			if (node.Value.type < _type)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// ロード完了通知を追加する
	/// </summary>
	/// <param name="_func">通知</param>
	public void AddFuncLoadEnd(Action<GameObject, bool> _func)
	{
		if(m_funcLoadEnd == null)
		{
			m_funcLoadEnd = _func;
		}
		else
		{
			m_funcLoadEnd += _func;	
		}
	}
}
