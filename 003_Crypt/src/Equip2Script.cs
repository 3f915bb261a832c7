/*
 * Runs an equipment menu that lists owned weapons and armor for the active slot tab on a scrolling
 * conveyor. The player equips by dropping or tapping an icon and unequips by throwing a slot icon
 * or confirming a removal, and each change is mirrored on a preview character model and in the
 * character status. BuildMenu must finish before any handler runs, because it creates the detail
 * windows, the menu character, the tab table and the job and ride icon lists that the handlers
 * use. Every change goes through ChangeEquip, which swaps model parts, takes off conflicting slots
 * through CheckRemoveEquip and the remove table built in Awake, and collects stat differences that
 * ChangeEquipFinish hands to the StatusPopup coroutine. Job and ride selection are separate
 * screens entered and left by coroutines on m_coroutiner, which Update steps each frame, and
 * m_cur_mode tells the back button which screen is showing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class Equip2Script : MonoBehaviour {
#region SERIALIZE_FIELDS
	/// <summary>
	/// Tab buttons for the six slot tabs. BuildMenu activates the one at index 2 to match the
	/// starting Body tab, and ChangeTab turns a clicked button into a TabType by its GameObject
	/// name through GetTabType.
	/// </summary>
	[SerializeField] MainMenuCommon.TabSet m_TabSet = new MainMenuCommon.TabSet();

	/// <summary>
	/// Scrolling list that holds one icon per entry of m_select_data_list. SetupIcon gives it the
	/// add and remove callbacks and the entry count, and LateUpdate locks its scrolling whenever
	/// IsDisableControl is true.
	/// </summary>
	[SerializeField] MenuCommonConveyor m_Conveyor = null;
	/// <summary>
	/// Scroll host for the ride icons. InitRide enables it only when there are more than three ride
	/// entries, and every ride icon is created as its child.
	/// </summary>
	[SerializeField] UIDraggablePanel m_RideDraggable = null;
	/// <summary>
	/// InitRide sets its x scale to the ride count times RIDE_ICON_WIDTH plus 88, so four rides
	/// give 4 × 184 + 88 = 824.
	/// </summary>
	[SerializeField] UISprite m_RideDragSize = null;

	// パネル
	[SerializeField] UIPanel m_DragPanel = null;
	[SerializeField] UIPanel m_CommonPanel = null;
	/// <summary>
	/// Faded out together with m_DragPanel when the job or ride screen opens, and faded back in
	/// when that screen closes.
	/// </summary>
	[SerializeField] UIPanel m_EquipPanel = null;
	/// <summary>
	/// Parent of the job icons. When the job screen opens it slides from x = screen width to x 0.
	/// </summary>
	[SerializeField] UIPanel m_JobPanel = null;
	/// <summary>
	/// Ride screen panel. ChangeEquipToRideSelect slides it in from the right edge, and
	/// m_RideDragPanel copies its position at each step of the slide.
	/// </summary>
	[SerializeField] UIPanel m_RidePanel = null;
	[SerializeField] UIPanel m_RideDragPanel = null;
	/// <summary>
	/// Parent for icons being dragged and for thrown-icon clones. IsExistMoveIcon looks for an
	/// EquipIcon under it, and while one exists most input handlers refuse to act.
	/// </summary>
	[SerializeField] UIPanel m_MovePanel = null;
	/// <summary>
	/// While this panel's GameObject is active, LateUpdate keeps the menu character from taking
	/// input.
	/// </summary>
	[SerializeField] UIPanel m_TutorialPanel = null;
	[SerializeField] UIPanel m_PopupPanel = null;

	// アトラス
	[SerializeField] UIAtlas m_EquipAtlas = null;
	[SerializeField] UIAtlas m_IconWinAtlas = null;
	[SerializeField] UIAtlas m_IconPartsAtlas = null;
	[SerializeField] UIAtlas m_JobIconAtlas = null;

	// フォント
	[SerializeField] UIFont m_EquipInfoSkipFont = null;
	[SerializeField] UIFont m_EquipInfoRodanFont = null;
	[SerializeField] UIFont m_EquipInfoRodanY4Font = null;

	// レイアウト
	[SerializeField] EquipInfo[] m_EquipInfo = null;

	// チュートリアル
	[SerializeField] UITexture m_TutorialTexture = null;

	// ポップアップ
	[SerializeField] EquipPopup m_EquipPopup = null;

	// ジョブ系
	[SerializeField] GameObject m_JobInfoWin = null;
	/// <summary>
	/// Receives the description of the job under m_job_cursor from UpdateJobInfoText.
	/// </summary>
	[SerializeField] UILabelGradation m_JobInfoText = null;
	[SerializeField] GameObject m_JobButtonOk = null;
	[SerializeField] MenuCommonButton m_JobChangeButton = null;
	[SerializeField] UILabelGradation m_JobChangeLabel = null;
	/// <summary>
	/// InitJob tints every widget under this object grey (128,128,128) and disables its first
	/// collider when fewer than two job stones are owned.
	/// </summary>
	[SerializeField] GameObject m_JobChange = null;

	// ライド装備
	[SerializeField] GameObject m_RideEquip = null;
	/// <summary>
	/// InitRide disables its collider when the player owns no ride item.
	/// </summary>
	[SerializeField] MenuCommonButton m_RideButton = null;
	/// <summary>
	/// Shown over the ride slot in place of an icon when the mounted item id is 0, or when the item
	/// is not of the IMPORTANT category with the RIDE type.
	/// </summary>
	[SerializeField] GameObject m_RideIconCovor = null;
	[SerializeField] GameObject m_RideIconParent = null;
	/// <summary>
	/// Its widgets are set fully transparent when the ride screen opens and are faded in afterwards
	/// by the coroutine tracked in m_info_coroutine_id.
	/// </summary>
	[SerializeField] GameObject m_RideInfoWin = null;
	[SerializeField] UILabelGradation m_RideInfoText = null;

	// その他
	[SerializeField] UISprite m_SetEffSprite = null;
	/// <summary>
	/// Shown only while MenuUtil.IsValidRankEffect accepts the current rank effect list.
	/// m_SetEffSprite is shown while a set effect is active.
	/// </summary>
	[SerializeField] UISprite m_RankEffSprite = null;

	// 共通色 -----
	public static readonly Color sm_color_status_up = new Color32(14, 161, 28, 255);
	public static readonly Color sm_color_status_down = new Color32(208, 1, 7, 255);
	public static readonly Color sm_color_status_normal = new Color32(28, 28, 28, 255);
#endregion // SERIALIZE_FIELDS

#region TYPE
	/// <summary>
	/// 装備部位タブのタイプ.
	/// </summary>
	[Serializable]
	public enum TabType {
		/// <summary>
		/// Tab kinds used as keys of m_tab_table. The explicit values leave gaps: Body and Arm take
		/// 7 and 8 after Head = 6, and Accessory and None take 11 and 12 after Leg = 10. GetTabType
		/// returns None for a button name it does not know.
		/// </summary>
		Weapon = -1,
		Head = 6,
		Body,
		Arm,
		Leg = 10,
		Accessory,
		None,
	}

	/// <summary>
	/// アイテムデータ.
	/// </summary>
	public struct ItemData {
		/// <summary>
		/// Catalog data of one listed item plus the inventory handle it came from. An entry whose
		/// m_item_id is 0 is the empty remove entry that SetupList puts first on non-weapon tabs.
		/// </summary>
		public INVENTORY_HANDLE m_handle; // ハンドル.
		public uint m_item_id;            // アイテムID.
		public uint m_item_ctgy;          // カテゴリ.
		public uint m_item_type;          // アイテムタイプ.
		public string m_model_id;         // モデルID.
		public uint m_skill_num;          // スキル数.

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public ItemData( object _dummy ) {
			// The argument is ignored. This overload only serves to give a zero handle, zero ids
			// and an empty model id, which PartsData uses as its default item data.
			m_handle = new INVENTORY_HANDLE( 0 );
			m_item_id = 0;
			m_item_ctgy = 0;
			m_item_type = 0;
			m_model_id = string.Empty;
			m_skill_num = 0;
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public ItemData( GDSItemConfig.EquipInfo _info, INVENTORY_HANDLE _handle, uint _skill_num ) {
			// The skill count comes from the caller rather than from _info. SetupList passes the
			// inventory entry's eskill_list_num, and ConveyorAddIcon shows a skill effect only
			// when that count is above zero.
			m_handle = _handle;
			m_item_id = _info.item_id;
			m_item_ctgy = _info.item_ctgy;
			m_item_type = _info.item_type;
			m_model_id = _info.model_id;
			m_skill_num = _skill_num;
		}
	}
#endregion // TYPE

#region CLASS
	/// <summary>
	/// パーツ消費管理データ.
	/// </summary>
	[Serializable]
	public class PartsData {
		public bool m_is_weapon = false; // 武器フラグ.
		public string m_name = string.Empty; //名前.
		/// <summary>
		/// Defaults to the zeroed ItemData, so a PartsData built with the plain constructor is the
		/// empty remove entry with item id 0.
		/// </summary>
		public ItemData m_item_data = new ItemData( null ); // アイテムデータ.

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public PartsData( ) {}
	}

	/// <summary>
	/// アイコン情報.
	/// </summary>
	[Serializable]
	public class IconInfo {
		/// <summary>
		/// One IconInfo exists per conveyor index. SetupIcon creates it with only m_parts_data set,
		/// CreateIcon fills the object, icon, button and contents fields when the conveyor shows
		/// that index, and ConveyorRemoveIcon clears m_item_icon again.
		/// </summary>
		public GameObject m_game_object; // ゲームオブジェクト.
		public MainMenuItemIcon m_item_icon; // アイテムアイコン.
		public MenuCommonButton m_common_button; // 共通ボタン.
		public PartsData m_parts_data; // パーツデータ.
		public GameObject m_rare_parent; // レア.
		public EquipContents m_contents; // 中身コンポーネント
		public int m_easy_status_index; // 簡易ステータスのインデックス.
	}

	/// <summary>
	/// タブ管理情報.
	/// </summary>
	[Serializable]
	public class TabInfo {
		/// <summary>
		/// Saved conveyor position for this tab. ChangeTab stores the conveyor's
		/// m_PanelPosOnVirtualArea here before switching, SetupIcon restores it, and a successful
		/// job change resets it to zero.
		/// </summary>
		public Vector3 m_pos = Vector3.zero; // パネル座標.

		/* ここからは定義情報 */
		public TabType m_tab_type = TabType.None; // タイプ.
		public string m_tab_id = string.Empty; // タイプID.
		/// <summary>
		/// Equip parts shown as the top slots of this tab. A length of 1, 2 or 3 decides which of
		/// the m_EquipInfo slots UpdateEquip and RemoveCheck use.
		/// </summary>
		public GDDCharaStatus.EQUIUP_PARTS[] m_category; // 装備部位.
		/// <summary>
		/// Copied to MainMenuChara.CameraIndex when this tab is selected.
		/// </summary>
		public int m_cam_idx = 0; // カメラインデックス.
		/// <summary>
		/// Becomes MainMenuItemIcon.EasyStatusIndex in SetupIcon. On the weapon tab it is then
		/// replaced according to the equipped main weapon's type.
		/// </summary>
		public int m_easy_idx = 0; // 簡易ステータスのステータスインデックス.

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public TabInfo( TabType _type, string _type_id, GDDCharaStatus.EQUIUP_PARTS[] _category, int _cam_idx, int _easy_idx ) {
			m_pos = Vector3.zero;
			m_tab_type = _type;
			m_tab_id = _type_id;
			m_category = _category;
			m_cam_idx = _cam_idx;
			m_easy_idx = _easy_idx;
		}
	}

	/// <summary>
	/// 装備アイコン情報.
	/// </summary>
	[Serializable]
	public class EquipInfo {
		// 表示オブジェクト -----
		public GameObject m_Parent = null;
		/// <summary>
		/// Background sprite. OnDropIconEvent adds its half scale, with y negated, to the slot
		/// position to get the drop point.
		/// </summary>
		public UISprite m_BgSprite = null;
		public UISprite m_CategoryIcon = null;
		/// <summary>
		/// Lock cover shown on an empty slot when LockCheck returns true; it takes the place of the
		/// category label.
		/// </summary>
		public UISprite m_CoverSprite = null;
		public UILabel m_CategoryLabel = null;
		public MenuCommonIcon m_CommonIcon = null;
		// 通信対象 -----
		[HideInInspector]
		public INVENTORY_HANDLE m_Handle = new INVENTORY_HANDLE( 0 ); // 装備アイテムハンドル.
		/// <summary>
		/// m_Category stays NUM until Setup assigns a real part. GetEquipInfo compares against this
		/// field to find a slot by category.
		/// </summary>
		[HideInInspector]
		public GDDCharaStatus.EQUIUP_PARTS m_Category = GDDCharaStatus.EQUIUP_PARTS.NUM; // ECategoryCode.
		// ドラッグ交換 -----
		public BoxCollider m_Collider = null;
		// SE用 -----
		public uint m_ItemId = 0;
		// セットエフェクト用 -----
		public UISprite m_SetEffSprite = null;

		/// <summary>
		/// 装備品スロットを生成.
		/// </summary>
		public void Setup( GDDCharaStatus.EQUIUP_PARTS _ctgy,
						   INVENTORY_HANDLE _handle,
						   GameDataCommon.JOB _job_id, GDSItemConfig.SetEffect _set_eff,
						   GDSItemConfig.RankEffectData[] _rank_eff,
						   Vector3 _pos,
						   Dictionary<ulong, ulong[]> _table,
						   params EquipInfo[] _infos ) {
			// 座標を設定
			m_Parent.transform.localPosition = _pos;
			// カテゴリー名
			m_Category = _ctgy;
			// The label and category icon are set on every call, even for a filled slot, because
			// the steps below only toggle their visibility.
			m_CategoryLabel.text = GetCategoryText( _ctgy );
			m_CategoryIcon.spriteName = MenuUtil.GetEquipCategorySpriteName( _ctgy );
			// A filled slot shows the item icon and hides the cover, the category icon and the
			// label.
			if ( !_handle.IsNull ) { // 装備品あり
				INVENTORY_HANDLE up_handle = _handle;
				uint up_item_id = PlayDataManager.InventoryStatus.GetItemID( up_handle );
				// is_same compares the id this slot showed last time with the catalog id of the
				// new item for the current job. When they match, the icon below is neither
				// unloaded nor reloaded.
				bool is_same = m_ItemId == GameDataManager.ItemConfig.SearchEquip( up_item_id, _job_id ).item_id;
				m_ItemId = up_item_id;
				m_Handle = up_handle;
				Common.Utility.SetActive( m_CommonIcon, true );
				Common.Utility.SetActive( m_CoverSprite, false );
				Common.Utility.SetActive( m_CategoryIcon, false );
				Common.Utility.SetActive( m_CategoryLabel, false );

				// The set-effect line is shown when the item belongs to the active set effect or
				// to any of the active rank effects.
				if ( ( _set_eff != null && _set_eff.IsContainItem( up_item_id ) )
					|| ( _rank_eff != null && MenuUtil.IsContainRankEffectItem( _rank_eff, up_item_id ) ) ) {
					// セットエフェクト.
					MenuUtil.SetSetEffectLine( m_SetEffSprite, true );
				} else {
					// セットエフェクトではない.
					MenuUtil.SetSetEffectLine( m_SetEffSprite, false );
				}

				// A new icon sized EQUIP_ICON_SIZE is loaded only when the item changed, with its
				// sprite name built by ItemIconIdToSpriteName.
				if ( !is_same ) {
					m_CommonIcon.UnloadIcon();
					m_CommonIcon.IconName = ItemIconIdToSpriteName( m_ItemId, _job_id );
					m_CommonIcon.InitSize = EQUIP_ICON_SIZE;
					m_CommonIcon.LoadIcon();
				}
			} else {								// 装備品なし
				// An empty slot zeroes m_ItemId. That makes IsRemoved true and ensures the next
				// Setup with a filled slot sees a changed item and reloads the icon.
				m_ItemId = 0;
				m_Handle = new INVENTORY_HANDLE(0);
				Common.Utility.SetActive( m_CategoryIcon, true );
				Common.Utility.SetActive( m_SetEffSprite, false );
				// _table and _infos are passed on so LockCheck can see what the sibling slots of
				// this tab hold.
				if ( LockCheck( _ctgy, _table, _infos ) ) {
					Common.Utility.SetActive( m_CoverSprite, true );
					Common.Utility.SetActive( m_CategoryLabel, false );
				} else {
					Common.Utility.SetActive( m_CoverSprite, false );
					Common.Utility.SetActive( m_CategoryLabel, true );
				}
				Common.Utility.SetActive( m_CommonIcon, false );
			}
		}

		/// <summary>
		/// CategoryをにEditChara.Partを変換.
		/// </summary>
		public EditChara.Parts GetEditCharaPartsCategory(){
			// Weapon and crystal slots have no case in GetEditCharaParts and come back as
			// EditChara.Parts.NUM.
			return Equip2Script.GetEditCharaParts( m_Category );
		}

		// プロパティ
		public bool IsActive {
			// Shows or hides the whole slot object. UpdateEquip uses it to choose the 1-, 2- or
			// 3-slot layout, and most slot searches skip inactive slots.
			get { return this.m_Parent.activeSelf; }
			set { this.m_Parent.SetActive( value ); }
		}
		public bool IsRemoved {
			// True whenever the slot holds no item, which is the state after a Setup that received
			// a null handle.
			get { return ( m_ItemId == 0 ); }
		}

		/// <summary>
		/// Decides whether an empty slot is locked. Arm and leg slots are locked while the player's
		/// current body slot holds an ARMOR item of type BODYSET. Otherwise body slots are never
		/// locked, and neither is a slot with no siblings in _infos. For each filled sibling, its
		/// category and type key is looked up in _table, and the slot is locked if any key in that
		/// entry equals a type key that belongs to _parts. One-slot tabs pass no siblings, so only
		/// the arm/leg rule applies to them.
		/// </summary>
		public static bool LockCheck( GDDCharaStatus.EQUIUP_PARTS _parts, Dictionary<ulong, ulong[]> _table, params EquipInfo[] _infos ) {
			GameDataCommon.JOB job_id = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
			// ハイブリット装備はアーム・レッグが鍵マーク.
			if ( _parts == GDDCharaStatus.EQUIUP_PARTS.ARM
				|| _parts == GDDCharaStatus.EQUIUP_PARTS.LEG ) {
				// Reads the body slot of the player's current equip handle, whatever tab is open.
				INVENTORY_HANDLE item_handle = PlayDataManager.PlayerData.CurEquipHandle.equip_slot[( int )GDDCharaStatus.EQUIUP_PARTS.BODY];
				uint item_id = PlayDataManager.InventoryStatus.GetItemID( item_handle );
				GDSItemConfig.EquipInfo item_info = GameDataManager.ItemConfig.SearchEquip( item_id, job_id );
				if ( item_info != null
					&& item_info.item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR
					&& item_info.item_type == ( uint )GDSItemConfig.TYPE.BODYSET ) {
					return true;
				}
			}

			// 選択策と同じ階級の装備がない時ロック.
			if ( _infos.Length == 0 || _parts == GDDCharaStatus.EQUIUP_PARTS.BODY ) {
				return false;
			}
			// Type keys that can occupy _parts; for LEG this is the single ARMOR/CONSUME_QUEST
			// key. A part with no case gives an empty array and so can never be locked here.
			ulong[] check_infos = CollectEquipPartsItemType( _parts );
			foreach ( EquipInfo info in _infos ) {
				if ( info.m_Handle.IsNull ) {
					continue;
				}
				// Siblings whose item id has no equip entry for the current job are skipped.
				GDSItemConfig.EquipInfo item_info = GameDataManager.ItemConfig.SearchEquip( info.m_ItemId, job_id );
				if ( item_info == null ) {
					continue;
				}
				// A sibling whose key has no entry in _table cannot lock anything.
				ulong key = RmvKey( item_info.item_ctgy, item_info.item_type );
				if ( _table.ContainsKey( key ) ) {
					foreach ( ulong temp_key in _table[key] ) {
						foreach ( ulong check_key in check_infos ) {
							if ( check_key == temp_key ) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// パラメータ管理情報.
	/// </summary>
	[Serializable]
	public class ParamInfo {
		public GameObject m_Parent = null; //親.
		public UILabel m_TitleLabel = null; // 一覧に沿ったヘッダー.
		public UILabelGradation m_ValueLabel = null; // 一覧に沿って表示.
		public UISprite m_UpDownSprite = null; // 上下アイコンを表示(現状は使っていない).
	}
#endregion // CLASS

#region CONST
	// アイコンサイズ.
	public static readonly Vector3 ICON_SIZE = new Vector3( 108.0f, 108.0f, 1.0f );
	/// <summary>
	/// Size given to slot icons in EquipInfo.Setup; conveyor icons do not use it.
	/// </summary>
	public static readonly Vector3 EQUIP_ICON_SIZE = new Vector3( 96.0f, 96.0f, 1.0f );

	// アイコンが押された時のオフセット.
	public static readonly Vector3 PRESS_ICON_OFFSET = new Vector3( -2.0f, 4.0f );

	// ライド関係.
	public const float RIDE_ICON_WIDTH = 184.0f;
	public const float RIDE_ICON_PADDING = 44.0f;
	/// <summary>
	/// Start position of the first ride icon. InitRide picks the entry at Clamp(count − 1, 0, 2),
	/// so one ride starts at x 230, two at x 139, and three or more at x 47. Each further icon sits
	/// RIDE_ICON_WIDTH (184) to the right.
	/// </summary>
	public static readonly Vector3[ ] RIDE_ICON_BASE_POS = new Vector3[] {
	new Vector3( 230.0f, -808.0f ),
		new Vector3( 139.0f, -808.0f ),
		new Vector3( 47.0f, -808.0f ),
	};

	// 装備タブ名.
	private const string TAB_BUTTON_WEAPON_NAME = @"tub_icon0_off";
	/// <summary>
	/// GetTabType compares a clicked tab button's GameObject name with these names. A button whose
	/// name matches none of them yields TabType.None and is ignored.
	/// </summary>
	private const string TAB_BUTTON_HEAD_NAME = @"tub_icon1_off";
	private const string TAB_BUTTON_BODY_NAME = @"tub_icon2_off";
	private const string TAB_BUTTON_HAND_NAME = @"tub_icon3_off";
	private const string TAB_BUTTON_LEG_NAME = @"tub_icon4_off";
	private const string TAB_BUTTON_ACCESSORY_NAME = @"tub_icon5_off";

	// アイコン設定関係.
	private const float ICON_WIDTH = 148.0f;
	private const float ICON_OFFSET = 26.0f;

	// キャラ設定関係.
	private const string EMPTY_MODEL_ID = "cb0010";
	private const string EMPTY_ICON_SPRITE_NAME = "999999999";

	// ウィンドウ管理用.
	private const string MENU_YES_NO_WIN_ID = "YesNoWindow";
	/// <summary>
	/// Resource ids loaded through MenuResourceManager in BuildMenu. Each is removed from the
	/// manager right after its object has been created.
	/// </summary>
	private const string MENU_TCH_WAIT_WIN = "TouchWaitWindow";

	// その他リソース
	private const string MENU_NEXT_ICON = "NextIcon";
	private const string MENU_ITEM_STATUS = "MainMenuItemStatus";
	private const string MENU_MENU_CHARA = "MainMenuChara";

	/// <summary>
	/// Effect resource requested in ChangeEquipToJobSelect, spawned in OnJobItemClick, and released
	/// in OnDestroy if it is still loaded.
	/// </summary>
	private const string EFF_JOB_CHANGE = "eo002800";
#endregion // CONST

#region VARIABLE
	/// <summary>
	/// Menu character created in BuildMenu. It shows the preview model, takes the camera index,
	/// job, ride and equipment previews, and is destroyed in EndEquipMenu.
	/// </summary>
	private MainMenuChara m_main_menu_chara = null;
	/// <summary>
	/// Detail window for the tapped item. Its equip, remove, page-change and outside-press
	/// callbacks all route back to this script.
	/// </summary>
	private MainMenuItemStatus m_item_status_main = null;
	/// <summary>
	/// Second detail window, showing the item currently in the target slot beside
	/// m_item_status_main. OnPageChangeFunc keeps its page in step with the main window.
	/// </summary>
	private MainMenuItemStatus m_item_status_prev = null;
	private MenuYesNoWindow m_yes_no_window = null;
	private MenuTouchWaitWindow m_touch_wait_window = null;
	private EditChara m_edit_chara = null;
	/// <summary>
	/// Update calls MoveNext once per frame, so every coroutine started here advances only while
	/// this component is updating. Start returns an id that can be passed to IsExist and Abort.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	private TabInfo m_cur_tab = null;
	/// <summary>
	/// Entries for the current tab in conveyor order. Index i here matches conveyor object i and
	/// m_icon_info_list[i].
	/// </summary>
	private List<PartsData> m_select_data_list = new List<PartsData>();
	/// <summary>
	/// Rebuilt by SetupIcon with the same length as m_select_data_list. An entry stays null where
	/// its data was null.
	/// </summary>
	private IconInfo[] m_icon_info_list = null;
	private Dictionary<TabType, TabInfo> m_tab_table = new Dictionary<TabType, TabInfo>();
	/// <summary>
	/// Six-entry arrays, indexed by EquipPopup.Type, that MenuUtil.SetEquipCharaStatus fills with
	/// stat changes. ChangeEquipFinish hands copies to StatusPopup, and ClearDiffStatus then
	/// allocates fresh zeroed arrays.
	/// </summary>
	private int[] m_diff_chara_status = null;
	private int[] m_max_equip_status = null;
	/// <summary>
	/// When false, the non-weapon branch of ChangeEquip passes null instead of m_max_equip_status.
	/// CheckRemoveEquip clears it on an automatic removal, and ClearDiffStatus sets it back to
	/// true.
	/// </summary>
	private bool m_enable_max_equip_status;
	/// <summary>
	/// Original text position, window position and window scale of the yes/no window, captured in
	/// BuildMenu. RemoveCheck applies its offset to these values each time, so the offset never
	/// adds up on an already moved window.
	/// </summary>
	private Vector3 m_win_yn_txt_pos = Vector3.zero;
	private Vector3 m_win_yn_pos = Vector3.zero;
	private Vector3 m_win_yn_scl = Vector3.zero;
	public MenuMyChara MyChara { get; set; }
	public MyCharaParam Param { get; set; }
	/// <summary>
	/// Needs Param. BuildMenu builds one from the player's status when nothing was assigned
	/// beforehand.
	/// </summary>
	public GDDCharaStatus CharaStatus { get { return Param.m_chara_status; } }
	public MainMenuItemStatus ItemStatus { get { return m_item_status_main; } }
	public EquipInfo[] EquipSlot
	{
		get { return this.m_EquipInfo; }
	}
	public MenuCommonConveyor Conveyor
	{
		get { return this.m_Conveyor; }
	}
	public GameObject IconRoot
	{
		get { return this.m_MovePanel.gameObject; }
	}
	private Mode m_cur_mode = Mode.Equip;
	public Mode MenuMode
	{
		get { return this.m_cur_mode; }
	}
	/// <summary>
	/// True while the main character's CharaLoader has a load in progress. A missing character or
	/// loader counts as not loading, so waits on this end at once.
	/// </summary>
	public bool IsLoading
	{
		get
		{
			EditChara edit_chara = CharaManager.GetMainChara( 0 );
			if ( edit_chara == null ) {
				return false;
			}
			CharaLoader edit_chara_loader = edit_chara.GetComponent<CharaLoader>();
			if ( edit_chara_loader == null ) {
				return false;
			}
			return 0 < edit_chara_loader.LoadingCount;
		}
	}
	/// <summary>
	/// Maps a job id to its icon. ChangeEquipToJobSelect looks up the current job here, so the
	/// current job must be one of the four jobs InitJob creates.
	/// </summary>
	private Dictionary<GameDataCommon.JOB, GameObject> m_job_icon_list = new Dictionary<GameDataCommon.JOB, GameObject>();
	private MainMenuCommon.Cursor m_job_cursor = new MainMenuCommon.Cursor();
	/// <summary>
	/// Id of the info-window fade started by the job or ride transition. The way back aborts it if
	/// it is still running.
	/// </summary>
	private int m_info_coroutine_id = -1;
	/// <summary>
	/// Maps an item key made by RmvKey to the keys of the item kinds that equipping it takes off.
	/// Awake builds it for eight WEAPON and ARMOR kinds, and ChangeEquip, LockCheck and
	/// CheckRemoveEquip read it.
	/// </summary>
	private Dictionary<ulong, ulong[]> m_remove_armor_table = new Dictionary<ulong, ulong[]>();

	// ライド.
	private MainMenuCommon.Cursor m_ride_cursor = new MainMenuCommon.Cursor();
	/// <summary>
	/// Maps a ride item id to its icon; used to put the cursor on the mounted ride.
	/// </summary>
	private Dictionary<uint, GameObject> m_ride_icon_list = new Dictionary<uint, GameObject>();
	/// <summary>
	/// Texture request for the ride shown in the Leg tab's ride slot. SetRideIcon unloads the
	/// previous request before making a new one, and OnDestroy unloads the last.
	/// </summary>
	private TexUICtx m_ride_tex_ctx = null;
	private GameObject m_ride_icon_obj = null;

	// セットエフェクト.
	private GDSItemConfig.SetEffect m_new_set_eff = null;
	/// <summary>
	/// Effects in force before the current change. StatusPopup compares them with m_new_set_eff and
	/// m_new_rank_eff, and ClearDiffStatus copies new into last after each change.
	/// </summary>
	private GDSItemConfig.SetEffect m_last_set_eff = null;

	// ランクエフェクト.
	private GDSItemConfig.RankEffectData[] m_new_rank_eff = null;
	private GDSItemConfig.RankEffectData[] m_last_rank_eff = null;

	// ステータスポップアップ.
	private int m_status_popup_handle = -1;

	// SEid
	private int m_se_release = 0;
	/// <summary>
	/// Sound ids looked up by name in BuildMenu and handed to each conveyor icon's EquipContents as
	/// its release and error sounds.
	/// </summary>
	private int m_se_error = 0;
#endregion // VARIABLE

#region PROPERTY
	/// <summary>
	/// ジョブ変更中かどうか.
	/// </summary>
	public bool RunningTargetIcon { get; set; }
#endregion // PROPERTY

#region UNITY
	/// <summary>
	/// Hides a MenuCommonButton named "job_stone" if one exists anywhere under the root, then fills
	/// m_remove_armor_table.
	/// </summary>
	void Awake() {
		MenuCommonButton disable_button = Common.Utility.FindComponentChildren<MenuCommonButton>( "job_stone", transform.root.gameObject, false );
		if ( disable_button != null ) {
			disable_button.gameObject.SetActive( false );
		}

		ulong[] keys = new ulong[] {
			RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.MAGIC_SHINE ),
			RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.MATERIAL_OTHER ),
			RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.MASHROOM ),
			RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.PRESENT ),
			RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.MAGIC_SHINE ),
			RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.CONSUME_QUEST ),
			RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.MATERIAL_OTHER ),
			RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.AXE ),
		};
		foreach ( ulong key in keys ) {
			// Each row of up_list is a [category, type] pair; RmvKey packs each pair into the
			// removal list for this key.
			uint[][] up_list = MenuUtil.GetEquipRemoveList( ( uint )RmvCtgy( key ), ( uint )RmvType( key ) );
			List<ulong> remove_keys = new List<ulong>();
			for ( int i = 0; i < up_list.Length; ++i ) {
				remove_keys.Add( RmvKey( ( GDSItemConfig.CATEGORY )up_list[i][0], ( GDSItemConfig.TYPE )up_list[i][1] ) );
			}
			// The eight keys are distinct, so Add never meets an existing key; Dictionary.Add
			// throws if a key is repeated.
			m_remove_armor_table.Add( key, remove_keys.ToArray() );
		}
		RunningTargetIcon = false;
	}

	void OnDestroy() {
		// ジョブ変更エフェクト削除.
		if ( EffectManager.IsLoadedResource( EFF_JOB_CHANGE ) ) {
			EffectManager.RemoveResource( EFF_JOB_CHANGE );
		}

		if ( m_ride_tex_ctx != null ) {
			TextureUIHelper.UnloadRequestTexture( m_ride_tex_ctx );
			m_ride_tex_ctx = null;
		}
	}

	// マイキャラコントロールクラスのループ処理が変化したときに呼ばれます.
	void OnMyCharaLoopChange( MenuMyChara.ChangeType _type ) {
		// When the menu-in loop ends, the edit character is moved from its parked position back to
		// the origin and the tutorial starts.
		if ( _type == MenuMyChara.ChangeType.MenuInEnd ) {
			if ( MyChara != null
				&& m_main_menu_chara != null ) {
				// メニューキャラを待避.
				m_edit_chara.transform.position = Vector3.zero;
			}
			m_coroutiner.Start( ShowTutorial() );
		}
	}

	/// <summary>
	/// Refuses a loop change while UI control is globally disabled, or while a drag icon or
	/// tutorial text is active.
	/// </summary>
	bool OnCanMyCharaLoopChange() {
		if ( !GameManager.IsEnableUIControl() ) {
			return false;
		}
		if ( IsDisableControl() ) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Resets the edit character's face and hides it. A capture of the main character is requested
	/// only when MyChara reports the character was edited.
	/// </summary>
	public void CaptureChara() {
		if ( MyChara && m_edit_chara ) {
			m_edit_chara.PlayFaceAnime( GameCharaLogic.FaceType.Normal );
			m_edit_chara.gameObject.SetActive( false );
			if ( MyChara.IsEditChara ) {
				print( "CaptureChara" );
				CharaManager.CaptureMainChara( true, 0, PlayDataManager.PlayerData.PlayerStatus.PlayerID );
			}
		}
	}

	/// <summary>
	/// Does nothing; the menu is built by BuildMenu, which has to be started separately.
	/// </summary>
	IEnumerator Start() {
		yield break;
	}

	/// <summary>
	/// Builds the menu over several frames. Each prefab (menu character, item status, yes/no
	/// window, touch-wait window) is requested, polled once per frame until loaded, instantiated
	/// under this object's parent, then released from the resource manager. It then waits for the
	/// edit character to finish drawing and for its motions to load, creates the tab table, opens
	/// the Body tab, snapshots the set and rank effects, and initialises the job and ride lists.
	/// Handlers that touch the detail windows or m_cur_tab rely on this having finished.
	/// </summary>
	public IEnumerator BuildMenu() {
		if ( Param == null ) {
			Param = new MyCharaParam();
			Param.m_chara_status = PlayDataManager.PlayerData.PlayerStatus;
		}
		if ( MyChara != null ) {
			MyCharaLoopEquip equip_loop = MyChara.Controller.GetLoop<MyCharaLoopEquip>();
		}

		m_se_release = GameDataManager.SoundData.SearchSEID( "se_equip_release" );
		m_se_error = GameDataManager.SoundData.SearchSEID( "se_equip_error" );
		// Each row is {TabType, text id, equip parts, camera index, easy-status index}. The loop
		// below casts by position, so a row in a different order, or with a number that is not an
		// int, would throw InvalidCastException.
		object[][] tab_init = new object[][] {
			new object[] {
				TabType.Weapon, "0400", new GDDCharaStatus.EQUIUP_PARTS[] {
				GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON,
				GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON,
				GDDCharaStatus.EQUIUP_PARTS.CRYSTAL,
			}, 1, 0
			},
			new object[] {
				TabType.Head, "0501", new GDDCharaStatus.EQUIUP_PARTS[] {
				GDDCharaStatus.EQUIUP_PARTS.HEAD,
			}, 0, 4
			},
			new object[] {
				TabType.Body, "0502", new GDDCharaStatus.EQUIUP_PARTS[] {
				GDDCharaStatus.EQUIUP_PARTS.BODY,
				GDDCharaStatus.EQUIUP_PARTS.WAIST,
			}, 1, 4
			},
			new object[] {
				TabType.Arm, "0504", new GDDCharaStatus.EQUIUP_PARTS[] {
				GDDCharaStatus.EQUIUP_PARTS.ARM,
			}, 1, 4
			},
			new object[] {
				TabType.Leg, "0503", new GDDCharaStatus.EQUIUP_PARTS[] {
				GDDCharaStatus.EQUIUP_PARTS.LEG,
			}, 2, 4
			},
			new object[] {
				TabType.Accessory, "0511", new GDDCharaStatus.EQUIUP_PARTS[] {
				GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1,
				GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2,
				GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3,
			}, 1, 4
			},
		};
		foreach ( object[] tab in tab_init ) {
			TabType tab_type = ( TabType )tab[0];
			string tab_id = ( string )tab[1];
			GDDCharaStatus.EQUIUP_PARTS[] tab_category = ( GDDCharaStatus.EQUIUP_PARTS[] )tab[2];
			int cam_idx = ( int )tab[3];
			int easy_idx = ( int )tab[4];
			m_tab_table.Add( tab_type, new TabInfo(
				tab_type, tab_id, tab_category, cam_idx, easy_idx
			) );
		}

		// コントロールメッセージの設定
		ControlMessage.Setup( "control_message_chara_make_job", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.CharaMake );

		// Starts with zeroed diff arrays, so the first change reports only its own differences.
		ClearDiffStatus();

		// menu_chara
		MenuResourceManager.LoadResource( MENU_MENU_CHARA );
		while ( !MenuResourceManager.IsLoadedResource( MENU_MENU_CHARA ) ) {
			yield return null;
		}
		GameObject menu_chara = MenuResourceManager.CreateGameObject( MENU_MENU_CHARA );
		menu_chara.transform.parent = base.transform.parent;
		menu_chara.transform.localPosition = Vector3.zero;
		m_main_menu_chara = menu_chara.GetComponentInChildren<MainMenuChara>();
		m_main_menu_chara.CharaStatus = CharaStatus;
		// OnItemOnly routes the menu character's item-only toggle to OnItemOnlyClick, which asks
		// for confirmation first.
		m_main_menu_chara.OnItemOnly = OnItemOnlyClick;
		m_main_menu_chara.OnChangeHelm = delegate (bool b) {
			if ( MyChara != null ) {
				MyChara.IsEditChara = true;
			}
		};
		// When a MyChara is present, the menu character is placed at x 1000 instead of the origin.
		if ( MyChara != null && m_main_menu_chara != null ) {
			m_main_menu_chara.CharaPos = new Vector3( 1000, 0 );
		}
		MenuResourceManager.RemoveResource( MENU_MENU_CHARA );

		// Unless the intro animation is switched off, every MyCharaMenuAnime under the menu
		// character is moved to x 10000.
		if ( MyChara != null && MyChara.Controller.GetLoop<MyCharaLoop>().IsAnimeInOff == false ) {
			MyCharaMenuAnime[] animes = menu_chara.GetComponentsInChildren<MyCharaMenuAnime>();
			foreach ( MyCharaMenuAnime anime in animes ) {
				anime.transform.localPosition = new Vector3( 10000f, 0 );
			}
		}

		// item_status_map.
		MenuResourceManager.LoadResource( MENU_ITEM_STATUS );
		while ( !MenuResourceManager.IsLoadedResource( MENU_ITEM_STATUS ) ) {
			yield return null;
		}
		this.m_item_status_main = MenuResourceManager.CreateGameObject( MENU_ITEM_STATUS ).GetComponent<MainMenuItemStatus>();
		this.m_item_status_main.transform.parent = base.transform.parent;
		this.m_item_status_main.transform.localPosition = Vector3.zero;
		this.m_item_status_main.OnItemEquipFunc = OnEquipButtonClick;
		this.m_item_status_main.OnItemRemoveFunc = OnRemoveButtonClick;
		this.m_item_status_main.OnPageChangeFunc = OnPageChangeFunc;
		this.m_item_status_main.OnWindowOutFunc = OnWindowOutPress;
		this.m_item_status_main.OnHideFunc = OnWindowOutPress;

		// The second window comes from the same loaded prefab. It keeps its prefab position and
		// gets no page-change callback, since OnPageChangeFunc sets its page from the main window.
		this.m_item_status_prev = MenuResourceManager.CreateGameObject( MENU_ITEM_STATUS ).GetComponent<MainMenuItemStatus>();
		this.m_item_status_prev.transform.parent = base.transform.parent;
		this.m_item_status_prev.OnItemEquipFunc = OnEquipButtonClick;
		this.m_item_status_prev.OnItemRemoveFunc = OnRemoveButtonClick;
		this.m_item_status_prev.OnPageChangeFunc = null;
		this.m_item_status_prev.OnHideFunc = OnWindowOutPress;

		MenuResourceManager.RemoveResource( MENU_ITEM_STATUS );

		m_TabSet.Setup();
		m_TabSet.IsActive = true;

		MenuResourceManager.LoadResource( MENU_YES_NO_WIN_ID );
		while ( !MenuResourceManager.IsLoadedResource( MENU_YES_NO_WIN_ID ) ) {
			yield return null;
		}
		this.m_yes_no_window = MenuResourceManager.CreateGameObject( MENU_YES_NO_WIN_ID ).GetComponent<MenuYesNoWindow>();
		this.m_yes_no_window.transform.parent = base.transform.parent;
		// RemoveCheck applies its offset to these captured originals.
		m_win_yn_txt_pos = m_yes_no_window.WinText.transform.localPosition;
		m_win_yn_pos = m_yes_no_window.WinSpr.transform.localPosition;
		m_win_yn_scl = m_yes_no_window.WinSpr.transform.localScale;
		MenuResourceManager.RemoveResource( MENU_YES_NO_WIN_ID );

		MenuResourceManager.LoadResource( MENU_TCH_WAIT_WIN );
		while ( !MenuResourceManager.IsLoadedResource( MENU_TCH_WAIT_WIN ) ) {
			yield return null;
		}
		this.m_touch_wait_window = MenuResourceManager.CreateGameObject( MENU_TCH_WAIT_WIN ).GetComponent<MenuTouchWaitWindow>();
		this.m_touch_wait_window.transform.parent = base.transform.parent;
		MenuResourceManager.RemoveResource( MENU_TCH_WAIT_WIN );

		// メニューキャラを待避.
		m_edit_chara = CharaMakeUtility.GetMainChara( 0 );
		if ( MyChara != null && m_edit_chara != null ) {
			m_edit_chara.transform.position = new Vector3( 1000f, 0 );
		}
		// Motions are loaded only after the edit character has finished its draw-wait loading.
		while ( m_edit_chara.IsDrawWaitLoading ) {
			yield return null;
		}

		// モーションロードと再生.
		bool is_load_mot = false;
		CharaMakeUtility.LoadExtMot( m_edit_chara, 0, CharaStatus.CurJobID, true, () => {
			is_load_mot = true;
		} );
		// Waits for LoadExtMot's callback before starting the battle motion.
		while ( !is_load_mot ) {
			yield return null;
		}
		CharaMakeUtility.PlayBattleMotion( m_edit_chara );

		// タブボタンにシャドウを生成.
		foreach ( MainMenuCommon.TabObj info in m_TabSet.m_Tabs ) {
			info.m_Button.CreateShadow();
		}

		// ひとまず鎧タブで設定.
		m_cur_tab = m_tab_table[TabType.Body];
		TabInfo def_info = m_tab_table[m_cur_tab.m_tab_type];
		if ( def_info != null ) {
			SetupList( m_cur_tab );
			m_TabSet.SetActiveTab( m_TabSet.m_Tabs[2].m_Parent.name );
			SetupIcon();
		}

		// セットエフェクト.
		this.m_new_set_eff = CharaStatus.GetSetEffect();
		this.m_last_set_eff = this.m_new_set_eff;
		m_new_rank_eff = CharaStatus.GetRankEffectDataList();
		this.m_last_rank_eff = this.m_new_rank_eff;
		Common.Utility.SetActive( m_SetEffSprite, m_new_set_eff != null );
		Common.Utility.SetActive( m_RankEffSprite, MenuUtil.IsValidRankEffect( m_new_rank_eff ) );

		// SetupIcon already ran UpdateEquip, but before the effect fields above were set; this
		// second call lets the slot set-effect lines use them.
		UpdateEquip( m_cur_tab );

		// ジョブリストを初期化する.
		InitJob();

		// ライド.
		InitRide();
	}

	/// <summary>
	/// Counts the jobs whose job stone is in the inventory; with fewer than two, the job change
	/// button is greyed out and its collider disabled. It then builds the four job icons, one
	/// cursor element per icon, and the job-to-icon map.
	/// </summary>
	private void InitJob() {
		// 所持してるジョブの数を計算
		int haveJobNum = 0;
		for ( int i = 0; i < ( int )GameDataCommon.JOB.MAX; i++ ) {
			GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam( ( GameDataCommon.JOB )i );
			if ( param == null )
				continue;

			if ( PlayDataManager.InventoryStatus.GetItemNum( param.job_stone_id ) > 0 ) {
				haveJobNum++;
			}
		}

		//ジョブが一つしかないときはグレーアウト
		Color32 buttonColor = new Color32( 255, 255, 255, 255 );
		// For example, owning a single stone gives haveJobNum 1, so every widget under m_JobChange
		// is tinted (128,128,128).
		if ( haveJobNum < 2 ) {
			buttonColor = new Color32( 128, 128, 128, 255 );
			foreach ( UIWidget child in m_JobChange.GetComponentsInChildren<UIWidget>() ) {
				child.color = buttonColor;
			}
			m_JobChange.GetComponentInChildren<BoxCollider>().enabled = false;
		}

		// 最初はこっちだけ.
		GameObject[] jobchange_list = new GameObject[] {
			// 剣士.
			CreateJobIcon( "00", new Vector3( 139f, -760f ), GameDataCommon.JOB.FIGHTER ),
			// 魔道師.
			CreateJobIcon( "01", new Vector3( 139f, -871f ), GameDataCommon.JOB.WIZARD ),
			// 盗賊.
			CreateJobIcon( "02", new Vector3( 323f, -759f ), GameDataCommon.JOB.THIEF ),
			// 僧侶.
			CreateJobIcon( "03", new Vector3( 323f, -871f ), GameDataCommon.JOB.SOLDIER ),
		};
		// Cursor elements follow the order of jobchange_list, and each one reports selection
		// changes to OnCursorActiveChange.
		m_job_cursor.m_Elements = new MainMenuCommon.CursorElement[jobchange_list.Length];
		for ( int i = 0; i < jobchange_list.Length; ++i ) {
			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = jobchange_list[i];
			elem.m_Collider = jobchange_list[i].GetComponent<BoxCollider>();
			elem.m_ActiveChangeFunc = OnCursorActiveChange;
			m_job_cursor.m_Elements[i] = elem;
		}
		foreach ( MainMenuCommon.CursorElement elem in m_job_cursor.m_Elements ) {
			CharaMakeItem item = elem.m_Parent.GetComponent<CharaMakeItem>();
			if ( item != null ) {
				m_job_icon_list.Add( ( GameDataCommon.JOB )item.Id, elem.m_Parent );
			}
		}
	}

	/// <summary>
	/// Lists ride configs that have a mount item with an important-item entry. Configs flagged
	/// IsShowIconNoItem are always listed, others only when owned, and only owned rides count in
	/// haveRideCount. With none owned, the ride button is greyed out and the method returns after
	/// sizing the scroll area, so no icons or cursor are created.
	/// </summary>
	private void InitRide() {
		// 正味使えないコードタイプを除外したインベントリ情報を取得.
		List<GDSItemConfig.ImportantInfo> infoList = new List<GDSItemConfig.ImportantInfo>();
		int haveRideCount = 0;
		foreach ( GDSRideConfig.RideData config in GameDataManager.RideConfig.RideDataList ) {
			uint item_id = config.MountItemID;
			if ( item_id == 0 ) {
				continue;
			}
			GDSItemConfig.ImportantInfo info = GameDataManager.ItemConfig.SearchImportant( item_id );
			if ( info == null ) {
				continue;
			}
			if ( config.IsShowIconNoItem ) {
				if ( PlayDataManager.InventoryStatus.GetItemNum( info.item_id ) > 0 ) {
					haveRideCount++;
				}
				infoList.Add( info );
			} else {
				if ( PlayDataManager.InventoryStatus.GetItemNum( info.item_id ) > 0 ) {
					haveRideCount++;
					infoList.Add( info );
				}
			}
		}
		Color32 buttonColor = new Color32( 255, 255, 255, 255 );
		if ( haveRideCount < 1 ) {
			buttonColor = new Color32( 128, 128, 128, 255 );
			foreach ( UIWidget child in m_RideEquip.GetComponentsInChildren<UIWidget>( true ) ) {
				child.color = buttonColor;
			}
			m_RideButton.collider.enabled = false;
		}

		// ライド拡張.
		bool is_drag = infoList.Count > 3;
		m_RideDraggable.enabled = is_drag;
		Common.Utility.SetActive( m_RideDraggable.horizontalScrollBar, is_drag );
		// スクロールバー大きさ調整
		Vector3 scale = m_RideDragSize.transform.localScale;
		scale.x = ( infoList.Count * RIDE_ICON_WIDTH ) + 88;
		m_RideDragSize.transform.localScale = scale;

		if ( haveRideCount < 1 ) {
			return;
		}

		GameObject[] ride_list = new GameObject[infoList.Count];
		// Chooses the base position by entry count, clamped to the three entries of
		// RIDE_ICON_BASE_POS.
		int cursorIndex = Mathf.Clamp( ride_list.Length - 1, 0, RIDE_ICON_BASE_POS.Length - 1 );
		for ( int i = 0; i < ride_list.Length; ++i ) {
			Vector3 offset = new Vector3( RIDE_ICON_WIDTH * i, 0.0f );
			// Icons are named by two-digit index ("00", "01", …) and placed i × 184 to the right
			// of the chosen base.
			ride_list[i] = CreateRideIcon( i.ToString( "d2" ), offset + RIDE_ICON_BASE_POS[cursorIndex],
							infoList[i] != null ? infoList[i].item_id : 0 );
		}
		// カーソル入れる.
		m_ride_cursor.m_Elements = new MainMenuCommon.CursorElement[ride_list.Length];
		for ( int i = 0; i < ride_list.Length; ++i ) {
			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = ride_list[i];
			elem.m_Collider = ride_list[i].GetComponent<BoxCollider>();
			elem.m_ActiveChangeFunc = OnCursorActiveChange;
			m_ride_cursor.m_Elements[i] = elem;
		}
		foreach ( MainMenuCommon.CursorElement elem in m_ride_cursor.m_Elements ) {
			CharaMakeItem item = elem.m_Parent.GetComponent<CharaMakeItem>();
			if ( item != null ) {
				m_ride_icon_list.Add( item.Id, elem.m_Parent );
			}
		}
		// The cursor starts on the mounted ride when that ride is among the icons.
		if ( m_ride_icon_list.ContainsKey( PlayDataManager.PlayerData.MountItem ) ) {
			m_ride_cursor.SetActiveCursor( m_ride_icon_list[PlayDataManager.PlayerData.MountItem] );
		}
	}

	/// <summary>
	/// Shows the my-chara tutorial text, waits until it is closed, then calls _dlg if one was
	/// given.
	/// </summary>
	IEnumerator ShowTutorial( System.Action _dlg = null ) {
		// チュートリアル表示.
		// 固定表示だったのを、既読管理に変更.
		MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.MENU_MYCHARA, 0.3f );
		while ( MenuTutorial.IsShowingTutorialText() ) {
			yield return null;
		}
		if ( _dlg != null ) {
			_dlg();
		}
	}

	/// <summary>
	/// The only place m_coroutiner is stepped.
	/// </summary>
	void Update() {
		m_coroutiner.MoveNext();
	}

	void LateUpdate() {
		if ( m_main_menu_chara != null ) {
			// The menu character may be controlled only while neither detail window is visible and
			// the tutorial panel is inactive.
			m_main_menu_chara.IsControl = ( !m_item_status_main.IsVisible && !m_item_status_prev.IsVisible && !m_TutorialPanel.gameObject.activeSelf );
		}
		m_Conveyor.SetScrollLock( IsDisableControl() );
	}
