/*
 * Holds debug switches as public static fields that any code can read and write directly, grouped
 * by area such as network, battle, map, events, inventory, character editing, puzzle and quests. A
 * few properties keep no value of their own and act at once on live objects instead:
 * DebugParamPlugins, the first enabled LightData in the scene, Unity's QualitySettings, the
 * current event object, or the main characters. Values are shared by every caller and last until
 * reassigned.
 */
using System;
using UnityEngine;

/// @brief デバッグパラメータコントローラ
public class DebugParam
{
	/// <summary>
	/// Plain fields like this one have no logic attached here, so their effect depends entirely on
	/// the code that reads them.
	/// </summary>
	public static int BattleHitRateValue = 225; //! 命中率
	public static int BattleLoopMapChoice = 0; //! 戦闘ループマップ
	public static int DropDiceSpot = 0; // ドロップ数
	public static int MapLuckeyMeterAddRate = 1; //! ラッキーメーターの歩数倍率
	public static int RouletteMenuHitNumber = -1; //! ルーレットの当たり番号 (-1: 指定なし)

	//-------------------------------------------------
	//! キャラクタ再配置
	public static int CurrentEditCharaIndex = 0;	// 配置エディット編集対象キャラクター

	// ------------------------- network -------------------------

	//! network Zipインストールモード
	public static bool NetworkZipInstallMode = true;

	//! network進捗モード
	public static bool NetworkProgressMode = false;

	//! network強制エラーモード
	public static int NetworkForceErrorMode = 0;
	
	//! network強制リクエスト失敗モード
	public static bool NetworkResponceFailure = false;
	
	//! アセットの差分を見ないで全ロード
	public static bool ForceDownloadSubAsset = false;
	
	//! 全セーブデータ取得失敗
	public static bool NetworkGetAllSaveDataFailure = false;
	
	//! network強制タイムアウトモード
	public static bool NetworkTimeoutForce = false;
	
	//! マップで色情報付きの独自テクスチャを使用する
	public static bool MapUseColorTexture = true;
	
	//! 大型モンスター巣発生場所強制指定
	public static int LotMonsterNestForceArea = -1;
	
	//! アセットアップデート強制
	public static bool NetworkAssetUpdateForce = false;
	
	// スキップボタン有効
	public static bool EnableSkipFlag = true;
	
	//-------------------------------------------------
	//! レンダリングテクスチャ
	public static int  FixResolution  = 0;        //! 解像度を固定するか否か
	/// <summary>
	/// Backing field of the FixResolutionType property; since it is public, writing it directly has
	/// the same effect, with no range check either way.
	/// </summary>
	public static int  _FixResolutionType = 0;    //! 解像度固定タイプ
	
	//! ダンジョン：ディザの等間隔変更
  	public static bool DungeonEnableMoveFade = false;

	//-------------------------------------------------
	//! ゲームパラメータ
	public static int ForceGenericPhaseKey = 0;		// フェーズキー変更
	public static int ForceGenericPhaseNo  = 0;		// フェーズ番号

	//-------------------------------------------------
	//! イベント強制

	//! トライアルイベント
	public static bool IsTrial = false;

	//! プロローグイベント
	public static bool IsProloge = false;

	//! 特定のイベントを再生する
	public static string RunEventName = null;

	//! ジャンプフェスタ
	public static bool IsJumpFesta = false;

	//! イベント中に装備変更
	public static bool IsEquipChange = false;

	//! 拠点に初回訪問したか
	public static bool IsFirstVisitedCastle = false;

	//-------------------------------------------------
	//! マップ

	//! プレイヤー表示
	public static bool MapShowPlayer = true;

	//-------------------------------------------------
	//! アイテム獲得ビジュアル
	public static int ItemResultEffectNo = 0;	// 獲得演出番号
	//! webview表示フラグ
	public static bool IsEnableWebView = false;
	//! 新聞　リンク先設定情報
	public static int NewsPaperURLType = 0;
	//! デバッグURL使用フラグ
	public static bool IsUseDebugURL = false;
	
	//! ワールド交換を強制する
	public static bool IsForceWorldShuffle = false;
	
	//! 真のボスを強制する
	public static bool IsForceGrandBoss = false;
	
