/*
 * Holds a single set of numeric game parameters and fills it from a script asset by property name.
 * Build starts from a fresh OutSideParam, so any property the asset does not name keeps the value
 * its Crypt.cint field was constructed with, then ScriptInterpreter.Parse runs the two static
 * handlers with this instance as _param. Each data line names a public property of OutSideParam
 * and is written through reflection, so a script key must match a property name exactly. After
 * Clear, Param is null until the next Build.
 */
using UnityEngine;
using System;
using System.Reflection;

public class GDSOutSideParam : GDSBase
{
	/// <summary>
	/// Every property is an int that forwards get and set to the Value of a private Crypt.cint
	/// field named with a c_ prefix; the reflection in OUT_SIDE_PARAM_DATA finds these public
	/// properties, not the fields.
	/// </summary>
	public class OutSideParam
	{
		public	int	delta_stamina_point_field_battle_point
		{
			get { return c_delta_stamina_point_field_battle_point.Value; }
			set { c_delta_stamina_point_field_battle_point.Value = value; }
		}
		private Crypt.cint	c_delta_stamina_point_field_battle_point = new Crypt.cint(1);

		public	int	delta_stamina_point_dungeon_battle_point
		{
			get { return c_delta_stamina_point_dungeon_battle_point.Value; }
			set { c_delta_stamina_point_dungeon_battle_point.Value = value; }
		}
		private Crypt.cint	c_delta_stamina_point_dungeon_battle_point = new Crypt.cint(2);

		public	int	heal_stamina_point_in_hour
		{
			get { return c_heal_stamina_point_in_hour.Value; }
			set { c_heal_stamina_point_in_hour.Value = value; }
		}
		private Crypt.cint	c_heal_stamina_point_in_hour = new Crypt.cint(10);

		public	int	heal_stamina_point_fairy_coin
		{
			get { return c_heal_stamina_point_fairy_coin.Value; }
			set { c_heal_stamina_point_fairy_coin.Value = value; }
		}
		private Crypt.cint	c_heal_stamina_point_fairy_coin = new Crypt.cint(20);

		public	int	lvup_skillchip_bonus
		{
			get { return c_lvup_skillchip_bonus.Value; }
			set { c_lvup_skillchip_bonus.Value = value; }
		}
		private Crypt.cint	c_lvup_skillchip_bonus = new Crypt.cint(2);

		public	int random_quest_reward_base_money
		{
			get { return c_random_quest_reward_base_money.Value; }
			set { c_random_quest_reward_base_money.Value = value; }
		}
		private Crypt.cint	c_random_quest_reward_base_money = new Crypt.cint(50);

		public	int random_quest_lv_range
		{
			get { return c_random_quest_lv_range.Value; }
			set { c_random_quest_lv_range.Value = value; }
		}
		private Crypt.cint	c_random_quest_lv_range	= new Crypt.cint(8);

		public	int battle_defeat_delta_money
		{
			get { return c_battle_defeat_delta_money.Value; }
			set { c_battle_defeat_delta_money.Value = value; }
		}
		private Crypt.cint	c_battle_defeat_delta_money	= new Crypt.cint(100);

		public	int delta_stamina_point_dungeon_resign_point
		{
			get { return c_delta_stamina_point_dungeon_resign_point.Value; }
			set { c_delta_stamina_point_dungeon_resign_point.Value = value; }
		}
		private Crypt.cint	c_delta_stamina_point_dungeon_resign_point	= new Crypt.cint(15);

		public	int delta_stamina_point_dungeon_in
		{
			get { return c_delta_stamina_point_dungeon_in.Value; }
			set { c_delta_stamina_point_dungeon_in.Value = value; }
		}
		private Crypt.cint	c_delta_stamina_point_dungeon_in	= new Crypt.cint(10);

		public	int delta_stamina_point_dungeon_route_in
		{
			get { return c_delta_stamina_point_dungeon_route_in.Value; }
			set { c_delta_stamina_point_dungeon_route_in.Value = value; }
		}
		private Crypt.cint	c_delta_stamina_point_dungeon_route_in	= new Crypt.cint(10);

		public	int heal_stamina_minitue
		{
			get { return c_heal_stamina_minitue.Value; }
			set { c_heal_stamina_minitue.Value = value; }
		}
		private Crypt.cint	c_heal_stamina_minitue = new Crypt.cint(60);

