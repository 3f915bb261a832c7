/*
 * Pools items of type T in a free list and a used list. Alloc hands out the first free item and
 * moves it to the used list. When none is free, Alloc calls CallbackFuncCreateItem, which must put
 * a new item into the pool through Add, since Alloc reads the free list again right after the
 * call. Free moves an item back to the free list. Reset returns used items to the free list and
 * then deletes every free item through CallbackFuncDeleteItem, or just clears the list when no
 * delete callback is set.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// コンベアストック.
/// </summary>
public class MenuCommonConveyorStock<T>
{
	public Action<int ,UnityEngine.Transform> CallbackFuncCreateItem = null;
	public Action<T> CallbackFuncDeleteItem = null;

	private List<T> m_work = null;
	private List<T> m_used = null;

	public int Count
	{
		get
		{
			int count = 0;
			if(m_work != null)
				count += m_work.Count;
			if(m_used != null)
				count += m_used.Count;
			return count;
		}
	}
	
	public void Reset()
	{
		if(m_used != null)
		{
			// Used items are moved back first, so the deletion pass below reaches every item.
			while(m_used.Count > 0)
			{
				// 使っているデータをストックし直す.
				int last = m_used.Count - 1;
				m_work.Add(m_used[last]);
				m_used.RemoveAt(last);
			}
			m_used = null;
		}
		if(m_work != null)
		{
			if(CallbackFuncDeleteItem == null)
			{
				m_work.Clear();
			}
			else
			{
				while(m_work.Count > 0)
				{
					// ストックしているデータを削除する.
					int last = m_work.Count - 1;
					if(m_work[last] != null)
					{
						CallbackFuncDeleteItem(m_work[last]);
					}
					m_work.RemoveAt(last);
				}
			}
			m_work = null;
		}
	}

	// 外部でnewして追加するタイプ.
	public void Add(T _data)
	{
		if(_data != null)
		{
			if(m_work == null)
			{
				m_work = new List<T>();
			}

			m_work.Add(_data);
		}
	}

	public T Alloc(int _idx, UnityEngine.Transform _trns)
	{
		if(CallbackFuncCreateItem == null)
		{
			return default(T);
		}

		if(m_work == null)
		{
			m_work = new List<T>();
		}
		else
		{
			// nullのものを削除しておく.
			for(int i = 0; i < m_work.Count; i++)
			{
				// Null entries are removed, and i steps back so the element shifted into this slot
				// is not skipped.
				if(m_work[i] == null)
				{
					m_work.RemoveAt(i);
					i--;
				}
			}
		}
		if(m_used == null)
		{
			m_used = new List<T>();
		}
		else
		{
			// nullのものを削除しておく.
			for(int i = 0; i < m_used.Count; i++)
			{
				if(m_used[i] == null)
				{
					m_used.RemoveAt(i);
					i--;
				}
			}
		}

		// Example: with an empty free list, if the callback Adds one item, Count becomes 1 and
		// that item is returned; if it adds nothing, default(T) comes back.
		if(0 >= m_work.Count)		// 在庫がなかったから.作ってもらおう.
		{
			CallbackFuncCreateItem(_idx, _trns);
			if(0 >= m_work.Count)		// 作ってもらえなかった.
			{
				// 作れちゃいなかったから..nullでお願いね.
				return default(T);
			}
		}

		// Items are taken from the front, so they are handed out in the order they were added.
		T data = m_work[0];
		m_used.Add(data);
		m_work.RemoveAt(0);

		return data;
	}

	public void Free(T _data)
	{
		if(_data != null)
		{
			m_work.Add(_data);
			m_used.Remove(_data);
		}
	}
}