#endregion // UNITY

#region PUBLIC
	/// <summary>
	/// リストの設定.
	/// </summary>
	void SetupList( TabInfo _tab_info, bool _is_check_disable = false ) {
		// Rebuilds m_select_data_list for a tab from the weapon and armor inventory aggregate.
		// Non-weapon tabs start with an empty PartsData as the remove entry; the weapon tab has
		// none. When _is_check_disable is true, items the character cannot equip are dropped
		// unless the current job's entry in equip_cond's level list is above zero.
		m_select_data_list.Clear();
		if ( _tab_info.m_tab_type != TabType.Weapon ) {
			m_select_data_list.Add( new PartsData() );
		}

		GameDataCommon.GENDER gender = CharaStatus.CharaMake.GetGender();
		GameDataCommon.JOB job_id = CharaStatus.CurJobID;
		byte job_lv = CharaStatus.CurJobLv;
		GDDInventoryAggregate _inv_agg_item = new GDDInventoryAggregate();
		_inv_agg_item.Make( GDDInventoryAggregate.INVAGG_TYPE.WEAPON | GDDInventoryAggregate.INVAGG_TYPE.ARMOR );
		foreach ( GDDInventoryAggregate.Data drop_item in _inv_agg_item.DataList ) {
			GDSItemConfig.EquipInfo info = ( GDSItemConfig.EquipInfo )drop_item.item_info;
			// 装備できない場合ジョブレベル1未満かどうか判定.
			if ( _is_check_disable ) {
				bool is_released = info.IsEnableEquip( gender, job_id, job_lv );
				// The job level requirement is read at the current job's index. A value above zero
				// keeps the item listed even when IsEnableEquip returns false.
				bool is_dungeon_released = info.equip_cond.job_lv_list[GDDCharaStatus.GetJobIndex( job_id )] > 0;
				if ( is_released == false && is_dungeon_released == false ) {
					// 選択できない装備品なら下記のリストに追加しない.
					continue;
				}
			}
			// IsTabInType keeps only items of this tab's category and types.
			if ( IsTabInType( info.item_ctgy, info.item_type, _tab_info.m_tab_type ) ) {
				PartsData add = new PartsData();
				add.m_item_data = new ItemData( info, drop_item.handle, ( uint )drop_item.eskill_list_num );
				m_select_data_list.Add( add );
			}
		}
		return;
	}

	/// <summary>
	/// サブ武器を装備可能かチェック.
	/// </summary>
	/// <returns></returns>
	public static bool IsEnableSubWeapon( GDDCharaStatus _chara_status ) {
		// Sub weapons are allowed only while the main weapon slot holds a WEAPON of type PRESENT
		// or CONSUME_QUEST. An empty slot, item id 0, or an id without an equip entry for the
		// current job gives false.
		GDDCharaStatus.EquipItemStatus eitem = _chara_status.EquipSlot[( int )GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON];
		if ( eitem == null ) {
			return false;
		}
		if ( eitem.item_id == 0 ) {
			return false;
		}
		
		GDSItemConfig.EquipInfo cur_main = GameDataManager.ItemConfig.SearchEquip( eitem.item_id, _chara_status.CurJobID );
		if ( cur_main == null ) {
			return false;
		}
		return ( ( cur_main.item_ctgy == ( uint )GDSItemConfig.CATEGORY.WEAPON )
			 && ( cur_main.item_type == ( uint )GDSItemConfig.TYPE.PRESENT || cur_main.item_type == ( uint )GDSItemConfig.TYPE.CONSUME_QUEST ) );
	}