	//各エリアに乗り物を出現させる
	public static bool IsEnableAllRideObject = false;
	
	// 真のボスの討伐報酬にダミー表示する
	public static bool IsDummyGrandBossShow = true;

	/// スキル判定　全スキル装着状態判定を行いアチーブメントをクリアしたことにする
	public static bool ForceHaveAllSkillRune = false;

	// インベントリ強制操作のための変数群ここから

	// アイテム操作での所持数操作
	public static int InventoryWorkNum = 1;

	// アイテム種類
	public static int InventoryWorkUnit = 0;

	// 武器アイテム種類
	public static int InventoryWorkWeaponItemLv = 0;

	// 防具アイテム種類
	public static int InventoryWorkArmorItemLv = 0;

	// アイテムでの削除方法。 0 = 所持数面倒を見る。他の値は複数選択したUIのVALUEがそのままくる
	public static int InventoryDeleteType = 0;

	// アイテムでの追加方法。 0 = 所持数面倒を見る 1 = 入手種別にしたがう
	public static int InventoryAddType = 0;
	
	// オンラインアイテム　配布方法
	public static int InventoryOnlineAddType = 1;
	// インベントリ強制操作のための変数群ここまで

	// ======= EditChara管理変数ここから =============
	/// キャラクタのベースステータス開閉
	public static bool CharaBaseStatusOpen = false;
	
	/// キャラクタの装備補正ステータス開閉
	public static bool CharaEquipStatusOpen = false;

	/// キャラクタの最大値（トータル）ステータス開閉
	public static bool CharaTotalStatusOpen = false;

	/// キャラクタ動作ステータス開閉
	public static bool CharaActStatusOpen = false;

	/// キャラクタ装備スロット開閉
	public static bool CharaEquipSlotOpen = false;

	/// キャラクタスキルスロット開閉
	public static bool CharaSkillSlotOpen = false;

	/// キャラクタアビリティスロット開閉
	public static bool CharaAbilitySlotOpen = false;
	// ======== EditChara管理変数ここまで ==============

	//! 次回ワールド強制交換時間 ゲームに入ったから何分後にするか
	public static int WorldShuffleOccurMinitue = 0;

	//! プレイヤーキャラクタの配置
	public static int PlayerDummyNum = -1;

	//! ロードぼかし開始
	public static int EncountBlur = 10;

	//! ロードぼかし終了
	public static int EncountFade = 5;

	//! エンカウントパラメータ設定をオンにする
	public static bool EncountValueSet = false;

	//! 採取強制 / チェストON/OFF
	public static int PickingForce = 0;
	//! 採取種別
	public static int PickingSearchForce = 0;
	//! 採取抽選で優先するマップ
	public static int PickingMap = 0;
	//! 次の採取はポイントブレイク
	public static bool PickingForcePointBreak = false;
	//! 次の採取はポイントレベル
	public static int PickingForcePointLv = 0;

	//! パズルの編集モード
	public static bool PuzzleEditMode = false;
	//! スペシャル無し強制
	public static bool PuzzleNoSpecial = false;
	//! パズルの強制タイプ
	public static int PuzzleForceType = 0;
	//! 致命打強制
	public static bool PuzzleForceUltraGreatSuccess = false;
	//! 大成功強制
	public static bool PuzzleForceGreatSuccess = false;
	//! 成功強制
	public static bool PuzzleForceSuccess = false;
	//! 失敗強制
	public static bool PuzzleForceFail = false;

	//! モジャバー経験値UIの有無
	public static bool TownBarExpExist = false;
	//! モジャバーイベントNPCレベル
	public static int TownBarEventNPCLevel = 5;
	//! モジャバーイベントNPCネットデータ
	public static bool TownBarEventNPCNetData = true; 

	//! 拠点スポット全解放
	public static bool TownSpotUnlockAll = false;
	
	//! 街NPC背景
	public static int NPCBGType = 1;
	
	//! 街NPC　NPCのシャッフルを強制する
	public static bool NPCShuffleForceEnable = false;
	
	//! クエストをランダムのみにする
	public static bool IsOnlyRandomQuest = false;

