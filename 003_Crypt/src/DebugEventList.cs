/*
 * Builds debug character presets from a text asset and applies one of them to the party on demand.
 * Awake parses the asset with ScriptInterpreter. The tag handlers share parser state through
 * m_currentPreset and m_currentChara, so each CHARA line lands in the preset opened by the latest
 * PRESET line, and each CHARA_PARTS or CHARA_WEAPON line edits the latest CHARA. EVENT lines
 * collect names that end up in the static EventList. Start then applies the serialized default
 * preset, and UpdateChara can be called later to switch presets by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class DebugEventList : MonoBehaviour
{
	/// <summary>
	/// One character entry: its name and the setup data passed to CharaManager.CreateMainChara.
	/// </summary>
	public class Chara
	{
		public string name;

		public CharaSetupData setupData = new CharaSetupData();
	}

	public class Preset
	{
		public string name;

		/// <summary>
		/// Three party slots, filled in order by CHARA lines.
		/// </summary>
		public Chara[] charaData = new Chara[3];
	}

	[SerializeField]
	private string m_defaultPreset = null;
	public string DefaultPreset
	{
		get
		{
			return m_defaultPreset;
		}
	}

	[SerializeField]
	private TextAsset m_charaPreset = null;

	private Preset m_currentPreset = null;
	private Chara m_currentChara = null;

	/// <summary>
	/// Presets keyed by name; a repeated PRESET name reopens the same object instead of creating a
	/// second one.
	/// </summary>
	private Hashtable m_presetTable = new Hashtable();
	/// <summary>
	/// Characters keyed by name. It holds only characters declared while no preset was open, so
	/// later CHARA lines can reuse them.
	/// </summary>
	private Hashtable m_charaTable = new Hashtable();

	/// <summary>
	/// The list is static, so it outlives this component; Awake replaces it only when the asset
	/// produced at least one EVENT entry.
	/// </summary>
	private static string[] s_eventList = null;
	private List<string> m_eventList = new List<string>();

	private List<string> m_presetList = new List<string>();
	public List<string> PresetList
	{
		get
		{
			return m_presetList;
		}
	}

	private static DebugEventList m_this = null;
	public static DebugEventList This
	{
		get
		{
			return m_this;
		}
	}

	public static string[] EventList
	{
		get
		{
			return s_eventList;
		}
	}


	private void Awake()
	{
		// Only the first instance becomes This; later instances still parse their own asset.
		if(m_this == null)
		{
			m_this = this;
		}

		if(m_charaPreset.text != null)
		{
			ScriptInterpreter.Parse(m_charaPreset.text, this, TagTable);

			if(m_eventList.Count > 0)
			{
				s_eventList = m_eventList.ToArray();
			}
		}
	}

	private void Start()
	{
		if(string.IsNullOrEmpty(m_defaultPreset) == false)
		{
			UpdateChara(m_defaultPreset);
		}
	}

	public bool UpdateChara(string _name)
	{
		if(m_presetTable.ContainsKey(_name) == false)
		{
			Debug.LogError("*****[ERROR] DebugEventList Not Found Preset Name[" + _name + "]");

			return false;
		}

		Preset preset = (Preset)(m_presetTable[_name]);
		// Each of the three slots is cleared first, so a slot the preset leaves null ends up with
		// no main character.
		for(uint i = 0; i < 3; i++)
		{
			CharaManager.SetMainChara(i, null);

			Chara chara = preset.charaData[i];
			if(chara != null)
			{
				// An existing party status is reused and only renamed; otherwise a new SOLDIER
				// status is created and stored in that slot.
				GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[i];
				if(status == null)
				{
					status = PlayDataManager.PlayerData.CreateCharaStatus(chara.name, GameDataCommon.JOB.SOLDIER);
					PlayDataManager.PlayerData.PartyStatus[i] = status;
				}
				else
				{
					status.Name = chara.name;
				}

				CharaSetupData setupData = chara.setupData;

				CharaManager.CreateMainChara(i, setupData, true, null);
			}
		}

		// Records the applied preset, so DefaultPreset reports the last successful switch.
		m_defaultPreset = _name;

		return true;
	}

	#region TagFunc

	static readonly ScriptInterpreter.Tag[] TagTable =
	{
		new ScriptInterpreter.Tag(EVENT),
		new ScriptInterpreter.Tag(PRESET),
		new ScriptInterpreter.Tag(CHARA),
		new ScriptInterpreter.Tag(CHARA_PARTS),
		new ScriptInterpreter.Tag(CHARA_WEAPON),
	};

	private static ScriptInterpreter.Result EVENT(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DebugEventList debugEventList = (DebugEventList)_param;

		string eventName = _args[0].StringValue;

		// Names are appended in script order, and duplicates are kept.
		debugEventList.m_eventList.Add(eventName);

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result PRESET(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DebugEventList debugEventList = (DebugEventList)_param;

		string presetName = _args[0].StringValue;

		Preset current = null;
		if(debugEventList.m_presetTable.ContainsKey(presetName) == true)
		{
			current = (Preset)(debugEventList.m_presetTable[presetName]);
		}
		else
		{
			current = new Preset();
			current.name = presetName;

			debugEventList.m_presetTable.Add(presetName, current);

			// m_presetList gets each name once, in order of first appearance.
			debugEventList.m_presetList.Add(presetName);
		}

		// This stays set for the rest of the parse, since no tag resets it to null.
		debugEventList.m_currentPreset = current;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result CHARA(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DebugEventList debugEventList = (DebugEventList)_param;

		string charaName = _args[0].StringValue;

		Chara current = null;
		// A name found here reuses the same Chara object, so parts changes made through it show up
		// in every preset that holds it.
		if(debugEventList.m_charaTable.ContainsKey(charaName))
		{
			current = (Chara)(debugEventList.m_charaTable[charaName]);

		}
		else
		{
			current = new Chara();
			current.name = charaName;
			// The second argument is cast to the skeleton type only when the character is new.
			current.setupData.skeType = (GDSCharaPartsList.SkeletonType)(_args[1].IntValue);

			if(debugEventList.m_currentPreset == null)
			{
				debugEventList.m_charaTable.Add(charaName, current);
			}
		}

		if(debugEventList.m_currentPreset != null)
		{
			for(int i = 0; i < 3; i++)
			{
				// Fills the first empty slot; when all three slots are taken, the character is not
				// placed in this preset.
				if(debugEventList.m_currentPreset.charaData[i] == null)
				{
					debugEventList.m_currentPreset.charaData[i] = current;

					break;
				}
			}
		}

		debugEventList.m_currentChara = current;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result CHARA_PARTS(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DebugEventList debugEventList = (DebugEventList)_param;

		Chara current = debugEventList.m_currentChara;
		if(current == null)
		{
			return ScriptInterpreter.Result.Failure;
		}

		string partsType = _args[0].StringValue;
		// BodyAll and FaceAll each write one file name into five parts at once; any other name
		// maps to a single part.
		if(partsType == "BodyAll")
		{
			string file = _args[1].StringValue;

			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.HEAD] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.CHEST] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.HAND] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.WAIST] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.LEG] = file;
		}
		else if(partsType == "FaceAll")
		{
			string file = _args[1].StringValue;

			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.FACE_HAIR] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.FACE_SKIN] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.FACE_EYE] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.FACE_MOUTH] = file;
			current.setupData.partsName[(uint)CharaMotionDefine.ActPart.FACE_MAYU] = file;
		}
		else
		{
			uint parts = (uint)(DebugCharaList.ChangePartsType(partsType));
			// An out-of-range part fails the line. A negative result would also fail here, because
			// the uint cast wraps it to a huge value.
			if(parts >= (uint)CharaMotionDefine.ActPart.NUM)
			{
				return ScriptInterpreter.Result.Failure;

			}
			current.setupData.partsName[parts] = _args[1].StringValue;
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result CHARA_WEAPON(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DebugEventList debugEventList = (DebugEventList)_param;

		Chara current = debugEventList.m_currentChara;
		if(current == null)
		{
			return ScriptInterpreter.Result.Failure;
		}

		current.setupData.weaponName = _args[0].StringValue;

		// The second weapon is optional and is left unchanged when the line has only one argument.
		if(_args.Length > 1)
		{
			current.setupData.weaponName2 = _args[1].StringValue;
		}

		return ScriptInterpreter.Result.Success;
	}

	#endregion
}