#endregion

#region PRIVATE
	/// <summary>
	/// 指定タブに含まれるか.
	/// </summary>
	bool IsTabInType( uint _item_ctgy, uint _item_type, TabType _tab_type ) {
		// The weapon tab takes any WEAPON item. Armor tabs take ARMOR items of their own types:
		// Body covers BODY, WAIST, NECK_UNDER and BODYSET, and Accessory covers EARRING, NECKLACE,
		// SEAL, GLASSES and RING. None, or any other tab, gives false.
		switch ( _tab_type ) {
			case TabType.Weapon:
				if ( _item_ctgy == ( uint )GDSItemConfig.CATEGORY.WEAPON ) {
					return true;
				}
				break;
			case TabType.Head:
				if ( _item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR ) {
					if ( _item_type == ( uint )GDSItemConfig.TYPE.HEAD ) {
						return true;
					}
				}
				break;
			case TabType.Body:
				if ( _item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR ) {
					if ( _item_type == ( uint )GDSItemConfig.TYPE.BODY ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.WAIST ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.NECK_UNDER ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.BODYSET ) {
						return true;
					}
				}
				break;
			case TabType.Arm:
				if ( _item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR ) {
					if ( _item_type == ( uint )GDSItemConfig.TYPE.ARM ) {
						return true;
					}
				}
				break;
			case TabType.Leg:
				if ( _item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR ) {
					if ( _item_type == ( uint )GDSItemConfig.TYPE.LEG ) {
						return true;
					}
				}
				break;
			case TabType.Accessory:
				if ( _item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR ) {
					//装飾品.
					if ( _item_type == ( uint )GDSItemConfig.TYPE.EARRING ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.NECKLACE ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.SEAL ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.GLASSES ) {
						return true;
					}
					if ( _item_type == ( uint )GDSItemConfig.TYPE.RING ) {
						return true;
					}
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// 戻るボタン押下.
	/// </summary>
	void OnBackButtonClick( GameObject _obj ) {
		// Ignored while a drag icon or tutorial is active.
		if ( IsDisableControl() ) {
			return;
		}
		// Equip mode closes the menu, job mode acts like the OK button, and ride mode returns to
		// the equipment screen as a cancel.
		if ( m_cur_mode == Mode.Equip ) {
			m_coroutiner.Start( this.EndEquipMenu() );
		} else if ( m_cur_mode == Mode.JobSelect ) {
			OnOkButtonClick( _obj );
		} else if ( m_cur_mode == Mode.RideSelect ) {
			m_coroutiner.Start( ChangeRideSelectToEquip( true ) );
		}
	}

	/// <summary>
	/// 説明ボタン押下.
	/// </summary>
	void OnDetailButtonClick( GameObject _obj ) {
	}

	/// <summary>
	/// 装備部位変更ボタン押下.
	/// 武器タブ.
	/// </summary>
	void OnSelectTypeButtonClick( GameObject _obj ) {
		if ( IsDisableControl() ) {
			return;
		}
		m_coroutiner.Start( ChangeTab( _obj ) );
	}

	/// <summary>
	/// タブ変更.
	/// </summary>
	IEnumerator ChangeTab( GameObject _obj ) {
		// A button with an unknown name, or the tab already open, does nothing.
		TabType type = GetTabType( _obj.name );
		if ( type == TabType.None || type == m_cur_tab.m_tab_type ) {
			yield break;
		}

		// UI control stays off while waiting for any dragged icon to leave the move panel.
		GameManager.DisableUIControl();

		// アイコンが来てたら出すな.
		while ( IsExistMoveIcon() ) {
			yield return null;
		}

		if ( type == TabType.Accessory ) {
			// チュートリアル表示.
			// 固定表示だったのを、既読管理に変更.
			MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.EQUIP_ACCESORY, 0.3f );
		}

		GameManager.EnableUIControl();

		// 前の座標保持.
		m_cur_tab.m_pos = m_Conveyor.m_PanelPosOnVirtualArea;
		m_cur_tab = m_tab_table[type];

		m_main_menu_chara.CameraIndex = m_cur_tab.m_cam_idx;
		// The list is rebuilt with the menu character's current item-only flag, so the filter
		// stays in effect across tabs.
		SetupList( m_cur_tab, m_main_menu_chara.IsItemOnly );
		m_main_menu_chara.CameraIndex = m_cur_tab.m_cam_idx;
		m_TabSet.SetActiveTab( _obj );
		SetupIcon();
		HideItemStatus();
		yield break;
	}

	/// <summary>
	/// 装備部位を取得.
	/// </summary>
	/// <returns></returns>
	static TabType GetTabType( string _name ) {
		// Unknown names give TabType.None.
		switch ( _name ) {
			case TAB_BUTTON_WEAPON_NAME:
				return TabType.Weapon;
			case TAB_BUTTON_HEAD_NAME:
				return TabType.Head;
			case TAB_BUTTON_BODY_NAME:
				return TabType.Body;
			case TAB_BUTTON_HAND_NAME:
				return TabType.Arm;
			case TAB_BUTTON_LEG_NAME:
				return TabType.Leg;
			case TAB_BUTTON_ACCESSORY_NAME:
				return TabType.Accessory;
		}
		return TabType.None;
	}

	/// <summary>
	/// 装備アイコン押下.
	/// </summary>
	void OnEquipIconClick( GameObject _obj ) {
		// Handles taps on conveyor icons. Only the remove entry (item id 0) acts here, by asking
		// to remove everything in the tab.
		if ( IsDisableControl() ) {
			return;
		}
		// The index comes from the parent's name, which CreateIcon sets with GetIconName: "007"
		// gives 7, and a name that is not a number gives -1 and is ignored.
		int idx = GetIconNo( _obj.transform.parent.name );
		if ( idx < 0 || m_icon_info_list.Length <= idx ) {
			return;
		}
		if ( m_icon_info_list[idx].m_parts_data.m_item_data.m_item_id != 0 ) {
			return;
		}
		// This coroutine runs on Unity's own scheduler, not on m_coroutiner.
		StartCoroutine( RemoveCheck() );
	}

	/// <summary>
	/// 装備ステータス詳細はずすボタン押下.
	/// </summary>
	void OnRemoveButtonClick() {
		// Removes the item shown in the main detail window. The slot is found by that window's
		// handle, the change effects play on success, and the windows close either way.
		if ( IsDisableControl() ) {
			return;
		}
		EquipInfo info = GetEquipInfo( m_item_status_main.Handle );
		if ( info == null ) {
			return;
		}
		bool result = RemoveEquip( info );
		if ( result ) {
			// 成功演出.
			ChangeEquipFinish();
		}
		HideItemStatus();
	}

	/// <summary>
	/// 装備ステータス詳細装備品つけるボタン押下.
	/// </summary>
	void OnEquipButtonClick() {
		if ( IsDisableControl() ) {
			return;
		}
		// The parameterless form is the detail window's equip callback.
		OnEquipButtonClick( null );
	}

	/// <summary>
	/// 装備ステータス詳細装備品つけるボタン押下.
	/// </summary>
	void OnEquipButtonClick( GameObject _obj ) {
		if ( IsDisableControl() ) {
			return;
		}

		// GetSameTypeEquipInfo picks the target slot for the item in the main detail window.
		EquipInfo parts = GetSameTypeEquipInfo( m_EquipInfo, this.m_item_status_main.SelectEquipInfo );
		if ( parts == null ) {
			return;
		}
		//装備／remove実行.
		bool result = false;
		// If the window's handle equals the handle it lists as equipped, nothing is changed and
		// the windows just close.
		if ( m_item_status_main.Handle.key != m_item_status_main.EquipedHandle.key ) {
			result = ChangeEquip( m_item_status_main.Handle, parts );
		}
		if ( result ) {
			// 成功演出.
			ChangeEquipFinish();
		}
		HideItemStatus();
	}

	/// <summary>
	/// アイコン状態の更新.
	/// </summary>
	void UpdateIcon( TabInfo _tab_info, MainMenuItemIcon _icon ) {
		// Refreshes one conveyor icon. The icon is reloaded for the current job when the item
		// (compared by its trans base id if it has one) is equipped and its handle is equipped;
		// otherwise it is reloaded with JOB.MAX. It is then marked as equipped if its handle sits
		// in any of the tab's parts in the current job's equip list, with the set-effect mark when
		// the item is in a set or rank effect.
		if ( !_icon ) {
			return;
		}
		_icon.SetVisibleEquip( false );
		if ( _icon.ItemInfo != null ) {
			GDSItemConfig.EquipInfo equip_info = _icon.ItemInfo as GDSItemConfig.EquipInfo;
			uint item_id = _icon.ItemInfo.item_id;
			// A nonzero trans base id replaces the item id for the IsEquip check.
			if ( equip_info != null && equip_info.GetTransBaseID() != 0 ) {
				item_id = equip_info.GetTransBaseID();
			}
			if ( CharaStatus.IsEquip( item_id )
				&& !_icon.ItemHandle.IsNull
				&& PlayDataManager.PlayerData.IsEquip( _icon.ItemHandle, true ) ) {
				_icon.ReloadIcon( CharaStatus.CurJobID );
			} else {
				_icon.ReloadIcon( GameDataCommon.JOB.MAX );
			}
		}
		// The remove entry has a null handle, so it never gets an equipped mark.
		if ( _icon.ItemHandle.IsNull ) {
			return;
		}
		GDDPlayerData.EquipHandle equiped_list = PlayDataManager.PlayerData.EquipHandleList[CharaStatus.CurJobIndex];
		foreach ( GDDCharaStatus.EQUIUP_PARTS parts in _tab_info.m_category ) {
			if ( equiped_list.equip_slot[( int )parts].key == _icon.ItemHandle.key ) {
				if ( ( m_new_set_eff != null && m_new_set_eff.IsContainItem( _icon.ItemInfo.item_id ) )
					|| ( m_new_rank_eff != null && MenuUtil.IsContainRankEffectItem( m_new_rank_eff, _icon.ItemInfo.item_id ) ) ) {
					_icon.SetVisibleEquip( true, true );
				} else {
					_icon.SetVisibleEquip( true, false );
				}
				break;
			}
		}
	}

	/// <summary>
	/// 装備スロットの更新.
	/// </summary>
	void UpdateEquip( TabInfo _tab_info ) {
		// Refreshes all conveyor icons, then the top slots. A tab with one part uses slot 0; two
		// parts use slots 1 and 2 with slot 0 hidden; three parts use all three. Each Setup also
		// receives the other active slots so LockCheck can see them, which means m_EquipInfo must
		// hold at least three slots. The ride slot appears only on the Leg tab.
		foreach ( IconInfo icon_info in m_icon_info_list ) {
			if ( icon_info == null ) {
				continue;
			}
			UpdateIcon( _tab_info, icon_info.m_item_icon );
		}
		// 上部の装備品制御.
		GDDPlayerData.EquipHandle equiped_list = PlayDataManager.PlayerData.EquipHandleList[CharaStatus.CurJobIndex];
		INVENTORY_HANDLE[] cur_equip_slot = new INVENTORY_HANDLE[_tab_info.m_category.Length];
		for ( int i = 0; i < _tab_info.m_category.Length; i++ ) {
			// Handles come from the current job's equip list, indexed by each part of the tab.
			INVENTORY_HANDLE equip_handle = equiped_list.equip_slot[( int )_tab_info.m_category[i]];
			if ( !equip_handle.IsNull ) {
				cur_equip_slot[i] = equip_handle;
			} else {
				cur_equip_slot[i] = new INVENTORY_HANDLE( 0 );
			}
		}

		// 上部の装備スロットの座標.
		Vector3[][] base_pos = new Vector3[][] { 
			new Vector3[] {
				new Vector3( 258f, -1010f ),
			},
			new Vector3[] {
				new Vector3( 194f, -1010f ),
				new Vector3( 322f, -1010f ),
			},
			new Vector3[] {
				new Vector3( 130f, -1010f ),
				new Vector3( 258f, -1010f ),
				new Vector3( 386f, -1010f ),
			},
		};
		// Layout by slot count, all at y −1010: one slot at x 258; two at 194 and 322; three at
		// 130, 258 and 386, each 128 apart around 258.
		switch ( _tab_info.m_category.Length ) {
			case 1:
				m_EquipInfo[0].IsActive = true;
				m_EquipInfo[0].Setup( _tab_info.m_category[0], cur_equip_slot[0], CharaStatus.CurJobID, this.m_new_set_eff, m_new_rank_eff, base_pos[0][0], m_remove_armor_table );

				m_EquipInfo[1].IsActive = false;
				m_EquipInfo[2].IsActive = false;
				break;
			case 2:
				m_EquipInfo[0].IsActive = false;

				m_EquipInfo[1].IsActive = true;
				m_EquipInfo[1].Setup( _tab_info.m_category[0], cur_equip_slot[0], CharaStatus.CurJobID, this.m_new_set_eff, m_new_rank_eff, base_pos[1][0], m_remove_armor_table, m_EquipInfo[2] );
				m_EquipInfo[2].IsActive = true;
				m_EquipInfo[2].Setup( _tab_info.m_category[1], cur_equip_slot[1], CharaStatus.CurJobID, this.m_new_set_eff, m_new_rank_eff, base_pos[1][1], m_remove_armor_table, m_EquipInfo[1] );
				break;
			case 3:
				m_EquipInfo[0].IsActive = true;
				m_EquipInfo[0].Setup( _tab_info.m_category[0], cur_equip_slot[0], CharaStatus.CurJobID, this.m_new_set_eff, m_new_rank_eff, base_pos[2][0], m_remove_armor_table, m_EquipInfo[1], m_EquipInfo[2] );
				m_EquipInfo[1].IsActive = true;
				m_EquipInfo[1].Setup( _tab_info.m_category[1], cur_equip_slot[1], CharaStatus.CurJobID, this.m_new_set_eff, m_new_rank_eff, base_pos[2][1], m_remove_armor_table, m_EquipInfo[0], m_EquipInfo[2] );
				m_EquipInfo[2].IsActive = true;
				m_EquipInfo[2].Setup( _tab_info.m_category[2], cur_equip_slot[2], CharaStatus.CurJobID, this.m_new_set_eff, m_new_rank_eff, base_pos[2][2], m_remove_armor_table, m_EquipInfo[0], m_EquipInfo[1] );
				break;
			// A tab with no parts, or with more than three, hides all three slots.
			default:
				m_EquipInfo[0].IsActive = false;
				m_EquipInfo[1].IsActive = false;
				m_EquipInfo[2].IsActive = false;
				break;
		}

		if ( _tab_info.m_tab_type == TabType.Leg ) {
			m_RideEquip.SetActive( true );
			SetRideIcon( PlayDataManager.PlayerData.MountItem );
		} else {
			m_RideEquip.SetActive( false );
		}
	}

	/// <summary>
	/// アイコン情報の取得.
	/// </summary>
	IconInfo SearchIconInfo( INVENTORY_HANDLE _handle ) {
		// Finds the conveyor entry that holds a handle. A null handle, or a handle not in the
		// current tab's list, gives null.
		if ( _handle.IsNull ) {
			return null;
		}
		foreach ( IconInfo icon_info in m_icon_info_list ) {
			if ( icon_info == null ) {
				continue;
			}
			if ( icon_info.m_parts_data == null ) {
				continue;
			}
			if ( icon_info.m_parts_data.m_item_data.m_handle.key == _handle.key ) {
				return icon_info;
			}
		}
		return null;
	}

	/// <summary>
	/// 装備メニュー終了.
	/// </summary>
	IEnumerator EndEquipMenu() {
		// Closes the menu. It disables UI control, fades out, destroys all conveyor icons and
		// waits for model loads. It then resets the edit character's transform, captures it,
		// destroys the menu character, waits again, hides the edit character and tells MyChara the
		// menu has ended. UI control is not re-enabled here.
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Top );
		while ( MenuFade.IsFadeOut() == false ) {
			yield return null;
		}

		List<GameObject> all_icons = new List<GameObject>();
		MainMenuItemIcon[] icons = m_Conveyor.GetComponentsInChildren<MainMenuItemIcon>();
		for ( int i = 0; i < icons.Length; ++i ) {
			MainMenuItemIcon icon = icons[i];
			all_icons.Add( icon.gameObject );
		}
		foreach ( GameObject icon in all_icons ) {
			MainMenuItemIcon.DestroyIcon( icon.GetComponent<MainMenuItemIcon>() );
		}
		// キャラメイクに戻る前に一回再ロードして綺麗にしておこう
		while ( IsLoading ) {
			yield return null;
		}
		m_edit_chara.transform.localPosition = Vector3.zero;
		m_edit_chara.transform.localRotation = Quaternion.identity;
		CaptureChara();
		m_main_menu_chara.DestroyMenu();

		while ( IsLoading ) {
			yield return null;
		}
		m_edit_chara.gameObject.SetActive( false );

		if ( MyChara != null ) {
			MyChara.EndMyCharaMenu();
		}
	}

	/// <summary>
	/// セレクトボタンのアイコンスキン張り替え.
	/// </summary>
	void SetupIcon() {
		// Rebuilds the icon data for m_select_data_list and resets the conveyor. Up to four
		// entries fit without scrolling, so the scroll bar is hidden and scrolling locked; five or
		// more enable both.
		int max = m_select_data_list.Count;
		if ( max <= 4 ) {
			m_Conveyor.m_ScrollLock = true;
			m_Conveyor.m_ScrollBar.gameObject.SetActive( false );
		} else {
			m_Conveyor.m_ScrollLock = false;
			m_Conveyor.m_ScrollBar.gameObject.SetActive( true );
		}
		m_icon_info_list = new IconInfo[max];
		for ( int i = 0; i < max; i++ ) {
			PartsData data = m_select_data_list[i];
			if ( data == null ) {
				// 不測の事態が多すぎるので.
				continue;
			}
			m_icon_info_list[i] = new IconInfo();
			m_icon_info_list[i].m_parts_data = data;
		}
		MainMenuItemIcon.EasyStatusIndex = m_cur_tab.m_easy_idx;
		// On the weapon tab the easy status follows the main weapon's type: PRESENT gives 0,
		// CONSUME_QUEST 1, MATERIAL_OTHER 2 and MAGIC_SHINE 3. Any other type keeps the tab's
		// index.
		if ( m_cur_tab.m_tab_type == TabType.Weapon ) {
			GDSItemConfig.EquipInfo cur_main = GameDataManager.ItemConfig.SearchEquip( CharaStatus.EquipSlot[( int )GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON].item_id, CharaStatus.CurJobID );
			if ( cur_main != null ) {
				switch ( ( GDSItemConfig.TYPE )cur_main.item_type ) {
					case GDSItemConfig.TYPE.PRESENT:
						MainMenuItemIcon.EasyStatusIndex = 0;
						break;
					case GDSItemConfig.TYPE.CONSUME_QUEST:
						MainMenuItemIcon.EasyStatusIndex = 1;
						break;
					case GDSItemConfig.TYPE.MAGIC_SHINE:
						MainMenuItemIcon.EasyStatusIndex = 3;//物理攻撃
						break;
					case GDSItemConfig.TYPE.MATERIAL_OTHER:
						MainMenuItemIcon.EasyStatusIndex = 2;//魔法攻撃
						break;
				}
			}
		}
		// The callbacks are set before Reset and ObjectNum so the conveyor builds its icons
		// through them. The saved position is applied between two ForceUpdate calls so that the
		// icons shown match that position.
		m_Conveyor.CallbackFuncAddObject = ConveyorAddIcon;
		m_Conveyor.CallbackFuncRemoveObject = ConveyorRemoveIcon;
		m_Conveyor.Reset( false, false );
		m_Conveyor.ObjectNum = max;
		m_Conveyor.ForceUpdate();
		m_Conveyor.m_PanelPosOnVirtualArea = m_cur_tab.m_pos;
		m_Conveyor.ForceUpdate();
		UpdateEquip( m_cur_tab );
	}

	void ConveyorAddIcon( int _idx, Transform _parent ) {
		// Called by the conveyor when index _idx comes into view; the icon is placed at z −10
		// inside its holder.
		IconInfo data = m_icon_info_list[_idx];
		PartsData parts_info = data.m_parts_data;
		if ( parts_info == null ) {
			return;
		}
		GameObject icon = CreateIcon( GetIconName( _idx ), _parent.gameObject, _idx, data );
		icon.transform.localPosition = new Vector3( 0.0f, 0.0f, -10.0f );
		// Real items get the skill effect when they have skills, and rank 1; the remove entry gets
		// neither.
		if ( 0 != parts_info.m_item_data.m_item_id ) {
			if ( 0 < parts_info.m_item_data.m_skill_num ) {
				data.m_item_icon.SetEff( ( int )parts_info.m_item_data.m_skill_num );
			}
			data.m_item_icon.SetRank( 1 );
		}
		UpdateIcon( m_cur_tab, data.m_item_icon );
	}

	void ConveyorRemoveIcon( int _idx, Transform _parent ) {
		// Called when index _idx leaves view. Out-of-range indices are ignored.
		if ( _idx < 0 || m_icon_info_list.Length <= _idx ) {
			return;
		}
		IconInfo info = m_icon_info_list[_idx];
		if ( info.m_item_icon != null ) {
			MainMenuItemIcon.DestroyIcon( info.m_item_icon );
			info.m_item_icon = null;
		}
		// Children are collected first, because destroying them while iterating the Transform
		// would change the child list being enumerated.
		List<Transform> remove_list = new List<Transform>();
		foreach ( Transform chlid_transform in _parent.transform ) {
			remove_list.Add( chlid_transform );
		}
		foreach ( Transform remove_info in remove_list ) {
			UnityEngine.Object.DestroyImmediate( remove_info.gameObject );
		}
	}

	string GetIconName( int _id ) {
		// Three-digit name; for example 7 gives "007". GetIconNo reverses it.
		return _id.ToString( "d3" );
	}

	int GetIconNo( string _name ) {
		int no = -1;
		return int.TryParse( _name, out no ) ? no : -1;
	}

	GameObject CreateIcon( string _name, GameObject _parent, int _idx, IconInfo _info ) {
		// Builds one conveyor icon under _parent. Its plus value is the inventory entry's item_lv,
		// the item entry is looked up with JOB.MAX, and equippability is checked against the
		// character's gender, job and job level. The EquipContents added to the button links drags
		// and touches back to this script, and the created objects are stored in _info.
		GameObject obj = MenuLayoutParts.CreateChild( _name, _parent, _parent.gameObject.layer );

		PartsData data = _info.m_parts_data;
		int plus = 0;
		if ( !data.m_item_data.m_handle.IsNull ) {
			var inventory = PlayDataManager.InventoryStatus.GetEquipData( data.m_item_data.m_handle );
			if ( inventory != null ) {
				plus = inventory.item_lv;
			}
		}

		GDSItemConfig.EquipInfo info = GameDataManager.ItemConfig.SearchEquip( data.m_item_data.m_item_id, GameDataCommon.JOB.MAX );
		bool is_enable_equip = true;
		Color32 cl = Color.white;
		if ( info != null ) {
			GameDataCommon.GENDER gender = CharaStatus.CharaMake.GetGender();
			GameDataCommon.JOB job_id = CharaStatus.CurJobID;
			byte job_lv = CharaStatus.CurJobLv;
			is_enable_equip = info.IsEnableEquip( gender, job_id, job_lv );
		}
		MainMenuItemIcon.IconInfo i = new MainMenuItemIcon.IconInfo();
		i.Reset();
		i.m_win_atlas = m_IconWinAtlas;
		i.m_parts_atlas = m_IconPartsAtlas;
		i.m_item = info;
		i.m_reciever = this.gameObject;
		i.m_click_method = "OnEquipIconClick";
		i.m_rodin_font = m_EquipInfoRodanY4Font;
		i.m_type = MainMenuItemIcon.IconType.Equip;
		i.m_handle = data.m_item_data.m_handle;
		i.m_stack_num = -1;
		i.m_is_icon_not_merge = true;
		i.m_plus = plus;
		i.m_is_enable_equip = is_enable_equip;
		i.m_chara_status = CharaStatus;

		MainMenuItemIcon info_icon = MainMenuItemIcon.CreateIcon( obj, i );

		// Object.Destroy takes effect at the end of the frame, so the Button reference can still
		// be used by the lines below during this call.
		if ( info_icon.Button != null ) {
			Destroy( info_icon.Button );
		}

		MenuCommonObject ico = info_icon.Button.gameObject.AddComponent<MenuCommonObject>();
		info_icon.Button.GetComponent<MenuCommonButtonSound>().SoundIDOnClick = MenuUtil.SOUND_ID_OK;
		info_icon.IconObject.AddComponent<MenuCommonConveyorContents>();
		if ( info_icon.EasyStatusObject != null )
			info_icon.EasyStatusObject.AddComponent<MenuCommonConveyorContents>();

		info_icon.IconSprite.color = cl;
		// TouchEquipHandle carries the listed item's handle, and EquipScript points the contents
		// back at this script.
		EquipContents cont = info_icon.Button.gameObject.AddComponent<EquipContents>();
		cont.ItemIcon = info_icon;
		cont.IconOffset = ico;
		cont.SeIconCatch = 0;
		cont.SeIconRelease = m_se_release;
		cont.TouchEquipHandle = data.m_item_data.m_handle;
		cont.ErrorSE = m_se_error;
		cont.EquipScript = this;

		_info.m_game_object = obj;
		_info.m_item_icon = info_icon;
		_info.m_common_button = info_icon.Button;
		_info.m_contents = cont;

		return obj;
	}

	/// <summary>
	/// ドラッグしたアイコン情報から共通ボタンを探す.
	/// </summary>
	public bool OnDropIconEvent( EquipIcon _icon, out EquipInfo _equip_info, out Vector2 _drop_pos ) {
		// Finds the slot a dragged icon was dropped on. The icon position is clamped to the screen
		// (x from 0 to width, y from −height to 0), and a box the size of the icon's scale is
		// centred on it with y flipped. Only active slots that accept the item's type are
		// candidates. Below y −996 every such slot is a candidate at its centre. Above y −682 they
		// count only when the icon carries an equipped handle, which sets check_hybrid. Between
		// the two, nothing is accepted.
		_equip_info = null;
		_drop_pos = Vector2.zero;

		// ドラッグ中のアイコン情報を取得
		GameObject src_icon_info = _icon.SourceObject.transform.parent.gameObject;
		// The dragged icon's source parent has the conveyor index as its name.
		int idx = GetIconNo( src_icon_info.name );
		if ( idx < 0 || m_icon_info_list.Length <= idx ) {
			// 不正値用.
			return false;
		}
		IconInfo src_info = m_icon_info_list[idx];

		Vector2 pivot = new Vector2( 0.5f, 0.5f );
		Vector2 scl = _icon.IconSprite.transform.localScale;
		Vector2 widget_size = scl;
		Vector3 pos = _icon.transform.localPosition;
		Vector3 min = new Vector3( Mathf.Clamp( pos.x, 0.0f, Common.UI.ScreenSize.x ), Mathf.Clamp( pos.y, -Common.UI.ScreenSize.y, 0.0f ), pos.z );
		Vector2 area_min = min;
		Vector2 area_max = min;
		area_min.y = -area_min.y;
		area_max.y = -area_max.y;

		area_min -= Vector2.Scale( widget_size, pivot );
		area_max += Vector2.Scale( widget_size, pivot );
		// 入った情報を管理.
		List<object[]> acotivate_list = new List<object[]>();
		GDSItemConfig.EquipInfo info = GameDataManager.ItemConfig.SearchEquip( src_info.m_parts_data.m_item_data.m_item_id, CharaStatus.CurJobID );
		bool check_hybrid = false;
		foreach ( EquipInfo parts in m_EquipInfo ) {
			if ( parts.IsActive == false ) {
				continue;
			}
			if ( info != null ) {
				if ( !MenuUtil.IsCheckItemTypeToEquipParts( parts.m_Category, info ) ) {
					continue;
				}
			}
			Vector2 size = parts.m_Collider.size;
			Vector2 parts_area_min = parts.m_Parent.transform.localPosition + parts.m_Collider.transform.localPosition;
			Vector2 parts_area_max = parts.m_Parent.transform.localPosition + parts.m_Collider.transform.localPosition;
			parts_area_min.y = -parts_area_min.y;
			parts_area_max.y = -parts_area_max.y;
			parts_area_min -= Vector2.Scale( size, pivot );
			parts_area_max += Vector2.Scale( size, pivot );
			// For example, a drop at clamped y −1100 is below −996, so every compatible slot
			// becomes a candidate.
			bool is_up = min.y > -682.0f;
			bool is_down = min.y < -996.0f;
			if ( is_down ) {
				acotivate_list.Add( new object[] {
					parts,
					Vector2.Lerp( parts_area_min, parts_area_max, 0.5f ),
				} );
			} else if ( is_up ) {
				if ( !_icon.EquipItemHandle.IsNull ) {
					acotivate_list.Add( new object[] {
						parts,
						Vector2.Lerp( parts_area_min, parts_area_max, 0.5f ),
					} );
					check_hybrid = true;
				}
			}
		}
		// 入ったものについて.
		if ( acotivate_list.Count > 0 ) {
			EquipInfo target = null;
			// For hybrid drops the target is the first empty active slot, or the last active slot
			// when all are filled. Otherwise it is the candidate whose centre is closest to the
			// centre of the drop box.
			if ( check_hybrid ) {
				foreach ( EquipInfo parts in m_EquipInfo ) {
					if ( parts.IsActive == false ) {
						continue;
					}
					target = parts;
					if ( parts.IsRemoved ) {
						break;
					}
				}
			} else {
				float length = float.MaxValue;
				Vector2 pos_value = Vector2.Lerp( area_min, area_max, 0.5f );
				foreach ( object[] info_parts in acotivate_list ) {
					float length_value = Vector2.Distance( pos_value, ( Vector2 )info_parts[1] );
					if ( length_value < length ) {
						target = info_parts[0] as EquipInfo;
						length = length_value;
					}
				}
			}
			// A filled slot holding the same kind of item overrides that choice, so such an item
			// replaces the matching one instead of landing elsewhere.
			if ( src_info.m_item_icon.ItemInfo != null ) {
				foreach ( EquipInfo parts in m_EquipInfo ) {
					if ( parts.IsActive == false ) {
						continue;
					}
					if ( parts.IsRemoved ) {
						continue;
					}
					if ( IsSameItemType( parts.m_ItemId, src_info.m_item_icon.ItemInfo.item_id ) ) {
						target = parts;
						break;
					}
				}
			}
			// コードで取得できない.
			if ( target != null ) {
				// The remove entry, which has no item info, cannot be dropped on an empty slot.
				if ( target.IsRemoved && src_info.m_item_icon.ItemInfo == null ) {
					return false;
				}
				if ( check_hybrid ) {
					_drop_pos = EquipContents.TRG_UP_POS;
				} else {
					// For example, a slot at (258, −1010) with background scale 96 gives 258 + 48
					// and −1010 − 48, so the drop point is (306, −1058).
					Vector3 add = Vector3.Scale( target.m_BgSprite.transform.localScale * 0.5f, new Vector3( 1, -1, 1 ) );
					_drop_pos = target.m_Parent.transform.localPosition + add;
				}
				_equip_info = target;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Equips the conveyor icon _icon_obj into _equip_info, plays the change effects on success,
	/// and closes the detail windows.
	/// </summary>
	public void OnEquipChange( GameObject _icon_obj, EquipInfo _equip_info ) {
		bool result = ChangeEquip( _icon_obj, _equip_info );
		if ( result ) {
			// 成功演出.
			ChangeEquipFinish();
		}
		HideItemStatus();
	}

	/// <summary>
	/// アイテムのみ表示状態をONにする.
	/// </summary>
	bool OnItemOnlyClick( bool _is_only ) {
		// Asks whether to switch the item-only display. Only a yes rebuilds the list with the new
		// filter and stores the flag on the menu character; the method itself always returns
		// false.
		HideItemStatus();
		m_yes_no_window.ResetParam();
		if ( _is_only ) {
			m_yes_no_window.WinText.text = GameDataManager.SystemText.SearchTextString( "equ_menu_chk_item_only", 0 );
		} else {
			m_yes_no_window.WinText.text = GameDataManager.SystemText.SearchTextString( "equ_menu_chk_item_only", 1 );
		}
		m_yes_no_window.IsUseBackDark = true;
		m_yes_no_window.EndEvent = delegate ( bool _is_yes ) {
			if ( _is_yes ) {
				SetupList( m_cur_tab, _is_only );
				SetupIcon();
				m_main_menu_chara.IsItemOnly = _is_only;
			}
		};
		m_coroutiner.Start( m_yes_no_window.ShowWindow() );
		return false;
	}

	/// <summary>
	/// 引数に指定した装備カテゴリーに一致する装備情報を所持装備情報の第1引数に一致する物から探して復帰.
	/// </summary>
	EquipInfo GetEquipInfo( GDDCharaStatus.EQUIUP_PARTS _ctgy ) {
		// Returns the first active slot whose category is _ctgy, or null.
		EquipInfo ret_info = null;
		foreach ( EquipInfo info in m_EquipInfo ) {
			if ( info.IsActive == false ) {
				continue;
			}
			if ( info.m_Category == _ctgy ) {
				ret_info = info;
				break;
			}
		}
		return ret_info;
	}
	/// <summary>
	/// 引数に指定した装備ハンドルに一致する装備情報を所持装備情報中から探して復帰.
	/// </summary>
	EquipInfo GetEquipInfo( INVENTORY_HANDLE _handle ) {
		// Returns the first active slot whose handle key equals _handle's key, or null.
		foreach ( EquipInfo info in m_EquipInfo ) {
			if ( info.IsActive == false ) {
				continue;
			}
			if ( info.m_Handle.key == _handle.key ) {
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// 同じ種類の装備品情報を取得.
	/// </summary>
	public static EquipInfo GetSameTypeEquipInfo( EquipInfo[] _equip_infos, GDSItemConfig.EquipInfo _item_info ) {
		// Picks the slot an item should go into. An accessory goes to a filled slot holding the
		// same kind of item, else to the first empty slot, else to slot index 2. Anything else
		// goes to the first active slot whose category accepts it. A null item or a null slot
		// array gives null.
		if ( _item_info == null || _equip_infos == null ) {
			// 判定出来ない.
			return null;
		}
		if ( MenuUtil.IsItemTypeAccessory( _item_info.item_ctgy, _item_info.item_type ) ) {
			// 同じ装飾品.
			foreach ( EquipInfo parts in _equip_infos ) {
				if ( parts.IsActive == false ) {
					continue;
				}
				if ( parts.IsRemoved ) {
					continue;
				}
				if ( IsSameItemType( parts.m_ItemId, _item_info.item_id ) ) {
					return parts;
				}
			}
			// 空き.
			foreach ( EquipInfo parts in _equip_infos ) {
				if ( parts.IsActive == false ) {
					continue;
				}
				if ( parts.IsRemoved ) {
					return parts;
				}
			}
			// すべて埋まっていたらスロット3つめに.
			return _equip_infos[2];
		}

		foreach ( EquipInfo parts in _equip_infos ) {
			if ( parts.IsActive == false ) {
				continue;
			}
			if ( MenuUtil.IsCheckItemTypeToEquipParts( parts.m_Category, _item_info ) ) {
				return parts;
			}
		}

		return null;
	}
#endregion // PRIVATE

#region RIDE
	// ライド-

	/// <summary>
	/// ライドボタン押下.
	/// </summary>
	void OnRideClick( GameObject _obj ) {
		if ( IsDisableControl() ) {
			return;
		}
		m_coroutiner.Start( ChangeEquipToRideSelect() );
	}

	/// <summary>
	/// ライドアイテムがクリックされた処理.
	/// </summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	IEnumerator OnRideItemClick( GameObject _obj ) {
		// Selecting a ride writes it straight into the player data as the mount item; the ride
		// type is updated only while the player is riding. UI control stays off for two frames and
		// then until the menu character has finished loading.
		CharaMakeItem item = _obj.GetComponent<CharaMakeItem>();
		if ( item == null ) {
			yield break;
		} else {
			if ( item.IsDisable ) {
				yield break;
			}
		}

		GameManager.DisableUIControl();
		this.m_ride_cursor.SetActiveCursor( _obj );
		PlayDataManager.PlayerData.MountItem = item.Id;
		if ( PlayDataManager.PlayerData.IsRide ) {
			PlayDataManager.PlayerData.RideType = GDSRideConfig.GetRideType( item.Id );
		}
		m_main_menu_chara.RideSlot = item.Id;
		if ( MyChara != null ) {
			MyChara.IsEditRide = true;
		}
		yield return null;

		yield return null;

		while ( m_main_menu_chara.IsLoading ) {
			yield return null;
		}

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// ライドアイコンの変更.
	/// </summary>
	/// <param name="_item_id"></param>
	void SetRideIcon( uint _item_id ) {
		// The previous texture request and icon object are released first, so repeated calls keep
		// only one icon.
		if ( m_ride_tex_ctx != null ) {
			TextureUIHelper.UnloadRequestTexture( m_ride_tex_ctx );
			m_ride_tex_ctx = null;
		}
		if ( this.m_ride_icon_obj != null ) {
			GameObject.Destroy( m_ride_icon_obj );
			this.m_ride_icon_obj = null;
		}
		// Id 0, or an item that is not an IMPORTANT item of type RIDE, shows the cover instead of
		// an icon.
		if ( _item_id == 0 || GDSItemConfig.GetCategory( _item_id ) != GDSItemConfig.CATEGORY.IMPORTANT || GDSItemConfig.GetType( _item_id ) != GDSItemConfig.TYPE.RIDE ) {
			m_RideIconCovor.SetActive( true );
			m_RideIconParent.SetActive( false );
		} else {
			m_RideIconCovor.SetActive( false );
			m_RideIconParent.SetActive( true );

			m_ride_tex_ctx = TextureUIHelper.LoadRequestTextureFromRideItem( _item_id );

			// The icon object goes under m_RideIconParent's parent, at the same local position and
			// on the same layer.
			this.m_ride_icon_obj = new GameObject( "IconTemp" );
			Common.Utility.ResetTransform( this.m_ride_icon_obj.transform, m_RideIconParent.transform.parent );
			m_ride_icon_obj.transform.localPosition = m_RideIconParent.transform.localPosition;
			m_ride_icon_obj.layer = m_RideIconParent.layer;
			UISprite sprite = TextureUIHelper.CreateRequestNGUIObject( m_ride_tex_ctx, "Icon", m_ride_icon_obj, Vector3.zero );
			// Changing the pivot would move the sprite, so its position is read before the change
			// and set back after.
			Vector3 icon_pos = sprite.transform.localPosition;
			sprite.pivot = UIWidget.Pivot.TopLeft;
			sprite.transform.localPosition = icon_pos;
			sprite.transform.localScale = new Vector3( 100.0f, 100.0f, 1.0f );
			sprite.MarkAsChanged();
		}
	}
#endregion

	/// <summary>
	/// 装備アイコンタッチ.
	/// </summary>
	public void OnIconTouchEvent( EquipContents _contents, INVENTORY_HANDLE _handle, bool _is_click ) {
		// Finds the conveyor entry whose EquipContents sent the touch and shows that entry's
		// details.
		IconInfo info = null;
		foreach ( IconInfo icon_info in m_icon_info_list ) {
			if ( icon_info == null ) {
				continue;
			}
			if ( icon_info.m_contents == _contents ) {
				info = icon_info;
				break;
			}
		}
		if ( info != null ) {
			RunItemStatus( _handle, _is_click, info );
		}
	}

	/// <summary>
	/// 装備ステータス情報を表示.
	/// </summary>
	private void RunItemStatus( INVENTORY_HANDLE _handle, bool _is_click, IconInfo _icon_info ) {
		// Only clicks are handled, and nothing happens while either detail window is animating.
		if ( !_is_click ) {
			return;
		}

		if ( m_item_status_main.IsPlaying || m_item_status_prev.IsPlaying ) {
			return;
		}

		GDSItemConfig itemConfig = GameDataManager.ItemConfig;
		GDDInventoryStatus invStatus = PlayDataManager.InventoryStatus;

		// アイコンの情報.
		ItemData data = _icon_info.m_parts_data.m_item_data;
		GDSItemConfig.EquipInfo item_info = null;
		INVENTORY_HANDLE equip_handle = new INVENTORY_HANDLE();
		// parts is the slot the tapped item would go into. For a real item, that slot's item and
		// handle become what the tapped item is compared with.
		EquipInfo parts = GetSameTypeEquipInfo( m_EquipInfo, itemConfig.SearchEquip( data.m_item_id, CharaStatus.CurJobID ) );
		if ( !_handle.IsNull
			 && parts != null ) {
			item_info = itemConfig.SearchEquip( parts.m_ItemId, CharaStatus.CurJobID );
			equip_handle = parts.m_Handle;
		}

		uint id = 0;
		uint cmp_id = 0;
		// For a real item, id is its item id and cmp_id is the slot's item id; both stay 0 for the
		// remove entry.
		if ( !_handle.IsNull ) {
			id = invStatus.GetItemID( _handle );
			if ( parts != null ) {
				cmp_id = parts.m_ItemId;
			}
		}
		GDSItemConfig.EquipInfo cur_icon_info = itemConfig.SearchEquip( id, CharaStatus.CurJobID );
		GDSItemConfig.EquipInfo cmp_item_info = itemConfig.SearchEquip( cmp_id, CharaStatus.CurJobID );

		// はずす情報.
		if ( _handle.key != 0
			 && equip_handle.key != 0
			 && _handle.key != equip_handle.key ) {
			// 装備品を変更するなら元はずす.
			if ( _is_click && !m_item_status_prev.IsPlaying ) {
				// The second window opens to show the slot's item when the slot is filled and the
				// tapped handle differs from it. If it was hidden, it fades in from alpha 0,
				// quickly when the main window is already visible.
				bool is_visible = m_item_status_prev.IsVisible;
				MainMenuItemStatus.EquipParam param = new MainMenuItemStatus.EquipParam();
				param.m_item_info = cmp_item_info;
				param.m_equ_handle = equip_handle;
				param.m_equ_change = false;
				param.m_equ_prev = true;
				param.m_handle = equip_handle;
				param.SetupInventoryInfo( equip_handle );
				m_item_status_prev.SetupEquip( param );
				if ( !is_visible ) {
					m_item_status_prev.IsAnimeQuick = m_item_status_main.IsVisible;
					m_item_status_prev.Alpha = 0.0f;
					m_coroutiner.Start( m_item_status_prev.Show() );
				}
			}
		} else {
			// 装備してるアイテム外す情報を閉じる.
			if ( m_item_status_prev.IsVisible ) {
				// Otherwise a visible second window is closed, with IsAnimeQuick set from
				// comparing cmp_item_info with item_info.
				m_item_status_prev.IsAnimeQuick = cmp_item_info == item_info;
				m_coroutiner.Start( m_item_status_prev.Hide() );
			}
		}

		// 新たに装備できるアイテム情報.
		if ( _handle.key != 0 ) {
			if ( _is_click && !m_item_status_main.IsPlaying ) {
				GameDataCommon.GENDER gender = CharaStatus.CharaMake.GetGender();
				GameDataCommon.JOB job_id = CharaStatus.CurJobID;
				byte job_lv = CharaStatus.CurJobLv;
				GDSItemConfig.EquipInfo cur_item_info = cur_icon_info;
				// An item that is not equipped and has a trans base id shows the base item's entry
				// instead.
				if ( !PlayDataManager.PlayerData.IsEquip( _handle, true )
					 && cur_item_info.GetTransBaseID() != 0 ) {
					cur_item_info = GameDataManager.ItemConfig.SearchEquip( cur_item_info.GetTransBaseID(), GameDataCommon.JOB.MAX);
				}
				bool is_visible = m_item_status_main.IsVisible;
				MainMenuItemStatus.EquipParam param = new MainMenuItemStatus.EquipParam();
				param.m_item_info = cur_item_info;
				param.m_equ_handle = equip_handle;
				// m_equ_change tells the window whether the character can equip the tapped item
				// with its gender, job and job level.
				param.m_equ_change = cur_icon_info.IsEnableEquip( gender, job_id, job_lv );
				param.m_handle = _handle;
				param.SetupInventoryInfo( _handle );
				m_item_status_main.SetupEquip( param );
				if ( !is_visible ) {
					m_item_status_main.Alpha = 0.0f;
					m_coroutiner.Start( m_item_status_main.Show() );
				}
			}
		} else {
			// The remove entry closes the main window and asks for confirmation to remove the
			// tab's items.
			if ( m_item_status_main.IsVisible ) {
				m_coroutiner.Start( m_item_status_main.Hide() );
			}
			if ( _is_click ) {
				m_coroutiner.Start( RemoveCheck() );
			}
		}
	}

	/// <summary>
	/// ステータスポップアップのページを変更させる.
	/// </summary>
	private void OnPageChangeFunc() {
		// Keeps the second window on the same page as the main one.
		m_item_status_prev.PageChange( m_item_status_main.EquipPage );
	}

	/// <summary>
	/// 外部ウィンドウ押下.
	/// </summary>
	void OnWindowOutPress() {
		OnWindowOutPress( null );
	}

	/// <summary>
	/// 外部ウィンドウ押下.
	/// </summary>
	void OnWindowOutPress( MenuCommonButton.PressInfo _press ) {
		// 閉じるだけ.
		HideItemStatus();
	}

	/// <summary>
	/// 装備品押下.
	/// </summary>
	void OnEquipedIconClick( MenuThrowContents.ClickInfo _click ) {
		// Tapping a filled top slot shows the details of the same item's conveyor entry.
		if ( IsDisableControl() ) {
			return;
		}
		if ( m_item_status_main.IsPlaying ) {
			return;
		}
		EquipInfo parts = null;
		foreach ( EquipInfo info in m_EquipInfo ) {
			if ( info.IsActive == false ) {
				continue;
			}
			// The slot is identified by its collider object being the clicked contents.
			if ( info.m_Collider.gameObject == _click.m_contents.gameObject ) {
				parts = info;
				break;
			}
		}
		if ( parts == null || parts.IsRemoved ) {
			// 不正ですたー.
			return;
		}
		// 表示.
		SoundManager.Play( SND_TYP.SE, MenuUtil.SOUND_ID_OK );
		IconInfo info_temp = SearchIconInfo( parts.m_Handle );
		RunItemStatus( info_temp.m_parts_data.m_item_data.m_handle, true, info_temp );
	}

	/// <summary>
	/// 装備品ドラッグ開始.
	/// </summary>
	void OnEquipedIconDrag( MenuThrowContents.DragInfo _drag ) {
		if ( IsDisableControl() ) {
			return;
		}
		// A drag becomes a throw only from the Hold state, and only once the move exceeds
		// AcceptAmount.
		if ( _drag.m_contents.ThrowState != MenuThrowContents.State.Hold ) {
			// つかんで、ではない.
			return;
		}
		float length = Vector2.Distance( _drag.m_contents.MoveDelta, Vector2.zero );
		if ( length < _drag.m_contents.AcceptAmount ) {
			// 距離不足.
			return;
		}
		Vector2 dir = _drag.m_contents.MoveDelta.normalized;
		// 情報演出をしておかないと、つかみ消去後はContents情報がないので.
		ThrowEquipedIcon( _drag.m_contents, dir, length );
	}

	/// <summary>
	/// 装備品を取り外し.
	/// </summary>
	void OnEquipedIconThrow( MenuThrowContents.ThrowInfo _throw ) {
		if ( IsDisableControl() ) {
			return;
		}
		ThrowEquipedIcon( _throw.m_contents, _throw.m_dir, _throw.m_length );
	}

	/// <summary>
	/// ジョブチェンジ　クリック時.
	/// </summary>
	void OnJobChangeClick( GameObject _obj ) {
		// Refused while input is blocked, or when GameManager.CheckItemOver returns true for the
		// given message.
		if ( IsDisableControl() ) {
			return;
		}
		if ( GameManager.CheckItemOver( GameDataManager.SystemText.SearchTextString( "sys_item_over" ) ) ) {
			// 満杯エラーチェック.
			return;
		}
		m_coroutiner.Start( ChangeEquipToJobSelect() );
	}

	/// <summary>
	/// ジョブのアイコンが押されたときの処理.
	/// </summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	IEnumerator OnJobItemClick( GameObject _obj ) {
		// Previews a job without committing it. The cursor moves, the menu character switches to
		// the job at its level (at least 1), the equipment that would carry over is previewed, and
		// set and rank effects are recomputed from it. Unused assets are then unloaded, the model
		// is rebuilt, a prepare-change request is sent and the job change effect plays. UI control
		// returns once the rebuild callback has run and is_wait is false.
		CharaMakeItem item = _obj.GetComponent<CharaMakeItem>();
		if ( item == null ) {
			yield break;
		} else {
			if ( item.IsDisable ) {
				yield break;
			}
		}

		m_job_cursor.SetActiveCursor( _obj );
		GameDataCommon.JOB job = ( GameDataCommon.JOB )item.Id;

		// キャラのジョブを差し替え.
		uint job_lv = CharaStatus.JobLv[GDDCharaStatus.GetJobIndex( job )];
		// For example, a job level of 0 is passed to SetJob as 1.
		m_main_menu_chara.SetJob( job, ( uint )Mathf.Max( 1, ( int )job_lv ) );

		// 装備を差し替え
		uint[] equip_slot = null;
		uint[] skill_slot = null;
		uint[] ability_slot = null;
		PlayDataManager.PlayerData.GetPreviewTransferEquip( CharaStatus.CurJobID, job, out equip_slot, out skill_slot, out ability_slot );
		m_main_menu_chara.EquipSlot = equip_slot;

		// セットエフェクト.
		this.m_new_set_eff = GameDataManager.ItemConfig.SearchSetEffect( equip_slot );
		this.m_last_set_eff = this.m_new_set_eff;
		this.m_new_rank_eff = GameDataManager.ItemConfig.SearchRankEffectDataList( equip_slot );
		this.m_last_rank_eff = this.m_new_rank_eff;
		Common.Utility.SetActive( m_SetEffSprite, m_new_set_eff != null );
		Common.Utility.SetActive( m_RankEffSprite, MenuUtil.IsValidRankEffect( m_new_rank_eff ) );

		// ジョブ説明を組む
		UpdateJobInfoText();

		GameManager.DisableUIControl();
		// ジョブ変更時に使わなくなったGPUリソースを解放
		AssetLoader.UnloadUnUsedAssetsNoLoading();
		yield return null;

		// 3Dがロードされてからジョブ変更エフェクトを生成する
		bool is_changed = false;
		m_main_menu_chara.SetupEquiped( job, delegate () {
			is_changed = true;
		} );

		bool result = false; //サーバーから帰ってきたかどうかのフラグ

		// サーバーに投げた.
		bool is_wait = false;
		Net.BattleJobStoredAction.ResponseParam_prepare_change response = null;
		m_coroutiner.Start( MenuGameDataUtil.SendJobPrepareChangeCoroutine( job, ( bool _is_ok, Net.BattleJobStoredAction.ResponseParam_prepare_change _response ) => {
			result = _is_ok;
			response = _response;
			is_wait = false;
		} ) );

		// エフェクト再生.
		GameObject eff = EffectManager.CreateGameObject( EFF_JOB_CHANGE, Vector3.zero, default( Quaternion ), Vector3.zero );
		// The effect sits at half the character's height above the origin.
		eff.transform.localPosition = new Vector3( 0.0f, m_edit_chara.charaHeight * 0.5f );
		eff.SendMessage( "AutoDelete", SendMessageOptions.DontRequireReceiver );

		// 各待機
		while ( is_wait == true || !is_changed ) {
			yield return null;
		}

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// ジョブ決定ボタンが押された処理.
	/// </summary>
	/// <returns></returns>
	void OnOkButtonClick( GameObject _obj ) {
		// Commits the job under the cursor. A different job runs JobChange: on success the tab's
		// scroll position is reset, the list is rebuilt and the screen returns as a confirmation;
		// on failure UI control comes back and the job screen stays. The current job returns as a
		// cancel.
		if ( m_job_cursor.ActiveElement == null ) {
			return;
		}
		CharaMakeItem item = m_job_cursor.ActiveElement.m_Parent.GetComponent<CharaMakeItem>();

		if ( ( int )CharaStatus.CurJobID != item.Id ) {
			GameManager.DisableUIControl();
			//ジョブチェンジの有無によって処理を分けて、return時にはコントロールを確保し返す
			Action<bool> _EndEvent = ( bool _is_success ) => {
				GameManager.EnableUIControl();

				if ( _is_success ) {
					m_cur_tab.m_pos = Vector3.zero;
					// リスと再構築.
					SetupList( m_cur_tab, false );
					SetupIcon();
					m_main_menu_chara.ResetSavedSlot();
					m_coroutiner.Start( ChangeJobSelectToEquip( false ) );
					return;
				}
			};
			JobChange( ( GameDataCommon.JOB )item.Id, _EndEvent );
		} else {
			// それ以外は装備選択画面に戻る.
			m_coroutiner.Start( ChangeJobSelectToEquip( true ) );
		}
	}

	/// <summary>
	/// ジョブチェンジが必要な時   
	/// </summary>
	/// <returns></returns>
	public void RequestJobChange( Action _dlg ) {
		// In job mode the highlighted job is committed first, and _dlg runs afterwards whether or
		// not the change succeeded. In any other mode _dlg runs at once.
		if ( m_cur_mode == Mode.JobSelect ) {
			CharaMakeItem item = m_job_cursor.ActiveElement.m_Parent.GetComponent<CharaMakeItem>();
			JobChange( ( GameDataCommon.JOB )item.Id, ( bool _is_success ) => {
				// 引数で繋いでる時に渡す.
				if ( _dlg != null ) {
					_dlg();
				}
			} );
		} else {
			// ジョブチェンジしない時はそのまま繋いだ時に渡す.
			if ( _dlg != null ) {
				_dlg();
			}
		}
	}

	/// <summary>
	/// ジョブを変更する.
	/// </summary>
	/// <param name="_job_id"></param>
	void JobChange( GameDataCommon.JOB _job_id, System.Action<bool> _dlg ) {
		// ジョブ変更などない条件.
		if ( CharaStatus.CurJobID == _job_id ) {
			_dlg( true );
			return;
		}

		GameManager.DisableUIControl();
		// On server failure a retry message is shown and false is reported. On success the player
		// data switches job (only when this status is the player's), then the equipment is sent
		// and its result is reported.
		System.Action<bool> dlg = ( bool _is_success ) => {
			if ( !_is_success ) {
				NetTask.ShowMessageEx( false, NetTask.MessType.Retry );
				// 処理が終わったらコールバック.
				if ( _dlg != null ) {
					_dlg( false );
				}
				return;
			}
			// ジョブ変更は必ずプレイヤーデータに影響する.
			if ( CharaStatus.IsPlayer ) {
				PlayDataManager.PlayerData.ChangeJob( _job_id );
			}

			System.Action<bool> is_save = ( bool is_complete ) => {
				// 処理が終わったらコールバック.
				if ( _dlg != null ) {
					_dlg( is_complete );
				}
			};
			m_coroutiner.Start( MenuGameDataUtil.SendChangeEquipCoroutine( is_save ) );
		};
		m_coroutiner.Start( MenuGameDataUtil.SendJobChangeCoroutine( _job_id, dlg ) );
	}

	/// <summary>
	/// 装備品を投げる.
	/// つかみ取っていたとしても、投げを優先する判定.
	/// </summary>
	/// <param name="_contents"></param>
	/// <param name="_dir"></param>
	/// <param name="_length"></param>
	void ThrowEquipedIcon( MenuThrowContents _contents, Vector2 _dir, float _length ) {
		// Skipped while the main detail window is animating. Finds the slot whose collider was
		// thrown; empty slots, items without an entry for the current job, and items that
		// MenuUtil.IsEnableRemoveEquip refuses are left alone.
		if ( m_item_status_main.IsPlaying ) {
			return;
		}
		EquipInfo parts = null;
		foreach ( EquipInfo info in m_EquipInfo ) {
			if ( info.IsActive == false ) {
				continue;
			}
			if ( info.m_Collider.gameObject == _contents.gameObject ) {
				parts = info;
				break;
			}
		}
		if ( parts == null || parts.IsRemoved ) {
			// 不正ですたー.
			return;
		}
		GDSItemConfig.EquipInfo iteminfo = GameDataManager.ItemConfig.SearchEquip( parts.m_ItemId, CharaStatus.CurJobID );
		if ( iteminfo == null ) {
			return;
		}
		// はずしていいものかどうかの判定.
		if ( !MenuUtil.IsEnableRemoveEquip( iteminfo.item_ctgy, iteminfo.item_type ) ) {
			return;
		}
		UISprite icon = parts.m_CommonIcon.IconSprite;
		// A copy of the slot icon flies 256 units along _dir in 0.25 s with ease-out. It fades
		// over 0.9 × 0.25 = 0.225 s, so it is invisible before the tween's finish destroys it. For
		// example, _dir (1, 0) moves it 256 units to the right.
		UISprite clone = UnityEngine.Object.Instantiate( icon ) as UISprite;
		clone.transform.parent = this.m_MovePanel.transform;
		clone.transform.position = icon.transform.position;
		clone.transform.localScale = icon.transform.localScale;
		Vector2 cpy = clone.transform.localPosition;
		TweenPosition tween = TweenPosition.Begin( clone.gameObject, 0.25f, cpy + _dir * 256 );
		tween.method = UITweener.Method.EaseOut;
		tween.onFinished = delegate ( UITweener x ) {
			UnityEngine.Object.Destroy( clone.gameObject );
		};
		TweenAlpha.Begin( clone.gameObject, tween.duration * 0.9f, 0.0f );
		// The equipment is removed at once, not when the animation ends.
		bool result = RemoveEquip( parts );
		if ( result ) {
			// 成功演出.
			ChangeEquipFinish();
		}
		HideItemStatus();
	}

	/// <summary>
	/// ジョブアイコンをジョブストーンで実装されているスプライト名に変換.
	/// </summary>
	/// <returns></returns>
	private static string ItemIconIdToSpriteName( uint _id, GameDataCommon.JOB _job_id ) {
		// Formats the item's icon id, or the raw id when the item has no entry, as nine digits:
		// 12345 gives "000012345".
		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchEquip( _id, _job_id );
		return ( ( item_info != null ) ? item_info.GetIconID() : _id ).ToString( "d9" );
	}

	/// <summary>
	/// 装備を外す.
	/// </summary>
	bool RemoveEquip( EquipInfo _info ) {
		// A zero handle means "nothing" to ChangeEquip.
		return ChangeEquip( new INVENTORY_HANDLE( 0 ), _info );
	}

	/// <summary>
	/// 装備をつける.
	/// </summary>
	bool ChangeEquip( GameObject _obj, EquipInfo _info ) {
		// Here the object's own name, not its parent's, is the conveyor index.
		int idx = GetIconNo( _obj.name );
		if ( idx < 0 || m_icon_info_list.Length <= idx ) {
			return false;
		}
		return ChangeEquip( m_icon_info_list[idx].m_parts_data.m_item_data.m_handle, _info );
	}
	
	/// <summary>
	/// 装備を変更 or 外す.
	/// </summary>
	bool ChangeEquip( INVENTORY_HANDLE _handle, EquipInfo _info ) {
		// return bool型の変数.
		bool is_changed = false;

		// アイテムのタイプからアイテムのIDを割り出す.
		uint item_id = PlayDataManager.InventoryStatus.GetItemID( _handle );
		// Equips _handle into slot _info, or empties the slot for a zero handle, and returns true
		// when the slot's content changed. It loads the needed model parts on the edit character,
		// lets CheckRemoveEquip take off conflicting slots, writes the stat differences, refreshes
		// effects and slots, and marks MyChara as edited on a change. An item without an entry for
		// the current job leaves equip_info null, which loads the part's empty model.
		GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( item_id, CharaStatus.CurJobID );

		// 武器か武器以外.
		if ( !IsWeaponParts( m_cur_tab.m_tab_type ) ) {
			// 武器以外.
			// モデルIDの取得.
			EditChara.Parts category = _info.GetEditCharaPartsCategory();
			// The part's empty model is the default, which is what removal uses.
			string model_id = CharaMakeUtility.GetEmptyModelId( category );
			if ( equip_info != null ) {
				model_id = equip_info.model_id;
			}
			// モデルのロード.
			CharaManager.LoadCharaParts( m_edit_chara, category, model_id );

			// ここからが防具用
			INVENTORY_HANDLE[] hand_handles = PlayDataManager.PlayerData.CurEquipHandle.equip_slot;
			// hand_item_info is whatever the player's current body slot holds.
			uint hand_item_id = PlayDataManager.InventoryStatus.GetItemID( hand_handles[( int )GDDCharaStatus.EQUIUP_PARTS.BODY] );
			GDSItemConfig.EquipInfo hand_item_info = GameDataManager.ItemConfig.SearchEquip( hand_item_id, CharaStatus.CurJobID );
			List<EditChara.Parts> dont_remove_list = new List<EditChara.Parts>();

			// 新しく装備しているアイテムがnullじゃないとき、（アイテムを着ている時）
			if ( equip_info != null ) {
				// こうしないに、全身ハガネの鎧の時にキャラの外見が正しくレンダリングされないですた(ぉ
				bool check_re_load = false;
				// Putting on BODY, WAIST, ARM or LEG next to a multi-part body item. With
				// NECK_UNDER in the body slot, a BODY item resets the Leg part and a WAIST item
				// resets the Body part. With BODYSET there, each of Body, Leg, Arm and Foot is
				// reset to its empty model except the one matching the new item's slot.
				if ( equip_info.item_type == ( uint )GDSItemConfig.TYPE.BODY
					|| equip_info.item_type == ( uint )GDSItemConfig.TYPE.WAIST
					|| equip_info.item_type == ( uint )GDSItemConfig.TYPE.ARM
					|| equip_info.item_type == ( uint )GDSItemConfig.TYPE.LEG ) {
					// ハイブリットアーマーの場合(タイプによる).
					if ( hand_item_info != null ) {
						// マックスアウトの場合.
						if ( hand_item_info.item_type == ( uint )GDSItemConfig.TYPE.NECK_UNDER ) {
							if ( equip_info.item_type != ( uint )GDSItemConfig.TYPE.WAIST
								&& equip_info.item_type != ( uint )GDSItemConfig.TYPE.ARM
								&& equip_info.item_type != ( uint )GDSItemConfig.TYPE.LEG ) {
								// レッグ部分ロード.
								CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );
							}
							if ( equip_info.item_type == ( uint )GDSItemConfig.TYPE.WAIST ) {
								// ボディ部分のロード.
								CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Body ) );
							}
						} else if ( hand_item_info.item_type == ( uint )GDSItemConfig.TYPE.BODYSET ) {
							// フルアーマーの場合.
							GDDCharaStatus.EQUIUP_PARTS parts_slot = MenuUtil.GetEquipPartsFromItemType( equip_info.item_ctgy, equip_info.item_type );
							// ボディ部分のロード.
							if ( parts_slot != GDDCharaStatus.EQUIUP_PARTS.BODY ) {
								CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Body ) );
							}
							if ( parts_slot != GDDCharaStatus.EQUIUP_PARTS.WAIST ) {
								// レッグ部分ロード.
								CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );
							}
							if ( parts_slot != GDDCharaStatus.EQUIUP_PARTS.ARM ) {
								CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
							}
							if ( parts_slot != GDDCharaStatus.EQUIUP_PARTS.LEG ) {
								CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
							}
						}
					}
					check_re_load = true;
				} else if ( equip_info.item_type == ( uint )GDSItemConfig.TYPE.NECK_UNDER ) {
					// マックスアウトの場合.
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, model_id );
					// A NECK_UNDER item also takes the Leg part; if the body slot holds a BODYSET,
					// Arm and Foot go back to empty.
					if ( hand_item_info != null ) {
						if ( hand_item_info.item_type == ( uint )GDSItemConfig.TYPE.BODYSET ) {
							CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
							CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
						}
					}
					check_re_load = true;
				} else if ( equip_info.item_type == ( uint )GDSItemConfig.TYPE.BODYSET ) {
					// フルアーマーの場合.
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, model_id );
					// A BODYSET item's model is loaded onto Leg, Arm and Foot as well as onto its
					// own part.
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, model_id );
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, model_id );
					check_re_load = true;
				}
				// Parts listed in the remove table for the new item are kept from having their
				// models emptied by CheckRemoveEquip. The table must contain a key for this item's
				// kind, since the indexer throws otherwise.
				if ( check_re_load ) {
					// 外す装備品決め.
					foreach ( ulong temp_list in m_remove_armor_table[RmvKey( equip_info.item_ctgy, equip_info.item_type )] ) {
						EditChara.Parts edit_parts = GetEditCharaParts( MenuUtil.GetEquipPartsFromItemType( ( uint )RmvCtgy( temp_list ), ( uint )RmvType( temp_list ) ) );
						dont_remove_list.Add( edit_parts );
					}
				}
			} else if ( _info.m_Category != GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1
				&& _info.m_Category != GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2
				&& _info.m_Category != GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3
				&& hand_item_info != null ) {
				// 外すパーツ以外.
				bool is_max_armor = hand_item_info.item_type == ( uint )GDSItemConfig.TYPE.NECK_UNDER
					|| hand_item_info.item_type == ( uint )GDSItemConfig.TYPE.BODYSET;
				// Removing a non-accessory item while the body slot holds NECK_UNDER or BODYSET
				// empties the Head, Arm or Foot model for head, arm or leg slots. Otherwise, when
				// IsSpecialEquip accepts the body item, every part in that item's remove list is
				// emptied.
				if ( is_max_armor && _info.m_Category == GDDCharaStatus.EQUIUP_PARTS.HEAD ) {
					// ヘッドのロード.
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Head, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Head ) );
				} else if ( is_max_armor && _info.m_Category == GDDCharaStatus.EQUIUP_PARTS.ARM ) {
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
				} else if ( is_max_armor && _info.m_Category == GDDCharaStatus.EQUIUP_PARTS.LEG ) {
					CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
				} else if ( IsSpecialEquip( ( GDSItemConfig.CATEGORY )hand_item_info.item_ctgy, ( GDSItemConfig.TYPE )hand_item_info.item_type ) ) {
					ulong temp_key = RmvKey( hand_item_info.item_ctgy, hand_item_info.item_type );
					if ( m_remove_armor_table.ContainsKey( temp_key ) ) {
						// 外す装備品決め.
						foreach ( ulong temp_list in m_remove_armor_table[temp_key] ) {
							EditChara.Parts edit_parts = GetEditCharaParts( MenuUtil.GetEquipPartsFromItemType( ( uint )RmvCtgy( temp_list ), ( uint )RmvType( temp_list ) ) );
							CharaManager.LoadCharaParts( m_edit_chara, edit_parts, CharaMakeUtility.GetEmptyModelId( edit_parts ) );
						}
					}
				}
			}

			// 逆アーマーチェック
			CheckRemoveEquip( item_id, dont_remove_list.ToArray() );
			// 着替えチェック、同位置である場合はSEを鳴らすだけにする
			if ( hand_handles[( int )_info.m_Category].key != _handle.key ) {
				// Re-equipping the item already in the slot leaves is_changed false.
				is_changed = true;
			}

			// Max status values are reported only while m_enable_max_equip_status is still true.
			MenuUtil.SetEquipCharaStatus( _info.m_Category, _handle, m_diff_chara_status, m_enable_max_equip_status ? m_max_equip_status : null );

			// セットエフェクト.
			this.m_new_set_eff = CharaStatus.GetSetEffect();
			m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			this.m_main_menu_chara.ResetSavedSlot();
			UpdateEquip( m_cur_tab );

			MenuMainStatus.UpdateMainStatusMenu();
		} else {
			// 武器.
			EditChara.Parts category = _info.GetEditCharaPartsCategory();
			string model_id = CharaMakeUtility.GetEmptyModelId( category );
			if ( equip_info != null ) {
				model_id = equip_info.model_id;
			}
			// The weapon path needs a model data path. With one, the weapon model is swapped and
			// the change always counts. If the main weapon now rules out a sub weapon and the new
			// weapon is not in the Shield category, the sub weapon slot is emptied and the shield
			// model cleared.
			string path = GameDataManager.CharaData.SearchDataPath( model_id );
			if ( path != null ) {
				GameObject loadobj = CharaManager.LoadChara( model_id, path );
				CharaManager.WeaponCategory ctgy = CharaManager.GetWeaponCategory( model_id );
				CharaManager.ChangeWeapon( m_edit_chara, ctgy, loadobj );
				MenuUtil.SetEquipCharaStatus( _info.m_Category, _handle, m_diff_chara_status, m_max_equip_status );
				if ( !IsEnableSubWeapon( CharaStatus ) && ctgy != CharaManager.WeaponCategory.Shield ) {
					// サブ武器を外す.
					INVENTORY_HANDLE out_handle = new INVENTORY_HANDLE( 0 );
					MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON, out_handle, m_diff_chara_status );
					CharaManager.ChangeWeapon( m_edit_chara, CharaManager.WeaponCategory.Shield, null );
				}
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
				this.m_main_menu_chara.ResetSavedSlot();
				UpdateEquip( m_cur_tab );
				is_changed = true;
			} else {
				// 着替えチェック、同位置である場合はSEを鳴らすだけにする
				if ( PlayDataManager.PlayerData.CurEquipHandle.equip_slot[( int )_info.m_Category].key != _handle.key ) {
					is_changed = true;
				}
				// Without a model path the status is still written. Emptying the sub weapon slot
				// also clears the shield model, and the crystal slot plays the change sound here.
				MenuUtil.SetEquipCharaStatus( _info.m_Category, _handle, m_diff_chara_status, m_max_equip_status );
				if ( _info.m_Category == GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON ) {
					CharaManager.ChangeWeapon( m_edit_chara, CharaManager.WeaponCategory.Shield, null );
					MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON, new INVENTORY_HANDLE( 0 ), m_diff_chara_status );
				}
				if ( _info.m_Category == GDDCharaStatus.EQUIUP_PARTS.CRYSTAL ) {
					SoundUtil.PlaySE( "se_equip_change" );
				}
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
				this.m_main_menu_chara.ResetSavedSlot();
				UpdateEquip( m_cur_tab );
			}
		}
		// 着替え完了時はMyCharaのスワップも行う.
		if ( is_changed && MyChara != null ) {
			MyChara.IsEditChara = true;
		}

		return is_changed;
	}

	/// <summary>
	/// 着替え（変更）での情報処理.
	/// </summary>
	bool ChangeArmor( INVENTORY_HANDLE _prev_handle, INVENTORY_HANDLE _to_handle ) {
		// Rebuilds model parts and status for a body change, reading both items by their types.
		// When the old type is MATERIAL_OTHER or AXE, the new type decides which of Body, Leg, Arm
		// and Foot take the new model and which fall back to empty models. For any other old type,
		// only the part for the new item's type is reloaded. A missing new item counts as type 0,
		// and every path returns false.
		uint prev_equip_id = PlayDataManager.InventoryStatus.GetItemID( _prev_handle );
		uint to_equip_id = PlayDataManager.InventoryStatus.GetItemID( _to_handle );
		GDSItemConfig.EquipInfo prev_eitem = GameDataManager.ItemConfig.SearchEquip( prev_equip_id, CharaStatus.CurJobID );
		GDSItemConfig.EquipInfo to_eitem = GameDataManager.ItemConfig.SearchEquip( to_equip_id, CharaStatus.CurJobID );
		GDSItemConfig.TYPE prev_etype = ( GDSItemConfig.TYPE )( prev_eitem != null ? prev_eitem.item_type : 0 );
		GDSItemConfig.TYPE to_etype = ( GDSItemConfig.TYPE )( to_eitem != null ? to_eitem.item_type : 0 );
		// to_pslot is the ARMOR slot the new type belongs to, used in the branches where the new
		// item is not written to BODY.
		GDDCharaStatus.EQUIUP_PARTS to_pslot = MenuUtil.GetEquipPartsFromItemType( ( uint )GDSItemConfig.CATEGORY.ARMOR, ( uint )to_etype );

		// フルプレート/ハイブリット判定.
		if ( prev_etype == GDSItemConfig.TYPE.MATERIAL_OTHER ) {
			// ハイブリットアーマー.
			if ( to_etype == GDSItemConfig.TYPE.MASHROOM ) {
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, to_eitem.model_id );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			}
			if ( to_etype == GDSItemConfig.TYPE.MATERIAL_OTHER ) {
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, to_eitem.model_id );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, to_eitem.model_id );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			} else if ( to_etype == GDSItemConfig.TYPE.AXE ) {
				// フルアーマーの場合.
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, to_eitem.model_id );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, to_eitem.model_id );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, to_eitem.model_id );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, to_eitem.model_id );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			} else {
				MenuUtil.SetEquipCharaStatus( to_pslot, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Body ) );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );

				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			}
		} else if ( prev_etype == GDSItemConfig.TYPE.AXE ) {
			// フルアーマー.
			if ( to_etype == GDSItemConfig.TYPE.MASHROOM ) {
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, to_eitem.model_id );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			} else if ( to_etype == GDSItemConfig.TYPE.MATERIAL_OTHER ) {
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, to_eitem.model_id );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, to_eitem.model_id );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			} else if ( to_etype == GDSItemConfig.TYPE.AXE ) {
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, to_eitem.model_id );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, to_eitem.model_id );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, to_eitem.model_id );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, to_eitem.model_id );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			} else if ( to_etype != 0 ) {
				// Any other nonzero type goes into BODY with all four parts emptied; type 0,
				// meaning no item, writes to_pslot instead.
				MenuUtil.SetEquipCharaStatus( GDDCharaStatus.EQUIUP_PARTS.BODY, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Body ) );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );
				// その他装備は全削除.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			} else {
				MenuUtil.SetEquipCharaStatus( to_pslot, _to_handle, m_diff_chara_status );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Body, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Body ) );
				// レッグ部分ロード.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Leg, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Leg ) );
				// その他装備は全削除.
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Arm, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Arm ) );
				CharaManager.LoadCharaParts( m_edit_chara, EditChara.Parts.Foot, CharaMakeUtility.GetEmptyModelId( EditChara.Parts.Foot ) );
				// セットエフェクト.
				this.m_new_set_eff = CharaStatus.GetSetEffect();
				m_new_rank_eff = CharaStatus.GetRankEffectDataList();
			}
		} else {
			// 着替えのみ.
			EditChara.Parts prev_category = GetEditCharaParts( MenuUtil.GetEquipPartsFromItemType( ( uint )GDSItemConfig.CATEGORY.ARMOR, ( uint )to_etype ) );
			string to_model_id = CharaMakeUtility.GetEmptyModelId( prev_category );
			if ( to_eitem != null ) {
				to_model_id = to_eitem.model_id;
			}
			// モデルのロード.
			CharaManager.LoadCharaParts( m_edit_chara, prev_category, to_model_id );
		}
		return false;
	}

	/// <summary>
	/// 装備品を変更、取り外し後.
	/// </summary>
	void ChangeEquipFinish() {
		// デバッグ用.
		DebugParam.IsEquipChange = true;

		// Runs after a successful change. It plays the change sound, refreshes the easy status on
		// the shown conveyor icons, replaces any running popup with one for this change, clears
		// the diff arrays, and blocks UI control until the model finishes loading.
		SoundUtil.PlaySE( "se_equip_change" );
		this.m_main_menu_chara.ResetSavedSlot();
		foreach ( IconInfo icon in m_icon_info_list ) {
			if ( icon.m_item_icon != null ) {
				icon.m_item_icon.UpdateEasyStatus();
			}
		}
		// Only one StatusPopup runs at a time; a new change aborts the previous one.
		if ( m_status_popup_handle != -1 && m_coroutiner.IsExist( m_status_popup_handle ) ) {
			m_coroutiner.Abort( m_status_popup_handle );
		}
		// The popup receives copies of the diff arrays together with the new and last effects as
		// they stand now; ClearDiffStatus then sets last to new for the next change.
		m_status_popup_handle = m_coroutiner.Start( StatusPopup( ( int[] )m_diff_chara_status.Clone(), ( int[] )m_max_equip_status.Clone(), m_new_set_eff, m_last_set_eff, m_new_rank_eff, m_last_rank_eff ) );
		ClearDiffStatus();
		SetWaitCtrl();
	}

	/// <summary>
	/// Plays the popups for one change in order: stat changes, then set-effect skills gained, then
	/// skills of the new rank effects, then skills of the previous rank effects. Each group waits
	/// until all of its popups reach PLAY_SET_EFF_DOWN_START_Y before the next group starts.
	/// </summary>
	IEnumerator StatusPopup( int[] _diff_chara_status, int[] _max_equip_status, GDSItemConfig.SetEffect _new_set_eff,
							 GDSItemConfig.SetEffect _last_set_eff, GDSItemConfig.RankEffectData[] _new_rank_eff,
							 GDSItemConfig.RankEffectData[] _last_rank_eff ) {
		GDSItemConfig.RankEffectData[] new_rank_eff = _new_rank_eff;
		GDSItemConfig.RankEffectData[] last_rank_eff = _last_rank_eff;
		int[] diff_chara_status = _diff_chara_status;
		int[] max_equip_status = _max_equip_status;
		GDSItemConfig.SetEffect new_set_eff = _new_set_eff;
		GDSItemConfig.SetEffect last_set_eff = _last_set_eff;
		EquipPopup[] c_eq_popup = new EquipPopup[6];
		int idx = 0;
		// Enum values are used as indices into the six-entry arrays, so EquipPopup.Type values
		// must stay within 0 to 5.
		foreach ( EquipPopup.Type eqe in Enum.GetValues( typeof( EquipPopup.Type ) ) ) {
			EquipPopup search = null;
			if ( diff_chara_status[( int )eqe] != 0
				 || max_equip_status[( int )eqe] > 0 ) {
				// Shown stats stack downward by STATUS_HEIGHT in enum order. For example, if only
				// types 1 and 4 changed, they appear at STATUS_START_Y and at STATUS_START_Y −
				// STATUS_HEIGHT.
				float pos_y = EquipPopup.STATUS_START_Y - idx * EquipPopup.STATUS_HEIGHT;
				search = EquipPopup.PlayStatusPopup( m_EquipPopup, eqe, new Vector3( 320, pos_y ), diff_chara_status[( int )eqe], max_equip_status[( int )eqe] );
				++idx;
			}
			c_eq_popup[( int )eqe] = search;
		}
		yield return null;
		EquipPopup up_window = null;
		idx = 0;
		List<EquipPopup> set_effect_list = new List<EquipPopup>();
		// Upの方.
		if ( new_set_eff != null ) {
			// Set-effect popups start one frame apart and stack by SET_EFF_HEIGHT.
			foreach ( int index in GetNewLevelEffSkillList( new_set_eff, last_set_eff ) ) {
				float eff_set_pos_y = EquipPopup.SET_EFF_START_Y - idx * EquipPopup.SET_EFF_HEIGHT;
				up_window = EquipPopup.PlayStatusPopup( m_EquipPopup, true, CreateSetEffText( new_set_eff, index, true ), new Vector3( 320, eff_set_pos_y ) );
				yield return null;
				set_effect_list.Add( up_window );
				++idx;
			}
		}
		using ( List<EquipPopup>.Enumerator ie = set_effect_list.GetEnumerator() ) {
			while ( ie.MoveNext() ) {
				EquipPopup win = ie.Current;
				// The floats are compared for exact equality, so the loop ends only when the
				// popup's y is exactly the constant.
				while ( EquipPopup.PLAY_SET_EFF_DOWN_START_Y != win.m_Parent.transform.localPosition.y ) {
					yield return null;
				}
			}
		}

		List<EquipPopup> new_rank_list = new List<EquipPopup>();
		idx = 0;
		GDSItemConfig.RankEffectData frst_eff = null;
		// Only the leading run of rank effects that IsCompare matches with the first one is shown;
		// the first entry that does not match ends the loop. Each non-null skill gets its own
		// popup.
		if ( new_rank_eff != null && 0 < new_rank_eff.Length ) {
			foreach ( GDSItemConfig.RankEffectData rank_eff in new_rank_eff ) {
				if ( frst_eff == null ) {
					frst_eff = rank_eff;
				}
				if ( frst_eff.IsCompare( rank_eff ) == false ) {
					break;
				}
				for ( int i = 0; i < rank_eff.eskill.Length; ++i ) {
					if ( !rank_eff.eskill[i].IsNull ) {
						float eff_set_pos_y = EquipPopup.SET_EFF_START_Y - idx * EquipPopup.SET_EFF_HEIGHT;
						up_window = EquipPopup.PlayStatusPopup( m_EquipPopup,
								  true, CreateRankEffectText( rank_eff, i ),
								  new Vector3( 320, eff_set_pos_y ) );
						yield return null;
						new_rank_list.Add( up_window );
						++idx;
					}
				}
			}
		}
		using ( List<EquipPopup>.Enumerator ie = new_rank_list.GetEnumerator() ) {
			while ( ie.MoveNext() ) {
				EquipPopup win = ie.Current;
				while ( EquipPopup.PLAY_SET_EFF_DOWN_START_Y != win.m_Parent.transform.localPosition.y ) {
					yield return null;
				}
			}
		}
		yield return null;
		List<EquipPopup> last_rank_list = new List<EquipPopup>();
		idx = 0;
		frst_eff = null;
		// The previous rank effects are shown the same way, but as down popups (false).
		if ( last_rank_eff != null && 0 < last_rank_eff.Length ) {
			foreach ( GDSItemConfig.RankEffectData rank_eff in last_rank_eff ) {
				if ( frst_eff == null ) {
					frst_eff = rank_eff;
				}
				if ( frst_eff.IsCompare( rank_eff ) == false ) {
					break;
				}
				for ( int i = 0; i < rank_eff.eskill.Length; ++i ) {
					if ( !rank_eff.eskill[i].IsNull ) {
						float eff_set_pos_y = EquipPopup.SET_EFF_START_Y - idx * EquipPopup.SET_EFF_HEIGHT;
						up_window = EquipPopup.PlayStatusPopup( m_EquipPopup,
								  false, CreateRankEffectText( rank_eff, i ),
								  new Vector3( 320, eff_set_pos_y ) );
						yield return null;
						last_rank_list.Add( up_window );
						++idx;
					}
				}
			}
		}
		using ( List<EquipPopup>.Enumerator ie = last_rank_list.GetEnumerator() ) {
			while ( ie.MoveNext() ) {
				EquipPopup win = ie.Current;
				while ( EquipPopup.PLAY_SET_EFF_DOWN_START_Y != win.m_Parent.transform.localPosition.y ) {
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// 新たに効果を得たセット効果の装備スキルの番号.
	/// A set's skills all apply while the set is worn, so a set that was not worn before brings
	/// all of its skills and the set already worn brings none.
	/// </summary>
	static List<int> GetNewLevelEffSkillList( GDSItemConfig.SetEffect _new_set_eff, GDSItemConfig.SetEffect _last_set_eff ) {
		// Returns an empty list when the previous set has the same id. _new_set_eff must not be
		// null; the caller checks this.
		List<int> skill_index_list = new List<int>();
		if ( _last_set_eff != null && _last_set_eff.id == _new_set_eff.id ) {
			return skill_index_list;
		}
		for ( int i = 0; i < _new_set_eff.GetEquipSkillNum(); ++i ) {
			if ( !_new_set_eff.GetEquipSkill( i ).IsNull ) {
				skill_index_list.Add( i );
			}
		}
		return skill_index_list;
	}

	/// <summary>
	/// セット効果の装備スキルのポップアップ文.
	/// </summary>
	string CreateSetEffText( GDSItemConfig.SetEffect _set_eff, int _index, bool _is_up ) {
		// A missing skill gives an empty string, and _is_up does not change the text.
		GDSItemConfig.EquipSkill eskill = _set_eff.GetEquipSkill( _index );
		return ( eskill != null ) ? eskill.GetText() : string.Empty;
	}

	/// <summary>
	/// ランク効果の装備スキルのポップアップ文.
	/// </summary>
	string CreateRankEffectText( GDSItemConfig.RankEffectData _rank_eff, int _index ) {
		// The entry at _index must exist; callers pass only indices whose skill is non-null.
		return _rank_eff.eskill[_index].GetText();
	}

	/// <summary>
	/// 最後に触ったアイテムが
	/// 剣　or 魔法書　or 杖－>優先順位1　武器防具置き換わらない.
	/// 殴りアイテム　or 杖－>優先順位2　防具置き換わらない.
	/// 素手 -> 優先順位3　（武器以外は全置き換え）.
	/// </summary>
	void CheckRemoveEquip( uint _item_id, EditChara.Parts[] _dont_remove_list = null ) {
		// Looks up the remove list for the item just equipped. For every filled slot whose item
		// kind is in that list, it empties the slot in the status, turns off the max-status
		// display, resets the menu character's part model to empty unless the part is in
		// _dont_remove_list, and refreshes the effects. An item without an entry, or without a
		// remove list, changes nothing.
		GDSItemConfig.EquipInfo item = GameDataManager.ItemConfig.SearchEquip( _item_id, CharaStatus.CurJobID );
		if ( item == null ) {
			return;
		}
		ulong key = RmvKey( item.item_ctgy, item.item_type );
		if ( !m_remove_armor_table.ContainsKey( key ) ) {
			return;
		}
		ulong[] remove_keys = m_remove_armor_table[key];

		List<EditChara.Parts> exClude = new List<EditChara.Parts>();
		// 外さない装備.
		if ( _dont_remove_list != null ) {
			exClude.AddRange( _dont_remove_list );
		}

		// 外す部位の装備.
		INVENTORY_HANDLE[] equip_slot = PlayDataManager.PlayerData.CurEquipHandle.equip_slot;
		// Walks every equip slot index of the current equip handle, so a removal can hit slots
		// outside the open tab.
		for ( int i = 0; i < GDDCharaStatus.EQUIUP_PARTS_NUM; ++i ) {
			if ( equip_slot[i].IsNull ) {
				continue;
			}
			var inventory = PlayDataManager.InventoryStatus.GetEquipData( equip_slot[i] );
			if ( inventory == null ) {
				continue;
			}
			GDSItemConfig.EquipInfo info = GameDataManager.ItemConfig.SearchEquip( inventory.item_id, CharaStatus.CurJobID );
			if ( info == null ) {
				continue;
			}
			ulong up_key = RmvKey( info.item_ctgy, info.item_type );
			foreach ( ulong temp_key in remove_keys ) {
				if ( up_key == temp_key ) {
					// 1件でも抜いてたら全解除.
					if ( !PlayDataManager.PlayerData.CurEquipHandle.equip_slot[i].IsNull ) {
						m_enable_max_equip_status = false;
					}

					EditChara.Parts edit_parts = GetEditCharaParts( ( GDDCharaStatus.EQUIUP_PARTS )i );
					MenuUtil.SetEquipCharaStatus( ( GDDCharaStatus.EQUIUP_PARTS )i, new INVENTORY_HANDLE( 0 ), m_diff_chara_status );

					// 自動で外したらモデル外さないとダメだよね
					if ( !exClude.Exists( ( EditChara.Parts x ) => {
						return x == edit_parts;
					} ) ) {
						// Models are reset on m_main_menu_chara.Chara.
						CharaManager.LoadCharaParts( m_main_menu_chara.Chara, edit_parts, CharaMakeUtility.GetEmptyModelId( edit_parts ) );
					}
					// セットエフェクト.
					this.m_new_set_eff = CharaStatus.GetSetEffect();
					m_new_rank_eff = CharaStatus.GetRankEffectDataList();
					this.m_main_menu_chara.ResetSavedSlot();
				}
			}
		}
	}

	void SetWaitCtrl() {
		// Disables UI control until the edit character's loader reports that its current load has
		// finished; without a loader nothing is blocked.
		CharaLoader cl = CharaLoader.GetLoader( m_edit_chara.gameObject );
		if ( cl == null ) {
			return;
		}
		GameManager.DisableUIControl();
		cl.AddFuncLoadEnd( delegate ( GameObject x, bool y ) {
			GameManager.EnableUIControl();
		} );
	}

	void ClearDiffStatus() {
		// Six entries, one per EquipPopup type. The last effects are set equal to the new ones and
		// the effect indicators are refreshed.
		m_diff_chara_status = new int[6];
		m_max_equip_status = new int[6];
		m_enable_max_equip_status = true;
		this.m_last_set_eff = this.m_new_set_eff;
		m_last_rank_eff = m_new_rank_eff;
		Common.Utility.SetActive( m_SetEffSprite, m_new_set_eff != null );
		Common.Utility.SetActive( m_RankEffSprite, MenuUtil.IsValidRankEffect( m_new_rank_eff ) );
	}
	
	/// <summary>
	/// 確認、非表示.
	/// </summary>
	IEnumerator RemoveCheck() {
		// Asks to empty every slot of the open tab, and does nothing when they are all already
		// empty. Slot indices follow the same layout as in UpdateEquip.
		bool is_removed = true;
		switch ( m_cur_tab.m_category.Length ) {
			case 1:
				is_removed &= m_EquipInfo[0].IsRemoved;
				break;
			case 2:
				is_removed &= m_EquipInfo[1].IsRemoved;
				is_removed &= m_EquipInfo[2].IsRemoved;
				break;
			case 3:
				is_removed &= m_EquipInfo[0].IsRemoved;
				is_removed &= m_EquipInfo[1].IsRemoved;
				is_removed &= m_EquipInfo[2].IsRemoved;
				break;
		}
		if ( is_removed ) {
			yield break;
		}
		bool is_loop = true;
		// 選択中項目と選択可項目がカーソルの端に行ってた時にハチマキ表示がいまくることがあるので無理やりオフセット.
		Vector3 offset = new Vector3( 0.0f, 30.0f, 0.0f );
		m_yes_no_window.ResetParam();
		m_yes_no_window.WinText.text = GetRemoveEquipText( m_cur_tab.m_tab_type );
		m_yes_no_window.WinText.transform.localPosition = m_win_yn_txt_pos + offset;
		m_yes_no_window.WinSpr.transform.localPosition = m_win_yn_pos + offset;
		// The offset is added to the window's scale as well, so its y scale grows by 30.
		m_yes_no_window.WinSpr.transform.localScale = m_win_yn_scl + offset;
		m_yes_no_window.DarkAlpha = 0.5f;
		m_yes_no_window.IsUseBackDark = true;
		m_yes_no_window.EndEvent = delegate ( bool _is_yes ) {
			is_loop = false;
		};
		m_coroutiner.Start( m_yes_no_window.ShowWindow() );
		// Waits for the yes/no callback; the answer is then read from Result.
		while ( is_loop ) {
			yield return null;
		}

		bool is_changed = false;
		if ( m_yes_no_window.Result ) {
			// |= on bools evaluates both sides, so every slot is removed even after an earlier
			// call has returned true.
			switch ( m_cur_tab.m_category.Length ) {
				case 1:
					is_changed |= RemoveEquip( m_EquipInfo[0] );
					break;
				case 2:
					is_changed |= RemoveEquip( m_EquipInfo[1] );
					is_changed |= RemoveEquip( m_EquipInfo[2] );
					break;
				case 3:
					is_changed |= RemoveEquip( m_EquipInfo[0] );
					is_changed |= RemoveEquip( m_EquipInfo[1] );
					is_changed |= RemoveEquip( m_EquipInfo[2] );
					break;
			}
			if ( is_changed ) {
				// 成功演出.
				ChangeEquipFinish();
			}
		}
	}

	/// <summary>
	/// Weaponか.
	/// </summary>
	bool IsWeaponParts( TabType _type ) {
		if ( _type == TabType.Weapon ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Body系か.
	/// </summary>
	bool IsBodyParts( TabType _type ) {
		if ( _type != TabType.Weapon ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// ドラッグアイコンが存在するか.
	/// </summary>
	/// <returns></returns>
	bool IsExistMoveIcon() {
		// Only active EquipIcon objects count, since GetComponentInChildren skips inactive ones by
		// default.
		return ( m_MovePanel.gameObject.GetComponentInChildren<EquipIcon>() != null );
	}

	/// <summary>
	/// 操作が無効化されているか.
	/// </summary>
	bool IsDisableControl() {
		// Shared gate used by most handlers and by LateUpdate's scroll lock.
		return IsExistMoveIcon() || MenuTutorial.IsShowingTutorialText();
	}

	/// <summary>
	/// カテゴリ名を取得.
	/// </summary>
	static string GetCategoryText( GDDCharaStatus.EQUIUP_PARTS _ctgy ) {
		// Index into the "equ_menu_category" text. Unlisted parts fall back to 0, the same text as
		// the main weapon.
		int id = 0;
		switch ( _ctgy ) {
			case GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON:
				id = 0;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON:
				id = 1;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.CRYSTAL:
				id = 2;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.HEAD:
				id = 3;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.BODY:
				id = 4;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.WAIST:
				id = 5;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.ARM:
				id = 6;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.LEG:
				id = 7;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1:
				id = 8;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2:
				id = 9;
				break;
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3:
				id = 10;
				break;
			default:
				id = 0;
				break;
		}
		return GameDataManager.SystemText.SearchTextString( "equ_menu_category", id );
	}

	/// <summary>
	/// 装備外しテキストを取得.
	/// </summary>
	/// <param name="_tab_type"></param>
	/// <returns></returns>
	static string GetRemoveEquipText( TabType _tab_type ) {
		// Index into "equ_menu_remove". None also gives 0, the weapon text.
		int id = 0;
		switch ( _tab_type ) {
			case TabType.Weapon:
				id = 0;
				break;
			case TabType.Head:
				id = 1;
				break;
			case TabType.Body:
				id = 2;
				break;
			case TabType.Arm:
				id = 3;
				break;
			case TabType.Leg:
				id = 4;
				break;
			case TabType.Accessory:
				id = 5;
				break;
			default:
				break;
		}
		return GameDataManager.SystemText.SearchTextString( "equ_menu_remove", id );
	}

	/// <summary>
	/// 装備武器詳細情報を消す.
	/// </summary>
	private void HideItemStatus() {
		// Closing the second window always uses the non-quick animation.
		if ( m_item_status_main.IsVisible ) {
			m_coroutiner.Start( m_item_status_main.Hide() );
		}
		if ( m_item_status_prev.IsVisible ) {
			// 交換対象はアニメなし.
			m_item_status_prev.IsAnimeQuick = false;
			m_coroutiner.Start( m_item_status_prev.Hide() );
		}
	}
#region JOB_CHANNGE
	// ジョブ変更.

	/// <summary>
	/// 装備画面から、ジョブ選択画面へ遷移させる.
	/// </summary>
	IEnumerator ChangeEquipToJobSelect() {
		// Opens the job screen. It is blocked during a talk event, and inside the Dungeon scene or
		// a Camp entered from it, except in a Default dungeon whose screen is not Search.
		// Otherwise it saves the current equipment to the server, then waits for the save, the
		// MyChara rune change, the job change effect load and the closing of the detail windows.
		// On a failed save it shows a retry message and stays on the equipment screen.
		if ( PlayDataManager.IsRunningTalkEventFlg ) {
			GameManager.ShowTalkLockMessage();
			yield break;
		}

		// マイキャラも出ているので、やめてもらおう
		if ( SceneManager.Instance != null ) {
			ISceneState nowScene = SceneManager.Instance.NowSceneState;
			bool dungeon_block = false;
			string scene_name = nowScene.SceneName();
			if ( scene_name == "Dungeon" ) {
				dungeon_block = true;
			} else if ( scene_name == "Camp" ) {
				MsSceneState_Camp camp = nowScene as MsSceneState_Camp;
				if ( camp != null && camp.LastScene != null && camp.LastScene.SceneName() == "Dungeon" ) {
					dungeon_block = true;
				}
			}

			if ( dungeon_block ) {
				bool ng_flg = true;
				// 改定.
				if ( PlayDataManager.PlayerData.CurDugType == DungeonType.Default
					&& PlayDataManager.DungeonStatus.CurrentScreen != DungeonState.Screen.Search ) {
					// 小窟は([洞窟]、[テント]、[キャンプ])ジョブチェンジ可.
					ng_flg = false;
				}

				if ( ng_flg ) {
					// The texts come from "equ_menu_chk_ban_job_change", entry 0 for Default
					// dungeons and entry 1 otherwise, with built-in strings used when the entry is
					// empty.
					string save_scene_name = string.Empty;
					if ( PlayDataManager.PlayerData.CurDugType == DungeonType.Default ) {//攻略
						save_scene_name = GameDataManager.SystemText.SearchTextString( "equ_menu_chk_ban_job_change", 0 );
						if ( string.IsNullOrEmpty( save_scene_name ) ) {
							save_scene_name = "ダンジョンルート攻略中は\nジョブチェンジできません。";
						}
					} else { //緊急
						save_scene_name = GameDataManager.SystemText.SearchTextString( "equ_menu_chk_ban_job_change", 1 );
						if ( string.IsNullOrEmpty( save_scene_name ) ) {
							save_scene_name = "巣窟の中では\nジョブチェンジできません。";
						}
					}

					if ( string.IsNullOrEmpty( save_scene_name ) ) {
						save_scene_name = "DUMMY TEXT";
					}
					m_touch_wait_window.ResetParam();
					m_touch_wait_window.IsAutoResize = true;
					m_touch_wait_window.WinText.text = save_scene_name;
					m_coroutiner.Start( m_touch_wait_window.Show() );
					yield break;
				}
			}
		}

		GameManager.DisableUIControl();

		// 現在のパーティを保存する.
		bool is_save = true;
		bool is_result = false;
		m_coroutiner.Start( MenuGameDataUtil.SendChangeEquipCoroutine( ( bool _is_ok ) => {
			is_result = _is_ok;
			is_save = false;
		} ) );
		// MyCharaも一旦装備を戻しておく
		if ( MyChara != null ) {
			MyChara.IsEditChara = true;
		}

		// spin_finish stays true while the rune change requested from MyChara is still running.
		bool spin_finish = false;
		if ( MyChara != null ) {
			MyCharaLoopRune loop = MyChara.Controller.GetLoop<MyCharaLoopRune>( 0 );
			if ( loop != null ) {
				spin_finish = true;
				m_coroutiner.Start( loop.RequestRuneChange( () => {
					spin_finish = false;
				} ) );
			}
		}

		// エフェクトロードしておく
		if ( !EffectManager.IsLoadedResource( EFF_JOB_CHANGE ) ) {
			EffectManager.LoadResourceRequest( EFF_JOB_CHANGE, EffectManager.GROUP_ID.NONE );
		}

		// すでに装備画面でステータスを表示していた時は消す
		HideItemStatus();
		yield return null;
		while ( m_item_status_main.IsPlaying ) {
			yield return null;
		}
		while ( m_item_status_prev.IsPlaying ) {
			yield return null;
		}

		while ( is_save ) {
			yield return null;
		}
		while ( spin_finish ) {
			yield return null;
		}

		while ( !EffectManager.IsLoadedResource( EFF_JOB_CHANGE ) ) {
			yield return null;
		}
		if ( !is_result ) {
			NetTask.ShowMessageEx( false, NetTask.MessType.Retry );
			while ( NetTask.IsShowMessageEx() ) {
				yield return null;
			}
			GameManager.EnableUIControl();
			yield break;
		}

		// 開始時はセットベースの座標返し.
		Vector2 win_size = Common.UI.ScreenSize;
		// The job panel starts one screen width to the right and slides to x 0 while the drag and
		// equipment panels fade out.
		Vector3 hide_win_pos = new Vector3( win_size.x, 0.0f, 0.0f );
		Vector3 show_win_pos = Vector3.zero;
		m_JobPanel.transform.localPosition = hide_win_pos;
		m_JobPanel.alpha = 1.0f;

		GameDataCommon.JOB cur_job_id = CharaStatus.CurJobID;
		// Requires the current job to have an icon in m_job_icon_list.
		m_job_cursor.SetActiveCursor( m_job_icon_list[cur_job_id] );
		UpdateJobInfoText();

		// 非同期ロード中でもエフェクトを呼んでしまうので消しておく
		UIWidget[] job_info_widgets = m_JobInfoWin.GetComponentsInChildren<UIWidget>();
		// The info widgets start invisible and are faded in through m_info_coroutine_id after the
		// tutorial.
		foreach ( UIWidget widget in job_info_widgets ) {
			widget.alpha = 0.0f;
		}

		m_cur_mode = Mode.JobSelect;

		bool is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 1.0f, 0.0f, r );
			m_DragPanel.alpha = alpha;
			m_EquipPanel.alpha = alpha;
			m_JobPanel.transform.localPosition = Vector3.Lerp( hide_win_pos, show_win_pos, r );
		}, null, 0.15f, 0.0f, ( object p ) => {
			is_end = true;
		} ) );
		while ( is_end == false ) {
			yield return null;
		}

		// チュートリアル表示.
		MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.JOB_CHANGE, 0.3f );
		while ( MenuTutorial.IsShowingTutorialText() ) {
			yield return null;
		}

		// コントロールメッセージの設定
		ControlMessage.Setup( "control_message_chara_make_job", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.CharaMake );
		ControlMessage.Open();

		m_info_coroutine_id = m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 0.0f, 1.0f, r );
			foreach ( UIWidget widget in job_info_widgets ) {
				widget.alpha = alpha;
			}
		}, null, 0.25f, 2.5f ) );

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// ジョブ選択画面から、装備画面へ遷移させる.
	/// </summary>
	/// <param name="_is_cansel">キャンセルならtrue. 決定ならfalse.</param>
	/// <returns></returns>
	IEnumerator ChangeJobSelectToEquip( bool _is_cansel ) {
		// Leaves the job screen. A confirmation first unlocks the first-job-change achievement and
		// waits for it. The menu character is reset to the current job and level, so a cancel
		// drops the preview; the effects are re-snapshotted, and the job panel fades out before
		// the equipment panels fade in.
		GameManager.DisableUIControl();

		if ( !_is_cansel ) {
			// ジョブ履歴のために報酬登録.
			int handle = m_coroutiner.Start( GameManager.UnlockAchievement( GooglePlayUtility.Achievement.FIRST_JOB_CHANGE, "achievement_clear_job01" ) );
			while ( m_coroutiner.IsExist( handle ) ) {
				yield return null;
			}
		}

		this.m_main_menu_chara.SetJob( CharaStatus.CurJobID, CharaStatus.CurJobLv );

		// セットエフェクト.
		this.m_new_set_eff = CharaStatus.GetSetEffect();
		this.m_last_set_eff = this.m_new_set_eff;
		m_new_rank_eff = CharaStatus.GetRankEffectDataList();
		this.m_last_rank_eff = m_new_rank_eff;
		Common.Utility.SetActive( m_SetEffSprite, m_new_set_eff != null );
		Common.Utility.SetActive( m_RankEffSprite, MenuUtil.IsValidRankEffect( m_new_rank_eff ) );

		m_cur_mode = Mode.Equip;

		ControlMessage.Close();
		if ( m_coroutiner.IsExist( m_info_coroutine_id ) ) {
			m_coroutiner.Abort( m_info_coroutine_id );
		}

		bool is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 1.0f, 0.0f, r );
			m_JobPanel.alpha = alpha;
		}, null, 0.15f, 0.0f, ( object p ) => {
			is_end = true;
		} ) );
		while ( is_end == false ) {
			yield return null;
		}

		is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 0.0f, 1.0f, r );
			m_DragPanel.alpha = alpha;
			m_EquipPanel.alpha = alpha;
		}, null, 0.15f, 0.0f, ( object p ) => {
			is_end = true;
		} ) );
		while ( is_end == false ) {
			yield return null;
		}

		GameManager.EnableUIControl();
	}
