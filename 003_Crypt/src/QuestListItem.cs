/*
 * Fills one quest row in a Unity list with sprites and text, laid out as a quest, to-do or
 * quick-spot entry. Setup checks its inputs, turns the row on and gives the labels the font. It
 * then picks the background, type sprite and clear mark from the requested Type. Last, it hands
 * off to one text writer per type. Each writer attaches a UILabelReplaceTag to a label, registers
 * its callback, adds the tag values it knows, then runs ReplaceTag on a looked-up string, so the
 * tags are filled before the text is set.
 */
using System;

using UnityEngine;

public class QuestListItem : MonoBehaviour
{
	/// <summary>
	/// Type.None takes the quest background and the icon branch in Setup and writes no text, so its
	/// labels keep whatever they showed before.
	/// </summary>
	public enum Type
	{
		None,
		Todo,
		Quest,
		Quick,
	}

	/// <summary>
	/// Input for one row: Setup needs Quest, the to-do and quick writers read Purpose, and only the
	/// quick card reads QuickPurpose. PurposeIdx picks the per-purpose description, and IsCompleted
	/// switches the clear mark and the to-do report texts.
	/// </summary>
	public class Data
	{
		public GDSQuestConfig.QuestBase Quest { get; set; }
		public GDSQuestConfig.Purpose Purpose { get; set; }
		public GDSQuestQuickInfo.Purpose QuickPurpose { get; set; }
		public int PurposeIdx { get; set; }
		public bool IsCompleted { get; set; }
	}

	// =========================================
	// data:

	[SerializeField] private GameObject m_ActiveSwitch;

	[SerializeField] private UISprite m_SpriteBack;
	[SerializeField] private UISprite m_SpriteTypeCard;
	[SerializeField] private UISprite m_SpriteTypeIcon;
	[SerializeField] private UISprite m_SpriteClear;
	[SerializeField] private UISprite m_SpriteArrow;
	[SerializeField] private UILabelGradation m_LabelTitle;
	[SerializeField] private UILabelGradation m_LabelSummaryTitle;
	[SerializeField] private UILabelGradation m_LabelSummary;

	[SerializeField] private MenuCommonButton m_ButtonCard;

	// 背景スプライト名.
	private readonly string SPRITE_NAME_QUEST_BG		= "que_list_bg";
	private readonly string SPRITE_NAME_TODO_BG			= "req_list_bg";
	private readonly string SPRITE_NAME_QUICK_BG		= "quick_list_bg";

	// 便利帳の枚数アイコンのフォーマット.
	private readonly string SPRITE_FORMAT_CARD			= "ico_que{0:D2}";
	// TODOでの枚数アイコンのフォーマット.
	private readonly string SPRITE_FORMAT_ICON			= "ico_req{0:D2}";

	// 枚数に関係なく表示するテキストID.
	private readonly string[] TEXT_ID_PPS_TRG	=
	{
		// 入手、狩り、製作、輸送、クリア、人気獲得、DMS
		"qst_list_item_title_obtain",
		"qst_list_item_title_hunt",
		"qst_list_item_title_product",
		"qst_list_item_title_transport",
		"qst_list_item_title_clear",
		"qst_list_item_title_popular",
		"qst_list_item_title_daimaseki",
	};
	/// <summary>
	/// Both arrays are indexed by show type minus one, so a show type value of 1 reads element 0
	/// and 5 reads element 4; the two lists keep the same seven-entry order.
	/// </summary>
	private readonly string[] TEXT_ID_PPS_SUMMARY	=
	{
		// 入手、狩り、製作、輸送、クリア
		"qst_list_todo_summary_obtain",
		"qst_list_todo_summary_hunt",
		"qst_list_todo_summary_product",
		"qst_list_todo_summary_transport",
		"qst_list_todo_summary_clear",
		"qst_list_todo_summary_popular",
		"qst_list_todo_summary_daimaseki",
	};

	// =========================================
	// accessor:

	public bool IsActive
	{
		// Reads the switch object's own active flag (activeSelf), not whether it is active in the
		// hierarchy.
		get { return m_ActiveSwitch.activeSelf; }
		set { m_ActiveSwitch.SetActive(value); }
	}

	public GameObject CallBackObjectClickCardButton
	{
		// Write-only; forwards the object to the card button's Object property.
		set { m_ButtonCard.Object = value; }
	}

	// =========================================
	// [public]