		public	int delta_fairy_coin_heal_stamina_single
		{
			get { return c_delta_fairy_coin_heal_stamina_single.Value; }
			set { c_delta_fairy_coin_heal_stamina_single.Value = value; }
		}
		private Crypt.cint	c_delta_fairy_coin_heal_stamina_single = new Crypt.cint(1);

		public	int delta_fairy_coin_heal_stamina_all
		{
			get { return c_delta_fairy_coin_heal_stamina_all.Value; }
			set { c_delta_fairy_coin_heal_stamina_all.Value = value; }
		}
		private Crypt.cint	c_delta_fairy_coin_heal_stamina_all = new Crypt.cint(7);

		public	int equip_skill_status_limit
		{
			get { return c_equip_skill_status_limit.Value; }
			set { c_equip_skill_status_limit.Value = value; }
		}
		private Crypt.cint	c_equip_skill_status_limit	= new Crypt.cint(30);

		public int equip_skill_rate_limit
		{
			get { return c_equip_skill_rate_limit.Value; }
			set { c_equip_skill_rate_limit.Value = value; }
		}
		private Crypt.cint	c_equip_skill_rate_limit = new Crypt.cint(50);

		public int letter_box_max
		{
			get { return c_letter_box_max.Value; }
			set { c_letter_box_max.Value = value; }
		}
		private Crypt.cint c_letter_box_max = new Crypt.cint(20);
	}
	
	/// <summary>
	/// Count read from the list-begin line; it is stored and exposed through ParamNum but sizes
	/// nothing here.
	/// </summary>
	private int m_param_num;

	public OutSideParam Param
	{
		get{ return m_out_side_param; }
	}

	public int ParamNum
	{
		get{ return m_param_num; }
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public override void Clear()
	{
		// Leaves Param null, so readers must not use it between Clear and the next Build.
		m_out_side_param = null;
	}
	
	/// <summary>
	/// Initialised at construction, so Param is non-null before the first Build.
	/// </summary>
	private OutSideParam m_out_side_param = new OutSideParam();

	//--------------------------------------------------------------
	// スクリプトパース用テーブル
	//--------------------------------------------------------------
	static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(OUT_SIDE_PARAM_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(OUT_SIDE_PARAM_DATA),
	};
	
	/// <summary>
	/// 解析処理
	/// </summary>
	public override void Build( byte[] _asset_bytes )
	{
		// Replacing the object resets every property before the asset's values are applied;
		// m_param_num is not reset here.
		m_out_side_param = new OutSideParam();
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	private static ScriptInterpreter.Result OUT_SIDE_PARAM_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		GDSOutSideParam this_ = (GDSOutSideParam)_param;
		
		this_.m_param_num = _args[0].IntValue;
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result OUT_SIDE_PARAM_DATA( object _param, ScriptArg[] _args )
	{
		// Expects the property name, an index, and the value, in that order.
		if (_args.Length < 3) return ScriptInterpreter.Result.Failure;
		GDSOutSideParam this_ = (GDSOutSideParam)_param;

		Type		type = typeof(OutSideParam);
		// GetProperty with only a name matches public properties case-sensitively, so the script
		// key must be spelled exactly as the property, e.g. heal_stamina_minitue.
		PropertyInfo	property = type.GetProperty(_args[0].StringValue);
		if (property != null)
		{
			// The index argument is used only for int[], string[] or float[] properties; every
			// property shown is an int, so they all take the else branch and the index is ignored.
			if (property.PropertyType == typeof(int[]) || property.PropertyType == typeof(string[]) || property.PropertyType == typeof(float[]))
			{
				property.SetValue(this_.Param, _args[2].Value, new object[]{ _args[1].IntValue });
			}
			else{
				// The third argument's Value is handed to the setter as an object, so it must hold
				// a value that can be assigned to an int property.
				property.SetValue(this_.Param, _args[2].Value, null);
			}
		}
		else{
			// An unknown name is logged with the offending key and reported as Failure.
			Debug.LogError("[GDSOutSideParam]Error!!:Param do not exist.:" + _args[0].StringValue);
			return ScriptInterpreter.Result.Failure;
		}
		return ScriptInterpreter.Result.Success;
	}
}