#endregion

#region RIDE_CHANGE

	/// <summary>
	/// 装備画面からライド選択画面に遷移.
	/// </summary>
	IEnumerator ChangeEquipToRideSelect() {
		// Opens the ride screen. It closes the detail windows, slides the ride panel and its drag
		// panel in from the right, puts the cursor on the mounted ride, and switches the menu
		// character to ride mode with the mounted ride and camera scale 0. It then fades in the
		// ride info widgets.
		if ( PlayDataManager.IsRunningTalkEventFlg ) {
			GameManager.ShowTalkLockMessage();
			yield break;
		}

		GameManager.DisableUIControl();

		// ステータスとか出していたら閉じる.
		HideItemStatus();
		yield return null;

		// 開始時はセットベースの座標返し.
		Vector3 show_win_pos = Vector3.zero;
		Vector2 win_size = Common.UI.ScreenSize;
		Vector3 hide_win_pos = new Vector3( win_size.x, 0.0f, 0.0f );
		m_RidePanel.transform.localPosition = hide_win_pos;
		m_RidePanel.alpha = 1.0f;

		// ドラッグパネルも移動.
		m_RideDragPanel.transform.localPosition = hide_win_pos;
		m_RideDragPanel.alpha = 1.0f;
		Vector4 drag_range = m_RideDragPanel.clipRange;
		// The drag panel's clip range is centred at x = half the screen width.
		drag_range.x = Common.UI.ScreenHalf.x;
		m_RideDragPanel.clipRange = drag_range;
		uint item_id = PlayDataManager.PlayerData.MountItem;

		// 開始時はカーソルは現在装備してるライドに向ける.
		if ( m_ride_icon_list.ContainsKey( item_id ) ) {
			m_ride_cursor.SetActiveCursor( m_ride_icon_list[item_id] );
		}

		// The job description label is refreshed here as well.
		UpdateJobInfoText();

		// 非同期ロード中でもエフェクトを呼んでしまうので消しておく
		UIWidget[] ride_info_widgets = m_RideInfoWin.GetComponentsInChildren<UIWidget>();
		foreach ( UIWidget widget in ride_info_widgets ) {
			widget.alpha = 0.0f;
		}

		m_cur_mode = Mode.RideSelect;
		m_main_menu_chara.MenuSubMode = MainMenuChara.SubMode.Ride;
		m_main_menu_chara.RideSlot = PlayDataManager.PlayerData.MountItem;
		m_main_menu_chara.CameraScaleRate = 0.0f;
		bool is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 1.0f, 0.0f, r );
			m_DragPanel.alpha = alpha;
			m_EquipPanel.alpha = alpha;
			m_RidePanel.transform.localPosition = Vector3.Lerp( hide_win_pos, show_win_pos, r );
			// 横ドラッグ移動も.
			m_RideDragPanel.transform.localPosition = m_RidePanel.transform.localPosition;
		}, null, 0.15f, 0.0f, ( object p ) => {
			is_end = true;
		} ) );
		while ( is_end == false ) {
			yield return null;
		}

		// コントロールメッセージの設定
		ControlMessage.Setup( "control_message_ride", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.CharaMake );
		ControlMessage.Open();

		m_info_coroutine_id = m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 0.0f, 1.0f, r );
			foreach ( UIWidget widget in ride_info_widgets ) {
				widget.alpha = alpha;
			}
		}, null, 0.25f, 2.5f ) );

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// ライド選択画面から、装備画面へ遷移させる.
	/// </summary>
	/// <param name="_is_cansel">キャンセルならtrue. 決定ならfalse.</param>
	IEnumerator ChangeRideSelectToEquip( bool _is_cansel ) {

		// 読込中は不可
		if ( m_main_menu_chara.IsLoading ) {
			yield break;
		}

		GameManager.DisableUIControl();

		// 一応もう一度.
		SetRideIcon( PlayDataManager.PlayerData.MountItem );


		m_cur_mode = Mode.Equip;
		m_main_menu_chara.MenuSubMode = MainMenuChara.SubMode.Normal;
		m_main_menu_chara.RideSlot = 0;
		// ケモノなし状態で.
		m_main_menu_chara.SetupRideModel();
		ControlMessage.Close();
		if ( m_coroutiner.IsExist( m_info_coroutine_id ) ) {
			m_coroutiner.Abort( m_info_coroutine_id );
		}

		bool is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 1.0f, 0.0f, r );
			m_RidePanel.alpha = alpha;
			// ドラッグパネルも.
			m_RideDragPanel.alpha = alpha;
		}, null, 0.15f, 0.0f, ( object p ) => {
			is_end = true;
		} ) );
		while ( is_end == false ) {
			yield return null;
		}

		is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( ( object p, float r ) => {
			float alpha = Mathf.Lerp( 0.0f, 1.0f, r );
			m_DragPanel.alpha = alpha;
			m_EquipPanel.alpha = alpha;
		}, null, 0.15f, 0.0f, ( object p ) => {
			is_end = true;
		} ) );
		while ( is_end == false ) {
			yield return null;
		}

		GameManager.EnableUIControl();
	}
