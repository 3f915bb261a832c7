/*
 * Loads two priority lists for battle items from a script asset: item rows with the conditions for
 * using each item, and heal rows that hold only an item id. Each list-begin tag allocates an array
 * of the given length, and each data tag fills the next slot through its own counter. So a
 * list-begin tag must come before its rows, and the number of rows must stay within that length.
 */
using UnityEngine;
using System.Collections.Generic;

public class GDSBtlItemPriority : GDSBase
{
	
	static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( BTL_ITEM_PRIORITY_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( BTL_ITEM_PRIORITY_DATA ),
		new ScriptInterpreter.Tag( HEAL_ITEM_PRIORITY_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( HEAL_ITEM_PRIORITY_DATA ),
	};

	/// <summary>
	/// Values 1 to 12 follow the condition columns of BTL_ITEM_PRIORITY_DATA, since the column
	/// index is cast straight to this type; TYPE_DATA_NUM equals PARTY_MP_LESS_THAN, the last of
	/// them.
	/// </summary>
	public enum ItemPriorityCondType
	{
		NONE,
		DEAD,
		HP_LESS_THAN,
		HP_LEAST,
		MP_LESS_THAN,
		MP_LEAST,
		STEFF_POISON,
		STEFF_SLEEP,
		STEFF_PARALYSIS,
		STEFF_CONFUSION,
		STEFF_DARK,
		PARTY_HP_LESS_THAN,
		PARTY_MP_LESS_THAN,
		
		TYPE_NUM,
		TYPE_DATA_NUM = PARTY_MP_LESS_THAN,
	}

	public struct ItemPriorityCond
	{
		public ItemPriorityCondType type;
		public int[] value;
	}
	
	public struct ItemPriorityInfo
	{
		public int item_id;
		public bool need_blink;
		public ItemPriorityCond[] conds;
		
	}
	private ItemPriorityInfo[] m_ItemPriorityInfo;
	public ItemPriorityInfo[] ItemPriorityInfoArray{ get{ return m_ItemPriorityInfo; } }
	
	
	public struct HealPriorityInfo
	{
		public uint item_id;
	}
	private HealPriorityInfo[] m_HealPriorityInfo;
	public HealPriorityInfo[] HealPriorityInfoArray{ get{ return m_HealPriorityInfo; } }
	
	private int m_ItemPrioCnt = 0;
	private int m_HealPrioCnt = 0;

	override public void Build( byte[] _asset_bytes )
	{
		// Build resets the item array and both counters; Clear resets only the item array.
		m_ItemPriorityInfo = null;
		m_ItemPrioCnt = 0;
		m_HealPrioCnt = 0;
		ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );
	}

	public override void Clear()
	{
		m_ItemPriorityInfo = null;
	}
	
	static private ScriptInterpreter.Result BTL_ITEM_PRIORITY_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		int data_num = _args[0].IntValue;
		GDSBtlItemPriority inst = (GDSBtlItemPriority)_param;
		inst.m_ItemPriorityInfo = new ItemPriorityInfo[ data_num ];

		return ScriptInterpreter.Result.Success;
	}

	static private ScriptInterpreter.Result BTL_ITEM_PRIORITY_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		GDSBtlItemPriority inst = (GDSBtlItemPriority)_param;
		int count = inst.m_ItemPrioCnt;
		inst.m_ItemPriorityInfo[ count ].item_id = _args[0].IntValue;

		List<ItemPriorityCond> tmp_conds = new List<ItemPriorityCond>();
		// Columns 1 to Length-2 are conditions and the last column is need_blink, and a zero
		// column is skipped. For a row 5, 0, 30, 0, …, true, column 2 gives HP_LESS_THAN with
		// value {30}.
		for( int i=1; i<_args.Length-1; i++ )
		{
			int data = _args[i].IntValue;
			if( data == 0 )
			{
				continue;
			}
			
			ItemPriorityCondType cond_type = (ItemPriorityCondType)i;
			ItemPriorityCond tmp_cond;
			tmp_cond = new ItemPriorityCond();
			tmp_cond.type = cond_type;

			// The four threshold types keep the column value; the others act as flags and keep
			// null.
			if( cond_type == ItemPriorityCondType.HP_LESS_THAN
			    || cond_type == ItemPriorityCondType.MP_LESS_THAN
			    || cond_type == ItemPriorityCondType.PARTY_HP_LESS_THAN
			    || cond_type == ItemPriorityCondType.PARTY_MP_LESS_THAN ){
				tmp_cond.value = new int[]{ data, };
			}
			else
			{
				tmp_cond.value = null;
			}
			tmp_conds.Add( tmp_cond );
		}
		inst.m_ItemPriorityInfo[ count ].conds = tmp_conds.ToArray();
		inst.m_ItemPriorityInfo[ count ].need_blink = _args[ _args.Length-1].BoolValue;
		inst.m_ItemPrioCnt = count + 1 ;

		return ScriptInterpreter.Result.Success;
	}
	
	static private ScriptInterpreter.Result HEAL_ITEM_PRIORITY_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		int data_num = _args[0].IntValue;
		GDSBtlItemPriority inst = (GDSBtlItemPriority)_param;
		inst.m_HealPriorityInfo = new HealPriorityInfo[ data_num ];

		return ScriptInterpreter.Result.Success;
	}

	static private ScriptInterpreter.Result HEAL_ITEM_PRIORITY_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		GDSBtlItemPriority inst = (GDSBtlItemPriority)_param;

		int count = inst.m_HealPrioCnt;
		// Only the item id column is read; any further columns are ignored.
		inst.m_HealPriorityInfo[ count ].item_id = (uint)_args[0].IntValue;
		inst.m_HealPrioCnt = count + 1 ;

		return ScriptInterpreter.Result.Success;
	}

}