	//! データを取得するオフラインスロット
	public static int DebugSaveDataNumber = -1; // ゲームのスロット / クリアデータ
	
	//! データを取得するオフラインスロット
	public static int DebugSaveDataNumberc = -1; // チャプタースロット
	
	//! エディタ上でセーブ可能にする。（やや危険）
	public static bool SaveOnEditor = false;

	//! 休憩時でセーブを有効にする
	public static bool EnableSaveOnSleep = false;

	//! チャプターセーブデータ。(チュートリアルが省略されない）
	public static bool IsChapterSaveData = false;

	//-------------------------------------------------
	//! モンスター関連

	//! 幸運モンスターモンスターの時間オフセット
	public static TimeSpan LuckyMonsterTimeOfs = new TimeSpan(0);

	//! 神獣エフェクト表示
	public static bool HideGodEffect = false;

	//! 神獣表示
	public static bool HideGod = false;
	
	// 課金履歴表示小窓表示
	public static bool PurchaseLogVisible = false;
	
	// 休憩時にオブジェクトを削除する
	public static bool EnableReleaseObjectOnSleep = true;

	// クエストフェーズを更新しない
	public static bool QuestDontUpdatePhase = false;

	// クエスト失敗イベントを発生させるか（イベントデータの存在は必要）
	public static bool QuestForceFailQuestUpdate = false;

	// フェーズが全て完了しているかのチェックを飛ばす
	public static bool QuestSkipCheckPhaseUpdate = false;

	//------------------------ other -------------------------
	//! 前に遊んでからの経過日数
	public static int PastDaysFromPrevPlay = 0;

	//! オフラインでも、フレンドもチラチラ表示させる
	public static bool OfflineFriend = true;

	//! プレイヤー、視線強制有効
	public static bool ForceEnableCharaSight = true;
	
	//! プレイヤー、視線有効
	public static bool EnableCharaLookAt = true;

	//! プレイヤー、視線有効（Onlineでも視線を動かす）
	public static bool EnableCharaSight = true;

	//! ドラッグオーバー時に、ドラッグ情報をリセットしない
	public static bool DisableDragOverReset = true;

	//! 拠点：チュートリアルメッセージ
	public static bool EnableTutorialMessage = true;

	//! セットボーナスエフェクトを有効にする
	public static bool EnableSetEffect = true;
	
	//! レアリティランク表示有効下限
	public static int RankForRareRankEffect = 0;
		
	//! 討伐難易度表示有効下限
	public static int RankForHuntRankEffect = 0;

	//! セットボーナスで装備更新時にポップアップを有効にする
	public static bool EnableEquipPopupWithSetEffect = true;
	
	//! フィールドでかめさんレース発生条件を無視する
	public static bool FourceFieldTurtleRace = false;
	
	// フィールドから街に移動でフェードアウトしない
	public static bool FadeFourceOff = false;
	
	// ワープする場所のデバッグを出現させる
	public static bool FourceFieldWarp = false;
	// ワープ領域に強制表示フラグをONにしている場合、ラインを出現させる
	public static bool EnableFieldWarpLine = false;
	
	// アチーブメントをすべてクリアしたとみなす
	public static bool AchieveAllComplete = false;

	// 髪の物理を有効化する
	public static bool _EnablwHairPhysics = true;

	/// <summary>
	/// Works as a trigger rather than a flag: assigning any value, true or false, calls
	/// BattleManager.UpdateTurnDeleteTime, and reading it returns false every time, so nothing is
	/// stored.
	/// </summary>
	public static bool IsUpdateBattleTuneDeleteTime
	{
		set {
			BattleManager.UpdateTurnDeleteTime();
		}
		get {
			return(
				  false
			);
		}
	}

	/// アラートを表示可能にする
	public static bool AlertEnable
	{
		// Holds no state here; both accessors pass straight through to
		// DebugParamPlugins.AlertEnable.
		set {
			DebugParamPlugins.AlertEnable = value;
		}
		get {
			return (DebugParamPlugins.AlertEnable);
		}
	}

	/// アラートをクリアしたことにする
	public static bool AlertClear
	{
		// Same pass-through as AlertEnable, bound to DebugParamPlugins.AlertClear.
		set {
			DebugParamPlugins.AlertClear = value;
		}
		get {
			return (DebugParamPlugins.AlertClear);
		}
	}