#endregion

	/// <summary>
	/// ジョブアイコン作成.
	/// </summary>
	/// <param name="_name"></param>
	/// <param name="_pos"></param>
	/// <param name="_job_id"></param>
	/// <returns></returns>
	GameObject CreateJobIcon( string _name, Vector3 _pos, GameDataCommon.JOB _job_id ) {
		// Creates a job icon under the job panel with the job as its id, a click that calls
		// OnJobItemClick, and the sprite "job" plus the two-digit job id; for example, job 3 gives
		// "job03". Without the job's stone the icon is disabled and plays the error sound instead
		// of the default sound id.
		GameObject obj = MenuLayoutParts.CreateChild( _name, m_JobPanel.gameObject, m_JobPanel.gameObject.layer );
		CharaMakeItem cm_item = obj.AddComponent<CharaMakeItem>();
		cm_item.CharaMakeAtlas = m_EquipAtlas;
		cm_item.CharaMakePartsAtlas = m_JobIconAtlas;
		cm_item.CharaMakeWinAtlas = m_EquipAtlas;
		cm_item.CharaMakeFont = m_EquipInfoRodanFont;
		cm_item.Id = ( uint )_job_id;
		cm_item.CreateButton( "OnJobItemClick", base.gameObject );
		GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam( _job_id );
		cm_item.CreateJob( "job" + ( ( int )param.job_id ).ToString( "d2" ), param.job_name );
		// ジョブチェンジ音は「アニメ演出有り」と「所持ジョブのみ」は共通ですが、
		// 「アニメ演出無し」のジョブは音が違います。
		int sound_id = 30230;
		// アイテム所持してない場合はグレー表示で.

		if ( PlayDataManager.InventoryStatus.GetItemNum( param.job_stone_id ) <= 0 ) {
			cm_item.IsDisable = true;
			sound_id = MenuUtil.SOUND_ID_ERROR;
		}
		obj.AddComponent<MenuCommonButtonSound>().SoundIDOnClick = sound_id;
		obj.transform.localPosition = _pos;
		return obj;
	}

	/// <summary>
	/// ライドアイコン作成.
	/// </summary>
	GameObject CreateRideIcon( string _name, Vector3 _pos, uint _item_id ) {
		// Creates a ride icon under the ride scroll panel with the item id as its id and
		// OnRideItemClick as its click. Its text comes from "ride_" plus the nine-digit id, or the
		// remove text for id 0; rides not owned are disabled and use the cancel sound.
		GameObject obj = MenuLayoutParts.CreateChild( _name, m_RideDraggable.gameObject, m_RideDraggable.gameObject.layer );
		CharaMakeItem cm_item = obj.AddComponent<CharaMakeItem>();
		cm_item.CharaMakeAtlas = m_EquipAtlas;
		cm_item.CharaMakePartsAtlas = m_JobIconAtlas;
		cm_item.CharaMakeWinAtlas = m_EquipAtlas;
		cm_item.CharaMakeFont = m_EquipInfoRodanFont;
		cm_item.Id = _item_id;
		cm_item.CreateButton( "OnRideItemClick", base.gameObject );
		string now_str = string.Empty;
		if ( _item_id != 0 ) {
			now_str = GameDataManager.SystemText.SearchTextString( "ride_" + _item_id.ToString( "d9" ) );
		} else {
			// 所持してなければ、×マーク・・・.
			now_str = GameDataManager.SystemText.SearchTextString( "equ_menu_info_remove" );
		}
		cm_item.CreateRide( _item_id, now_str );
		int sound_id = MenuUtil.SOUND_ID_OK;
		// アイテム所持してない場合はグレー表示で.

		if ( PlayDataManager.InventoryStatus.GetItemNum( _item_id ) <= 0 ) {
			cm_item.IsDisable = true;
			sound_id = MenuUtil.SOUND_ID_CANCEL;
		}
		obj.AddComponent<MenuCommonButtonSound>().SoundIDOnClick = sound_id;
		obj.transform.localPosition = _pos;
		return obj;
	}

	/// <summary>
	/// 選択中.
	/// </summary>
	private void OnCursorActiveChange( MainMenuCommon.CursorElement _elem, bool _is_active ) {
		// Mirrors the cursor's selection onto the item's active look.
		CharaMakeItem item = _elem.m_Parent.GetComponent<CharaMakeItem>();
		if ( item != null ) {
			item.SetCurrentActive( _is_active );
		}
	}

	/// <summary>
	/// ジョブ説明を更新する.
	/// </summary>
	void UpdateJobInfoText() {
		// The text key is "cm_job_" plus the two-digit job id, entry 1. With no selection the
		// label is left unchanged.
		if ( m_job_cursor.ActiveElement == null ) {
			return;
		}
		CharaMakeItem item = m_job_cursor.ActiveElement.m_Parent.GetComponent<CharaMakeItem>();
		// 説明分を変更.
		string job_text = GameDataManager.SystemText.SearchTextString( "cm_job_" + item.Id.ToString( "d2" ), 1 );
		m_JobInfoText.text = job_text;
	}

	/// <summary>
	/// キー作成.
	/// </summary>
	public static ulong RmvKey( uint _item_ctgy, uint _item_type ) {
		// Packs the category into the high 32 bits and the type into the low 32 bits: category 2
		// and type 5 give 2 × 2^32 + 5 = 8589934597. RmvCtgy and RmvType take the two halves back
		// out.
		return ( ( ulong )_item_ctgy << 32 ) | _item_type;
	}
	/// <summary>
	/// キー作成.
	/// </summary>
	public static ulong RmvKey( GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type ) {
		return RmvKey( ( uint )_item_ctgy, ( uint )_item_type );
	}
	/// <summary>
	/// キーからカテゴリを取得.
	/// </summary>
	public static GDSItemConfig.CATEGORY RmvCtgy( ulong _key ) {
		// Keeps the upper half.
		return ( GDSItemConfig.CATEGORY )( ( _key >> 32 ) & 0xffffffff );
	}
	/// <summary>
	/// キーからアイテムタップを取得.
	/// </summary>
	public static GDSItemConfig.TYPE RmvType( ulong _key ) {
		return ( GDSItemConfig.TYPE )( _key & 0xffffffff );
	}

	/// <summary>
	/// 装備欄情報をCategoryをにEditChara.Partを変換.
	/// </summary>
	public static EditChara.Parts GetEditCharaParts( GDDCharaStatus.EQUIUP_PARTS _parts ) {
		// WAIST maps to the Leg model part and LEG to Foot; weapon and crystal slots give NUM.
		switch ( _parts ) {
			case GDDCharaStatus.EQUIUP_PARTS.HEAD:
				return EditChara.Parts.Head;
			case GDDCharaStatus.EQUIUP_PARTS.BODY:
				return EditChara.Parts.Body;
			case GDDCharaStatus.EQUIUP_PARTS.ARM:
				return EditChara.Parts.Arm;
			case GDDCharaStatus.EQUIUP_PARTS.WAIST:
				return EditChara.Parts.Leg;
			case GDDCharaStatus.EQUIUP_PARTS.LEG:
				return EditChara.Parts.Foot;
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1:
				return EditChara.Parts.Accessory1;
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2:
				return EditChara.Parts.Accessory2;
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3:
				return EditChara.Parts.Accessory3;
		}
		return EditChara.Parts.NUM;
	}

	/// <summary>
	/// この装備部位に含まれるタイプを取得.
	/// </summary>
	public static ulong[] CollectEquipPartsItemType( GDDCharaStatus.EQUIUP_PARTS _parts ) {
		// Item kinds that belong in each slot, as RmvKey keys; LockCheck compares these with
		// remove lists. Slots without a case give an empty array.
		switch ( _parts ) {
			case GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.PRESENT ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.MAGIC_SHINE ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.CONSUME_QUEST ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.MATERIAL_OTHER ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.AXE ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.SPEAR ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.BOOK ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.CONSUME_OTHER ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.WHIP ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.CUDGEL ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.STICK ),
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.HARP ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.MASHROOM ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.CRYSTAL:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.WEAPON, GDSItemConfig.TYPE.CHARGE ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.HEAD:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.CHARGE ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.BODY:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.MASHROOM ),
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.MATERIAL_OTHER ),
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.AXE ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.WAIST:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.PRESENT ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.ARM:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.MAGIC_SHINE ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.LEG:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.CONSUME_QUEST ),
				};
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1:
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2:
			case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3:
				return new ulong[] {
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.WHIP ),
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.CUDGEL ),
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.STICK ),
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.HARP ),
					RmvKey( GDSItemConfig.CATEGORY.ARMOR, GDSItemConfig.TYPE.WEAPON_MAX ),
				};
			default:
				return new ulong[0];
		}
	}

	/// <summary>
	/// エディットチャラと該当する装備スロットのインデックスを取得.
	/// </summary>
	private int GetIconIndexFromEquipInfo( EquipInfo _info ) {
		// Returns the index of the conveyor entry holding the slot's handle, or -1.
		for ( int i = 0; i < m_icon_info_list.Length; ++i ) {
			if ( m_icon_info_list[i].m_parts_data != null
				 && m_icon_info_list[i].m_parts_data.m_item_data.m_handle.key == _info.m_Handle.key ) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// True for ARMOR items of type MATERIAL_OTHER or AXE.
	/// </summary>
	private static bool IsSpecialEquip( GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type ) {
		return ( _item_ctgy == GDSItemConfig.CATEGORY.ARMOR && _item_type == GDSItemConfig.TYPE.MATERIAL_OTHER )
			 || ( _item_ctgy == GDSItemConfig.CATEGORY.ARMOR && _item_type == GDSItemConfig.TYPE.AXE );
	}

	/// <summary>
	/// Both ids are looked up with job 0.
	/// </summary>
	private static bool IsSameItemType( uint _item_id1, uint _item_id2 ) {
		GDSItemConfig.BaseInfo item1 = GameDataManager.ItemConfig.SearchEquip( _item_id1, 0 );
		GDSItemConfig.BaseInfo item2 = GameDataManager.ItemConfig.SearchEquip( _item_id2, 0 );
		// 種類が同じでも、アイテム種類が違う装備の組み合わせはスワップさせない
		if ( item1 != null && item2 != null ) {
			// When both items share the ARMOR category, BODY, ARMOR_MAX_HYBRID and ARMOR_MAX_WHOLE
			// count as interchangeable, so any of them can swap with the others in the body slot.
			if ( item1.item_ctgy == item2.item_ctgy && item1.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR ) {
				// Within ARMOR, any two different types among BODY, NECK_UNDER and BODYSET count
				// as the same kind here. Every other pair, including two equal types, is decided
				// by MenuUtil.IsSameItemType.
				if ( item1.item_type == (uint)GDSItemConfig.TYPE.BODY ) {
					if ( item2.item_type == (uint)GDSItemConfig.TYPE.NECK_UNDER ) {
						return true;
					} else if ( item2.item_type == (uint)GDSItemConfig.TYPE.BODYSET ) {
						return true;
					}
				} else if ( item1.item_type == (uint)GDSItemConfig.TYPE.NECK_UNDER ) {
					if ( item2.item_type == (uint)GDSItemConfig.TYPE.BODY ) {
						return true;
					} else if ( item2.item_type == (uint)GDSItemConfig.TYPE.BODYSET ) {
						return true;
					}
				} else if ( item1.item_type == (uint)GDSItemConfig.TYPE.BODYSET ) {
					if ( item2.item_type == (uint)GDSItemConfig.TYPE.BODY ) {
						return true;
					} else if ( item2.item_type == (uint)GDSItemConfig.TYPE.NECK_UNDER ) {
						return true;
					}
				}
			}
		}

		return MenuUtil.IsSameItemType( item1, item2 );
	}

	/// <summary>
	/// Screen the menu is showing. It starts as Equip, the job and ride transitions switch it, and
	/// OnBackButtonClick branches on it.
	/// </summary>
	[Serializable]
	public enum Mode {
		Equip,
		JobSelect,
		RideSelect,
	}
}
