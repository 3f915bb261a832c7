// ゲームデータマネージャ
using UnityEngine;
using Crypt;

using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public class GameDataManager
{
	/// <summary>
	/// The single shared instance. The static accessors, SetGameData, GetGameData, OnDecrypt and
	/// the load methods all go through it, so they need a constructed GameDataManager before they
	/// are used.
	/// </summary>
	static GameDataManager sm_inctance = null;

	/// <summary>
	/// Each value is the index of one slot in m_game_data_table. The value's position in the enum,
	/// not its name, picks the slot, so reordering values moves data between slots.
	/// </summary>
	public enum DataType
	{
		MapPoint,
		SystemText,
		CharaParts,
		BattleCommand,
		BattleStEffect,
		BattleItemPriority,
		BattleSkillEff,
		BattleComboCmd,
		StEffectData,
		BattleDamageParam,
		CharaBattleCommand,
		EffectBattleCommand,
		BattleText,
		BattleAITable,
		MapData,
		EffectData,
		EffectLocus,
		CharaData,
		EventData,
		CharaSE,
		EffectSE,
		MenuData,
		MakeConfig,
		StatusCardConfig,
		Expression,
		RunCmd,
		FlagConfig,
		MapConfig,
		DungeonCommon,
		FieldConfig,
		AreaConfig,
		TownConfig,
		DungeonConfig,
		CharaText,
		CharaConfig,
		CharaParam,
		ItemText,
		ItemConfig,
		RideConfig,
		EncountConfig,
		QuestText,
		QuestConfig,
		QuestTalk,
		QuestQuickInfo,
		RandomQuestConfig,
		NPCConfig,
		NPCTalk,
		TalkText,
		InsertText,
		InsertTalk,
		CharaMake,
		ShopConfig,
		ShopSpotConfig,
		MemoryDomeText,
		GuildConfig,
		PrincessConfig,
		PrincessText,
		PrincessNPCTalk,
		PrincessTalkText,
		TurtleRace,
		NGWord,
		MenuSettingText,
		HousingText,
		HousingConfig,
		OutSideParam,
		GrandBossConfig,
		SoundData,
		LetterConfig,
		LetterText,
		BarCharaMotConfig,
		BookConfig,
		EventRecollection,
		CampAction,
		AchieveConfig,
		AchieveTitleConfig,
		AchieveTitleText,
		BalloonConfig,
		BannerConfig,
		ControlMessageCond,
		DataVersion,			// データバージョン情報
		TitleConfig,

		/// <summary>
		/// Num is the slot count used to size m_game_data_table. New data types must be added above
		/// it, or their index would fall outside the array.
		/// </summary>
		Num,
	};

	/// <summary>
	/// One object per DataType, filled by SetGameData in CreateInstance. A slot stays null until
	/// something is stored in it. EventData gets no object in CreateInstance, so load and clear
	/// calls for it return early.
	/// </summary>
	GDSBase[] m_game_data_table = new GDSBase[(int)DataType.Num];

	/// <summary>
	/// True while the LoadRequest coroutine is draining m_load_request_queue. LoadAsyncGameData
	/// reads it so that only one such coroutine runs at a time.
	/// </summary>
	bool m_is_loading;
	/// <summary>
	/// Built and keyed once in CreateInstance. OnDecrypt uses it for every decrypt callback.
	/// </summary>
	Cryptor m_cryptor;

	/// <summary>
	/// Points at the same GDSText object that CreateInstance stores in the SystemText slot.
	/// SearchSystemTextString reads through this field instead of the table.
	/// </summary>
	public static GDSText m_SystemText;

	// インスタンス作成
	public GameDataManager()
	{
		// Only the first GameDataManager becomes the shared instance and builds the table. A later
		// one while the instance exists keeps an empty table and no cryptor. Calling Start on it
		// still loads into the shared instance, because the helpers it calls are static.
		if (sm_inctance == null) {
			// Must be assigned before CreateInstance runs, because SetGameData and the accessors
			// read and write the table through sm_inctance.
			sm_inctance = this;
			this.CreateInstance();
		}
	}

	// インスタンス作成
	void CreateInstance()
	{
		// The UTF-8 bytes of the two literals are passed to SelfSetup in this order, first salt
		// then slat. OnDecrypt can only work after this setup.
		byte[] salt = Encoding.UTF8.GetBytes(
			"CRYPT_KEY_PLACEHOLDER__32_BYTES_"
		);
		byte[] slat = Encoding.UTF8.GetBytes(
			"CRYPT_SALT_PLACEHOLDER_32_BYTES_"
		);
		m_cryptor = new Cryptor();
		m_cryptor.SelfSetup(salt, slat);

		// MapPoint gets its object here, but LoadGameDataStatic does not load it. Its path uses
		// the <FIELD> token, so it has to be loaded later with a MakePathExt carrying a field_id.
		SetGameData(DataType.MapPoint, new GDSMapPoint());

		//============================================================
		//------------------------------------------------------------
		//	起動時にロードするゲームデータ
		//------------------------------------------------------------
		//============================================================
		m_SystemText = new GDSText();
		// The same object is kept in m_SystemText and in the SystemText slot. Replacing the slot
		// later with SetGameData would leave m_SystemText on the old object.
		SetGameData(DataType.SystemText, m_SystemText);
		SetGameData(DataType.CharaParts, new GDSCharaPartsList());
		SetGameData(DataType.BattleCommand, new GDSBtlCmd());
		SetGameData(DataType.BattleItemPriority, new GDSBtlItemPriority());
		SetGameData(DataType.BattleStEffect, new GDSBtlStEff());
		SetGameData(DataType.BattleDamageParam, new GDSBtlDamageParam());
		SetGameData(DataType.BattleSkillEff, new GDSBtlSkillEff());
		SetGameData(DataType.BattleComboCmd, new GDSBtlComboCmd());
		SetGameData(DataType.StEffectData, new GDSStEffData());
		SetGameData(DataType.CharaBattleCommand, new GDSCharaBtlCmd());
		SetGameData(DataType.EffectBattleCommand, new GDSEffectBtlCmd());
		// Several slots (BattleText, CharaText, ItemText, QuestText and others) each get their own
		// GDSText object. They share a class but never share data.
		SetGameData(DataType.BattleText, new GDSText());
		SetGameData(DataType.BattleAITable, new GDSBtlAITableData());
		SetGameData(DataType.MapData, new GDSMapData());
		SetGameData(DataType.EffectData, new GDSEffectData());
		SetGameData(DataType.EffectLocus, new GDSEffectLocus());
		SetGameData(DataType.CharaData, new GDSCharaData());
		SetGameData(DataType.CharaSE, new GDSCharaSE());
		SetGameData(DataType.EffectSE, new GDSEffectSE());
		SetGameData(DataType.MenuData, new GDSMenuData());
		SetGameData(DataType.MakeConfig, new GDSMakeConfig());
		SetGameData(DataType.StatusCardConfig, new GDSStatusCardConfig());
		SetGameData(DataType.Expression, new GDSExpression());
		SetGameData(DataType.RunCmd, new GDSRunCmd());
		SetGameData(DataType.FlagConfig, new GDSFlagConfig());
		SetGameData(DataType.MapConfig, new GDSMapConfig());
		SetGameData(DataType.DungeonCommon, new GDSDungeonCommon());
		SetGameData(DataType.FieldConfig, new GDSFieldConfig());
		SetGameData(DataType.AreaConfig, new GDSAreaConfig());
		SetGameData(DataType.TownConfig, new GDSTownConfig());
		SetGameData(DataType.DungeonConfig, new GDSDungeonConfig());
		SetGameData(DataType.CharaText, new GDSText());
		SetGameData(DataType.CharaConfig, new GDSCharaConfig());
		SetGameData(DataType.CharaParam, new GDSCharaParam());
		SetGameData(DataType.ItemText, new GDSText());
		SetGameData(DataType.ItemConfig, new GDSItemConfig());
		SetGameData(DataType.RideConfig, new GDSRideConfig());
		SetGameData(DataType.EncountConfig, new GDSEncountConfig());
		SetGameData(DataType.QuestText, new GDSText());
		SetGameData(DataType.QuestConfig, new GDSQuestConfig());
		SetGameData(DataType.QuestTalk, new GDSQuestTalk());
		SetGameData(DataType.QuestQuickInfo, new GDSQuestQuickInfo());
		SetGameData(DataType.RandomQuestConfig, new GDSRandomQuestConfig());
		SetGameData(DataType.NPCConfig, new GDSNPCConfig());
		SetGameData(DataType.NPCTalk, new GDSNPCTalk());
		SetGameData(DataType.TalkText, new GDSTalkText());
		SetGameData(DataType.InsertText, new GDSText());
		SetGameData(DataType.InsertTalk, new GDSInsertTalk());
		SetGameData(DataType.CharaMake, new GDSCharaMake());
		SetGameData(DataType.ShopConfig, new GDSShopConfig());
		SetGameData(DataType.ShopSpotConfig, new GDSShopSpotConfig());
		SetGameData(DataType.MemoryDomeText, new GDSText());
		SetGameData(DataType.GuildConfig, new GDSGuildConfig());
		SetGameData(DataType.PrincessConfig, new GDSPrincessConfig());
		SetGameData(DataType.PrincessText, new GDSText());
		SetGameData(DataType.PrincessNPCTalk, new GDSNPCTalk());
		SetGameData(DataType.PrincessTalkText, new GDSTalkText());
		SetGameData(DataType.TurtleRace, new GDSTurtleRace());
		SetGameData(DataType.NGWord, new GDSNGWordConfig());
		SetGameData(DataType.MenuSettingText, new GDSText());
		SetGameData(DataType.LetterConfig, new GDSLetterConfig());
		SetGameData(DataType.LetterText, new GDSText());
		SetGameData(DataType.HousingText, new GDSText());
		SetGameData(DataType.HousingConfig, new GDSHousingConfig());
		SetGameData(DataType.OutSideParam, new GDSOutSideParam());
		SetGameData(DataType.BarCharaMotConfig, new GDSBarCharaMotConfig());
		SetGameData(DataType.EventRecollection, new GDSRecollection());
		SetGameData(DataType.DataVersion, new GDSDataVersion());
		SetGameData(DataType.CampAction, new GDSCampAction());
		SetGameData(DataType.GrandBossConfig, new GDSGrandBossConfig());
		SetGameData(DataType.SoundData, new GDSSoundData());
		SetGameData(DataType.BookConfig, new GDSPictorialBookConfig());
		SetGameData(DataType.AchieveConfig, new GDSAchieveConfig());
		SetGameData(DataType.AchieveTitleConfig, new GDSAchieveTitleConfig());
		SetGameData(DataType.AchieveTitleText, new GDSText());
		SetGameData(DataType.TitleConfig, new GDSTitleConfig());
		SetGameData(DataType.BalloonConfig, new GDSBalloonConfig());
		SetGameData(DataType.BannerConfig, new GDSBannerConfig());
		SetGameData(DataType.ControlMessageCond, new GDSControlMessage());

		//	共通 積み替え
		{
			// Runs only after every SetGameData call above. SetupCommonReference reads the slots
			// through the accessors, so running it earlier would copy nulls into GameDataCommon.
			this.SetupCommonReference(true);
			this.SetupCommonData();
		}

		// 関数呼び出しクラスの実体を作成
		Expression.FuncInstance = new GDSExpressionFunc();
		RunCmd.RunCmdFunc = new GDSRunCmdFunc();
	}

	/// <summary>
	/// Copies the current objects of twenty slots into GameDataCommon static fields when _is_init
	/// is true, and sets those fields to null when it is false. GameDataCommon.TitleText is taken
	/// from the AchieveTitleText slot and SteffData from StEffectData. The fields hold the objects
	/// themselves, so a later SetGameData on one of these slots is not seen through GameDataCommon
	/// until this runs again with true.
	/// </summary>
	void SetupCommonReference(bool _is_init)
	{
		GameDataCommon.SystemText = GetCmnRef(SystemText, _is_init);
		GameDataCommon.CharaText = GetCmnRef(CharaText, _is_init);
		GameDataCommon.BattleText = GetCmnRef(BattleText, _is_init);
		GameDataCommon.Expression = GetCmnRef(Expression, _is_init);
		GameDataCommon.SoundData = GetCmnRef(SoundData, _is_init);
		GameDataCommon.CharaConfig = GetCmnRef(CharaConfig, _is_init);
		GameDataCommon.CharaBattleCommand = GetCmnRef(CharaBattleCommand, _is_init);
		GameDataCommon.EffectBattleCommand = GetCmnRef(EffectBattleCommand, _is_init);
		GameDataCommon.BattleStEffect = GetCmnRef(BattleStEffect, _is_init);
		GameDataCommon.OutSideParam = GetCmnRef(OutSideParam, _is_init);
		GameDataCommon.RideConfig = GetCmnRef(RideConfig, _is_init);
		GameDataCommon.MapData = GetCmnRef(MapData, _is_init);
		GameDataCommon.PrincessText = GetCmnRef(PrincessText, _is_init);
		GameDataCommon.TitleText = GetCmnRef(TitleText, _is_init);
		GameDataCommon.AchieveConfig = GetCmnRef(AchieveConfig, _is_init);
		GameDataCommon.ItemText = GetCmnRef(ItemText, _is_init);
		GameDataCommon.AchieveTitleConfig = GetCmnRef(AchieveTitleConfig, _is_init);
		GameDataCommon.BannerConfig = GetCmnRef(BannerConfig, _is_init);
		GameDataCommon.SteffData = GetCmnRef(StEffectData, _is_init);
		GameDataCommon.DungeonConfig = GetCmnRef(DungeonConfig, _is_init);
	}

	/// <summary>
	/// Copies two count constants from the data classes into GameDataCommon. It runs once during
	/// creation, and DeleteInstance does not reset these values.
	/// </summary>
	void SetupCommonData()
	{
		GameDataCommon.BTL_ATTACK_STATUS_NUM = GDSCharaParam.BTL_ATTACK_STATUS_NUM;
		GameDataCommon.DROP_ITEM_TOTAL_NUM = GDSEncountConfig.DROP_ITEM_TOTAL_NUM;
	}

	/// <summary>
	/// Returns _val when _is_init is true and null otherwise. The caller has already evaluated
	/// _val, so every accessor in SetupCommonReference is read even when clearing.
	/// </summary>
	Type GetCmnRef<Type>(Type _val, bool _is_init) where Type : GDSBase
	{
		return _is_init ? _val : null;
	}

	/// <summary>
	/// Null before the first constructor call and again after DeleteInstance. The next
	/// GameDataManager constructed after that becomes the instance and rebuilds every slot from
	/// scratch.
	/// </summary>
	public static GameDataManager Instance { get { return sm_inctance; } }

	/// <summary>
	/// Does nothing when there is no instance. It does not clear the slot objects, m_SystemText or
	/// the decrypt callback registered by ActivateCrypt.
	/// </summary>
	public static void DeleteInstance()
	{
		if (sm_inctance != null) {
			// Must come before sm_inctance is set to null. SetupCommonReference(false) still
			// evaluates the accessors, which index the table through sm_inctance and would throw
			// once it is null.
			sm_inctance.SetupCommonReference(false);
			sm_inctance = null;
		}
	}

	/// <summary>
	/// Each accessor looks up its slot on every call without caching. It returns null if the slot
	/// is empty or holds another class, and throws if no instance exists. A few property names
	/// differ from their slot: BattleAITableData reads BattleAITable, RecollectionConfig reads
	/// EventRecollection, CampActionConfig reads CampAction, and TitleText reads AchieveTitleText.
	/// </summary>
	public static GDSMapPoint MapPoint { get { return GetGameData<GDSMapPoint>(DataType.MapPoint); } }
	public static GDSText SystemText { get { return GetGameData<GDSText>(DataType.SystemText); } }
	public static GDSCharaPartsList CharaParts { get { return GetGameData<GDSCharaPartsList>(DataType.CharaParts); } }
	public static GDSBtlCmd BattleCommand { get { return GetGameData<GDSBtlCmd>(DataType.BattleCommand); } }
	public static GDSBtlItemPriority BattleItemPriority { get { return GetGameData<GDSBtlItemPriority>(DataType.BattleItemPriority); } }
	public static GDSBtlDamageParam BattleDamageParam { get { return GetGameData<GDSBtlDamageParam>(DataType.BattleDamageParam); } }
	public static GDSBtlStEff BattleStEffect { get { return GetGameData<GDSBtlStEff>(DataType.BattleStEffect); } }
	public static GDSBtlComboCmd BattleComboCmd { get { return GetGameData<GDSBtlComboCmd>(DataType.BattleComboCmd); } }
	public static GDSStEffData StEffectData { get { return GetGameData<GDSStEffData>(DataType.StEffectData); } }
	public static GDSCharaBtlCmd CharaBattleCommand { get { return GetGameData<GDSCharaBtlCmd>(DataType.CharaBattleCommand); } }
	public static GDSEffectBtlCmd EffectBattleCommand { get { return GetGameData<GDSEffectBtlCmd>(DataType.EffectBattleCommand); } }
	public static GDSText BattleText { get { return GetGameData<GDSText>(DataType.BattleText); } }
	public static GDSBtlSkillEff BattleSkillEff { get { return GetGameData<GDSBtlSkillEff>(DataType.BattleSkillEff); } }
	public static GDSBtlAITableData BattleAITableData { get { return GetGameData<GDSBtlAITableData>(DataType.BattleAITable); } }
	public static GDSMapData MapData { get { return GetGameData<GDSMapData>(DataType.MapData); } }
	public static GDSEffectData EffectData { get { return GetGameData<GDSEffectData>(DataType.EffectData); } }
	public static GDSEffectLocus EffectLocus { get { return GetGameData<GDSEffectLocus>(DataType.EffectLocus); } }
	public static GDSCharaData CharaData { get { return GetGameData<GDSCharaData>(DataType.CharaData); } }
	public static GDSMenuData MenuData { get { return GetGameData<GDSMenuData>(DataType.MenuData); } }
	public static GDSMakeConfig MakeConfig { get { return GetGameData<GDSMakeConfig>(DataType.MakeConfig); } }
	public static GDSStatusCardConfig StatusCardConfig { get { return GetGameData<GDSStatusCardConfig>(DataType.StatusCardConfig); } }
	public static GDSExpression Expression { get { return GetGameData<GDSExpression>(DataType.Expression); } }
	public static GDSRunCmd RunCmd { get { return GetGameData<GDSRunCmd>(DataType.RunCmd); } }
	public static GDSFlagConfig FlagConfig { get { return GetGameData<GDSFlagConfig>(DataType.FlagConfig); } }
	public static GDSMapConfig MapConfig { get { return GetGameData<GDSMapConfig>(DataType.MapConfig); } }
	public static GDSDungeonCommon DungeonCommon { get { return GetGameData<GDSDungeonCommon>(DataType.DungeonCommon); } }
	public static GDSFieldConfig FieldConfig { get { return GetGameData<GDSFieldConfig>(DataType.FieldConfig); } }
	public static GDSAreaConfig AreaConfig { get { return GetGameData<GDSAreaConfig>(DataType.AreaConfig); } }
	public static GDSTownConfig TownConfig { get { return GetGameData<GDSTownConfig>(DataType.TownConfig); } }
	public static GDSDungeonConfig DungeonConfig { get { return GetGameData<GDSDungeonConfig>(DataType.DungeonConfig); } }
	public static GDSText CharaText { get { return GetGameData<GDSText>(DataType.CharaText); } }
	public static GDSCharaConfig CharaConfig { get { return GetGameData<GDSCharaConfig>(DataType.CharaConfig); } }
	public static GDSCharaParam CharaParam { get { return GetGameData<GDSCharaParam>(DataType.CharaParam); } }
	public static GDSText ItemText { get { return GetGameData<GDSText>(DataType.ItemText); } }
	public static GDSItemConfig ItemConfig { get { return GetGameData<GDSItemConfig>(DataType.ItemConfig); } }
	public static GDSRideConfig RideConfig { get { return GetGameData<GDSRideConfig>(DataType.RideConfig); } }
	public static GDSEncountConfig EncountConfig { get { return GetGameData<GDSEncountConfig>(DataType.EncountConfig); } }
	public static GDSText QuestText { get { return GetGameData<GDSText>(DataType.QuestText); } }
	public static GDSQuestConfig QuestConfig { get { return GetGameData<GDSQuestConfig>(DataType.QuestConfig); } }
	public static GDSQuestTalk QuestTalk { get { return GetGameData<GDSQuestTalk>(DataType.QuestTalk); } }
	public static GDSQuestQuickInfo QuestQuickInfo { get { return GetGameData<GDSQuestQuickInfo>(DataType.QuestQuickInfo); } }
	public static GDSRandomQuestConfig RandomQuestConfig { get { return GetGameData<GDSRandomQuestConfig>(DataType.RandomQuestConfig); } }
	public static GDSNPCConfig NPCConfig { get { return GetGameData<GDSNPCConfig>(DataType.NPCConfig); } }
	public static GDSNPCTalk NPCTalk { get { return GetGameData<GDSNPCTalk>(DataType.NPCTalk); } }
	public static GDSTalkText TalkText { get { return GetGameData<GDSTalkText>(DataType.TalkText); } }
	public static GDSText InsertText { get { return GetGameData<GDSText>(DataType.InsertText); } }
	public static GDSInsertTalk InsertTalk { get { return GetGameData<GDSInsertTalk>(DataType.InsertTalk); } }
	public static GDSCharaMake CharaMake { get { return GetGameData<GDSCharaMake>(DataType.CharaMake); } }
	public static GDSCharaSE CharaSE { get { return GetGameData<GDSCharaSE>(DataType.CharaSE); } }
	public static GDSEffectSE EffectSE { get { return GetGameData<GDSEffectSE>(DataType.EffectSE); } }
	public static GDSShopConfig ShopConfig { get { return GetGameData<GDSShopConfig>(DataType.ShopConfig); } }
	public static GDSShopSpotConfig ShopSpotConfig { get { return GetGameData<GDSShopSpotConfig>(DataType.ShopSpotConfig); } }
	public static GDSText MemoryDomeText { get { return GetGameData<GDSText>(DataType.MemoryDomeText); } }
	public static GDSGuildConfig GuildConfig { get { return GetGameData<GDSGuildConfig>(DataType.GuildConfig); } }
	public static GDSPrincessConfig PrincessConfig { get { return GetGameData<GDSPrincessConfig>(DataType.PrincessConfig); } }
	public static GDSText PrincessText { get { return GetGameData<GDSText>(DataType.PrincessText); } }
	public static GDSNPCTalk PrincessNPCTalk { get { return GetGameData<GDSNPCTalk>(DataType.PrincessNPCTalk); } }
	public static GDSTalkText PrincessTalkText { get { return GetGameData<GDSTalkText>(DataType.PrincessTalkText); } }
	public static GDSTurtleRace TurtleRace { get { return GetGameData<GDSTurtleRace>(DataType.TurtleRace); } }
	public static GDSText MenuSettingText { get { return GetGameData<GDSText>(DataType.MenuSettingText); } }
	public static GDSNGWordConfig NGWord { get { return GetGameData<GDSNGWordConfig>(DataType.NGWord); } }
	public static GDSLetterConfig LetterConfig { get { return GetGameData<GDSLetterConfig>(DataType.LetterConfig); } }
	public static GDSText LetterText { get { return GetGameData<GDSText>(DataType.LetterText); } }
	public static GDSText HousingText { get { return GetGameData<GDSText>(DataType.HousingText); } }
	public static GDSHousingConfig HousingConfig { get { return GetGameData<GDSHousingConfig>(DataType.HousingConfig); } }
	public static GDSOutSideParam OutSideParam { get { return GetGameData<GDSOutSideParam>(DataType.OutSideParam); } }
	public static GDSBarCharaMotConfig BarCharaMotConfig { get { return GetGameData<GDSBarCharaMotConfig>(DataType.BarCharaMotConfig); } }
	public static GDSRecollection RecollectionConfig { get { return GetGameData<GDSRecollection>(DataType.EventRecollection); } }
	public static GDSCampAction CampActionConfig { get { return GetGameData<GDSCampAction>(DataType.CampAction); } }
	public static GDSDataVersion DataVersion { get { return GetGameData<GDSDataVersion>(DataType.DataVersion); } }
	public static GDSGrandBossConfig GrandBossConfig { get { return GetGameData<GDSGrandBossConfig>(DataType.GrandBossConfig); } }
	public static GDSSoundData SoundData { get { return GetGameData<GDSSoundData>(DataType.SoundData); } }
	public static GDSPictorialBookConfig BookConfig { get { return GetGameData<GDSPictorialBookConfig>(DataType.BookConfig); } }
	public static GDSAchieveConfig AchieveConfig { get { return GetGameData<GDSAchieveConfig>(DataType.AchieveConfig); } }
	public static GDSAchieveTitleConfig AchieveTitleConfig { get { return GetGameData<GDSAchieveTitleConfig>(DataType.AchieveTitleConfig); } }
	public static GDSTitleConfig TitleConfig { get { return GetGameData<GDSTitleConfig>(DataType.TitleConfig); } }
	/// <summary>
	/// TitleText is the AchieveTitleText slot, not the TitleConfig slot on the line above.
	/// </summary>
	public static GDSText TitleText { get { return GetGameData<GDSText>(DataType.AchieveTitleText); } }
	public static GDSBalloonConfig BalloonConfig { get { return GetGameData<GDSBalloonConfig>(DataType.BalloonConfig); } }
	public static GDSBannerConfig BannerConfig { get { return GetGameData<GDSBannerConfig>(DataType.BannerConfig); } }
	public static GDSControlMessage ControlMessageCond { get { return GetGameData<GDSControlMessage>(DataType.ControlMessageCond); } }


	// ゲームデータの取得：Type型
	public static Type GetGameData<Type>(DataType _type)
		where Type : GDSBase
	{
		// The cast with as gives null instead of throwing when the stored object is not of the
		// requested class. Passing DataType.Num indexes one past the end of the array and throws.
		return sm_inctance.m_game_data_table[(int)_type] as Type;
	}

	// ゲームデータの設定：Type型
	public static void SetGameData(DataType _type, GDSBase _game_data)
	{
		// Overwrites the slot and nothing else. GameDataCommon references and requests already
		// queued by LoadAsyncGameData keep pointing at the object that was there before.
		sm_inctance.m_game_data_table[(int)_type] = _game_data;
	}

	// 復号化コールバック
	public static byte[] OnDecrypt(byte[] _bytes)
	{
		// Passes every buffer to the cryptor set up in CreateInstance. It uses the shared
		// instance, so it throws if called after DeleteInstance while still registered.
		return sm_inctance.m_cryptor.SelfDecrypt_High(_bytes);
	}

	// 復号化を有効にする
	public static void ActivateCrypt()
	{
		// Registers OnDecrypt with ScriptInterpreter. DeactivateCrypt removes it through
		// ClearCallbackOnDecrypt.
		ScriptInterpreter.RegisterCallbackOnDecrypt(OnDecrypt);
	}

	// 復号化を無効にする
	public static void DeactivateCrypt()
	{
		ScriptInterpreter.ClearCallbackOnDecrypt();
	}



	// 起動
	public void Start()
	{
		// Registers the decrypt callback before any data is loaded, then loads the fixed startup
		// set synchronously.
		ActivateCrypt();

		this.LoadGameDataStatic();
	}


	// 静的ゲームデータの読み込み
	void LoadGameDataStatic()
	{
		// A default MakePathExt supplies language "ja" and zeros for every id. Every path loaded
		// here carries at most the <LG> token. For example, SystemText resolves to
		// Text/System/system_text_ja.cfg.bytes.
		MakePathExt ext = new MakePathExt();
		// Each call goes through the path-based LoadGameData. If
		// SetEnableRegistLoadRequestList(true) is in effect, these loads are only queued for
		// LoadGameDataFromList instead of being run now.
		LoadGameData(DataType.SystemText, ext);
		LoadGameData(DataType.CharaParts, ext);

		LoadGameData(DataType.BattleText, ext);
		LoadGameData(DataType.BattleStEffect, ext);
		LoadGameData(DataType.BattleComboCmd, ext);

		LoadGameData(DataType.StEffectData, ext);

		LoadGameData(DataType.CharaBattleCommand, ext);
		LoadGameData(DataType.EffectBattleCommand, ext);
		LoadGameData(DataType.BattleCommand, ext);
		LoadGameData(DataType.BattleItemPriority, ext);
		LoadGameData(DataType.BattleDamageParam, ext);
		LoadGameData(DataType.BattleSkillEff, ext);
		LoadGameData(DataType.BattleAITable, ext);
		LoadGameData(DataType.MapData, ext);
		LoadGameData(DataType.EffectData, ext);
		LoadGameData(DataType.EffectLocus, ext);
		LoadGameData(DataType.CharaData, ext);
		LoadGameData(DataType.CharaSE, ext);
		LoadGameData(DataType.EffectSE, ext);
		LoadGameData(DataType.MenuData, ext);
		LoadGameData(DataType.MakeConfig, ext);
		LoadGameData(DataType.StatusCardConfig, ext);
		LoadGameData(DataType.Expression, ext);
		LoadGameData(DataType.RunCmd, ext);
		LoadGameData(DataType.FlagConfig, ext);
		LoadGameData(DataType.MapConfig, ext);
		LoadGameData(DataType.DungeonCommon, ext);
		LoadGameData(DataType.CharaText, ext);
		LoadGameData(DataType.CharaConfig, ext);
		LoadGameData(DataType.CharaParam, ext);
		LoadGameData(DataType.ItemText, ext);
		LoadGameData(DataType.ItemConfig, ext);
		LoadGameData(DataType.RideConfig, ext);
		LoadGameData(DataType.EncountConfig, ext);
		LoadGameData(DataType.QuestText, ext);
		LoadGameData(DataType.QuestConfig, ext);
		LoadGameData(DataType.QuestTalk, ext);
		LoadGameData(DataType.RandomQuestConfig, ext);
		LoadGameData(DataType.InsertText, ext);
		LoadGameData(DataType.InsertTalk, ext);
		LoadGameData(DataType.CharaMake, ext);
		LoadGameData(DataType.GuildConfig, ext);
		LoadGameData(DataType.PrincessConfig, ext);
		LoadGameData(DataType.HousingText, ext);
		LoadGameData(DataType.HousingConfig, ext);
		LoadGameData(DataType.OutSideParam, ext);
		LoadGameData(DataType.EventRecollection, ext);
		LoadGameData(DataType.CampAction, ext);
		LoadGameData(DataType.LetterConfig, ext);
		LoadGameData(DataType.DataVersion, ext);
		LoadGameData(DataType.GrandBossConfig, ext);
		LoadGameData(DataType.SoundData, ext);
		LoadGameData(DataType.BookConfig, ext);
		LoadGameData(DataType.AchieveConfig, ext);
		LoadGameData(DataType.AchieveTitleConfig, ext);
		LoadGameData(DataType.AchieveTitleText, ext);
		LoadGameData(DataType.TitleConfig, ext);
		LoadGameData(DataType.BalloonConfig, ext);
		LoadGameData(DataType.ControlMessageCond, ext);
		LoadGameData(DataType.ShopSpotConfig, ext);
	}

	// ゲームデータのクリア
	public static void ClearGameData(DataType _data_type)
	{
		// Returns silently when there is no instance or the slot is empty.
		if (sm_inctance == null) {
			return;
		}

		GDSBase data = GetGameData<GDSBase>(_data_type);
		if (data == null) {
			return;
		}
		
		Log.PrintGameData("[GameData] clear => " + _data_type.ToString());
		// Clears the existing object in place. The slot, m_SystemText and GameDataCommon keep
		// referring to the same, now cleared, object.
		data.Clear();
	}

	// ゲームデータの読み込み
	public static void LoadGameData(DataType _data_type, string _file_path)
	{
		// Returns silently when no instance exists, so loads before construction are dropped
		// without a log.
		if (sm_inctance == null) {
			return;
		}

		// While deferral is switched on, the load is not done now. A closure capturing the type
		// and path is appended to m_listLoadRequest, and the list is created on first use.
		if (sm_inctance.m_registLoadRequestList) {
			if (sm_inctance.m_listLoadRequest == null) {
				sm_inctance.m_listLoadRequest = new List<Action>();
			}
			// The closure calls this same method again. When it later runs, deferral has to be off
			// by then, or it would append to the list that LoadGameDataFromList is enumerating.
			sm_inctance.m_listLoadRequest.Add(() => {
				LoadGameData(_data_type, _file_path);
			});
			return;
		}
		
		// An empty slot ends the call here before any file is read.
		GDSBase data = GetGameData<GDSBase>(_data_type);
		if (data == null) {
			return;
		}

		// Reads the file synchronously. A null result leaves the object's current contents
		// unchanged and logs nothing, unlike the async path.
		byte[] bytes = AssetLoader.LoadBytes(_file_path);
		if (bytes != null) {
			data.Build(bytes);
		}
	}

	/// <summary>
	/// Values that GetFilePath puts into path tokens: language for &lt;LG&gt;, field_id for
	/// &lt;FIELD&gt;, map_id for &lt;MAPID&gt;, field_file for &lt;FIELD_FILE&gt;, quest_ctgy for
	/// &lt;QUEST_CTGY&gt;, quest_id for &lt;QUEST&gt; and shop_id for &lt;SHOP&gt;. mode chooses
	/// among the talk file paths. Numeric fields default to 0 and field_file to null.
	/// </summary>
	public class MakePathExt {
		public string language = "ja";
		public uint mode;
		public uint field_id;
		public uint map_id;
		public string field_file;
		public uint quest_ctgy;
		public uint quest_id;
		public uint shop_id;
	}

	/// <summary>
	/// Coroutine that replays the deferred loads in the order they were recorded, then empties the
	/// list. It needs an instance, and deferral must already be off so each replayed LoadGameData
	/// reads its file instead of queueing again.
	/// </summary>
	public static IEnumerator LoadGameDataFromList()
	{
		if (sm_inctance.m_listLoadRequest != null) {
			foreach (var action in sm_inctance.m_listLoadRequest) {
				if (action != null) {
					action();

					// Yields one frame at a time until AssetLoader reports no load in progress,
					// before moving to the next deferred request.
					while (AssetLoader.IsNowLoading()) {
						yield return null;
					}
				}
			}
			// The list is emptied only after every action has run. If the coroutine is stopped
			// partway, the next run repeats the actions that already ran.
			sm_inctance.m_listLoadRequest.Clear();
		}
	}

	/// <summary>
	/// Resolves the path first. With a null _ext, any token such as &lt;LG&gt; stays literally in
	/// the path passed on.
	/// </summary>
	public static void LoadGameData(DataType _data_type, MakePathExt _ext = null)
	{
		LoadGameData(_data_type, GetFilePath(_data_type, _ext));
	}

	// 非同期ゲームデータの読み込み
	public static void LoadAsyncGameData(DataType _data_type, string _file_path)
	{
		// Unlike the path-based LoadGameData, this ignores the deferral flag and always queues the
		// request.
		if (sm_inctance == null) {
			return;
		}
		
		GDSBase data = GetGameData<GDSBase>(_data_type);
		if (data == null) {
			return;
		}

		// The request stores the slot's object as it is now, not the DataType. A later SetGameData
		// on that slot therefore does not redirect this load.
		LoadRequestInfo request = new LoadRequestInfo();
		request.m_file_path = _file_path;
		request.m_game_data = data;

		sm_inctance.m_load_request_queue.Enqueue(request);

		// Starts the LoadRequest coroutine only if none is running. Requests queued while it runs
		// are picked up because its loop re-checks the queue count on each pass. The coroutine is
		// hosted on GameManager.Instance.
		if (!sm_inctance.m_is_loading) {
			sm_inctance.m_is_loading = true;
			GameManager.Instance.StartCoroutine(sm_inctance.LoadRequest());
		}
	}

	/// <summary>
	/// One queued asynchronous load: the path to read and the object to build from it.
	/// </summary>
	class LoadRequestInfo
	{
		public string m_file_path = string.Empty;
		public GDSBase m_game_data;
	}

	/// <summary>
	/// First in, first out, so async loads are built in the order LoadAsyncGameData was called.
	/// </summary>
	Queue<LoadRequestInfo> m_load_request_queue = new Queue<LoadRequestInfo>();

	// ロード中か
	public static bool IsLoadingGameData
	{
		// Covers only the asynchronous queue. Synchronous loads and requests waiting in
		// m_listLoadRequest do not affect it.
		get { return sm_inctance.m_is_loading; }
	}

	// リストリクエスト登録
	public bool			m_registLoadRequestList;
	/// <summary>
	/// Null until the first deferred LoadGameData call creates it, so LoadGameDataFromList checks
	/// for null first.
	/// </summary>
	public List<Action>	m_listLoadRequest;

	// リストリクエスト登録切り替え
	public static void SetEnableRegistLoadRequestList(bool _flag)
	{
		// Switches the path-based LoadGameData between loading immediately and recording the
		// request. Switch it off before starting LoadGameDataFromList.
		sm_inctance.m_registLoadRequestList = _flag;
	}

	/// <summary>
	/// Same token handling as the synchronous overload: with a null _ext, the path keeps its
	/// tokens.
	/// </summary>
	public static void LoadAsyncGameData(DataType _data_type, MakePathExt _ext = null)
	{
		LoadAsyncGameData(_data_type, GetFilePath(_data_type, _ext));
	}

	// ロード
	IEnumerator LoadRequest()
	{
		// Drains the queue one request at a time. Each file finishes building before the next
		// request starts.
		while (m_load_request_queue.Count > 0) {
			LoadRequestInfo info = m_load_request_queue.Dequeue();

			// アセット存在チェック/読み込み
			int handle = AssetLoader.LoadRequest(info.m_file_path, null, 10);
			// Yields each frame until the loader handle reports completion, error or success.
			while (!AssetLoader.IsDone(handle)) {
				yield return null;
			}

			// アセット読み込みの結果
			if (!AssetLoader.IsError(handle)) {
				// アセット有り
				Log.PrintGameData("[GameData] build async => " + info.m_file_path);
				// On success the asset is read as a TextAsset and its bytes are passed to Build.
				TextAsset textAsset = AssetLoader.GetAsset<TextAsset>(handle);
				info.m_game_data.Build(textAsset.bytes);
			} else {
				// アセットが無い
				byte[] bytes = AssetLoader.LoadBytes(info.m_file_path);
				// On a loader error, it retries with a direct byte read of the same path. If that
				// also gives null, only a log line is written and the object keeps its contents.
				if (bytes != null) {
					// リソースフォルダから読み込み成功
					Log.PrintGameData("[GameData] build => " + info.m_file_path);
					info.m_game_data.Build(bytes);
				} else {
					// リソースフォルダから読み込めなかった
					Log.PrintGameData("[GameData] unknown asset => " + info.m_file_path);
				}
			}

			// アセットの読み込みに使用した分を解放する
			AssetLoader.Delete(handle);
		}
		
		// Cleared only once the queue is empty. The next LoadAsyncGameData call then starts a new
		// coroutine.
		m_is_loading = false;
	}

	/// <summary>
	/// Maps a data type to its relative file path, then fills tokens from _ext. A type with no case
	/// below returns string.Empty unchanged.
	/// </summary>
	public static string GetFilePath(GameDataManager.DataType _data_type, MakePathExt _ext = null)
	{
		string filePath = string.Empty;

		switch( _data_type ) {
			case GameDataManager.DataType.MapPoint: filePath = "Data/Map/<FIELD>/<FIELD>_point.cfg.bytes"; break;
			case GameDataManager.DataType.SystemText: filePath = "Text/System/system_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.CharaParts: filePath = "Data/Chara/chara_parts_list.bytes"; break;
			case GameDataManager.DataType.BattleCommand: filePath = "Data/Battle/btl_cmd_data.bytes"; break;
			case GameDataManager.DataType.BattleItemPriority: filePath = "Data/Battle/btl_item_priority.bytes"; break;
			case GameDataManager.DataType.BattleDamageParam: filePath = "Data/Battle/btl_damage_param.bytes"; break;
			case GameDataManager.DataType.BattleComboCmd: filePath = "Data/Battle/btl_combo_cmd.bytes"; break;
			case GameDataManager.DataType.BattleStEffect: filePath = "Data/Battle/btl_status_effect.bytes"; break;
			case GameDataManager.DataType.BattleSkillEff: filePath = "Data/Battle/btl_skill_effect.bytes"; break;
			case GameDataManager.DataType.StEffectData: filePath = "Data/Battle/status_effect_data.bytes"; break;
			case GameDataManager.DataType.CharaBattleCommand: filePath = "Data/Chara/chara_btl_cmd.bytes"; break;
			case GameDataManager.DataType.EffectBattleCommand: filePath = "Data/Effect/effect_btl_cmd.cfg.bytes"; break;
			case GameDataManager.DataType.BattleText: filePath = "Text/Battle/battle_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.BattleAITable: filePath = "Data/Battle/btl_ai_table.bytes"; break;
			case GameDataManager.DataType.MapData: filePath = "Data/Map/map_data.cfg.bytes"; break;
			case GameDataManager.DataType.EffectData: filePath = "Data/Effect/effect_data.cfg.bytes"; break;
			case GameDataManager.DataType.EffectLocus: filePath = "Data/Effect/effect_locus.cfg.bytes"; break;
			case GameDataManager.DataType.CharaData: filePath = "Data/Chara/chara_data.bytes"; break;
			case GameDataManager.DataType.CharaSE: filePath = "Data/Sound/chara_se.cfg.bytes"; break;
			case GameDataManager.DataType.EffectSE: filePath = "Data/Sound/effect_se.cfg.bytes"; break;
			case GameDataManager.DataType.MenuData: filePath = "Data/Menu/menu_data.cfg.bytes"; break;
			case GameDataManager.DataType.MakeConfig: filePath = "Data/Make/make_config.cfg.bytes"; break;
			case GameDataManager.DataType.StatusCardConfig: filePath = "Data/System/status_card.cfg.bytes"; break;
			case GameDataManager.DataType.Expression: filePath = "Data/System/expression_func.cfg.bytes"; break;
			case GameDataManager.DataType.RunCmd: filePath = "Data/System/run_cmd.cfg.bytes"; break;
			case GameDataManager.DataType.FlagConfig: filePath = "Data/System/flag_config.cfg.bytes"; break;
			case GameDataManager.DataType.MapConfig: filePath = "Data/Map/map_config.cfg.bytes"; break;
			case GameDataManager.DataType.DungeonCommon: filePath = "Data/Map/dungeon_common.cfg.bytes"; break;
			case GameDataManager.DataType.FieldConfig: filePath = "Data/Map/<FIELD>/<FIELD>_field.cfg.bytes"; break;
			case GameDataManager.DataType.AreaConfig: filePath = "Data/Map/<FIELD>/<FIELD>_area.cfg.bytes"; break;
			case GameDataManager.DataType.TownConfig: filePath = "Data/Map/<FIELD>/<FIELD>_town.cfg.bytes"; break;
			case GameDataManager.DataType.DungeonConfig: filePath = "Data/Map/<FIELD>/<MAPID>_dungeon.cfg.bytes"; break;
			case GameDataManager.DataType.CharaText: filePath = "Text/Chara/chara_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.CharaConfig: filePath = "Data/Chara/chara_config.cfg.bytes"; break;
			case GameDataManager.DataType.CharaParam: filePath = "Data/Chara/chara_param.cfg.bytes"; break;
			case GameDataManager.DataType.ItemText: filePath = "Text/Item/item_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.ItemConfig: filePath = "Data/Item/item_config.cfg.bytes"; break;
			case GameDataManager.DataType.RideConfig: filePath = "Data/Item/ride_config.cfg.bytes"; break;
			case GameDataManager.DataType.EncountConfig: filePath = "Data/Battle/encount_config.cfg.bytes"; break;
			case GameDataManager.DataType.QuestText: filePath = "Text/Quest/quest_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.QuestConfig: filePath = "Data/Quest/quest_config.cfg.bytes"; break;
			case GameDataManager.DataType.QuestTalk: filePath = "Data/Quest/quest_talk.cfg.bytes"; break;
			case GameDataManager.DataType.RandomQuestConfig: filePath = "Data/Quest/random_quest_config.cfg.bytes"; break;
			case GameDataManager.DataType.NPCConfig: filePath = "Data/Map/<FIELD>/<MAPID>_npc_config.cfg.bytes"; break;
			// NPCTalk and PrincessNPCTalk share one mode mapping: 1 is the common talk file, 2 the
			// princess talk file, 3 the per-field npc_talk_text file, and any other mode or a null
			// _ext is the per-map npc_talk file.
			case GameDataManager.DataType.NPCTalk:
			case GameDataManager.DataType.PrincessNPCTalk:
				if (_ext != null && _ext.mode == 1U) {
					filePath = "Data/System/common_talk.cfg.bytes";
				} else {
					if (_ext != null && _ext.mode == 2U) {
						filePath = "Data/Chara/princess_talk.cfg.bytes";
					} else if (_ext != null && _ext.mode == 3U) {
						filePath = "Data/Map/<FIELD>/<FIELD>_npc_talk_text.cfg.bytes";
					} else {
						filePath = "Data/Map/<FIELD>/<MAPID>_npc_talk.cfg.bytes";
					}
				}
				break;
			// TalkText and PrincessTalkText use different mode numbers from the talk cases above.
			// 1 is per-map text, 2 common text, 3 princess text and 4 per-field text. Any other
			// mode or a null _ext gives the quest text path, which needs quest_ctgy and quest_id.
			case GameDataManager.DataType.TalkText:
			case GameDataManager.DataType.PrincessTalkText:
				if (_ext != null && _ext.mode == 1U) {
					filePath = "Text/Map/<FIELD>/<MAPID>_npc_talk_text_<LG>.cfg.bytes";
				} else {
					if (_ext != null && _ext.mode == 2U) {
						filePath = "Text/System/common_talk_text_<LG>.cfg.bytes";
					} else if (_ext != null && _ext.mode == 3U) {
						filePath = "Text/Chara/princess_talk_text_<LG>.cfg.bytes";
					} else if (_ext != null && _ext.mode == 4U) {
						filePath = "Text/Map/<FIELD>/<FIELD>_npc_talk_text_<LG>.cfg.bytes";
					} else {
						filePath = "Text/Quest/<QUEST_CTGY>/<QUEST>_quest_text_<LG>.cfg.bytes";
					}
				}
				break;
			case GameDataManager.DataType.InsertText: filePath = "Text/System/insert_talk_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.InsertTalk: filePath = "Data/System/insert_talk.cfg.bytes"; break;
			case GameDataManager.DataType.CharaMake: filePath = "Data/Chara/chara_make.cfg.bytes"; break;
			case GameDataManager.DataType.ShopConfig: filePath = "Data/Shop/<SHOP>_shop_config.cfg.bytes"; break;
			case GameDataManager.DataType.ShopSpotConfig: filePath = "Data/Shop/shop_spot_config.cfg.bytes"; break;
			case GameDataManager.DataType.MemoryDomeText: filePath = "Text/Menu/memory_dome_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.GuildConfig: filePath = "Data/Map/guild_config.cfg.bytes"; break;
			case GameDataManager.DataType.PrincessConfig: filePath = "Data/Chara/princess_config.cfg.bytes"; break;
			case GameDataManager.DataType.PrincessText: filePath = "Text/Menu/princess_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.TurtleRace: filePath = "Data/Spot/turtle_race.cfg.bytes"; break;
			case GameDataManager.DataType.NGWord: filePath = "Data/Menu/menu_ngword.cfg.bytes"; break;
			case GameDataManager.DataType.MenuSettingText: filePath = "Text/Menu/setting_menu_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.LetterConfig: filePath = "Data/Letter/letter_config.cfg.bytes"; break;
			case GameDataManager.DataType.LetterText: filePath = "Text/Menu/letter_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.HousingText: filePath = "Housing/housing_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.HousingConfig: filePath = "Housing/housing_config.cfg.bytes"; break;
			case GameDataManager.DataType.OutSideParam: filePath = "Data/System/out_side_param.cfg.bytes"; break;
			case GameDataManager.DataType.BarCharaMotConfig: filePath = "Data/Spot/bar_chara_mot.cfg.bytes"; break;
			case GameDataManager.DataType.EventRecollection: filePath = "Data/Event/event_recollection.cfg.bytes"; break;
			case GameDataManager.DataType.CampAction: filePath = "Data/Chara/camp_action.cfg.bytes"; break;
			case GameDataManager.DataType.DataVersion: filePath = "Data/System/data_version.cfg.bytes"; break;
			case GameDataManager.DataType.GrandBossConfig: filePath = "Data/Battle/grand_boss_drop_item.cfg.bytes"; break;
			case GameDataManager.DataType.SoundData: filePath = "Data/Sound/sound_data.cfg.bytes"; break;
			case GameDataManager.DataType.BookConfig: filePath = "Data/Book/book_config.cfg.bytes"; break;
			case GameDataManager.DataType.AchieveConfig: filePath = "Data/Achievement/achievement.cfg.bytes"; break;
			case GameDataManager.DataType.AchieveTitleConfig: filePath = "Data/Achievement/title.cfg.bytes"; break;
			case GameDataManager.DataType.AchieveTitleText: filePath = "Data/Achievement/title_text_<LG>.cfg.bytes"; break;
			case GameDataManager.DataType.TitleConfig: filePath = "Data/Chara/title_config.cfg.bytes"; break;
			case GameDataManager.DataType.BalloonConfig: filePath = "Data/Map/balloon_config.cfg.bytes"; break;
			case GameDataManager.DataType.BannerConfig: filePath = "Data/System/banner_config.cfg.bytes"; break;
			case GameDataManager.DataType.ControlMessageCond: filePath = "Data/Menu/control_message_cond.cfg.bytes"; break;
			
			default: break;
		}

		// Tokens are replaced only when _ext is given and the path holds a "<". All tokens are
		// tried in turn, and those not in the path are left alone.
		if (_ext != null && filePath.Contains("<")) {
			filePath = filePath.Replace("<LG>", _ext.language);
			// Ids are zero-padded to a minimum width and never cut. field_id 3 gives "03",
			// field_id 123 gives "123", and map_id 120 gives "00000120". For example,
			// DungeonConfig with field_id 3 and map_id 120 becomes
			// Data/Map/03/00000120_dungeon.cfg.bytes.
			filePath = filePath.Replace("<FIELD>", _ext.field_id.ToString("00"));
			filePath = filePath.Replace("<MAPID>", _ext.map_id.ToString("00000000"));
			filePath = filePath.Replace("<FIELD_FILE>", _ext.field_file);
			filePath = filePath.Replace("<QUEST_CTGY>", _ext.quest_ctgy.ToString("00"));
			// Quest and shop ids are padded to nine digits, so quest_id 5 gives "000000005".
			filePath = filePath.Replace("<QUEST>", _ext.quest_id.ToString("000000000"));
			filePath = filePath.Replace("<SHOP>", _ext.shop_id.ToString("000000000"));
		}

		return filePath;
	}
	void __dummy_code()
	{
		System.Collections.Generic.Dictionary<uint, GDDInventoryCollection<GDDInventoryStatus.NormalData>.ItemCompile> aighii1 = new System.Collections.Generic.Dictionary<uint, GDDInventoryCollection<GDDInventoryStatus.NormalData>.ItemCompile>();
		System.Collections.Generic.Dictionary<uint, GDDInventoryCollection<GDDInventoryStatus.EquipData>.ItemCompile> aighii2 = new System.Collections.Generic.Dictionary<uint, GDDInventoryCollection<GDDInventoryStatus.EquipData>.ItemCompile>();
		GDDInventoryCollection<GDDInventoryStatus.NormalData> tmp_normal_item = new GDDInventoryCollection<GDDInventoryStatus.NormalData>();
		GDDInventoryCollection<GDDInventoryStatus.EquipData> tmp_equip_item = new GDDInventoryCollection<GDDInventoryStatus.EquipData>();
	}

	/// <summary>
	/// Reads through the static m_SystemText rather than the table. It works once CreateInstance
	/// has set that field and throws a null reference before that.
	/// </summary>
	public static string SearchSystemTextString(string _id, int _sub_id)
	{
		return GameDataManager.m_SystemText.SearchTextString( _id, _sub_id);
	}
	/// <summary>
	/// Same lookup with a sub id of 0.
	/// </summary>
	public static string SearchSystemTextString(string _id )
	{
		return GameDataManager.m_SystemText.SearchTextString(_id,0);
	}
}