	public bool Setup( UIFont _font, Data _data, Type _type )
	{
		// On null font, data or quest, returns false before touching any widget, so the caller can
		// tell the row was not filled.
		if( _font == null ||
			_data == null )
		{
			return false;
		}

		GDSQuestConfig.QuestBase questBase;
		questBase = _data.Quest;

		if( questBase == null )
		{
			return false;
		}

		// 表示/非表示.
		if( m_ActiveSwitch != null )
		{
			// Turned on first, so a reused row hidden earlier through IsActive shows again.
			m_ActiveSwitch.SetActive( true );
		}

		if( m_LabelTitle != null ){ m_LabelTitle.font = _font; }
		if( m_LabelSummaryTitle != null ){ m_LabelSummaryTitle.font = _font; }
		if( m_LabelSummary != null ){ m_LabelSummary.font = _font; }

		if( m_SpriteBack != null )
		{
			if     ( _type == Type.Todo  ) { m_SpriteBack.spriteName = SPRITE_NAME_TODO_BG;  }
			else if( _type == Type.Quick ) { m_SpriteBack.spriteName = SPRITE_NAME_QUICK_BG; }
			else                           { m_SpriteBack.spriteName = SPRITE_NAME_QUEST_BG; }
		}

		// The type sprites are set only when both are assigned. showType starts from the quest's
		// own type; the quick and to-do branches may replace it with the current purpose's type.
		if( m_SpriteTypeCard != null && m_SpriteTypeIcon != null )
		{
			GDSQuestConfig.SHOW_TYPE showType;
			showType = GDSQuestConfig.GetShowType( questBase.type );

			if( _type == Type.Quest )
			{
				m_SpriteTypeIcon.gameObject.SetActive( false );
				m_SpriteTypeCard.gameObject.SetActive( true );
				// D2 pads to two digits, so a show type of 3 gives "ico_que03".
				m_SpriteTypeCard.spriteName = string.Format( SPRITE_FORMAT_CARD, (int)showType );
			}
			else if( _type == Type.Quick )
			{
				m_SpriteTypeIcon.gameObject.SetActive( false );
				m_SpriteTypeCard.gameObject.SetActive( true );

				// クイックスポットは矢印を表示しない.
				m_SpriteArrow.gameObject.SetActive( false );

				// 今のサブ目的に合わせて枚数を設定.
				if( _data.QuickPurpose != null )
				{
					// With a QuickPurpose, the card shows the type of the current quick purpose;
					// without one, it keeps the quest's type.
					showType = GDSQuestConfig.GetShowType( _data.QuickPurpose.quest_purpose.type );
				}
				m_SpriteTypeCard.spriteName = string.Format( SPRITE_FORMAT_CARD, (int)showType );
			}
			else
			{
				m_SpriteTypeCard.gameObject.SetActive( false );
				m_SpriteTypeIcon.gameObject.SetActive( true );

				// クリア済みならクリアアイコン.
				if( _data.IsCompleted == false &&
					_data.Purpose != null )
				{
					// A completed to-do, or one without a purpose, keeps the icon from the quest's
					// own type; otherwise the icon follows the purpose's type.
					showType = GDSQuestConfig.GetShowType( _data.Purpose.type );
				}
				m_SpriteTypeIcon.spriteName = string.Format( SPRITE_FORMAT_ICON, (int)showType );
			}
		}

		if( m_SpriteClear != null )
		{
			// ストーリー以外で出現するクエストで、クリア済みか.
			if     ( _type == Type.Quest ) { m_SpriteClear.gameObject.SetActive( _data.IsCompleted ); }
			else if( _type == Type.Quick ){ m_SpriteClear.gameObject.SetActive( _data.IsCompleted ); }
			else                           { m_SpriteClear.gameObject.SetActive( false ); }
		}

		if     ( _type == Type.Quest ){ SetQuestText( _data ); }
		else if( _type == Type.Todo  ){ SetTodoText( _data ); }
		else if( _type == Type.Quick ){ SetQuickText( _data ); }

		return true;
	}

	// =========================================
	// [private]

	private void SetQuestText( Data _data )
	{
		if( m_LabelTitle != null )
		{
			UILabelReplaceTag replaceTag;
			// The callback is registered before ReplaceTag runs, so tags in the title resolve
			// through this component.
			replaceTag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>( m_LabelTitle.gameObject );
			m_LabelTitle.SetCallbackReplaceTag( replaceTag.CallbackReplaceTag );

			// 概要.
			m_LabelTitle.text = m_LabelTitle.ReplaceTag( _data.Quest.GetTitleText() );
		}

		if( m_LabelSummary != null )
		{
			GDSMapConfig.MapBase mapBase;
			// If no map matches the quest's map_id, the summary keeps its previous text.
			mapBase = GameDataManager.MapConfig.SearchMapBase( _data.Quest.map_id );
			if( mapBase != null )
			{
				m_LabelSummary.text = mapBase.GetName();
			}
		}
	}

