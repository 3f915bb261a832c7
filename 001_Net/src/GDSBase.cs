/*
 * Provides the shared base for the asset-backed config classes and two containers they use. Build
 * and Clear are no-op virtuals that each config overrides. Collection keeps values both in a
 * Hashtable by key and in an array in insertion order, with string keys mapped to their hash
 * codes; DataLot picks values at random in proportion to their weights.
 */
using System.Collections;
using System.Collections.Generic;

public class GDSBase
{
	public GDSBase()
	{}

	public virtual void Build(byte[] _asset_bytes)
	{}

	public virtual void Clear()
	{}

	//--------------------------------------------------
	public static ScriptInterpreter.Result _DUMMY_FUNC(object _param, ScriptArg[] _args)
	{
		// Has the tag callback signature and succeeds without reading its arguments.
		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------
	public class Collection<TValue> : Collection<TValue, int>
	{
		//※キーが文字列の場合にこちらを定義して使用してください。

		public TValue Search(string _name)
		{
			if(_name == null) return default(TValue);
			// The table key is the string's hash code, so a name only matches when Search,
			// IsRegist and Add all go through these string overloads.
			return base.Search(_name.GetHashCode());
		}

		public bool IsRegist(string _name)
		{
			if(_name == null) return false;
			return base.IsRegist(_name.GetHashCode());
		}

		public bool Add(string _name, TValue _value)
		{
			if(_name == null) return false;
			return base.Add(_name.GetHashCode(), _value);
		}
	}
	public class Collection<TValue, TKey> : IEnumerable
	{
		private Hashtable	m_table			= new Hashtable();
		private	TValue[]	m_array			= new TValue[0];

		/// <summary>
		/// m_temp_array_max above 0 means Setup(n) fixed the size and Add writes into m_array; at
		/// 0, Add buffers into m_temp_list until Setup() turns it into the array.
		/// </summary>
		private int			m_temp_array_num	= 0;
		private int			m_temp_array_max	= 0;
		private List<TValue>	m_temp_list			= new List<TValue>();

		public TValue[] Array
		{
			get { return m_array; }
		}

		public int Count
		{
			get { return m_array.Length; }
		}

		public Collection()
		{}

		public TValue this[int _idx]
		{
			get { return m_array[_idx]; }
		}

		public TValue this[uint _idx]
		{
			get { return m_array[_idx]; }
		}

		public TValue Search(TKey _name)
		{
			if(!m_table.ContainsKey(_name))
				return default(TValue);
			return (TValue)m_table[_name];
		}

		public bool IsRegist(TKey _name)
		{
			return m_table.ContainsKey(_name);
		}

		public void Clear()
		{
			m_table.Clear();
			m_temp_list.Clear();
			m_array = new TValue[0];
			m_temp_array_num = 0;
			m_temp_array_max = 0;
		}

		public bool Add(TKey _name, TValue _value)
		{
			// Fixed mode: fails once n values are stored. Hashtable.Add throws on a duplicate key
			// before the array slot is written.
			if(m_temp_array_max > 0)
			{
				if(m_temp_array_num >= m_temp_array_max)
				{
					return false;
				}

				m_table.Add(_name, _value);
				m_array[m_temp_array_num] = _value;
				m_temp_array_num++;
			}
			else
			{
				m_table.Add(_name, _value);
				// Buffered values are searchable at once but absent from Array, Count and
				// enumeration until Setup() runs.
				m_temp_list.Add(_value);
			}

			return true;
		}

		public void Setup()
		{
			TValue[] temp = new TValue[m_temp_list.Count];
			if(temp != null)
			{
				m_array = m_temp_list.ToArray();
				m_temp_list.Clear();
			}

			m_temp_array_num	= 0;
			m_temp_array_max	= 0;
		}

		public void Setup(int _num)
		{
			// A count of 0 leaves the collection in buffered mode with an empty array.
			m_array = new TValue[_num];
			m_temp_array_num	= 0;
			m_temp_array_max	= _num;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumerates the array, so in fixed mode unfilled trailing slots appear as default
			// values.
			return m_array.GetEnumerator();
		}
	}

	public class DataLot<TValue>
	{
		private struct Data
		{
			public TValue value;
			public float rate;
		}

		private double m_sum_rate = 0;
		private List<Data> m_data_list = new List<Data>();

		public int Count{ get{ return m_data_list.Count; } }

		public void Clear()
		{
			m_data_list.Clear();
			m_sum_rate = 0;
		}

		public void Add(TValue _value, float _rate = 1f)
		{
			// Zero or negative weights are dropped, keeping the running total positive whenever
			// the list has entries.
			if(_rate <= 0f)
			{
				return;
			}

			Data data;
			data.value = _value;
			data.rate = _rate;
			m_data_list.Add(data);
			m_sum_rate += _rate;
		}

		public bool Remove(TValue _value)
		{
			foreach(Data data in m_data_list)
			{
				if(data.value.Equals(_value))
				{
					m_sum_rate -= data.rate;
					return m_data_list.Remove(data);
				}
			}
			return false;
		}

		public TValue Lot()
		{
			TValue[] ret = _Lot();
			return (ret == null)? default(TValue): ret[0];
		}

		public TValue[] Lots(int _lot_num)
		{
			return _Lot(_lot_num);
		}

		private TValue[] _Lot(int _lot_num = 1)
		{
			if(m_data_list.Count <= 0)
			{
				return null;
			}

			List<TValue> ret = new List<TValue>();

			// Asking for at least as many values as exist returns all of them in list order
			// without drawing.
			if(m_data_list.Count <= _lot_num)
			{
				foreach(Data data in m_data_list)
				{
					ret.Add(data.value);
				}
			}
			else
			{
				int lot_num = _lot_num;
				List<Data> saved_list = new List<Data>(m_data_list);
				double saved_sum_rate = m_sum_rate;
				while(true)
				{
					// Draws a point on the cumulative weight line, where each entry owns a stretch
					// as long as its rate. With rates 1 and 3, total 4, a draw of 2.5 passes the
					// first stretch ending at 1 and lands in the second ending at 4.
					float rand = UnityEngine.Random.Range(0f, (float)m_sum_rate);

					TValue ret_value = default(TValue);

					double area_rate = 0;
					foreach(Data data in m_data_list)
					{
						// Assigned before the test so the last entry is chosen if rounding leaves
						// the draw above the final cumulative total.
						ret_value = data.value;

						area_rate += data.rate;
						if(rand <= area_rate)
						{
							break;
						}
					}

					ret.Add(ret_value);

					lot_num--;
					if(lot_num <= 0)
					{
						break;
					}

					// Each pick is removed before the next draw, so a multi-draw never repeats a
					// value. The pool is restored once the draws are done.
					Remove(ret_value);
				}
				// Restores the entries and total that Remove reduced during the draws.
				m_data_list = saved_list;
				m_sum_rate = saved_sum_rate;
			}

			return (ret.Count > 0)? ret.ToArray(): null;
		}
	}
}
