/*
 * Builds a table of character setups from a UTF-8 text asset. Build passes the text to
 * ScriptInterpreter together with a tag table. Each CHARA, CHARA_PARTS or CHARA_WEAPON line then
 * calls the matching static handler, with this list as its parameter. CHARA appends a new
 * CharaSetupData, and the parts and weapon lines edit the most recently appended one, so they must
 * follow a CHARA line.
 */
using System.Text;

/// <summary>
/// キャラクターの表示確認用リスト
/// </summary>
public class DebugCharaList : GDSBase
{
	/// <summary>
	/// Maps the part names used in the script to EditChara.Parts. "Face" sets no type, so it maps
	/// to the enum's zero value.
	/// </summary>
	static readonly PartsName[] s_partsName =
	{
		new PartsName { name = "Face" },
		new PartsName { type = EditChara.Parts.Hair, name = "Hair" },
		new PartsName { type = EditChara.Parts.Brow, name = "Brow" },
		new PartsName { type = EditChara.Parts.Eye, name = "Eye" },
		new PartsName { type = EditChara.Parts.Mouth, name = "Mouth" },
		new PartsName { type = EditChara.Parts.FaceExt1, name = "FaceExt1" },
		new PartsName { type = EditChara.Parts.Head, name = "Head" },
		new PartsName { type = EditChara.Parts.Body, name = "Body" },
		new PartsName { type = EditChara.Parts.Arm, name = "Arm" },
		new PartsName { type = EditChara.Parts.Leg, name = "Leg" },
		new PartsName { type = EditChara.Parts.Foot, name = "Foot" },
		new PartsName { type = EditChara.Parts.Accessory1, name = "Accessory1" },
		new PartsName { type = EditChara.Parts.Accessory2, name = "Accessory2" },
		new PartsName { type = EditChara.Parts.Accessory3, name = "Accessory3" },
		new PartsName { type = EditChara.Parts.Accessory4, name = "Accessory4" }
	};

	public class WeaponInfo
	{
		public string name;
		public string path;
		public uint wepType;
	}

	uint m_charaNum = 0;
	CharaSetupData[] m_charaData = new CharaSetupData[10];

	public static EditChara.Parts ChangePartsType(string _partsName)
	{
		// Linear search with exact, case-sensitive matching. Unknown names give
		// EditChara.Parts.NUM, which CHARA_PARTS treats as failure.
		foreach (var parts in s_partsName)
		{
			if (parts.name == _partsName)
			{
				return parts.type;
			}
		}

		// 未定義だった場合例外にしないのが既定
		return EditChara.Parts.NUM;
	}
	private class PartsName
	{
		public EditChara.Parts type;
		public string name;
	}

	public CharaSetupData[] charaData { get { return m_charaData; } }
	public uint charaNum { set { m_charaNum = value; } get { return m_charaNum; } }
	


	static readonly ScriptInterpreter.Tag[] s_tag = 
   {
		new ScriptInterpreter.Tag("CHARA", CHARA),
		new ScriptInterpreter.Tag("CHARA_PARTS", CHARA_PARTS),
		new ScriptInterpreter.Tag("CHARA_WEAPON", CHARA_WEAPON),
		};

	/// <summary>
	/// Leaves m_charaNum and m_charaData as they are. A second Build therefore adds after the
	/// earlier entries, and they count toward the ten-slot limit.
	/// </summary>
	public override void Clear()
	{
	}

	public override void Build(byte[] _asset_bytes)
	{
		Clear();

		string str = Encoding.UTF8.GetString(_asset_bytes);
		ScriptInterpreter.Parse(str, this, s_tag);
	}

	static ScriptInterpreter.Result CHARA(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		DebugCharaList charaList = (DebugCharaList)_param;
		// An eleventh CHARA fails instead of growing the fixed ten-slot array.
		if (charaList.charaNum >= charaList.m_charaData.GetLength(0)) return ScriptInterpreter.Result.Failure;
		CharaSetupData newChara = new CharaSetupData();
		charaList.m_charaData[charaList.m_charaNum] = newChara;
		charaList.m_charaNum++;
		newChara.skeType = (GDSCharaPartsList.SkeletonType)_args[0].IntValue;

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result CHARA_PARTS(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2) return ScriptInterpreter.Result.Failure;
		DebugCharaList charaList = (DebugCharaList)_param;
		if (charaList.charaNum <= 0) return ScriptInterpreter.Result.Failure;
		// Parts apply to the last character added. For example, CHARA followed by CHARA_PARTS with
		// Hair and a name stores that name at the Hair index of partsName.
		CharaSetupData charaData = charaList.m_charaData[charaList.m_charaNum - 1];
		string partsname = _args[0].StringValue;
		uint partsindex = (uint)DebugCharaList.ChangePartsType(partsname);
		if (partsindex >= (uint)EditChara.Parts.NUM) return ScriptInterpreter.Result.Failure;
		charaData.partsName[partsindex] = _args[1].StringValue;

		return ScriptInterpreter.Result.Success;
	}
	static ScriptInterpreter.Result CHARA_WEAPON(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		DebugCharaList charaList = (DebugCharaList)_param;
		if (charaList.charaNum <= 0) return ScriptInterpreter.Result.Failure;
		CharaSetupData charaData = charaList.m_charaData[charaList.m_charaNum - 1];
		charaData.weaponName = _args[0].StringValue;
		// The second argument is optional. Without it, weaponName2 keeps whatever value it already
		// had.
		if (_args.Length > 1)
		{
			charaData.weaponName2 = _args[1].StringValue;
		}

		return ScriptInterpreter.Result.Success;
	}
}