	private void SetTodoText( Data _data )
	{
		GDSQuestConfig.Purpose purpose;
		purpose = _data.Purpose;
		GDSQuestConfig.SHOW_TYPE showType;
		// A cleared entry is always shown as CLEAR whatever its purpose type, so the title and
		// summary point to reporting instead of the goal.
		showType = _data.IsCompleted ? GDSQuestConfig.SHOW_TYPE.CLEAR : GDSQuestConfig.GetShowType( purpose.type );
		// An UNKNOWN show type leaves both labels unchanged. Purpose is read only when the entry
		// is not completed, so a completed to-do can have a null Purpose.
		if( showType == GDSQuestConfig.SHOW_TYPE.UNKNOWN )
		{
			return;
		}

		//------------
		// ラベル更新.
		if( m_LabelTitle != null )
		{
			UILabelReplaceTag replaceTag;
			replaceTag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>( m_LabelTitle.gameObject );
			m_LabelTitle.SetCallbackReplaceTag( replaceTag.CallbackReplaceTag );

			if( _data.IsCompleted )
			{
				// 報告クエストなら報告したいキャラに変更.
				GDSQuestConfig.Npc npc;
				// The reported NPC's character name fills <CHR_NAME>; if no character matches, the
				// tag gets no value.
				npc = _data.Quest.SearchNpc( GDSQuestConfig.NPC_TYPE.REPORTED );
				GDSCharaConfig.CharaBase charaBase;
				charaBase = GameDataManager.CharaConfig.SearchCharaBase( npc.chara_id );
				if( charaBase != null )
				{
					replaceTag.AddReplace( "<CHR_NAME>", charaBase.GetName() );
				}
			}
			else if( purpose.type == GDSQuestConfig.PPS_TYPE.TRANSPORT )
			{
				GDSItemConfig.BaseInfo item;
				item = GameDataManager.ItemConfig.SearchImportant( purpose.item_id );
				if( item != null )
				{
					replaceTag.AddReplace( "<ITEM_NAME>", item.GetName() );
				}
			}
			else
			{
				// Every other purpose type fills <PPS_TRG> with the purpose's target name.
				replaceTag.AddReplace( "<PPS_TRG>", purpose.GetTargetName() );
			}

			// 概要.
			int idx;
			// Example: a show type of 2 gives index 1, the second title ID in TEXT_ID_PPS_TRG.
			idx = (int)showType - 1;
			m_LabelTitle.text = m_LabelTitle.ReplaceTag( GameDataManager.SystemText.SearchTextString( TEXT_ID_PPS_TRG[ idx ] ) );
		}

		//------------
		// TODO概要

		// ラベル更新.
		if( m_LabelSummary != null )
		{
			UILabelReplaceTag replaceTag;
			replaceTag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>( m_LabelSummary.gameObject );
			m_LabelSummary.SetCallbackReplaceTag( replaceTag.CallbackReplaceTag );

			if( _data.IsCompleted )
			{
				// 報告したい場所に変更.
				uint mapID;
				// The report destination ID goes through GetMapBaseID before the map lookup, and
				// the found map's name fills <PPS_MAP>.
				mapID = QuestUtil.GetReportDestinationID( _data.Quest.id );

				GDSMapConfig.MapBase mapBase;
				mapBase = GameDataManager.MapConfig.SearchMapBase( GDSMapConfig.GetMapBaseID(mapID) );
				if( mapBase != null )
				{
					replaceTag.AddReplace( "<PPS_MAP>", mapBase.GetName() );
				}

				// 概要「xxで報告しよう」.
				int idx;
				// Same 1-based mapping as the title: CLEAR minus one picks the summary text ID
				// for a cleared to-do.
				idx = (int)GDSQuestConfig.SHOW_TYPE.CLEAR - 1;
				m_LabelSummary.text = m_LabelSummary.ReplaceTag( GameDataManager.SystemText.SearchTextString( TEXT_ID_PPS_SUMMARY[ idx ] ) );
			}
			else
			{
				// Cleared first, so the empty check below also catches a failed quest lookup, not
				// only an empty description.
				m_LabelSummary.text = string.Empty;

				GDSQuestConfig.QuestBase questBase;
				questBase = GameDataManager.QuestConfig.SearchQuestConfig( _data.Quest.id );
				if( questBase != null )
				{
					// サブ目的ごとの説明文.
					m_LabelSummary.text = questBase.GetExtraPurposeText( _data.PurposeIdx );
				}

				// サブ目的毎の説明文が設定されていない場合、
				// 便利帳から持ってお詫びしている（以前の）概要文を設定する.
				if( string.IsNullOrEmpty( m_LabelSummary.text ) )
				{
					// Falls back to the purpose's general summary; the quick writer makes the same
					// call with true.
					GDSQuestConfig.SetPurposeSummaryText( purpose, m_LabelSummary, false );
				}
			}
		}
	}

