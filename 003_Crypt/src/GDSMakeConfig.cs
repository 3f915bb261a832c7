/*
 * Loads a table of crafting recipes from a script asset. Build empties the table, hands the bytes
 * and this instance to ScriptInterpreter.Parse with a two-handler tag table, then sets IsBuilt.
 * MAKE_RECIPE_LIST_BEG passes its first argument to the table's Setup, and each MAKE_RECIPE record
 * becomes a RecipeInfo keyed by its recipe id. The static handlers reach the instance through
 * _param. Clear empties the table and resets IsBuilt.
 */
using UnityEngine;
using Crypt;

public class GDSMakeConfig : GDSBase
{
	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = {
		new ScriptInterpreter.Tag( MAKE_RECIPE_LIST_BEG ),
		new ScriptInterpreter.Tag( MAKE_RECIPE ),
	};
	
	
	public GDSMakeConfig()
	{
	}
	
	public class MaterialInfo
	{
		cuint c_item_id = new cuint(0);
		cuint c_num = new cuint(0);
		public uint item_id { get { return c_item_id.Value; } set { c_item_id.Value = value; } }
		public uint num { get { return c_num.Value; } set { c_num.Value = value; } }
	}

	public class MakeCondition
	{
		/// <summary>
		/// Until a value is assigned, type casts -1 to MakeType.
		/// </summary>
		cint c_type = new cint(-1);
		cint c_level = new cint(0);
		public PuzzleManager.MakeType type { get { return (PuzzleManager.MakeType)c_type.Value; } set { c_type.Value = (int)value; } }
		public int level { get { return c_level.Value; } set { c_level.Value = value; } }
	}

	public class RecipeInfo
	{
		cuint c_recipe_id = new cuint(0);
		cuint c_target_id = new cuint(0);
		public uint recipe_id { get { return c_recipe_id.Value; } set { c_recipe_id.Value = value; } }
		public uint target_id { get { return c_target_id.Value; } set { c_target_id.Value = value; } }
		public MaterialInfo[] material_info;
		public MakeCondition[] make_condition;
	}
	
	public bool IsBuilt { get; private set; }
	private Collection<RecipeInfo> m_recipeInfoTable = new Collection<RecipeInfo>();

	public Collection<RecipeInfo> RecipeList { get { return m_recipeInfoTable; } }
	
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first keeps records from an earlier Build out of the new table.
		m_recipeInfoTable.Clear();
		
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
		
		// Parse's outcome is not checked, so this is set even if a handler returned FINISH.
		IsBuilt = true;
	}

	public override void Clear()
	{
		m_recipeInfoTable.Clear();
		IsBuilt = false;
	}

	/// <summary>
	/// _name is the recipe id, the same int key MAKE_RECIPE stores under.
	/// </summary>
	public RecipeInfo SearchRecipe(int _name) {
		return m_recipeInfoTable.Search(_name);
	}
	
	private static ScriptInterpreter.Result MAKE_RECIPE_LIST_BEG( object _param,  ScriptArg[] _args )
	{
		const int _IDX_ = 0;
		// With no arguments, the handler returns FINISH and never calls Setup.
		if(_args.Length < 1) return ScriptInterpreter.Result.FINISH;
		
		GDSMakeConfig this_ = ((GDSMakeConfig)_param);
		this_.m_recipeInfoTable.Setup( _args[_IDX_].IntValue );

		return ScriptInterpreter.Result.AGAIN;
	}
	
	private static ScriptInterpreter.Result MAKE_RECIPE( object _param,  ScriptArg[] _args )
	{
		const int _IDX_ = 0;
		const int _TYPE_1_ = 1;
		const int _LEVEL_1_ = 2;
		const int _TYPE_2_ = 3;
		const int _LEVEL_2_ = 4;
		const int _TARGET_ID_ = 5;
		const int _MATERIAL_ID_1_ = 6;
		const int _NUM_1_ = 7;
		const int _MATERIAL_ID_2_ = 8;
		const int _NUM_2_ = 9;
		const int _MATERIAL_ID_3_ = 10;
		const int _NUM_3_ = 11;
		// All twelve arguments (indices 0 to 11) are needed; a shorter record returns FINISH and
		// adds nothing.
		if(_args.Length < _NUM_3_ + 1) return ScriptInterpreter.Result.FINISH;
		
		RecipeInfo recipeInfo = new RecipeInfo();
		
		// A negative argument wraps in the uint cast, e.g. -1 becomes 4294967295.
		recipeInfo.recipe_id = (uint)_args[_IDX_].IntValue;
		
		// There are always two condition slots, taken from arguments 1–2 and 3–4.
		recipeInfo.make_condition = new MakeCondition[2];
		{
			MakeCondition makeCondition = new MakeCondition();
			makeCondition.type	= (PuzzleManager.MakeType)_args[_TYPE_1_].IntValue;
			makeCondition.level	= _args[_LEVEL_1_].IntValue;
			recipeInfo.make_condition[0] = makeCondition;
		}
		{
			MakeCondition makeCondition = new MakeCondition();
			makeCondition.type	= (PuzzleManager.MakeType)_args[_TYPE_2_].IntValue;
			makeCondition.level	= _args[_LEVEL_2_].IntValue;
			recipeInfo.make_condition[1] = makeCondition;
		}
		
		recipeInfo.target_id = (uint)_args[_TARGET_ID_].IntValue;
		
		// There are always three material slots, taken as (id, count) pairs from arguments 6–11.
		recipeInfo.material_info = new MaterialInfo[3];
		{
			MaterialInfo materialInfo = new MaterialInfo();
			materialInfo.item_id		= (uint)_args[_MATERIAL_ID_1_].IntValue;
			materialInfo.num			= (uint)_args[_NUM_1_].IntValue;
			recipeInfo.material_info[0] = materialInfo;
		}
		{
			MaterialInfo materialInfo = new MaterialInfo();
			materialInfo.item_id		= (uint)_args[_MATERIAL_ID_2_].IntValue;
			materialInfo.num			= (uint)_args[_NUM_2_].IntValue;
			recipeInfo.material_info[1] = materialInfo;
		}
		{
			MaterialInfo materialInfo = new MaterialInfo();
			materialInfo.item_id		= (uint)_args[_MATERIAL_ID_3_].IntValue;
			materialInfo.num			= (uint)_args[_NUM_3_].IntValue;
			recipeInfo.material_info[2] = materialInfo;
		}
		
		GDSMakeConfig this_ = ((GDSMakeConfig)_param);
		// The cast back to int restores the original argument, so -1 is stored under key -1 and
		// SearchRecipe(-1) finds it.
		this_.m_recipeInfoTable.Add((int)recipeInfo.recipe_id, recipeInfo);

		return ScriptInterpreter.Result.AGAIN;
	}
}
