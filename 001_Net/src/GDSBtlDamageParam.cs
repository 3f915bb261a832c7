/*
 * Loads battle damage tables from a script asset: a per-rank table of base damages and
 * coefficients, and one DamageCoeffInfo whose properties are set by name. Build clears and then
 * parses, and the static tag handlers receive this instance as _param. Rank rows may leave out
 * trailing coefficients, which then carry over from earlier rows through the m_TmpLast fields. The
 * Get methods read the rank table and interpolate linearly between the floored rank and the next
 * row.
 */
using UnityEngine;
using System;
using System.Reflection;

public class GDSBtlDamageParam : GDSBase
{
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( RANK_DAMAGE_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( RANK_DAMAGE_DATA ),
		new ScriptInterpreter.Tag( DAMAGE_COEFF_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( DAMAGE_COEFF_DATA ),
	};
	
	/// <summary>
	/// One rank row, with each value held in a Crypt wrapper and exposed read-only; SetupParam is
	/// the only writer.
	/// </summary>
	public class RankDamage
	{
		private Crypt.cuint c_base_damage = new Crypt.cuint(0);
		private Crypt.cuint c_enemy_base_damage = new Crypt.cuint(0);
		private Crypt.cfloat c_dmg_coeff = new Crypt.cfloat(0.0f);
		private Crypt.cfloat c_atk_coeff = new Crypt.cfloat(0.0f);
		private Crypt.cfloat c_rank_coeff = new Crypt.cfloat(0.0f);

		public uint base_damage
		{
			get{ return c_base_damage.Value;}
		}
		public uint enemy_base_damage
		{
			get{ return c_enemy_base_damage.Value;}
		}
		public float dmg_coeff
		{
			get{ return c_dmg_coeff.Value;}
		}
		public float atk_coeff
		{
			get{ return c_atk_coeff.Value;}
		}
		public float rank_coeff
		{
			get{ return c_rank_coeff.Value;}
		}

		public void SetupParam( uint _base_damage, uint _ene_base_damage, float _dmg_coeff, float _atk_coeff, float _rank_coeff )
		{
			c_base_damage.Value = _base_damage;
			c_enemy_base_damage.Value = _ene_base_damage;
			c_dmg_coeff.Value = _dmg_coeff;
			c_atk_coeff.Value = _atk_coeff;
			c_rank_coeff.Value = _rank_coeff;
		}
	}

	/// <summary>
	/// Filled by RANK_DAMAGE_DATA under each row's rank level; the Get methods index its Array with
	/// the floored rank.
	/// </summary>
	private Collection<RankDamage> m_rank_damage_table = new Collection<RankDamage>();
	public RankDamage[] RankDamageList { get{ return m_rank_damage_table.Array;} }

	/// <summary>
	/// _rank is rounded down to pick a row, and the distance to the next row interpolates the value.
	/// With base damages 100 at rank 2 and 200 at rank 3, rank 2.3 gives 100 + (uint)(100 × 0.3) =
	/// 130. _is_party picks the party column over the enemy column. The rounded-down rank must be a
	/// valid index.
	/// </summary>
	public uint GetBaseDamage( float _rank, bool _is_party )
	{
		int rank = Mathf.FloorToInt( _rank );
		uint tmp = _is_party ?RankDamageList[ rank ].base_damage :RankDamageList[ rank ].enemy_base_damage;
		
		// The last row has no neighbour, so the fraction is dropped: with four rows, rank 3.7
		// returns row 3 as it is.
		if( rank + 1 >= RankDamageList.Length )
		{
			return tmp;
		}
		
		uint next_tmp = _is_party ?RankDamageList[ rank+1 ].base_damage :RankDamageList[ rank+1 ].enemy_base_damage;
		// Casting tmp to float makes the step signed, so a smaller next row lowers the result
		// instead of wrapping the uint: 200 then 100 at rank 2.5 gives 150, and the uint cast
		// truncates the sum.
		uint ret = (uint)( tmp + ( next_tmp - (float)tmp )*( _rank - rank  ) );
		return ret;
	}
	
	/// <summary>
	/// Same interpolation as GetBaseDamage on dmg_coeff but without truncation: 1.0 at rank 1 and
	/// 2.0 at rank 2 give 1.5 for rank 1.5.
	/// </summary>
	public float GetDmgCoeff( float _rank )
	{
		int rank = Mathf.FloorToInt( _rank );
		float tmp = RankDamageList[ rank ].dmg_coeff;
		
		if( rank + 1 >= RankDamageList.Length )
		{
			return tmp;
		}
		
		float next_tmp = RankDamageList[ rank+1 ].dmg_coeff;
		float ret = tmp + ( next_tmp - tmp )*( _rank - rank  );
		return ret;
	}
	
	/// <summary>
	/// Interpolates atk_coeff the same way as GetDmgCoeff.
	/// </summary>
	public float GetAtkCoeff( float _rank )
	{
		int rank = Mathf.FloorToInt( _rank );
		float tmp = RankDamageList[ rank ].atk_coeff;
		
		if( rank + 1 >= RankDamageList.Length )
		{
			return tmp;
		}
		
		float next_tmp = RankDamageList[ rank+1 ].atk_coeff;
		float ret = tmp + ( next_tmp - tmp )*( _rank - rank  );
		return ret;
	}
	
	/// <summary>
	/// Interpolates rank_coeff the same way as GetDmgCoeff.
	/// </summary>
	public float GetRankCoeff( float _rank )
	{
		int rank = Mathf.FloorToInt( _rank );
		float tmp = RankDamageList[ rank ].rank_coeff;
		
		if( rank + 1 >= RankDamageList.Length )
		{
			return tmp;
		}
		
		float next_tmp = RankDamageList[ rank+1 ].rank_coeff;
		float ret = tmp + ( next_tmp - tmp )*( _rank - rank  );
		return ret;
	}


	/// <summary>
	/// Coefficients set by name through DAMAGE_COEFF_DATA; the constructor values 50, 3, 1 and 2
	/// and the arrays sized 6, 6, 6, 3 and 7 stay until the asset sets them.
	/// </summary>
	public class DamageCoeffInfo
	{
		private Crypt.cint c_base_damage = new Crypt.cint(50);
		private Crypt.cint c_atk_coeff = new Crypt.cint(3);
		private Crypt.cint c_damage_coeff  = new Crypt.cint(1);
		private Crypt.cint c_add_atk_coeff = new Crypt.cint(2);
		private Crypt.cArray<Crypt.cfloat, float> c_anti_steff_rate = new Crypt.cArray<Crypt.cfloat, float>( 6 );
		private Crypt.cArray<Crypt.cfloat, float> c_anti_elem_rate = new Crypt.cArray<Crypt.cfloat, float>( 6 );
		private Crypt.cArray<Crypt.cfloat, float> c_anti_skill_rate = new Crypt.cArray<Crypt.cfloat, float>( 6 );
		private Crypt.cArray<Crypt.cfloat, float> c_atk_elem_rate = new Crypt.cArray<Crypt.cfloat, float>( 3 );
		private Crypt.cArray<Crypt.cfloat, float> c_status_rate = new Crypt.cArray<Crypt.cfloat, float>( 7 );


		public int base_damage
		{
			get{ return c_base_damage.Value; }
			set{ c_base_damage.Value = value; }
		}
		public int atk_coeff
		{
			get{ return c_atk_coeff.Value; }
			set{ c_atk_coeff.Value = value; }
		}

		public int damage_coeff
		{
			get{ return c_damage_coeff.Value; }
			set{ c_damage_coeff.Value = value; }
		}
		public int add_atk_coeff
		{
			get{ return c_add_atk_coeff.Value; }
			set{ c_add_atk_coeff.Value = value; }
		}
		/// <summary>
		/// Each array property converts to a plain float[] on get and replaces the whole wrapper on
		/// set, so DAMAGE_COEFF_DATA changes one element by reading the array, editing it and
		/// passing it back.
		/// </summary>
		public float[] ANTI_STEFF_RATE
		{
			get{ return (float[])c_anti_steff_rate; }
			set{ c_anti_steff_rate = new Crypt.cArray<Crypt.cfloat, float>( value ); }
		}
		public float[] ANTI_ELEM_RATE
		{
			get{ return (float[])c_anti_elem_rate; }
			set{ c_anti_elem_rate = new Crypt.cArray<Crypt.cfloat, float>( value ); }
		}
		public float[] ANTI_SKILL_RATE
		{
			get{ return (float[])c_anti_skill_rate; }
			set{ c_anti_skill_rate = new Crypt.cArray<Crypt.cfloat, float>( value ); }
		}
		public float[] ATTACK_ELEM_RATE
		{
			get{ return (float[])c_atk_elem_rate; }
			set{ c_atk_elem_rate = new Crypt.cArray<Crypt.cfloat, float>( value ); }
		}
		public float[] STATUS_RATE
		{
			get{ return (float[])c_status_rate; }
			set{ c_status_rate = new Crypt.cArray<Crypt.cfloat, float>( value ); }
		}
		
	}
	
	/// <summary>
	/// Coefficients from the latest rank row that gave them; later rows that leave a coefficient
	/// out reuse it.
	/// </summary>
	private float m_TmpLastDmgCoeff = 0.0f;
	private float m_TmpLastAtkCoeff = 0.0f;
	private float m_TmpLastRankCoeff = 0.0f;

	/// <summary>
	/// Clear does not replace this object, so a value set by an earlier Build stays unless the
	/// asset sets it again.
	/// </summary>
	private DamageCoeffInfo m_damageCoeffInfo = new DamageCoeffInfo();
	public DamageCoeffInfo DamageCoeffInfoParam{ get{ return m_damageCoeffInfo; } }

	/// <summary>
	/// Name of the property last set by DAMAGE_COEFF_DATA, reused when a row leaves the name empty.
	/// </summary>
	private string m_TmpLastPropertyName = string.Empty;

	public GDSBtlDamageParam()
	{
	}

	public override void Build( byte[] _asset_bytes )
	{
		// Clearing first also zeroes the carried coefficients, so a first rank row that leaves
		// them out gets 0 rather than values from a previous asset.
		Clear();
		
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	}

	public override void Clear()
	{
		m_rank_damage_table.Clear();
		m_TmpLastDmgCoeff = 0.0f;
		m_TmpLastAtkCoeff = 0.0f;
		m_TmpLastRankCoeff = 0.0f;
	}
	
	static private ScriptInterpreter.Result RANK_DAMAGE_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		GDSBtlDamageParam inst = (GDSBtlDamageParam)_param;
		inst.m_rank_damage_table.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	
	static private ScriptInterpreter.Result RANK_DAMAGE_DATA( object _param, ScriptArg[] _args )
	{
		// Arguments: rank level, party base damage, enemy base damage, then up to three optional
		// coefficients in a fixed order.
		if( _args.Length < 3 ) return ScriptInterpreter.Result.Failure;
		GDSBtlDamageParam inst = (GDSBtlDamageParam)_param;
		int rank_lv = _args[0].IntValue;
		uint base_dmg1 = (uint)_args[1].IntValue;
		uint base_dmg2 = (uint)_args[2].IntValue;

		float dmg_coeff = inst.m_TmpLastDmgCoeff;
		float atk_coeff = inst.m_TmpLastAtkCoeff;
		float rank_coeff = inst.m_TmpLastRankCoeff;

		// The optional coefficients nest, so one can be given only together with all before it: a
		// row of four arguments sets and remembers dmg_coeff, while atk_coeff and rank_coeff come
		// from earlier rows.
		if( _args.Length > 3 )
		{
			// The assignment updates the carried value and the local in one step.
			dmg_coeff =(float)( inst.m_TmpLastDmgCoeff = _args[3].FloatValue );
			if( _args.Length > 4 )
			{
				atk_coeff = (float)( inst.m_TmpLastAtkCoeff = _args[4].FloatValue );
				if( _args.Length > 5 )
				{
					rank_coeff = (float)( inst.m_TmpLastRankCoeff =  _args[5].FloatValue );
				}
			}
		}

		RankDamage tmp = new RankDamage();
		tmp.SetupParam(  base_dmg1, base_dmg2, dmg_coeff, atk_coeff, rank_coeff );
		inst.m_rank_damage_table.Add( rank_lv, tmp );
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Only checks that a count argument exists; DamageCoeffInfo is a single fixed object, so
	/// nothing is sized here.
	/// </summary>
	static private ScriptInterpreter.Result DAMAGE_COEFF_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		GDSBtlDamageParam inst = (GDSBtlDamageParam)_param;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Arguments: property name, element index and value. An array property gets one element set at
	/// the index, and the array grows first if it is too short, so ANTI_ELEM_RATE, 7, 0.5 on six
	/// entries resizes to eight and sets the last one to 0.5.
	/// </summary>
	static private ScriptInterpreter.Result DAMAGE_COEFF_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 ) return ScriptInterpreter.Result.Failure;
		GDSBtlDamageParam inst = (GDSBtlDamageParam)_param;

		System.Type type = typeof(DamageCoeffInfo);
		string property_name = _args[0].StringValue;
		// An empty name continues the previous property, so rows can fill one array without
		// repeating its name.
		if ( string.IsNullOrEmpty( property_name ) )
		{
			property_name = inst.m_TmpLastPropertyName;
		}

		PropertyInfo property = type.GetProperty( property_name );
		if ( property != null )
		{
			if (property.PropertyType == typeof( int[] )
			    || property.PropertyType == typeof( string[] )
			    || property.PropertyType == typeof( float[] ))
			{
				MethodInfo getter = property.GetGetMethod();
				MethodInfo setter = property.GetSetMethod();
				object param = getter.Invoke( inst.DamageCoeffInfoParam, null );
				
				if ( property.PropertyType == typeof( float[] ) )
				{
					float[] array = param as float[];
					if ( array.Length <= _args[1].IntValue )
					{
						Array.Resize<float>( ref array, _args[1].IntValue+1 );
					}
					array[_args[1].IntValue] = _args[2].FloatValue;
					setter.Invoke( inst.DamageCoeffInfoParam, new object[] { array } );
				}
				else if ( property.PropertyType == typeof( int[] ) )
				{
					int[] array = param as int[];
					if ( array.Length <= _args[1].IntValue )
					{
						Array.Resize<int>( ref array, _args[1].IntValue+1 );
					}
					array[_args[1].IntValue] = _args[2].IntValue;
					setter.Invoke( inst.DamageCoeffInfoParam, new object[] { array } );
				}
				else if ( property.PropertyType == typeof( string[] ) )
				{
					string[] array = param as string[];
					if ( array.Length <= _args[1].IntValue )
					{
						Array.Resize<string>( ref array, _args[1].IntValue+1 );
					}
					array[_args[1].IntValue] = _args[2].StringValue;
					setter.Invoke( inst.DamageCoeffInfoParam, new object[] { array } );
				}

			}
			else
			{
				// Scalar properties take args[2].Value directly and ignore the index argument.
				property.SetValue( inst.DamageCoeffInfoParam, _args[2].Value, null );
			}
		}
		else
		{
			Debug.LogError("[GDSOutSideParam]Error!!:Param do not exist.:"+_args[0].StringValue );
			return ScriptInterpreter.Result.Failure;
		}


		// Stored only after a successful set, so an unknown name never becomes the default for
		// later rows with an empty name.
		inst.m_TmpLastPropertyName = property_name;
		return ScriptInterpreter.Result.Success;
	}
}
