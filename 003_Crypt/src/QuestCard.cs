/*
 * Fills one quest card from quest config and the player's quest and inventory data, lets the
 * player choose items for delivery purposes, and plays the accept, achieve and complete telop
 * presentation. Setup fills the labels, rewards, request slots and NPC icon, then builds a hidden
 * place view. ViewCard and HideCard fade the panels and move m_state, and every click handler
 * works only while that state is Idle. Item choices are written into m_dlv_item_info and passed to
 * the QuestCardUIRoot through UpdateReportButton. ViewTelop loads its resources through
 * PreViewTelop, runs its animation steps and releases them through PostViewTelop. Most of these
 * steps run on m_coroutiner, which advances only when Update calls it.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestCard : MonoBehaviour
{
	//! テロップ表示効果音
	static readonly int SE_VIEW_TELOP = 20140;

	//! 完了スタンプ効果音
	static readonly int SE_STAMP = 20140;

	//! クエスト情報その他UIで使用するアイテムのResource名
	const string PREFAB_NAME_ITEM = "MainMenuItem";

	//! 種別表示パーツ名（上）
	static readonly string QuestCardTopSpriteFormat = "quest_card_bg_u{0:D2}";

	//! 種別表示パーツ名（下）
	static readonly string QuestCardBottomSpriteFormat = "quest_card_bg_d{0:D2}";

	//! クエスト種別テキストID名
	static readonly string QuestTypeTextIDBase = "quest_card_quest_type_";

	//! クエスト簡易説明テキストID名
	static readonly string SimpleSummaryTextIDBase = "quest_card_simple_summary_";

	//! つぎにやることテキストID名
	static readonly string NowToDoMessageTextIDBase = "quest_card_todo_";

	//! クエスト種別名
	public static readonly string[] QuestTypeTexts = new string[]{
		"obtain",
		"hunt",
		"product",
		"transport",
		"report"
	};

	//! 報酬表示数
	static readonly int REWARD_MAX = 3;

	//! キャラクターアイコンの通常時のスケール
	static readonly Vector3 SCALE_CHARA_ICON = new Vector3(120f, 168f, 1f);

	//! キャラクターアイコンの笑顔時のスケール
	static readonly Vector3 SCALE_CHARA_ICON_SMILE = new Vector3(148f, 204f, 1f);

	//! 通常時のオフセット
	static readonly Vector3 POS_TALK_WIN_OFS = new Vector3(-20f, 20f, -10f);

	//! 笑顔時のオフセット
	static readonly Vector3 POS_TALK_WIN_OFS_SMILE = new Vector3(0f, 26f, -10f);

	//! 表示系オブジェクトまとめ
	[Serializable]
	class Objects
	{
		public UIPanel PanelCard;
		public UIPanel PanelTelop;
		public UISprite Telop;
		public UISprite SprStamp;
		public UISprite SprStampBack;
		public Transform TransTouchIcon;
		/// <summary>
		/// Indexed by request slot. SetupQuestInfo sets alpha to 1 for each filled slot, and it
		/// checks the array length first, so the array may have fewer than three entries.
		/// </summary>
		public UISprite[] m_SprPurposeBar;
		public UITexture UITexBackground;
		public MenuCommonButton PlaceButton;
		public QuestCardPlaceView m_PrefabQuestPlaceView;
	}

	//! クエスト情報表示
	[Serializable]
	class QuestInfo
	{
		public UILabelGradation LabelTitle;
		public UILabelGradation LabelQuestType;
		public UILabelGradation LabelChara;
		public UILabelGradation LabelCharaMap;
		public UILabelGradation LabelReward;
		public UILabelGradation LabelCondition;
		public UILabelGradation LabelSimpleRequest;
		public UILabelGradation LabelSimpleToDo;
		public UISprite SpriteBackTop;
		public UISprite SpriteBackBottom;
		public UISprite SpriteNextTodo;
		public UISprite SpriteSmileBG;
		public Transform TransChara;
		public Transform TransCharaSmile;
		/// <summary>
		/// SetupQuestInfo always reads slots 0 to 2, so this array needs at least three entries. A
		/// null entry is skipped, and an empty purpose deactivates its slot.
		/// </summary>
		public QuestCardRequest[] Requests = new QuestCardRequest[3];
		/// <summary>
		/// Filled by index from the quest's reward array. For random-category quests, slot 1 is the
		/// secret reward: it is set up with SetupRandom and revealed during the complete telop.
		/// </summary>
		public QuestCardReward[] Rewards = new QuestCardReward[QuestCard.REWARD_MAX];
	}

	//! 表示系パラメータ
	[Serializable]
	class Params
	{
		/// <summary>
		/// Seconds the telop stays on screen after it appears. After 0.25 s the skip input can cut
		/// this short.
		/// </summary>
		public float SecViewTelop = 1f;
		/// <summary>
		/// Seconds for the telop fade-out and for each stamp alpha fade.
		/// </summary>
		public float SecFade = 0.3f;
		/// <summary>
		/// Seconds for the telop to shrink from 4.5 times its scale and fade in from alpha 0.
		/// </summary>
		public float SecTelopIn = 0.2f;
		/// <summary>
		/// Longest wait, in seconds, between the stamp landing and the stamp background appearing.
		/// The skip input can end it early.
		/// </summary>
		public float SecWaitStampFadeBegin = 1.5f;
	}

	//! 表示系オブジェクトまとめ
	[SerializeField]
	Objects m_objects;

	//! クエスト情報
	[SerializeField]
	QuestInfo m_QuestInfo;

	//! 表示系パラメータ
	[SerializeField]
	Params m_params;

	//! 会話UI（人）
	[SerializeField]
	MenuCommonTalkNPC m_PrefabTalkNPC;

	//! リソース
	[SerializeField]
	TextureMergeSystem m_merge;

	//! チップ用テクスチャコンテキスト
	TexUICtx m_ctx_chr;

	//! 会話UI（人）
	MenuCommonTalkNPC m_talk_npc;

	//! アイテムステータス
	MainMenuItemStatus m_item_status;

	//! 収品依頼アイテム情報
	GDDQuestStatus.DeliveryItemInfo[] m_dlv_item_info;

	//! 画面
	QuestCardUIRoot m_viewer;

	//! 拠点
	QuestCardPlaceView m_place_view;

	//! コルーチン実行クラス
	Coroutiner m_coroutiner = new Coroutiner();

	//! タッチアイコンの位置
	public Transform TransTouchIcon
	{
		get
		{
			return m_objects.TransTouchIcon;
		}
	}

	//! クエストID
	public uint QuestID
	{
		// Set by SetupQuestInfo, and it stays 0 until Setup has found the quest.
		// CreateQuestPalaceView and the telop steps read it, so Setup has to run first.
		get;
		private set;
	}

	//! クエスト依頼品情報
	public GDDQuestStatus.DeliveryItemInfo[] DeliveryItemInfo
	{
		get
		{
			// Assigned only for delivery quests during Setup. For any other quest it stays null.
			return m_dlv_item_info;
		}
	}

	//! 画面完了状態か
	bool EnableControl
	{
		get
		{
			// Gates every click handler. m_state starts at Idle, the default enum value. ViewCard
			// sets it to FadeIn and back to Idle only when its returned fade finishes. HideCard
			// leaves it at FadeOut.
			return m_state == State.Idle;
		}
	}

	//! 現在の状態
	State m_state;

	//! テロップ種別
	public enum Telop
	{
		Accept,
		Achieve,
		Complete,
	}

	//! クエスト情報の状態
	public enum State
	{
		/// <summary>
		/// Idle is the first member, so it is the value m_state has before any ChangeState call.
		/// This class sets only FadeIn, FadeOut and Idle itself; the other states come in through
		/// ChangeState.
		/// </summary>
		Idle,
		FadeIn,
		FadeOut,
		WaitingDelete,
		WaitingRequest,
	}

	/// <summary>
	/// Read only when an Accept telop plays for a transport quest. Clearing it skips the
	/// bag-storing animation for that telop.
	/// </summary>
	bool m_is_show_getting_trans_item = true;

	public bool IsShowGettingTransItem
	{
		get
		{
			return m_is_show_getting_trans_item;
		}
		set
		{
			m_is_show_getting_trans_item = value;
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		// Keeps the card invisible from the start. ViewCard activates the panel again at alpha 0.
		if (m_objects.PanelCard.gameObject)
		{
			m_objects.PanelCard.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 最初のフレームにより前にコール
	/// </summary>
	void Start()
	{
		// The item status window loads in the background. WaitExecute polls until the resource is
		// loaded, creates the window and releases the resource. Until then m_item_status is null,
		// so __OnItemIconClick ignores clicks.
		MenuResourceManager.LoadResource(MENU_ITEM_STATUS);
		m_coroutiner.StartImmediate(
			Common.Enumerator.WaitExecute(
        delegate () {
				return MenuResourceManager.IsLoadedResource(MENU_ITEM_STATUS);
			},
        delegate () {
				m_item_status = MenuResourceManager.CreateGameObject<MainMenuItemStatus>(MENU_ITEM_STATUS);
				MenuResourceManager.RemoveResource(MENU_ITEM_STATUS);
			})
		);
	}

	/// <summary>
	/// リソース解放
	/// </summary>
	void OnDestroy()
	{
		// m_ctx_chr may by now hold the complete-face texture that PostViewTelop swapped in, and
		// that is the one unloaded here. The place view sits beside the card under the card's
		// parent, so it has to be destroyed explicitly.
		if (m_ctx_chr != null)
		{
			TextureUIHelper.UnloadRequestTexture(m_ctx_chr);
			m_ctx_chr = null;
		}
		if (m_item_status != null)
		{
			Destroy(m_item_status.gameObject);
		}
		if (m_place_view != null)
		{
			Destroy(m_place_view.gameObject);
		}
	}

	//! アイテムステータス用リソース名
	static readonly string MENU_ITEM_STATUS = "MainMenuItemStatus";

	//! 納品選択ビュー名
	static readonly string MENU_NAME_MATERIAL_SELECT = "MaterialSelect";

	/// <summary>
	/// Setup.
	/// </summary>
	/// <param name="_quest_id">Quest identifier.</param>
	/// <param name="_view">View.</param>
	/// <param name="_viewer">Viewer.</param>
	public void Setup(uint _quest_id, QuestCardUIRoot.ViewType _view, QuestCardUIRoot _viewer)
	{
		// An unknown quest id returns before m_viewer is set, so nothing on the card is filled.
		// The order of the three calls matters: SetupQuestInfo assigns QuestID, and SetupQuestView
		// reads it when building the place view.
		GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
		if (quest == null) return;

		m_viewer = _viewer;

		SetupQuestInfo(quest, _view);
		SetupNPCInfo(quest);
		SetupQuestView();
	}

	/// <summary>
	/// Setups the quest info.
	/// </summary>
	/// <param name="_quest">Quest.</param>
	void SetupQuestInfo(GDSQuestConfig.QuestBase _quest, QuestCardUIRoot.ViewType _view)
	{
		GDSText stext = GameDataManager.SystemText;

		QuestID = _quest.id;
		// For random-category quests, reward slot 1 uses SetupRandom, and the complete telop
		// reveals that secret reward.
		bool is_random = (GDSQuestConfig.GetCatergory(QuestID) == GDSQuestConfig.CATEGORY.RANDOM);

		// タイトル名
		m_QuestInfo.LabelTitle.text = _quest.GetTitleText();

		// クエスト種別
		GDSQuestConfig.SHOW_TYPE show_type = GDSQuestConfig.GetShowType(_quest.type);
		if (show_type != GDSQuestConfig.SHOW_TYPE.UNKNOWN)
		{
			// Offsets the show type so that OBTAIN maps to index 0 of QuestTypeTexts. For example,
			// OBTAIN gives the text id "quest_card_quest_type_obtain".
			int type_idx = (int)show_type - (int)GDSQuestConfig.SHOW_TYPE.OBTAIN;
			m_QuestInfo.LabelQuestType.text = stext.SearchTextString(QuestTypeTextIDBase + QuestTypeTexts[type_idx]);

			// Quests that allow custom messages and have a control_text_id take their summary from
			// the quest text table. Every other case falls back to the generic summary for the
			// quest type.
			bool is_set_custom_summary = false;

			if (_quest.CanCustomMessage)
			{
				var quest = _quest as GDSQuestConfig.Quest;
				if (quest != null && !string.IsNullOrEmpty(quest.control_text_id))
				{
					m_QuestInfo.LabelSimpleRequest.text = GameDataManager.QuestText.SearchTextString(quest.control_text_id, GDSQuestConfig.Quest.MSG_TEXT_SUB_ID_SUMMARY);
					is_set_custom_summary = true;
				}
			}

			if (!is_set_custom_summary)
			{
				m_QuestInfo.LabelSimpleRequest.text = stext.SearchTextString(SimpleSummaryTextIDBase + QuestTypeTexts[type_idx]);
			}
			// The show type value is formatted with two digits. For example, a value of 3 gives
			// "quest_card_bg_u03" and "quest_card_bg_d03".
			m_QuestInfo.SpriteBackTop.spriteName = string.Format(QuestCardTopSpriteFormat, (int)show_type);
			m_QuestInfo.SpriteBackBottom.spriteName = string.Format(QuestCardBottomSpriteFormat, (int)show_type);
		}



		// 受注可能条件
		if (PlayDataManager.QuestStatus.SearchActiveStatus (_quest.id) == null)
		{
			// The acceptance conditions are written out only while the quest is not active. An
			// active quest, or one with no accept_cond, hides the label.
			GDSQuestConfig.QuestBase q_base = _quest;
			bool init_flag;


			if(q_base != null && q_base.accept_cond != null)
				init_flag = true;
			else 
				init_flag = false;


			if( init_flag == true)
			{
				// The replacement component is added at most once. The <CND> and <LV> values for
				// each condition are registered on it just before that condition's text is
				// resolved.
				UILabelReplaceTag replace = GameManager.AddComponentNoDuplication<UILabelReplaceTag> (m_QuestInfo.LabelCondition.gameObject);
				m_QuestInfo.LabelCondition.SetCallbackReplaceTag (replace.CallbackReplaceTag);

				string condition;
				string cond_format;
				string cond_connect;

				// Sub-id 0 is the heading, 1 is the per-condition format, and 2 is the connector.
				// With two conditions the text is built as heading + format + connector + format.
				condition = stext.SearchTextString ("quest_card_info_accept_condition", 0);
				cond_format = stext.SearchTextString ("quest_card_info_accept_condition", 1);
				cond_connect = stext.SearchTextString ("quest_card_info_accept_condition", 2);


				int cond_datas;
				int cond_count;

				cond_datas = q_base.accept_cond.Length;

				// After each condition's format is appended and its <CND> and <LV> values are
				// registered, the whole accumulated string is passed through ReplaceTag again.
				for (cond_count = 0; cond_count < cond_datas; cond_count++) 
				{
					string name = null;
					if (cond_count > 0) 
					{
						condition = condition + cond_connect;
					}

					condition = condition + cond_format;

					GDSQuestConfig.ACCEPT_COND_TYPE _type = GDSQuestConfig.ACCEPT_COND_TYPE.NONE;
					int _idx = 0;
					// Splits the condition into a category and an index. The index is cast to the
					// make, picking or job enum to choose a sprite tag in angle brackets. Fame and
					// any-job conditions use plain text, and any other category leaves name null.
					QuestUtil.ConvAcceptCondTypeToSomeTypeIdx (q_base.accept_cond [cond_count].type, out _type, out _idx);

					switch (_type) 
					{
					case GDSQuestConfig.ACCEPT_COND_TYPE.FAME:

						name = stext.SearchTextString ("mysta_base_fame");
						break;
					case GDSQuestConfig.ACCEPT_COND_TYPE.ANY_JOB:

						name = stext.SearchTextString ("mysta_title_job");
						break;
					case GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PRODUCT:
						name ="<" + MenuUtil.GetCreateSpriteName((PuzzleManager.MakeType)_idx) + ">";
						break;
					case GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PICK:
						name ="<" + MenuUtil.GetGatherSpriteName((PickingManager.PickingType)_idx) + ">";
						break;
					case GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_JOB:
						name ="<" + MenuUtil.GetJobSpriteName((GameDataCommon.JOB)_idx) + ">";
						break;
					}

					replace.AddReplace ("<CND>", name);

					replace.AddReplace ("<LV>", q_base.accept_cond [cond_count].lv.ToString());

					condition = m_QuestInfo.LabelCondition.ReplaceTag(condition);

				}

				m_QuestInfo.LabelCondition.text = condition;

			} 
			else 
			{
				m_QuestInfo.LabelCondition.gameObject.SetActive (false);
			}
		}
		else
		{
			m_QuestInfo.LabelCondition.gameObject.SetActive (false);
		}

		// 報酬
		if (_quest.reward_array != null)
		{
			// Each reward entry fills the matching slot, and null slots are skipped. Slot 1 of a
			// random quest gets SetupRandom so that it can be shown as the secret reward.
			for (int i = 0, iMax = _quest.reward_array.Length; i < iMax; ++i)
			{
				QuestCardReward reward = m_QuestInfo.Rewards[i];
				if (reward == null)
				{
					continue;
				}

				GDSQuestConfig.Reward reward_data = _quest.GetReward(i);

				reward.gameObject.SetActive(true);
				if (is_random)
				{
					if (i == 1)
					{
						reward.SetupRandom(reward_data, this, m_merge);
					}
					else{
						reward.Setup(reward_data, this, m_merge);
					}
				}
				else
				{
					reward.Setup(reward_data, this, m_merge);
				}
			}

			// If random status exists for the quest, its rank is appended to the fee text.
			GDDQuestStatus.RandomStatus random_data = PlayDataManager.QuestStatus.GetRandomStatus(QuestID);
			if (random_data != null)
			{
				m_QuestInfo.LabelReward.text = GameDataManager.SystemText.SearchTextString("quest_card_info_fee", 1) + random_data.rank.ToString();
			}
		}

		// 要求
		GDDQuestStatus.ActiveStatus active_q = PlayDataManager.QuestStatus.SearchActiveStatus(_quest.id);
		// Selects which purpose set is shown. A quest that is not active uses set 0.
		byte key_pps_idx = active_q != null ? active_q.key_pps_set_idx : (byte)0;
		GDSQuestConfig.PPS_TYPE cur_todo_type = GDSQuestConfig.PPS_TYPE.NONE;
		int purpose_num = 0;
		// Always visits three slots. purpose_num counts only the slots that received a purpose,
		// and it later sizes the delivery array.
		for (int i = 0; i < 3; ++i)
		{
			QuestCardRequest req = m_QuestInfo.Requests[i];
			if (req == null)
			{
				continue;
			}

			GDSQuestConfig.Purpose req_data = _quest.GetKeyPurpose(key_pps_idx, i);
			if (req_data == null)
			{
				req.gameObject.SetActive(false);
				continue;
			}

			purpose_num++;
			req.Setup(req_data, active_q, i, this, _view, m_merge);

			if (i < m_objects.m_SprPurposeBar.Length && m_objects.m_SprPurposeBar[i] != null)m_objects.m_SprPurposeBar[i].alpha = 1.0f;

			// 簡易表示の「つぎにやること」を確定させる
			if (cur_todo_type == GDSQuestConfig.PPS_TYPE.NONE && active_q != null && !active_q.IsClearCurKeyPurpose(i))
			{
				cur_todo_type = req_data.type;
			}
		}

		if (_quest.IsDeliveryQuest)
		{
			// Has one entry per filled purpose, and GetKeyPurpose is read again with the same slot
			// index. This relies on the filled purposes taking the leading slots.
			m_dlv_item_info = new GDDQuestStatus.DeliveryItemInfo[purpose_num];
			for (int i = 0; i < purpose_num; ++i)
			{
				m_dlv_item_info[i] = new GDDQuestStatus.DeliveryItemInfo();
				GDSQuestConfig.Purpose purpose = _quest.GetKeyPurpose(key_pps_idx, i);
				uint item_id = purpose.item_id;
				m_dlv_item_info[i].m_item_id = item_id;
				// Holds three counts, one for each quality from 1 to 3, at index quality minus 1.
				m_dlv_item_info[i].m_item_use_num = new int[3];
				m_dlv_item_info[i].m_need_num = purpose.param_val;

				GDSItemConfig.CATEGORY item_cate = GDSItemConfig.GetCategory(item_id);
				bool is_equip = GDSItemConfig.IsEquip(item_id);
				//武具の場合は重要度無しなので
				if (is_equip == false)
				{
					//所持アイテム中の「重要度」が最も低いアイテムIDを表示する
					int stock_num = 0;
					uint add_index = 0;

					// Walks from the item's own quality up to 3, reading item ids item_id,
					// item_id+1, and so on, and takes as many as are still needed. For example, a
					// quality-2 item with need 5, holding 3 of the base id and 4 of the next id,
					// gives use counts [0,3,2]. That totals 5, so the slot is marked as set.
					for (uint q = GDSItemConfig.GetQuality(item_id); q <= 3u; q++)
					{
						int used_num = Mathf.Min((int)PlayDataManager.InventoryStatus.GetItemNum(item_id + add_index), (int)purpose.param_val - stock_num);
						m_dlv_item_info[i].m_item_use_num[q - 1] = used_num;//納品向けに使用する
						stock_num += used_num;
						add_index++;
					}

					//最終的に足りている場合
					if (stock_num >= m_dlv_item_info[i].m_need_num)
					{
						m_QuestInfo.Requests[i].FinishedItemSet();
					}
				}
			}

			// Called once after every entry has been filled, so the report button reflects the
			// automatic choices.
			m_viewer.UpdateReportButton(m_dlv_item_info);
		}

		GDSQuestConfig.SHOW_TYPE show_type_todo = GDSQuestConfig.SHOW_TYPE.CLEAR;
		// CLEAR is kept when every current purpose is cleared. Otherwise the label follows the
		// first uncleared purpose's type.
		if (active_q == null || !active_q.IsClearCurKeyPurposeAll)
		{
			show_type_todo = GDSQuestConfig.GetShowType(cur_todo_type);
		}

		if (show_type_todo != GDSQuestConfig.SHOW_TYPE.UNKNOWN)
		{
			int type_idx = (int)show_type_todo - (int)GDSQuestConfig.SHOW_TYPE.OBTAIN;
			if (type_idx < QuestTypeTexts.Length)
			{
				m_QuestInfo.LabelSimpleToDo.gameObject.SetActive(true);
				m_QuestInfo.LabelSimpleToDo.text = stext.SearchTextString(NowToDoMessageTextIDBase + QuestTypeTexts[type_idx]);

				// 矢印表示
				m_QuestInfo.SpriteNextTodo.gameObject.SetActive(true);
			}
		}

		// クエストクリア済みの場合はクリアスタンプ表記を有効化する
		if (QuestUtil.IsClearQuest(_quest.id))
		{
			// Cleared quests show the grey stamp background at setup. The complete telop activates
			// it too, after the stamp animation.
			m_objects.SprStampBack.gameObject.SetActive(true);
		}

		// 製作クエストか完了ビューの場合は拠点ボタンを隠す
		if (_quest.type == GDSQuestConfig.TYPE.PRODUCT || _view == QuestCardUIRoot.ViewType.Progress_Complete)
		{
			// CreateQuestPalaceView can also hide this button when the place view has nothing to
			// show.
			m_objects.PlaceButton.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// NPC情報を生成する
	/// </summary>
	/// <param name="_quest"></param>
	void SetupNPCInfo(GDSQuestConfig.QuestBase _quest)
	{
		// Without a requesting NPC the method returns here, so the map label is also left unset.
		GDSQuestConfig.Npc npc = _quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REQUEST);
		if (npc == null)
		{
			return;
		}

		GDSCharaConfig.CharaBase chara_base = GameDataManager.CharaConfig.SearchCharaBase(npc.chara_id);
		if (chara_base != null)
		{
			m_QuestInfo.LabelChara.text = chara_base.GetName();

			// The talk UI is placed as a sibling of TransChara and copies its transform. The
			// normal-face texture goes into m_ctx_chr, and PostViewTelop may later replace it with
			// another face.
			m_talk_npc = Instantiate(m_PrefabTalkNPC) as MenuCommonTalkNPC;

			if (npc != null)
			{
				m_talk_npc.transform.parent = m_QuestInfo.TransChara.parent;
				Common.Utility.CopyTransform(m_QuestInfo.TransChara, m_talk_npc.transform);
				m_talk_npc.NPC.SprCharaScale = SCALE_CHARA_ICON;
				m_talk_npc.WindowOffset = POS_TALK_WIN_OFS;

				m_ctx_chr = TextureUIHelper.LoadRequestTexture(chara_base.GetSpritePath(GDSCharaConfig.CHARA_FACE.NORMAL));
				m_talk_npc.CreateCharaIcon(m_ctx_chr, null);
			}

		}

		// 支給場所
		uint map_base_id =  GDSMapConfig.GetMapBaseID(_quest.map_id);
		// The label shows the base map of the quest's map, not the map id itself.
		GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(map_base_id);
		if (map_base != null)
		{
			m_QuestInfo.LabelCharaMap.text = map_base.GetName();
		}
	}

	/// <summary>
	/// アイテムアイコンのクリック時
	/// </summary>
	void OnItemIconClick(QuestCardRequest.PurposeParam _param)
	{
		if (_param == null){
			return;
		}
	
		// Uses the stock count carried by the purpose parameter instead of reading the inventory.
		__OnItemIconClick(_param.item_id, _param.stock_num);
	}

	/// <summary>
	/// アイテムアイコンのクリック時
	/// </summary>
	void OnItemIconClick(uint _item_id)
	{
		// With no stock in the parameter, the count shown is the current inventory amount of that
		// item.
		__OnItemIconClick(_item_id, (int)PlayDataManager.InventoryStatus.GetItemNum(_item_id));
	}

	/// <summary>
	/// アイテムアイコンのクリック時
	/// </summary>
	void __OnItemIconClick(uint _item_id, int _num)
	{
		// Clicks are ignored while the card is fading or before Start has created the status
		// window.
		if (!EnableControl || m_item_status == null){
			return;
		}

		// The layer is raised before the item lookup, so the failure path must lower it again
		// before returning.
		MenuLayerManager.IncLayer(true, m_item_status.gameObject);

		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(_item_id);
		if (item_info == null)
		{
			MenuLayerManager.DecLayer();
			return;
		}
		MainMenuItemStatus.ItemParam param = new MainMenuItemStatus.ItemParam();
		param.m_item_info = item_info;
		param.m_stock_num = _num;
		param.SetupGDSEquipItemInfo(item_info, true);
		m_item_status.SetupNormal(param);

		// The first MoveNext advances Show to its first yield right away, before the coroutiner
		// takes it over.
		IEnumerator show = m_item_status.Show(null);
		show.MoveNext();
		m_coroutiner.Start(show);
		// Hides the window and lowers the layer raised at the start of this method.
		m_item_status.OnWindowOutFunc = delegate() {
			m_coroutiner.StartImmediate(m_item_status.Hide(null));
			MenuLayerManager.DecLayer();
		};
	}

	/// <summary>
	/// OnItemSetClick.
	/// </summary>
	/// <param name="_param">Purpose param.</param>
	void OnItemSetClick(QuestCardRequest.PurposeParam _param)
	{
		if (!EnableControl){
			return;
		}

		GDSItemConfig.CATEGORY item_cate = GDSItemConfig.GetCategory(_param.item_id);
		// Product purposes open the full item menu, and every other purpose opens the material
		// select window. The item menu sequence runs on the viewer because it deactivates the
		// card's root, and that would stop this component's Update and the coroutines on it.
		if (_param.pps_type == GDSQuestConfig.PPS_TYPE.PRODUCT)
		{
			m_viewer.StartCoroutine(
				SeqRunItemMenu(_param, delegate(INVENTORY_HANDLE x) 
				{
					if (!x.IsNull)
					{
						// A null handle, meaning nothing was chosen, leaves the delivery entry and
						// the slot unchanged.
						m_dlv_item_info[_param.req_idx].m_use_equip_data = x;

						m_viewer.UpdateReportButton(m_dlv_item_info);

						m_QuestInfo.Requests[_param.req_idx].FinishedItemSet();
					}
				})
			);
		}
		else
		{
			// StartImmediate on the coroutiner, which is advanced in Update.
			m_coroutiner.StartImmediate(__OnItemSetClick(_param));
		}
	}

	/// <summary>
	/// アイテムアイコンのクリック時
	/// </summary>
	IEnumerator __OnItemSetClick(QuestCardRequest.PurposeParam _param)
	{
		// Raises the layer for the selection window. It is lowered either on the failure path or
		// in OnEndPst.
		MenuLayerManager.IncLayer(true);


		// メニュー表示
		MenuResourceManager.LoadResource(MENU_NAME_MATERIAL_SELECT);
		while (!MenuResourceManager.IsLoadedResource(MENU_NAME_MATERIAL_SELECT))
		{
			yield return null;
		}

		GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_MATERIAL_SELECT);
		MenuResourceManager.RemoveResource(MENU_NAME_MATERIAL_SELECT);
		if (!obj)
		{
			MenuLayerManager.DecLayer();
			yield break;
		}

		MenuLayerManager.SetTagInHierarchy(obj);

		MenuMaterialSelectWindow win = obj.GetComponent<MenuMaterialSelectWindow>();
		if (win)
		{
			// The required count comes from the purpose, and the third argument passes the
			// opposite of the purpose's settable flag.
			win.Setup(_param.item_id, _param.need_num, !_param.settable);
			win.IsUseGrayCover = true;

			// The viewer's buttons stay hidden from the start of the window until it ends.
			win.OnStartPre = delegate()
			{
				m_viewer.SetActiveButton(false);
			};
			win.OnEndPre = delegate()
			{
				m_viewer.SetActiveButton(true);
			};
			win.OnEndPst = delegate()
			{
				// Only a confirmed selection replaces the item id and the per-quality counts and
				// marks the slot as set. The window is destroyed and the layer lowered in every
				// case.
				if (win.IsSelected)
				{
					m_dlv_item_info[_param.req_idx].m_item_id = _param.item_id;
					m_dlv_item_info[_param.req_idx].m_item_use_num = win.SelectNum;

					m_QuestInfo.Requests[_param.req_idx].FinishedItemSet();
					m_viewer.UpdateReportButton(m_dlv_item_info);
				}

				Destroy(obj);

				MenuLayerManager.DecLayer();
			};

			win.Play();
		}
	}

	/// <summary>
	/// 納品進める
	/// </summary>
	IEnumerator SeqRunItemMenu(QuestCardRequest.PurposeParam _param, Action<INVENTORY_HANDLE> _on_end)
	{
		// Raises the layer, blocks UI input and fades to black before touching the hierarchy. The
		// steps at the end of the method undo these in reverse order.
		MenuLayerManager.IncLayer(false);

		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);

		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		Transform root = transform.root;
		// The viewer is detached before the root is deactivated, so the viewer, and the coroutine
		// running on it, stay active. The viewer's camera is switched off separately.
		m_viewer.transform.parent = null;
		Camera cmr = m_viewer.GetComponentInChildren<Camera>();
		if (cmr != null)
		{
			cmr.gameObject.SetActive(false);
		}
		root.gameObject.SetActive(false);

		MenuResourceManager.LoadResource(QuestCard.PREFAB_NAME_ITEM);

		while (!MenuResourceManager.IsLoadedResource(QuestCard.PREFAB_NAME_ITEM))
		{
			yield return null;
		}

		GameObject obj = MenuResourceManager.CreateGameObject(QuestCard.PREFAB_NAME_ITEM);
		MenuResourceManager.RemoveResource(QuestCard.PREFAB_NAME_ITEM);
		if (!obj)
		{
			MenuLayerManager.DecLayer();
			yield break;
		}

		MenuItemScript item_menu = obj.GetComponentInChildren<MenuItemScript>();
		if (item_menu)
		{
			// Reactivates the root, puts the viewer back under it and turns its camera on again,
			// reversing the hiding done above.
			item_menu.OnEndCallback = delegate()
			{
				root.gameObject.SetActive(true);
				m_viewer.transform.parent = root;
				if (cmr != null)
				{
					cmr.gameObject.SetActive(true);
				}
			};

			MenuItemScript.SELECT_MODE_PARAM param = new MenuItemScript.SELECT_MODE_PARAM();
			param.Reset();
			param.BaseItemId = _param.item_id;
			param.SelectMode = DefMenuItemScript.SELECT_MODE.QUEST_PRODUCT;
			item_menu.SetupSelect(param);

			MenuLayerManager.SetTagInHierarchy(obj);

			// The menu stays open until CheckBusy returns false. Only after that is the selected
			// handle read.
			while (item_menu.CheckBusy() == true)
			{
				yield return null;
			}
		}

		if (_on_end != null)
		{
			// Passes the selected handle to the caller's callback before the menu object is
			// destroyed.
			_on_end(item_menu.SelectModeResult.SelectItemHandle);
		}

		Destroy(obj);

		// Fades back in, then re-enables UI and lowers the layer, undoing the setup steps in
		// reverse.
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);

		while (!MenuFade.IsFadeIn())
		{
			yield return null;
		}

		GameManager.EnableUIControl();
		MenuLayerManager.DecLayer();
	}

	/// <summary>
	/// 拠点ボタンクリック時
	/// </summary>
	void OnPlaceButtonClick(GameObject _obj)
	{
		if (!EnableControl){
			return;
		}
		PlaceViewShow();
	}


	/// <summary>
	/// カードを表示する
	/// </summary>
	public IEnumerator ViewCard(float _sec)
	{
		// Input is blocked through FadeIn until the returned fade finishes and sets Idle.
		ChangeState(State.FadeIn);

		if (m_objects.PanelCard)
		{
			m_objects.PanelCard.gameObject.SetActive(true);
			m_objects.PanelCard.alpha = 0.0f;
		}

		UIPanel[] child_panels = m_objects.PanelCard.GetComponentsInChildren<UIPanel>();
		int panel_num = child_panels.Length;
		// GetComponentsInChildren lists the card panel itself first. Panels from index 1 on fade
		// in at the same time as separate coroutines, and the card panel fades in through the
		// enumerator the caller runs.
		if (panel_num >= 2)
		{
			int panel_index = panel_num - 1;
			for (int i = 1; i < panel_num; ++i)
			{
				StartCoroutine(FadeWidgets(child_panels[i].gameObject, 0f, 1f, _sec));
			}
		}

		return FadeWidgets(m_objects.PanelCard.gameObject, 0f, 1f, _sec, delegate()
			{
				ChangeState(State.Idle);
			}
				  );
	}
	/// <summary>
	/// カードを消す
	/// </summary>
	public IEnumerator HideCard(float _sec)
	{
		// Every panel under the card, the card panel included, fades out in parallel. The returned
		// enumerator fades PanelTelop, and m_state stays at FadeOut afterwards.
		ChangeState(State.FadeOut);

		UIPanel[] child_panels = m_objects.PanelCard.GetComponentsInChildren<UIPanel>();
		foreach(UIPanel panel in child_panels)
		{
			StartCoroutine(FadeWidgets(panel.gameObject, 1f, 0f, _sec));
		}

		return FadeWidgets(m_objects.PanelTelop.gameObject, 1f, 0f, _sec, delegate()
		{
			}
		);
	}

	/// <summary>
	/// テロップを表示させる
	/// </summary>
	public IEnumerator ViewTelop(Telop _telop, GDSQuestConfig.TYPE _quest_type, float _delay = 0f)
	{
		// Cards without a telop sprite skip the whole sequence, and PreViewTelop is never called
		// for them.
		UISprite spr_telop = m_objects.Telop;

		// テロップがないビューなら処理しない
		if (!spr_telop)
		{
			yield break;
		}
				
		// Loads are requested here and waited for later. For example, AnimAcceptTransport polls
		// until RES_PRIZE_IN_BAG is loaded.
		ViewTelopResource res_telop = new ViewTelopResource();
		PreViewTelop(_telop, _quest_type, res_telop);

		string sprite_name = null;
		switch (_telop)
		{
		case Telop.Accept:
			sprite_name = "telop_accept";
			break;
		case Telop.Achieve:
			sprite_name = "telop_achieve";
			break;
		case Telop.Complete:
			sprite_name = "telop_complete";
			break;
		}

		// Counts the delay down by frame time. A delay of zero or less skips the wait.
		for (float wait_time = _delay; wait_time > 0f; wait_time -= Time.deltaTime)
		{
			yield return null;
		}

		// アニメとフェードの前のみスキップする
		if (_telop == Telop.Complete)
		{
			// The skip control covers only the clear animation and the smile speech that come
			// before the telop.
			GameManager.StartSkipControl(0.25f);

			yield return m_coroutiner.StartChild(AnimQuestClear());

			yield return m_coroutiner.StartWaitForSeconds(0.2f);

			yield return m_coroutiner.StartChild(PreSpeakMessageComp(res_telop));

			yield return m_coroutiner.StartChild(SpeakMessage(MenuCommonTalkWindow.Direct.Top, res_telop));

			GameManager.EndSkipControl();
		}

		// 任意報酬のクエストの場合は
		// 完了時に裏報酬の演出を行います
		if (_telop == Telop.Complete && GDSQuestConfig.GetCatergory(QuestID) == GDSQuestConfig.CATEGORY.RANDOM)
		{
			// Slot 1 holds the secret reward. The sequence waits until OpenSecret has cleared
			// IsSecret, then shows a window with the revealed item's name in place of <ITEM_NAME>,
			// and waits for the window to close.
			QuestCardReward secret_reward = m_QuestInfo.Rewards[1];
			// 裏報酬
			if (m_QuestInfo.Rewards.Length >= 2 && secret_reward != null && secret_reward.IsSecret)
			{
				secret_reward.OpenSecret();

				while (secret_reward.IsSecret)
				{
					yield return null;
				}

				string secret_reward_open_msg = GameDataManager.SystemText.SearchTextString("quest_card_secret_reward_open");
				MenuCommonUI.WindowParam wnd_param = new MenuCommonUI.WindowParam();
				wnd_param.on_replace_tag = delegate(UILabel replace_target_label, UILabelReplaceTag replacer)
				{
					GDSItemConfig.BaseInfo iconfig = GameDataManager.ItemConfig.SearchAll(secret_reward.ItemID);
					if (iconfig != null)
					{
						replacer.AddReplace("<ITEM_NAME>", iconfig.GetName());
					}
				};
				MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, secret_reward_open_msg, wnd_param);
				while (MenuCommonUI.IsShowing)
				{
					yield return null;
				}
			}
		}

		// 画像を拡大表示
		spr_telop.spriteName = sprite_name;
		// Resets the sprite to the size of the new sprite before its scale is read as the normal
		// scale.
		spr_telop.MakePixelPerfect();
		spr_telop.gameObject.SetActive(true);
		SoundManager.Play(SND_TYP.SE, 20145);

		MenuCommonBlur.Create(spr_telop, 4);

		// テロップ登場時間
		float sec_telop_in = m_params.SecTelopIn;

		// 通常のスケールを取得
		Vector3 scl_telop = spr_telop.transform.localScale;

		// スケーリング
		iTween.ScaleFrom(spr_telop.gameObject, iTween.Hash("scale", scl_telop * 4.5f, "time", 0f));
		// Starts the telop at 4.5 times its normal scale and shrinks it back over SecTelopIn with
		// easeInExpo. For example, a scale of (1,1,1) starts at (4.5,4.5,1).
		iTween.ScaleTo(spr_telop.gameObject, iTween.Hash("scale", scl_telop, "time", sec_telop_in, "easetype", iTween.EaseType.easeInExpo));

		// テロップ出現
		TweenAlpha twn_alp_telop = TweenAlpha.Begin(spr_telop.gameObject, sec_telop_in, 1f);
		// The alpha tween runs alongside the scale tween. Its enabled flag is the wait condition
		// below.
		twn_alp_telop.from = 0f;

		// スキップ処理
		Action skip_func = delegate()
		{
			// Skipping divides the remaining iTween time and the alpha duration by four, so the
			// default 0.2 s entry becomes 0.05 s.
			iTween itw = spr_telop.gameObject.GetComponent<iTween>();
			if (itw != null)
			{
				itw.time *= 0.25f;
			}

			twn_alp_telop.duration *= 0.25f;
		};

		GameManager.StartSkipControl(0.5f, skip_func);
		for (; twn_alp_telop.enabled;)
		{
			yield return null;
		}

		SoundManager.Play(SND_TYP.SE, SE_VIEW_TELOP);

		GameManager.EndSkipControl();

		// 強めのぶれぶれ
		float rad = 0f;
		// Shakes the card for eight frames, with the radius going from 4 down to 0.5 in steps of
		// 0.5. Each frame the angle moves on by a random amount between Common.Math.PI_H and pi.
		float height = 4f;
		Vector3 position = transform.localPosition;
		while (height > 0f)
		{
			rad += UnityEngine.Random.Range(Common.Math.PI_H, Mathf.PI);
			float ofs_x = Mathf.Cos(rad) * height;
			float ofs_y = Mathf.Sin(rad) * height;
			transform.localPosition = position + new Vector3(ofs_x, ofs_y, 0f);
			height -= 0.5f;
			yield return null;
		}

		// ちょっと間を置く
		yield return Coroutiner.WaitForSeconds(0.15f);

		SoundData snd_data = null;
		bool is_jgl_skip = false;

		if (_telop == Telop.Accept)
		{
			// The jingle interrupts the BGM. Only the Achieve and Complete jingles can be cut
			// short by a touch, which stops them with a 1 s fade.
			snd_data = SoundManager.InterruptBGM(16070, 0f);
		}
		else if (_telop == Telop.Complete || _telop == Telop.Achieve)
		{
			snd_data = SoundManager.InterruptBGM(16050, 0f);
			is_jgl_skip = true;
		}

		if (is_jgl_skip)
		{
			bool is_touched = false;
			while (snd_data != null && snd_data.IsPlaying())
			{
				yield return null;
				if (!is_touched && InputTouch.GetTouchCount() > 0)
				{
					snd_data.Stop(1.0f);
					is_touched = true;
					break;
				}
			}
		}

		// Skipping ends the hold only after at least 0.25 s of SecViewTelop have passed. With the
		// default 1 s, a skip at 0.1 s still waits until 0.25 s.
		GameManager.StartSkipControl(0.25f, null, true);
		{
			// 表示時間
			float sec = m_params.SecViewTelop;
			for (; sec > 0f; )
			{
				// 一定時間経過してスキップした場合は加速して終了
				if ((m_params.SecViewTelop - sec) >= 0.25f && GameManager.IsSkippingControl())
				{
					break;
				}
				sec -= Time.deltaTime;
				yield return null;
			}
		}
		GameManager.EndSkipControl();


		// 受注・完了テロップはテロップを消す
		if (_telop == Telop.Accept || _telop == Telop.Complete)
		{
			// Accept and Complete fade the telop out, and Achieve leaves it on screen. Reset
			// restarts the tween from its beginning.
			twn_alp_telop = TweenAlpha.Begin(spr_telop.gameObject, m_params.SecFade, 0f);
			twn_alp_telop.Reset();
			while (twn_alp_telop.enabled)
			{
				yield return null;
			}
			if (_telop == Telop.Accept)
			{
				// 輸送かした場合
				if (_quest_type == GDSQuestConfig.TYPE.TRANSPORT && IsShowGettingTransItem)
				{
					// Transport quests play the bag-storing animation before the request message,
					// unless IsShowGettingTransItem has been cleared.
					yield return m_coroutiner.StartChild(AnimAcceptTransport());
				}

				yield return m_coroutiner.StartChild(SpeakMessage(MenuCommonTalkWindow.Direct.TopLeft, res_telop));
			}
			else if (_telop == Telop.Complete)
			{
				// Runs without being awaited, so the NPC shrinks back while the stamp sequence
				// below plays.
				m_coroutiner.Start(PostSpeakMessageComp());
			}
		}

		UISprite spr_stamp = m_objects.SprStamp;
		UISprite spr_stamp_back = m_objects.SprStampBack;

		// 完了テロップの場合のみスタンプを表示させる
		if (_telop == Telop.Complete && spr_stamp && spr_stamp_back)
		{
			// Complete only: the stamp scales from 1.4 times down to its normal size over 0.3 s
			// while it fades in. After a skippable wait the grey stamp background appears, and the
			// stamp fades out, leaving the background on screen.
			float sec_fade = m_params.SecFade;
			// 文字を退場させる
			twn_alp_telop = TweenAlpha.Begin(spr_telop.gameObject, sec_fade, 0f);
			twn_alp_telop.Reset();
			while (twn_alp_telop.enabled)
			{
				yield return null;
			}

			spr_stamp.gameObject.SetActive(true);

			Vector3 scl_stamp = spr_stamp.transform.localScale;
			TweenScale twn_scl_stamp = GameManager.AddComponentNoDuplication<TweenScale>(spr_stamp.gameObject);
			twn_scl_stamp.duration = 0.3f;
			twn_scl_stamp.to = scl_stamp;
			twn_scl_stamp.from = scl_stamp * 1.4f;		// 効果音に合わせて少し大きめにタメをつくる

			TweenAlpha twn_alp_stamp = TweenAlpha.Begin(spr_stamp.gameObject, sec_fade, 1f);
			twn_alp_stamp.from = 0f;

			// 文字退場SE
			SoundManager.Play(SND_TYP.SE, SE_STAMP);

			GameManager.StartSkipControl(0.5f);

			// ちょっと待ってからクリアのグレー見本を見せる。
			for (float sec_wait_fade = m_params.SecWaitStampFadeBegin; sec_wait_fade > 0f; sec_wait_fade -= Time.deltaTime)
			{
				if (GameManager.IsSkippingControl())
				{
					break;
				}

				yield return null;
			}

			GameManager.EndSkipControl();

			// スタンプ背景を表示させる
			spr_stamp_back.gameObject.SetActive(true);
			twn_alp_stamp = TweenAlpha.Begin(spr_stamp.gameObject, sec_fade, 0f);
			twn_alp_stamp.Reset();
			while (twn_alp_stamp.enabled)
			{
				yield return null;
			}
		}

		// Runs at the end of every telop that got past the missing-sprite check, releasing what
		// PreViewTelop loaded.
		PostViewTelop(res_telop);
	}

	//! 会話に使用するリソース
	class ViewTelopResource
	{
		/// <summary>
		/// Menu prefab names loaded for transport acceptance. They are released in PostViewTelop.
		/// </summary>
		public string[] res_menu_ary;
		/// <summary>
		/// Effect names requested for this telop.
		/// </summary>
		public string[] res_eff_ary;
		/// <summary>
		/// The NPC's one-word line. SpeakMessage does nothing while this is null.
		/// </summary>
		public string msg;
		/// <summary>
		/// The alternate face texture loaded for completion. PostViewTelop makes it the card's
		/// character texture.
		/// </summary>
		public TexUICtx face_ctx;
	}

	//! アニメのリソース
	static readonly string RES_PRIZE_IN_BAG = "PrizeInBag";

	//! アニメのリソース
	static readonly string RES_MENU_GET = "MenuGet";

	//! アイコン出現時のエフェクト
	public static readonly string RES_EFF_APP_ICON = "eo001800";

	//! 笑顔時のエフェクト
	public static readonly string RES_EFF_NPC_SMILE = "eo000300";

	/// <summary>
	/// クエスト情報テロップを表示させる	前処理
	/// </summary>
	void PreViewTelop(Telop _telop, GDSQuestConfig.TYPE _quest_type, ViewTelopResource _res_telop)
	{
		// Collects the effect names as they are requested, so that PostViewTelop releases exactly
		// that set.
		List<string> res_eff = new List<string>();

		if (_telop == Telop.Accept && _quest_type == GDSQuestConfig.TYPE.TRANSPORT)
		{
			MenuResourceManager.LoadResource(RES_PRIZE_IN_BAG);
			MenuResourceManager.LoadResource(RES_MENU_GET);
			_res_telop.res_menu_ary = new string[]{
				RES_PRIZE_IN_BAG,
				RES_MENU_GET
			};
		}

		// 外部入力系で
		if (_quest_type == GDSQuestConfig.TYPE.OBTAIN_HUNT ||_quest_type == GDSQuestConfig.TYPE.OBTAIN||_quest_type == GDSQuestConfig.TYPE.PRODUCT)
		{
			EffectManager.LoadResourceRequest(RES_EFF_APP_ICON);
			res_eff.Add(RES_EFF_APP_ICON);
		}

		if (_telop == Telop.Accept || _telop == Telop.Complete)
		{
			GDSCharaConfig.CHARA_FACE face = GDSCharaConfig.CHARA_FACE.NORMAL;
			// Fills the message and the face for the quest, choosing the complete variant when the
			// telop is Complete.
			QuestUtil.GetOneWordMessage(QuestID, _telop == Telop.Complete, ref _res_telop.msg, ref face);

			if (_telop == Telop.Complete)
			{
				// Only a face whose value is not zero loads a separate texture. Otherwise face_ctx
				// stays null and m_ctx_chr is kept.
				if (face != 0)
				{
					GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig(QuestID);
					GDSQuestConfig.Npc npc = quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REQUEST);
					if (npc != null)
					{
						GDSCharaConfig.CharaBase chara_base = GameDataManager.CharaConfig.SearchCharaBase(npc.chara_id);
						if (chara_base != null)
						{
							_res_telop.face_ctx = TextureUIHelper.LoadRequestTexture(chara_base.GetSpritePath(face));
						}
					}
				}

				// 笑顔時のエフェクト
				EffectManager.LoadResourceRequest(RES_EFF_NPC_SMILE);
				res_eff.Add(RES_EFF_NPC_SMILE);
			}
		}

		_res_telop.res_eff_ary = res_eff.ToArray();
	}

	/// <summary>
	/// クエスト情報テロップを表示させる	処理後
	/// </summary>
	void PostViewTelop(ViewTelopResource _res_telop)
	{
		// Releases each resource name that PreViewTelop recorded. Either array may be null, and
		// then it is skipped.
		if (_res_telop.res_menu_ary != null)
		{
			foreach (string menu_res in _res_telop.res_menu_ary)
			{
				MenuResourceManager.RemoveResource(menu_res);
			}
		}

		if (_res_telop.res_eff_ary != null)
		{
			foreach (string eff_res in _res_telop.res_eff_ary)
			{
				MenuResourceManager.RemoveResource(eff_res);
			}
		}

		if (_res_telop.face_ctx != null)
		{
			// The old character texture is unloaded and the face texture takes over m_ctx_chr, so
			// OnDestroy unloads whichever texture is current.
			TextureUIHelper.UnloadRequestTexture(m_ctx_chr);
			m_ctx_chr = _res_telop.face_ctx;
		}
	}

	/// <summary>
	/// クエスト情報テロップを表示させる	会話
	/// </summary>
	System.Collections.IEnumerator SpeakMessage(MenuCommonTalkWindow.Direct _direct, ViewTelopResource _res_telop)
	{
		// Uses the character label's font. It waits for the talk to end, then for the window to
		// finish hiding.
		if (_res_telop == null || _res_telop.msg == null)
		{
			yield break;
		}

		m_talk_npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, _direct, _res_telop.msg, m_QuestInfo.LabelChara.font, false);

		// 終了まで待機
		m_talk_npc.ShowWindow(true, true, true, true);
		while (!m_talk_npc.IsTalkEnd)
		{
			yield return null;
		}

		// 終了まで待機
		m_talk_npc.HideWindow(null);
		while (m_talk_npc.IsShowWindow)
		{
			yield return null;
		}
	}

	/// <summary>
	/// クエスト情報テロップを表示させる	前処理
	/// </summary>
	System.Collections.IEnumerator PreSpeakMessageComp(ViewTelopResource _res_telop)
	{
		// Starts animation 0 of the smile background, then after 0.2 s swaps the NPC icon to the
		// complete face texture and plays the smile effect.
		UISprite spr_sml_bg = m_QuestInfo.SpriteSmileBG;
		spr_sml_bg.pivot = UIWidget.Pivot.Center;
		spr_sml_bg.gameObject.SetActive(true);
		MenuCommonAnimation bg_anm = spr_sml_bg.GetComponent<MenuCommonAnimation>();
		bg_anm.PlayListIndex = 0;
		bg_anm.ResumeTween();

		yield return m_coroutiner.StartChild(Common.Enumerator.Wait(0.2f));

		m_talk_npc.CreateCharaIcon(_res_telop.face_ctx, null);

		SoundManager.Play(SND_TYP.SE, 20213);

		GameObject eff_sml = EffectManager.CreateGameObject(RES_EFF_NPC_SMILE, Vector3.zero, default(Quaternion));
		if (eff_sml != null)
		{
			eff_sml.transform.parent = m_talk_npc.NPC.TransCenter;
			Vector3 position = new Vector3(0f, 0f, POS_TALK_WIN_OFS_SMILE.z - 10f);
			// The effect is placed at z -20, which is the smile offset's -10 minus 10. Its size is
			// twice the current character scale, so the normal (120,168) gives (240,336,1),
			// because the scale only changes to the smile scale afterwards.
			Vector3 scale = m_talk_npc.NPC.SprCharaScale * 2f;
			scale.z = 1f;
			eff_sml.transform.localPosition = position;
			eff_sml.transform.localScale = scale;
			Common.Utility.ChangeLayerInChildren(eff_sml, m_QuestInfo.SpriteSmileBG.gameObject.layer);

			ParticleSystem ps = eff_sml.GetComponentInChildren<ParticleSystem>();
			if (ps != null)
			{
				// The particle settings from the effect are overridden here, and the particle
				// layer is matched to the background layer.
				ps.startLifetime = 1f;
				ps.emissionRate = 4f;
				ps.gameObject.layer = eff_sml.layer;
			}
		}

		// 笑顔の立ち絵場所まで移動させる
		m_talk_npc.transform.localPosition = m_QuestInfo.TransCharaSmile.localPosition;
		m_talk_npc.NPC.SprCharaScale = SCALE_CHARA_ICON_SMILE;

		// PostSpeakMessageComp finds this component later and reuses its first play-list slot to
		// shrink the NPC back.
		MenuCommonAnimation anm = m_talk_npc.NPC.TransCenter.gameObject.AddComponent<MenuCommonAnimation>();
		if (anm != null)
		{
			anm.PlayList = new MenuCommonAnimation.AnimationType[]{
				MenuCommonAnimation.AnimationType.ExpandFadeIn02
			};
			anm.PlayListIndex = 0;
			anm.RefreshTween();

			while (anm.IsRunning)
			{
				yield return null;
			}
		}

		// Set after the expand animation, so the complete speech window uses the smile offset.
		m_talk_npc.WindowOffset = POS_TALK_WIN_OFS_SMILE;
	}

	/// <summary>
	/// クエスト情報テロップを表示させる	後処理
	/// </summary>
	IEnumerator PostSpeakMessageComp()
	{
		// 完了時に拡大していたキャラを縮小と移動させる
		MenuCommonAnimation anm = m_talk_npc.NPC.TransCenter.GetComponent<MenuCommonAnimation>();
		if (anm != null)
		{
			// Replaces the expand animation with Reduction01. When it completes, the NPC's normal
			// position and scale are restored.
			anm.PlayList[0] = MenuCommonAnimation.AnimationType.Reduction01;
			anm.PlayListIndex = 0;
			anm.RefreshTween();

			anm.OnCompeteFunc = delegate()
			{
				m_talk_npc.transform.localPosition = m_QuestInfo.TransChara.localPosition;
				m_talk_npc.NPC.SprCharaScale = SCALE_CHARA_ICON;
				m_talk_npc.NPC.TransCenter.localScale = Vector3.one;
			};

			bool is_skiped = false;
			while (anm.IsRunning)
			{
				if (!is_skiped && GameManager.IsSkippingControl())
				{
					// A skip speeds up the running iTweens by four, and only once per animation.
					iTween[] tweenes = anm.GetComponents<iTween>();
					if (tweenes != null)
					{
						foreach (iTween tween in tweenes)
						{
							tween.time *= 0.25f;
						}
					}
					is_skiped = true;
				}
				yield return null;
			}
		}

		yield return m_coroutiner.StartChild(Common.Enumerator.Wait(0.1f));

		MenuCommonAnimation bg_anm = m_QuestInfo.SpriteSmileBG.GetComponent<MenuCommonAnimation>();
		// Plays the smile background's second animation after a short pause.
		bg_anm.PlayListIndex = 1;
		bg_anm.RefreshTween();
	}

	/// <summary>
	/// アイテム収納演出を表示する
	/// </summary>
	/// <returns></returns>
	IEnumerator AnimAcceptTransport()
	{
		// クエスト情報取得
		GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig(QuestID);

		// Gathers the item id of every purpose in every purpose set, keeping duplicates, and shows
		// them going into the bag. Only after that does the got-item window appear.
		if (quest != null)
		{
			// 輸送品を全て抽出する
			List<uint> item_list = new List<uint>();
			foreach (GDSQuestConfig.Purpose[] pps_set in quest.key_pps_array)
			{
				if (pps_set == null)
				{
					continue;
				}
				foreach (GDSQuestConfig.Purpose pps in pps_set)
				{
					if (pps == null)
					{
						continue;
					}
					item_list.Add(pps.item_id);
				}
			}

			// リソース読み込み待ち
			while (!MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG))
			{
				yield return null;
			}

			PrizeInBag pib = MenuResourceManager.CreateGameObject<PrizeInBag>(RES_PRIZE_IN_BAG);
			if (pib != null)
			{
				int item_num = item_list.Count;

				// 表示位置はここで操作する
				Vector2[] posArray = new Vector2[]{
					new Vector2(320, -440)
				};
				Vector2[] posArray2 = new Vector2[]{
					new Vector2(280, -440),
					new Vector2(360, -440)
				};
				Vector2[] posArray3 = new Vector2[]{
					new Vector2(320, -400),
					new Vector2(260, -480),
					new Vector2(380, -480)
				};
				// Icon layouts for one, two and three items.
				Vector2[][] posArrays = new Vector2[][]{
					posArray,
					posArray2,
					posArray3
				};

				// 表示スケールはここで操作する
				Vector3 scale = (item_num <= 1) ? new Vector3(150, 150, 1f) : new Vector3(100, 100, 1f);

				pib.SetDepth(PrizeInBag.CameraDepth.NMQ);
				// The layout is picked by item count minus one, so this expects one to three
				// items. One item is drawn at scale 150, and more at scale 100.
				yield return m_coroutiner.StartChild(pib.ViewItemIconArray(posArrays[item_num - 1], scale, item_list.ToArray(), 0.1f, new Vector3(320, -568)));

				while (!MenuResourceManager.IsLoadedResource(RES_MENU_GET))
				{
					yield return null;
				}

				MenuGet menu_get = MenuResourceManager.CreateGameObject<MenuGet>(RES_MENU_GET);
				if (menu_get != null)
				{
					menu_get.CameraDepth = MenuGet.Depth.NMQ;
					menu_get.ViewGotItemWindow(item_list.ToArray());
					while (!menu_get.IsEnd)
					{
						yield return null;
					}

					Destroy(menu_get.gameObject);
				}

				bool is_end = false;
				// The storing animation signals its end through the callback, and this coroutine
				// waits for that.
				m_coroutiner.StartChild(pib.PlayStoringItemSpriteArray(null, null, 0.3f, false, delegate()
				{
					is_end = true;
				}));

				// 全てのアイテムアイコンが納品されるのを見届ける
				while (!is_end)
				{
					yield return null;
				}
			}
		}
	}

	IEnumerator AnimQuestClear()
	{
		// Plays each visible request's clear animation one after another. For example, with slots
		// 0 and 1 active and slot 2 inactive, slot 1 is treated as the last.
		int req_num = m_QuestInfo.Requests.Length;
		for (int i = 0; i < req_num; ++i)
		{
			QuestCardRequest ccr = m_QuestInfo.Requests[i];
			if (ccr == null || !ccr.gameObject.activeSelf)
			{
				continue;
			}
	
			bool is_last_req = (i == req_num - 1) || !m_QuestInfo.Requests[i + 1].gameObject.activeSelf;
			ccr.AnimClear(is_last_req);

			while (ccr.IsPlayingClearAnim)
			{
				yield return null;
			}
		}
	}


	public void ChangeSilhouetteRequestIcon()
	{
		// For example, with all three slots visible, slots 0 and 2 change and slot 1 keeps its
		// icon.
		bool is_first = true;
		int req_num = m_QuestInfo.Requests.Length;
		for (int i = 0; i < req_num; ++i)
		{
			QuestCardRequest ccr = m_QuestInfo.Requests[i];
			if (ccr == null || !ccr.gameObject.activeSelf)
			{
				continue;
			}

			// Only the first and last visible requests switch to silhouette icons. The is_first
			// flag is cleared after the first visible request.
			if (is_first || (i == req_num - 1) || !m_QuestInfo.Requests[i + 1].gameObject.activeSelf)
			{
				ccr.ChangeSilhoetteIcon();
			}
			is_first = false;
		}
	}


	/// <summary>
	/// ウィジェットをフェードさせる
	/// </summary>
	IEnumerator FadeWidgets(GameObject _go, float _from, float _to, float duration, Action _on_end = null)
	{
		// オブジェクトが無い場合は行わない
		if (!_go)
		{
			yield break;
		}

		// An existing tween component is reset and reused. Otherwise a new one is started toward
		// _to over duration. Either way, from is forced to _from.
		TweenAlphaChild tween_alpha = _go.GetComponent<TweenAlphaChild>();

		if (tween_alpha != null)
		{
			tween_alpha.ResetWidget();
		}
		else
		{
			tween_alpha = TweenAlphaChild.Begin(_go, duration, _to);
		}
		tween_alpha.from = _from;

		while (tween_alpha.enabled)
		{
			yield return null;
		}

		// The tween component is removed after it finishes, so the next fade on the object starts
		// a fresh one.
		Destroy(tween_alpha);

		if (_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// SetupQuestView.
	/// </summary>
	void SetupQuestView()
	{
		// 拠点ビュー
		m_place_view = CreateQuestPalaceView();
		// The view is created once per setup and stays hidden until the place button is pressed.
		m_place_view.gameObject.SetActive(false);
	}

	/// <summary>
	/// CreateQuestPalaceView.
	/// </summary>
	QuestCardPlaceView CreateQuestPalaceView()
	{
		// 拠点ビューをインスタンス化し
		QuestCardPlaceView place_view = Instantiate(m_objects.m_PrefabQuestPlaceView) as QuestCardPlaceView;
		if (place_view == null)
		{
			return null;
		}

		// 親子関係を作成
		place_view.transform.parent = gameObject.transform.parent;
		// The view is placed beside the card under the same parent with a reset transform, which
		// is why OnDestroy destroys it explicitly.
		Common.Utility.ResetTransform(place_view.transform);

		// セットアップを行い、表示する必要が無ければココまで
		bool is_show = place_view.Setup(QuestID);

		// When Setup reports that there is nothing to show, the place button is hidden, but the
		// view is still returned and kept. The show callbacks raise the layer and hide the
		// viewer's buttons, and the end callbacks undo both.
		if (is_show)
		{
			place_view.OnStartPre = delegate()
			{
				// レイヤーを上げてタップ不能にする
				MenuLayerManager.IncLayer(true, place_view.gameObject);
				
				// 戻るボタンなどを隠す
				m_viewer.SetActiveButton(false);
			};

			place_view.OnEndPst = delegate()
			{
				// 戻るボタンなどを表示
				m_viewer.SetActiveButton(true);
				
				// レイヤーを戻す
				MenuLayerManager.DecLayer();
			};
		}
		else
		{
			// ボタンを非表示
			m_objects.PlaceButton.gameObject.SetActive(false);
		}

		return place_view;
	}

	/// <summary>
	/// PlaceViewShow.
	/// </summary>
	void PlaceViewShow()
	{
		// Does nothing when no place view was created.
		if (m_place_view == null) return;

		m_place_view.gameObject.SetActive(true);
		m_place_view.SetImage();
	}

	/// <summary>
	/// ChangeState.
	/// </summary>
	/// <param name="_state">State.</param>
	public void ChangeState(State _state)
	{
		// Changing the state changes whether the click handlers respond, through EnableControl.
		m_state = _state;
	}

	/// <summary>
	/// 高品質のアイテムを利用した納品かをテキスト情報で返す
	/// </summary>
	public string GetHighQualityItemText()
	{
		// Lists, one per line, every use entry whose item id differs from the delivery's base
		// item, as name + "<NUM>" + count. The result is empty when there are none or when this is
		// not a delivery quest.
		StringBuilder sb = new StringBuilder();

		if (m_dlv_item_info != null)
		{
			bool is_append_item = false;
			foreach (GDDQuestStatus.DeliveryItemInfo dliem_info in m_dlv_item_info)
			{
				if (dliem_info == null)
				{
					continue;
				}

				GDDQuestStatus.DeliveryItemInfo.ItemInfo[] use_item_info_array = dliem_info.GetUseItemInfo();
				if (use_item_info_array == null)
				{
					continue;
				}

				foreach (GDDQuestStatus.DeliveryItemInfo.ItemInfo unit_iteminfo in use_item_info_array)
				{
					if (unit_iteminfo == null)
					{
						continue;
					}

					if (unit_iteminfo.item_id != dliem_info.m_item_id)
					{
						if (is_append_item)
						{
							// A line break is added only before the second and later entries, so
							// the text never ends with one.
							sb.AppendLine();
						}
						sb.Append(MenuUtil.GetMenuItemName(GameDataManager.ItemConfig.SearchAll(unit_iteminfo.item_id)) + "<NUM>" + unit_iteminfo.item_num.ToString());
						is_append_item = true;
					}
				}
			}
		}

		return sb.ToString();
	}


	/// <summary>
	/// Update.
	/// </summary>
	void Update()
	{
		// Every coroutine started on m_coroutiner advances only through this call, once per frame.
		m_coroutiner.MoveNext();
	}
}