	/// エフェクトブルームの有効化
	public static bool PostEffectEnableBloom
	{
		// Looks up the enabled LightData on every write, and when there is none the value is
		// dropped. After changing the flag it calls SetUpdateFlagPostEff on that same object.
		set
		{
			var ldt = GetEnableLightData();
			if(ldt != null)
			{
				ldt.EnabledBloom = value;
				ldt.SetUpdateFlagPostEff();
			}
		}
		// Uses Unity's object-to-bool test, so when no enabled LightData is found this reads as
		// false instead of throwing.
		get
		{
			var ldt = GetEnableLightData();
			return  ldt ? ldt.EnabledBloom : false;
		}
	}
	
	/// 被写界深度の有効化
	public static bool PostEffectEnableDoF
	{
		// Same lookup, drop when missing, and SetUpdateFlagPostEff call as the bloom setter,
		// applied to EnabledDOF.
		set
		{
			var ldt = GetEnableLightData();
			if(ldt != null)
			{
				ldt.EnabledDOF = value;
				ldt.SetUpdateFlagPostEff();
            }
        }
		get
		{
			var ldt = GetEnableLightData();
			return ldt ? ldt.EnabledDOF : false;
		}
	}
	
	/// 解像度を固定するかどうか
	public static int FixResolutionType
	{
		// No validation: any int goes straight into _FixResolutionType, and the getter returns it
		// unchanged.
		set
		{
			_FixResolutionType = value;
		}
		get
		{
			return _FixResolutionType;
		}
	}
	
	/// UNITY-影の最大距離
	public static int ShadowDistance
	{
		set
		{
			// Negative input is clamped before writing Unity's shadow distance, e.g. -5 becomes 0
			// and 80 becomes 80.0.
			int sdis = value;
			if(sdis < 0) sdis = 0;
			QualitySettings.shadowDistance = (float)sdis;
		}
		get
		{
            // Rounds by adding 0.5 and truncating, so for non-negative distances 49.6 gives 50 and
            // 49.4 gives 49.
            float dis = QualitySettings.shadowDistance;
			return (int)(dis + 0.5f);
		}
	}
	
	/// 有効なライトデータを取り出す
	private static LightData GetEnableLightData()
	{
		// Scans the whole scene with FindObjectsOfType on each call, so every read or write of the
		// post-effect properties pays for a full search.
		LightData[] lts = UnityEngine.Object.FindObjectsOfType(typeof(LightData)) as LightData[];
		
		// Returns the first enabled component in the order Unity returns them and skips disabled
		// ones.
		for(int i=0; i<lts.Length; ++i)
		{
			if(lts[i].enabled)
			{
				return lts[i];
			}
		}

		// Reached when there are no LightData objects or none is enabled; the setters then do
		// nothing and the getters report false.
		return null;
	}
	
	/// イベントアニメ一時停止
	public static bool IsPauseEvent
	{
		set
		{
			// Acts on whatever event object EventManager reports as current; with none running,
			// the assignment has no effect.
			EventObjectLogic eol = EventManager.GetCurrentEventObject();
			if(eol != null)
			{
				eol.PauseAnime(value);
			}
		}
		get
		{
			// Reports the current event object's pause state, or false when there is none.
			EventObjectLogic eol = EventManager.GetCurrentEventObject();

			if(eol != null) return eol.IsPause;

			return false;
		}
	}
	
	/// 髪の物理を有効にするか
	public static bool IsEnableHairPhysics
	{
		set
		{
			// Stores the flag first so the getter reflects it, then pushes it to the main
			// characters.
			_EnablwHairPhysics = value;

			// Visits main-character slots 0, 1 and 2; an empty (null) slot is skipped rather than
			// ending the loop.
			for(uint i=0; i<3u; ++i)
			{
				EditChara ech = CharaManager.GetMainChara(i);
				if(ech == null) continue;
				
				ech.IsEnableHairPhysics = _EnablwHairPhysics;
			}
		}
		// Returns the stored flag, not a value read back from any character.
		get {return(_EnablwHairPhysics);}
	}

}