	private void SetQuickText( Data _data )
	{
		GDSQuestQuickInfo.Purpose mainPurpose;
		mainPurpose = _data.QuickPurpose;
		GDSQuestConfig.Purpose subPurpose;
		subPurpose = _data.Purpose;

		GDSQuestConfig.SHOW_TYPE showType;
		// Quick rows use GetShowTypeQuick, and an UNKNOWN type still goes on when the purpose has
		// its own text ID, since that text can serve as the title.
		showType = GDSQuestConfig.GetShowTypeQuick( subPurpose.type );
		if( showType == GDSQuestConfig.SHOW_TYPE.UNKNOWN &&
			subPurpose.purpose_text_crc <= 0 )
		{
			return;
		}

		//------------
		// ラベル更新.
		if( m_LabelTitle != null )
		{
			UILabelReplaceTag replaceTag;
			replaceTag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>( m_LabelTitle.gameObject );
			m_LabelTitle.SetCallbackReplaceTag( replaceTag.CallbackReplaceTag );

			if( subPurpose.type == GDSQuestConfig.PPS_TYPE.TRANSPORT )
			{
				// 輸送したい貴重品名に変更.
				GDSItemConfig.BaseInfo item;
				item = GameDataManager.ItemConfig.SearchImportant( subPurpose.item_id );
				if( item != null )
				{
					replaceTag.AddReplace( "<ITEM_NAME>", item.GetName() );
				}
			}
			else if( subPurpose.type == GDSQuestConfig.PPS_TYPE.REPORT )
			{
				// 報告クエストなら報告したいキャラに変更.
				GDSQuestConfig.Npc npc;
				npc = _data.Quest.SearchNpc( GDSQuestConfig.NPC_TYPE.REPORTED );
				GDSCharaConfig.CharaBase charaBase;
				charaBase = GameDataManager.CharaConfig.SearchCharaBase( npc.chara_id );
				if( charaBase != null )
				{
					replaceTag.AddReplace( "<CHR_NAME>", charaBase.GetName() );
				}
			}
			else
			{
				// ターゲットとタイプだけでは同じものが複数存在する恐れがあるので、
				// 名前も設定しておく.
				replaceTag.AddReplace( "<PPS_TRG>", subPurpose.GetTargetName() );
				// Popularity and daimaseki purposes also fill <RANK>, so a title text can show the
				// rank.
				if( subPurpose.type == GDSQuestConfig.PPS_TYPE.POPULAR ||
				 	subPurpose.type == GDSQuestConfig.PPS_TYPE.USE_DAIMASEKI )
				{
					// 名前の文字列をもう一つ作るとき用.
					replaceTag.AddReplace( "<RANK>", subPurpose.rank.ToString() );
				}
			}

			string text = null;
			// A positive purpose_text_crc makes the quest's own text the title; when that is
			// missing or empty, the system text chosen by show type is used instead.
			if( subPurpose.purpose_text_crc > 0 )
			{
				// ターゲット名、「入手」「狩り」クリア」だけでは表示できないケースがあるので、
				// クエストから文章を拾っている.
				text = GameDataManager.QuestText.SearchTextString( subPurpose.purpose_text_crc );
			}
			if( string.IsNullOrEmpty( text ) )
			{
				// ターゲット名、「入手」「狩り」クリア」だけで表示できる場合は、それをタイトルにする.
				int idx;
				idx = (int)showType - 1;
				text = GameDataManager.SystemText.SearchTextString( TEXT_ID_PPS_TRG[ idx ] );
			}

			// パース.
			text = m_LabelTitle.ReplaceTag( text );

			// 概要.
			m_LabelTitle.text = text;
		}

		//------------
		// 概要ラベル更新.
		if( m_LabelSummary != null )
		{
			// Emptied first, so the fallback below also runs when the quest lookup fails.
			m_LabelSummary.text = string.Empty;

			GDSQuestConfig.QuestBase questBase;
			questBase = GameDataManager.QuestConfig.SearchQuestConfig( _data.Quest.id );
			if( questBase != null )
			{
				// サブ目的ごとの説明文.
				m_LabelSummary.text = questBase.GetExtraPurposeText( _data.PurposeIdx );
			}

			// サブ目的毎の説明文が設定されていない場合、
			// 便利帳から持ってお詫びしている（以前の）概要文を設定する.
			if( string.IsNullOrEmpty( m_LabelSummary.text ) )
			{
				GDSQuestConfig.SetPurposeSummaryText( subPurpose, m_LabelSummary, true );
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
