/*
 * Builds and manages the NGUI widget tree for one menu item icon, either a regular item or
 * equipment icon or a rune icon, and keeps state that all icons share. Initialize swaps the shared
 * UI atlas shader and saves the previous one, and FinalizeItemIcon puts it back and unloads all
 * icon textures, so these two bracket the icons' lifetime. CreateIcon builds child objects from an
 * IconInfo and then sets their starting visibility through the same setters callers use later.
 * CreateRuneIcon builds a separate layout into a RuneParts holder. The easy-status index is
 * static: a click on any icon changes it, and each icon's LateUpdate notices the change and
 * redraws its own status text.
 */
using UnityEngine;

/// <summary>
/// アイテム・装備品・キャラステータスに表示するアイテムアイコン.
/// </summary>
public class MainMenuItemIcon : MonoBehaviour
{
	/// <summary>アイコンの大きさ.</summary>
	private static readonly Vector3 ICON_SIZE = new Vector3( 108.0f, 108.0f, 1.0f );

	/// <summary>ストック可能数の最大値.</summary>
	private const int STOCK_NUM_MAX = 999999;

	/// <summary>アイテムのレアリティの個数.</summary>
	public const int QUALITY_MAX = 5;
	
	/// <summary>名前一行の文字数.</summary>
	public const int NAME_CHAR_LINE_NUM = 6;

	/// <summary>名前のフォントサイズ.</summary>
	public const int NAME_FONT_SIZE = 22;

	/// <summary>アイコンの幅.</summary>
	private const float ICON_WIDTH = 148.0f;

	/// <summary>アイコンのオフセット.</summary>
	private const float ICON_OFFSET = 26.0f;

	/// <summary>空アイコンのスプライト.</summary>
	private const string EMPTY_ICON_SPRITE_NAME = "999999999";
	
	/// <summary>使用していないメモリに乗せておくシェーダー.</summary>
	private static Shader sm_mem_shader = null;

	/// <summary>使用しているシェーダー.</summary>
	private static Shader sm_use_shader = null;

	/// <summary>簡易ステータス指定.</summary>
	private static int sm_easy_status_idx = 0;

	/// <summary>ボタン.</summary>
	[SerializeField]
	public MenuCommonButton m_Button;

	/// <summary>装備スキルリスト.</summary>
	public GDSItemConfig.EquipSkill[] EquipSkillList;

	/// <summary>NullObject.</summary>
	private GameObject m_NullObject;

	/// <summary>アイコンのパス.</summary>
	private string m_icon_path = string.Empty;

	/// <summary>表示中の簡易ステータス指定.</summary>
	private int m_easy_status_index = -1;

	/// <summary>ボタン.</summary>
	public MenuCommonButton Button
	{
		get
		{
			return m_Button;
		}
		set
		{
			m_Button = value;
		}
	}

	/// <summary>アイテム情報.</summary>
	public GDSItemConfig.BaseInfo ItemInfo
	{
		get;
		private set;
	}

	/// <summary>ウィンドウ.</summary>
	public UISprite WinSprite
	{
		get;
		private set;
	}

	/// <summary>コライダー.</summary>
	public BoxCollider Collider
	{
		get;
		private set;
	}

	/// <summary>装備済みスプライト.</summary>
	public UISprite EquipSprite
	{
		get;
		private set;
	}

	/// <summary>装備不可能アイコン.</summary>
	public UISprite BadSprite
	{
		get;
		private set;
	}

	/// <summary>選択破棄アイコン.</summary>
	public UISprite TrashSprite
	{
		get;
		private set;
	}

	/// <summary>アイコンの内容が詳細不明の場合に使用.</summary>
	public UISprite OverSprite
	{
		get;
		private set;
	}

	/// <summary>暗幕.</summary>
	public UISprite CoverSprite
	{
		get;
		private set;
	}

	/// <summary>アイコン.</summary>
	public GameObject IconObject
	{
		get;
		private set;
	}

	/// <summary>アイコンのnull用オブジェクト.</summary>
	public GameObject IconNull
	{
		get;
		private set;
	}

	/// <summary>アイコン.</summary>
	public UISprite IconSprite
	{
		get;
		private set;
	}
	
	/// <summary>エフェクトオブジェクト.</summary>
	public GameObject Effect
	{
		get;
		private set;
	}
	
	/// <summary>エフェクトスプライトリスト.</summary>
	public UISprite[] EffectSpriteList
	{
		get;
		private set;
	}
	
	/// <summary>名前のラベル.</summary>
	public UILabel NameLabel
	{
		get;
		private set;
	}

	/// <summary>タイプのスプライト.</summary>
	public UISprite TypeSprite
	{
		get;
		private set;
	}

	/// <summary>ランクのラベル.</summary>
	public UILabel RankLabel
	{
		get;
		private set;
	}

	/// <summary>数のラベル.</summary>
	public UILabel NumLabel
	{
		get;
		private set;
	}
	
	/// <summary>重要アイテム表示用.</summary>
	public UILabel NoticeLabel
	{
		get;
		private set;
	}

	/// <summary>簡易ステータスオブジェクト.</summary>
	public GameObject EasyStatusObject
	{
		get;
		private set;
	}

	/// <summary>簡易ステータスのラベル.</summary>
	public UILabel EasyStatusLavel
	{
		get;
		private set;
	}

	/// <summary>セットボーナスの表示ライン.</summary>
	public UISprite SetEffSprite
	{
		get;
		private set;
	}

	/// <summary>インベントリのプレイヤーデータハンドル.</summary>
	public INVENTORY_HANDLE ItemHandle
	{
		get;
		private set;
	}

	/// <summary>プラス数値.</summary>
	public int Plus
	{
		get;
		set;
	}

	/// <summary>紋章.</summary>
	public RuneParts Rune
	{
		get;
		private set;
	}

	/// <summary>アイコンマージ.</summary>
	public TexMergeCtx MergeCtx
	{
		get;
		set;
	}

	/// <summary>UI用テクスチャコンテキスト.</summary>
	public TexUICtx TexUiCtx
	{
		get;
		set;
	}

	/// <summary>簡易ステータス指定.</summary>
	public static int EasyStatusIndex
	{
		set
		{
			// Writing here changes the index for every live icon, because each instance compares
			// it against its own copy in LateUpdate and redraws on the next frame.
			sm_easy_status_idx = value;
		}
		get
		{
			return sm_easy_status_idx;
		}
	}

	/// <summary>NullObject.</summary>
	public GameObject NullObject
	{
		get
		{
			return m_NullObject;
		}
		set
		{
			m_NullObject = value;
		}
	}

	/// <summary>初期化.</summary>
	public static void Initialize()
	{
		// アイコンのシェーダーを退避しておく
		sm_mem_shader = IconManager.GetUIAtlasShader();
		// 使用するシェーダーを読んでおく
		sm_use_shader = ShaderBank.Find( "Unlit/Transparent Colored", false );
		// The previous atlas shader is stored first so FinalizeItemIcon can restore it, so call
		// Initialize before creating icons and FinalizeItemIcon after they are gone.
		IconManager.SetUIAtlasShader( sm_use_shader );
		// 簡易ステータスを初期化
		sm_easy_status_idx = 0;
	}

	/// <summary>終了.</summary>
	public static void FinalizeItemIcon()
	{
		// シーン遷移前にシェーダーをもとに戻しておく
		if( sm_mem_shader != null )
		{
			// The shader saved by Initialize is restored when there is one; otherwise a fixed NGUI
			// shader name is applied instead.
			IconManager.SetUIAtlasShader( sm_mem_shader );
		}
		else
		{
			IconManager.SetUIAtlasShader( "lv5Common/Texture Color Alpha For NGUI" );
		}

		// アイコンを全部破棄する
		IconManager.UnloadRequestTextureAll();

		// 退避していたシェーダーを初期化しておく
		sm_mem_shader = null;
		// Once both are cleared, a later FinalizeItemIcon without a new Initialize falls back to
		// the named shader, and unmerged icons created meanwhile get a null sm_use_shader.
		sm_use_shader = null;
		sm_easy_status_idx = 0;
	}
	
	/// <summary>シェーダーの変更.</summary>
	/// <param name="_shader_name">シェーダー名.</param>
	public static void SetupShader( string _shader_name = "Unlit/Transparent Colored" )
	{
		// シェーダーを差し替える
		sm_use_shader = ShaderBank.Find( _shader_name, false );
		// Replaces both the shared atlas shader and sm_use_shader, which unmerged icons created
		// after this call pass to TextureUIHelper.
		IconManager.SetUIAtlasShader( sm_use_shader );
	}

	/// <summary>Iconを作る.</summary>
	/// <param name="_obj">アイコンオブジェクト.</param>
	/// <param name="_icon_info">アイコンの情報.</param>
	public static MainMenuItemIcon CreateIcon( GameObject _obj, IconInfo _icon_info )
	{
		// コンポーネントを取得する
		MainMenuItemIcon ret = _obj.AddComponent<MainMenuItemIcon>();

		// ゲームに必要な情報を取得しておく
		ret.ItemInfo = _icon_info.m_item;
		// The handle and plus value are kept so UpdateEasyStatus can compute this item's stats at
		// its own level.
		ret.ItemHandle = _icon_info.m_handle;
		ret.Plus = _icon_info.m_plus;

		// インベントリの装備品データから装備スキルを取得
		GDDInventoryStatus.EquipData equip_data_s = PlayDataManager.InventoryStatus.GetEquipData( _icon_info.m_handle );
		// With no equipment data for the handle, EquipSkillList stays null and the stat
		// calculation in UpdateEasyStatus receives null skills.
		if( equip_data_s != null) {
			ret.EquipSkillList = equip_data_s.eskill_list;
		}else{
			ret.EquipSkillList = null;
		}

		// is_weapon is set for both the weapon and the armor category and drives the rarity plate
		// and the effect sprites, while is_armor is set only for materials and only drives the
		// plate. Inside the null check the !is_empty test is always true.
		bool is_empty = ( _icon_info.m_item == null );
		bool is_weapon = false;
		bool is_armor = false;

		if( _icon_info.m_item != null )
		{
			if( !is_empty )
			{
				if( _icon_info.m_item.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON ||
					 _icon_info.m_item.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR )
				{
					is_weapon = true;
				}
			}

			if( _icon_info.m_item.item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL )
			{
				is_armor = true;
				
			}
		}

		// 大元を作る
		GameObject base_obj;
		// With m_origin a Point→Null→Origin chain is inserted. The offsets (73, -92.5) and (-73,
		// 92.5) cancel, so base_obj lines up with _obj while NullObject sits at the icon's centre
		// and can be scaled around it.
		if( _icon_info.m_origin ) {
			// オブジェクトをかます
			GameObject point_child = MenuLayoutParts.CreateChild( "Point", _obj, _obj.layer );
			GameObject null_child = MenuLayoutParts.CreateChild( "Null", point_child, point_child.layer );
			// nullを記憶しておく
			ret.NullObject = null_child;
			// オリジンをかます
			base_obj = MenuLayoutParts.CreateChild( "Origin", null_child, null_child.layer );
			
			point_child.transform.localPosition = new Vector3( 73.0f, -92.5f, 0f );
			base_obj.transform.localPosition = new Vector3( -73.0f, 92.5f, 0f );
		}else{
			base_obj = _obj;
		}

		// ウィンドウを作る
		if( _icon_info.m_type != IconType.None )
		{
			// Only Equip, Item and CharaView reach this point, and each matches one branch, so
			// WinSprite is always assigned for icons that have a type.
			GameObject win_child = MenuLayoutParts.CreateChild( "Win", base_obj, base_obj.layer );
			if( _icon_info.m_type == IconType.Equip || _icon_info.m_type == IconType.CharaView ) {
				MenuLayoutParts.CreateSprite(	win_child,
												_icon_info.m_win_atlas,
												UIWidget.Pivot.Center,
												"itm_win_equ",
												1 );
			}else if( _icon_info.m_type == IconType.Item ) {
				MenuLayoutParts.CreateSprite(	win_child,
												_icon_info.m_win_atlas,
												UIWidget.Pivot.Center,
												"itm_set_bg",
												1 );
			}
			
			ret.WinSprite = win_child.GetComponentInChildren<UISprite>();
			
			// The sprite is centre-pivoted, so shifting it by half its outer size puts its
			// top-left corner at the base origin. A 140×180 frame lands at (70, -90). A z of 10
			// keeps it behind children placed at -10.
			win_child.transform.localPosition = new Vector3( ret.WinSprite.GetAtlasSprite().outer.width * 0.5f,
			                                                 -ret.WinSprite.GetAtlasSprite().outer.height * 0.5f,
			                                                 10 );
		}

		//レアプレート
		GameObject plate_child = MenuLayoutParts.CreateChild("QuaPlate", 
		                                                       base_obj, 
		                                                       base_obj.layer);
		plate_child.transform.localPosition = new Vector3( 16.0f, -10.0f, 0.0f );
		
		// An empty plate string hides the plate child. For categories other than weapon, armor or
		// material a non-empty string leaves the child active but with no sprite.
		string platestr = MenuUtil.GetItemPlateString(_icon_info.m_item);
		if(platestr != string.Empty)
		{
			if(is_armor){
				MenuLayoutParts.CreateSprite(	plate_child,
				                             _icon_info.m_win_atlas,
				                             UIWidget.Pivot.TopLeft,
				                             platestr,
				                             1 );
			}
			
			if(is_weapon){
				MenuLayoutParts.CreateSprite(	plate_child,
				                             _icon_info.m_win_atlas,
				                             UIWidget.Pivot.TopLeft,
				                             platestr,
				                             1 );
			}
			
			plate_child.gameObject.SetActive(true);
		}else{
			plate_child.gameObject.SetActive(false);
		}


		// 装備済みスプライトを作る
		GameObject equip_child = MenuLayoutParts.CreateChild( "Equip", base_obj, base_obj.layer );
		// The equipped mark is always created and is hidden at the end of CreateIcon through
		// SetVisibleEquip.
		ret.EquipSprite = MenuLayoutParts.CreateSprite(	equip_child,
		                             _icon_info.m_parts_atlas,
		                             UIWidget.Pivot.TopLeft,
		                             "ico_equip",
		                             3 );
		equip_child.transform.localPosition = new Vector3( 2.0f, -4.0f, -10.0f );
		
		// The "cannot equip" mark exists only for non-empty Equip icons flagged as not equippable;
		// otherwise BadSprite stays null.
		if( !is_empty && _icon_info.m_type == IconType.Equip && !_icon_info.m_is_enable_equip ) {
			GameObject bad_child = MenuLayoutParts.CreateChild( "Disable", base_obj, base_obj.layer );
			ret.BadSprite = MenuLayoutParts.CreateSprite(	bad_child,
			                             _icon_info.m_parts_atlas,
			                             UIWidget.Pivot.TopLeft,
			                             "ico_bad",
			                             3 );
			bad_child.transform.localPosition = new Vector3( 2.0f, -4.0f, -10.0f );
		}
		
		// 選択破棄スプライトを作る
		GameObject trash_child = MenuLayoutParts.CreateChild( "Trash", base_obj, base_obj.layer );
		ret.TrashSprite = MenuLayoutParts.CreateSprite(	trash_child,
		                                                	_icon_info.m_parts_atlas,
		                                                	UIWidget.Pivot.TopLeft,
		                                                	"ico_trash",
		                                                	3 );
		// The trash mark sits at the right edge (x 108) and stays hidden until SetVisibleTrash
		// turns it on.
		trash_child.transform.localPosition = new Vector3( 108.0f, -4.0f, -10.0f );
		trash_child.gameObject.SetActive( false );

		// A CharaView slot with no item shows a greyed equipment-category sprite instead of a
		// loaded item texture, and it later gets the "none" name.
		bool visible_empty_icon = (_icon_info.m_type == IconType.CharaView && _icon_info.m_item == null);

		// アイコンを作る
		if( !visible_empty_icon ) {
			// デフォルトは空
			string id_str = EMPTY_ICON_SPRITE_NAME;
			// An empty Equip or Item icon keeps the default empty sprite name, so it still loads a
			// texture path built from that name.
			if( !is_empty ) {
				if( _icon_info.m_chara_status != null ) {
					// 所持している場合
					if( !_icon_info.m_handle.IsNull ) {
						// Owned items that the player has equipped use the equipment entry for the
						// character's current job; other owned items use the generic entry. "d9"
						// zero-pads to nine digits, so icon 1234 becomes "000001234" and the path
						// becomes Menu/Icon/itm000001234.png.
						if( PlayDataManager.PlayerData.IsEquip( _icon_info.m_handle, true ) ) {
							GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( _icon_info.m_item.item_id, _icon_info.m_chara_status.CurJobID );
							id_str = equip_info.GetIconID().ToString( "d9" );
						}else{
							GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _icon_info.m_item.item_id );
							id_str = base_info.GetIconID().ToString( "d9" );
						}
					}else if( _icon_info.m_chara_status.IsEquip( _icon_info.m_item.item_id ) ) {
						// With no inventory handle, the character status decides by item id
						// whether the job-specific entry is used.
						GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( _icon_info.m_item.item_id, _icon_info.m_chara_status.CurJobID );
						id_str = equip_info.GetIconID().ToString( "d9" );
					}else{
						GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _icon_info.m_item.item_id );
						id_str = base_info.GetIconID().ToString( "d9" );
					}
				}else{
					// 倉庫画面から来た
					GDSItemConfig.EquipInfo equip = _icon_info.m_item as GDSItemConfig.EquipInfo;
					// Without character status, items whose transform base id is non-zero show the
					// icon of that base equipment, looked up with JOB.NONE.
					if( equip != null &&
						equip.GetTransBaseID() != 0 ){
						// 召喚士用装備は中身を召喚士に書き換えて良い
						equip = GameDataManager.ItemConfig.SearchEquip(	equip.GetTransBaseID(),
																		GameDataCommon.JOB.NONE );
						id_str = equip.GetIconID().ToString( "d9" );
					}else{
						id_str = _icon_info.m_item.GetIconID().ToString( "d9" );
					}
				}
			}
			
			UISprite item_icon;
			GameObject icon_child = MenuLayoutParts.CreateChild("Icon", base_obj, base_obj.layer);
			ret.IconObject = icon_child;
			GameObject icon_base;
			
			// The extra IconNull level is added only in origin mode, so the icon can be
			// transformed apart from its collider object.
			if( _icon_info.m_origin ) {
				ret.IconNull = MenuLayoutParts.CreateChild("IconNull", icon_child, icon_child.layer );
				icon_base = ret.IconNull;
			}else{
				icon_base = icon_child;
			}
			
			// m_icon_path is the key that OnDestroy and ReloadIcon use to unload the texture and
			// to detect an unchanged icon.
			ret.m_icon_path = "Menu/Icon/itm" + id_str + ".png";
			// One of two loaders is used: unmerged icons load through TextureUIHelper with
			// sm_use_shader and set TexUiCtx, and merged icons go through IconManager and set
			// MergeCtx. Exactly one context is set, and it decides how the texture is released.
			if ( _icon_info.m_is_icon_not_merge ) {
				ret.TexUiCtx = TextureUIHelper.LoadRequestTexture(ret.m_icon_path);
				GameObject win_child = MenuLayoutParts.CreateChild("Background", icon_base, icon_base.layer);
				item_icon = TextureUIHelper.CreateRequestNGUIObject(ret.TexUiCtx, win_child, sm_use_shader, false);
			} else {
				ret.MergeCtx = IconManager.LoadRequestTexture(ret.m_icon_path);
				GameObject win_child = MenuLayoutParts.CreateChild("Background", icon_base, icon_base.layer);
				item_icon = IconManager.CreateRequestNGUIObject(ret.MergeCtx, win_child, false);
			}
			
			ret.IconSprite = item_icon;
			ret.IconSprite.pivot = UIWidget.Pivot.Center;
			// The sprite is sized by its transform scale, so ICON_SIZE sets the drawn size to
			// 108×108.
			ret.IconSprite.transform.localScale = ICON_SIZE;
		} else {
			GameObject icon_child = MenuLayoutParts.CreateChild("Icon", base_obj, base_obj.layer);
			ret.IconObject = icon_child;

			string spr_name = MenuUtil.GetEquipCategorySpriteName( _icon_info.m_equip_parts );
			GameObject win_child = MenuLayoutParts.CreateChild( "Background", icon_child, icon_child.layer );
			UISprite item_icon = MenuLayoutParts.CreateSprite( win_child, _icon_info.m_ctgy_icon_atlas, UIWidget.Pivot.Center, spr_name, 0 );
			ret.IconSprite = item_icon;
			ret.IconSprite.pivot = UIWidget.Pivot.Center;
			ret.IconSprite.transform.localScale = ICON_SIZE;
			// Half-intensity grey marks the placeholder as an unfilled slot.
			ret.IconSprite.color = new Color32( 128, 128, 128, 255 );
		}

		// アイコンにコライダを付ける
		GameObject obj =  ret.IconObject;
		
		// Collider, button and click sound all go on IconObject. Clicks are forwarded to
		// m_reciever's m_click_method. The 148-square collider, centred at (-2, -45) relative to
		// (74, -64), covers the whole card.
		BoxCollider collider = obj.AddComponent<BoxCollider>();
		MenuCommonButton button = obj.AddComponent< MenuCommonButton >();
		MenuCommonButtonSound button_sound = obj.AddComponent<MenuCommonButtonSound>();
		obj.transform.localPosition = new Vector3( 74.0f, -64.0f, 0.0f );

		ret.Collider = collider;
		ret.Collider.center = new Vector3( -2.0f, -45.0f, 0.0f );
		ret.Collider.size = new Vector3( ICON_WIDTH, ICON_WIDTH, 1.0f );

		ret.Button = button;
		ret.Button.Object = _icon_info.m_reciever;
		ret.Button.MethodName = _icon_info.m_click_method;
		
		// Only non-empty weapons and armor get effect sprites; for everything else
		// EffectSpriteList stays null and SetEff does nothing.
		if( !is_empty && is_weapon  ){
			// エフェクトを作る
			ret.Effect = MenuLayoutParts.CreateChild( "Effect", base_obj, base_obj.layer );
			ret.EffectSpriteList = new UISprite[ QUALITY_MAX ];
			for( int i = 0; i < ret.EffectSpriteList.Length; i ++ )
			{
				GameObject eff_child = MenuLayoutParts.CreateChild( i.ToString(), ret.Effect, ret.Effect.layer );
				// Depth is 3 + (5 − i), so sprite 0 draws at 8 and sprite 4 at 4, with each sprite
				// placed 10 units to the right of the one before.
				ret.EffectSpriteList[ i ] = MenuLayoutParts.CreateSprite(	eff_child,
				                                                          _icon_info.m_parts_atlas,
				                                                          UIWidget.Pivot.Center,
				                                                          "ico_itm_eff",
				                                                          3 + ( ret.EffectSpriteList.Length - i ) );
				eff_child.transform.localPosition = new Vector3( 10.0f * i, 0.0f );
			}
			ret.Effect.transform.localPosition = new Vector3( 82.0f, -114.0f, -10.0f );
		}

		// 名前を作る
		string name_str = string.Empty;

		if( !visible_empty_icon )
		{
			// Empty Equip or Item slots show a system text (the "remove" entry) in place of an
			// item name.
			name_str = (!is_empty) ? _icon_info.m_item.GetName() : GameDataManager.SearchSystemTextString( "itm_sta_info_remove" );
		}else{
			name_str = GameDataManager.SearchSystemTextString( "mysta_cmn_none" );
		}

		GameObject name_child = MenuLayoutParts.CreateChild( "Name", base_obj, base_obj.layer );
		ret.NameLabel = MenuLayoutParts.CreateLabel(	name_child,
		                                              _icon_info.m_rodin_font,
		                                              UIWidget.Pivot.Top,
		                                              name_str,
		                                              NAME_FONT_SIZE,
		                                              2 );
		// The width holds six characters at font size 22, giving 132 units per line before
		// wrapping.
		ret.NameLabel.lineWidth = (int)( NAME_FONT_SIZE * (float)NAME_CHAR_LINE_NUM );

		if( is_empty )
		{
			// 空の動作.
		}else{
			// Item-specific label setup, using the plus value, is applied only when there is an
			// item.
			MenuUtil.SetupMenuItemLabel( ret.NameLabel, _icon_info.m_item, _icon_info.m_plus, false, 1u );
		}

		name_child.transform.localPosition = new Vector3( 72.0f,
		                                                  -136.0f,
		                                                  -10.0f );

		if( !is_empty )
		{
			// The easy-status block exists only for non-empty Equip and CharaView icons. Its
			// button calls OnEasyStatusClick on this same object with press and drag handlers
			// cleared, and UIDragPanelContents passes drags on to the scrolling panel.
			if( _icon_info.m_type == IconType.Equip || _icon_info.m_type == IconType.CharaView ) {
				GameObject easy_status_obj = MenuLayoutParts.CreateChild( "EasyStatus", base_obj, base_obj.layer );
				easy_status_obj.transform.localPosition = new Vector3( 4.0f, -188.0f, -10.0f );
				BoxCollider easy_status_col = easy_status_obj.AddComponent< BoxCollider >();
				easy_status_col.center = new Vector3( 67.0f, -8.0f, 0.0f );
				easy_status_col.size = new Vector3( 146.0f, 74.0f, 1.0f );
				MenuCommonButton easy_status_button = easy_status_obj.AddComponent< MenuCommonButton >();
				easy_status_button.Object = ret.gameObject;
				easy_status_button.MethodName = "OnEasyStatusClick";
				easy_status_button.PressMethodName = string.Empty;
				easy_status_button.DragMethodName = string.Empty;
				easy_status_obj.AddComponent< UIDragPanelContents >();
				ret.EasyStatusObject = easy_status_obj;
				GameObject easy_status_text_obj = MenuLayoutParts.CreateChild( "Text", easy_status_obj, easy_status_obj.layer );
				ret.EasyStatusLavel = MenuLayoutParts.CreateLabel(	easy_status_text_obj,
				                                                  _icon_info.m_rodin_font,
				                                                  UIWidget.Pivot.TopLeft,
				                                                  string.Empty,
				                                                  NAME_FONT_SIZE,
				                                                  2 );
				ret.EasyStatusLavel.color = Color.white;

				// セットボーナス
				GameObject set_bonus_line = MenuLayoutParts.CreateChild( "SetEff", base_obj, base_obj.layer );
				ret.SetEffSprite = MenuLayoutParts.CreateSprite(	set_bonus_line,
				                                                  _icon_info.m_parts_atlas,
				                                                  UIWidget.Pivot.TopLeft,
				                                                  "set_bonus01",
				                                                  2 );
				ret.SetEffSprite.type = UISprite.Type.Sliced;
				set_bonus_line.transform.localPosition = new Vector3( 11.0f, -4.0f, 0.0f );
				set_bonus_line.transform.localScale = new Vector3( 122.0f, 122.0f, 1.0f );
				// At this point m_easy_status_index is still -1, so the switch in UpdateEasyStatus
				// takes its default and the label stays empty until the first LateUpdate copies
				// the static index.
				ret.UpdateEasyStatus();
			}
		}

		// ストック数を作る
		GameObject num_child = MenuLayoutParts.CreateChild( "Num", base_obj, base_obj.layer );
		// The count label starts as "0", and the SetNum call at the end decides whether it is
		// shown.
		ret.NumLabel = MenuLayoutParts.CreateLabel(	num_child,
		                                              _icon_info.m_rodin_font,
		                                              UIWidget.Pivot.BottomRight,
		                                              "0",
		                                              29.0f,
		                                              3 );
		ret.NumLabel.color = Color.white;
		
		ret.NumLabel.effectStyle = UILabel.Effect.Outline;
		ret.NumLabel.effectDistance = new Vector2(2,2);
		ret.NumLabel.effectColor = new Color32(27, 27, 27, 255);
		num_child.transform.localPosition = new Vector3( 138.0f,
		                                                 -127.0f,
		                                                 -10.0f );

		// オーバーにはグレーをかませる
		GameObject over_child = MenuLayoutParts.CreateChild("Over", base_obj, base_obj.layer );
		ret.OverSprite = MenuLayoutParts.CreateSprite( over_child,
		                                               _icon_info.m_parts_atlas,
		                                               UIWidget.Pivot.TopLeft,
		                                               "item_over_bg",
		                                               2 );
		over_child.transform.localPosition = new Vector3( 0.0f, 0.0f, -1.0f );
		over_child.transform.localScale = new Vector3( 144.0f, 192.0f, 1.0f );
		// The grey overlay is shown from creation when m_over is set.
		over_child.gameObject.SetActive( _icon_info.m_over );
		ret.OverSprite.type = UISprite.Type.Sliced;

		// 暗幕をかませる
		GameObject cover_child = MenuLayoutParts.CreateChild("Cover", base_obj, base_obj.layer );
		ret.CoverSprite = MenuLayoutParts.CreateSprite( cover_child,
		                                               _icon_info.m_parts_atlas,
		                                               UIWidget.Pivot.TopLeft,
		                                               "itm_black",
		                                               2 );
		cover_child.transform.localPosition = new Vector3( 0.0f, 0.0f, -1.0f );

		// Item icons get a 192-high cover; the other types get 216 so the cover also spans the
		// easy-status area.
		if( _icon_info.m_type == IconType.Item ){
			cover_child.transform.localScale = new Vector3( 144.0f, 192.0f, 1.0f );
		}else{
			cover_child.transform.localScale = new Vector3( 144.0f, 216.0f, 1.0f );
		}

		cover_child.gameObject.SetActive( false );
		ret.CoverSprite.type = UISprite.Type.Sliced;
		
		// 重要アイテムかも知れないと言う"表示だけ"のUIを作る
		GameObject importance_over_child = MenuLayoutParts.CreateChild("Notice", base_obj, base_obj.layer );
		ret.NoticeLabel = MenuLayoutParts.CreateLabel(	importance_over_child,
		                                              _icon_info.m_rodin_font,
		                                              UIWidget.Pivot.Center,
		                                              "0",
		                                              29.0f,
		                                              3 );
		// The notice label is only shown when a caller turns it on, and its text comes from
		// SetNoticText.
		ret.NoticeLabel.color = new Color32(255, 50, 50, 255);
		
		ret.NoticeLabel.effectStyle = UILabel.Effect.Outline;
		ret.NoticeLabel.effectDistance = new Vector2(2,2);
		ret.NoticeLabel.effectColor = new Color32(255, 255, 255, 255);
		importance_over_child.transform.localPosition = new Vector3( 73.0f,
		                                                             -93.0f,
		                                                             -10.0f );
		
		// Starting state: equipped mark and set-bonus line hidden, notice hidden, no effect
		// sprites lit, and the stack count taken from IconInfo (a negative count hides the label).
		ret.SetVisibleEquip( false, false );
		ret.SetVisibleNotice( false );
		ret.SetEff( 0 );
		ret.SetRank( 1 );
		ret.SetNum( _icon_info.m_stack_num );

		return ret;
	}

	/// <summary>GDSアイテム情報からIconを作る.</summary>
	/// <param name="_obj">アイコンオブジェクト.</param>
	/// <param name="_icon_info">アイコンの情報.</param>
	public static MainMenuItemIcon CreateGDSIcon( GameObject _obj, IconInfo _icon_info )
	{
		MainMenuItemIcon ret = CreateIcon( _obj, _icon_info );
		// After building the icon, the effect sprites are lit to match the item's initial skills.
		ret.SetupGDSItemInfo( _icon_info.m_item );
		return ret;
	}

	/// <summary>GDSアイテム情報の追加設定.</summary>
	/// <param name="_info">装備情報.</param>
	public void SetupGDSItemInfo( GDSItemConfig.BaseInfo _info )
	{
		if( _info == null )
		{
			return;
		}

		// Only weapons and armor have effect sprites, so other categories return without changes.
		if( _info.item_ctgy != (uint)GDSItemConfig.CATEGORY.WEAPON &&
			_info.item_ctgy != (uint)GDSItemConfig.CATEGORY.ARMOR )
		{
			return;
		}

		GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( _info.item_id, GameDataCommon.JOB.NULL );
		if( equip_info != null &&
			equip_info.init_eskill != null )
		{
			// An item with three initial skills calls SetEff(3), which lights the three rightmost
			// effect sprites.
			SetEff( equip_info.init_eskill.Length );
		}
	}

	/// <summary>紋章をつくる.</summary>
	/// <param name="_obj">紋章オブジェクト.</param>
	/// <param name="_icon_info">アイコンの情報.</param>
	public static MainMenuItemIcon CreateRuneIcon( GameObject _obj, RuneIconInfo _icon_info )
	{
		// 紋章情報
		GDSItemConfig.RuneInfo rune_info = _icon_info.m_rune_info;

		// コンポーネントを取得
		MainMenuItemIcon ret = _obj.AddComponent<MainMenuItemIcon>();

		// ゲームに必要な情報を取得しておく
		ret.ItemInfo = rune_info;

		// オブジェクトおおもと
		RuneParts rune_parts = new RuneParts();

		// ゲームオブジェクトの作成
		System.Func<string, GameObject, UIWidget.Pivot, UILabelGradation> FuncCreateLabel = (name, parent, pivot) => {
			// The lambda is shared by every rune label. It gives each one the info's font, a dark
			// outline two units wide and the given pivot.
			GameObject label_object = MenuLayoutParts.CreateChild( name, parent, parent.layer );
			UILabelGradation label_comp = label_object.AddComponent< UILabelGradation >();		// ラベル
			label_comp.font = _icon_info.m_rodin_font;											// フォント設定
			label_comp.pivot = pivot;												// ウィジット・ピボット
			label_comp.effectColor = new Color32( 27, 27, 27, 255 );							// シャドー色
			label_comp.effectStyle = UILabelGradation.EffectGradation.Outline;					// シャドーの形式設定
			label_comp.effectDistance = Vector2.one * 2.0f;										// 深度的な奴
			return label_comp;
		};


		// Every rune part hangs under this one root, which is shifted at the end so the rune
		// window is centred on _obj.
		rune_parts.Null = MenuLayoutParts.CreateChild( "Null", _obj, _obj.layer );

		// 組合せ番号の表示
		if( _icon_info.m_place_idx >= 0 ) {
			// A negative place index, the RuneIconInfo default, means no number label is made.
			rune_parts.LabelPlaceNum = FuncCreateLabel.Invoke( "place_num", rune_parts.Null, UIWidget.Pivot.Left );
			rune_parts.LabelPlaceNum.text = _icon_info.m_place_idx.ToString();
			rune_parts.LabelPlaceNum.TopColor = Color.white;
			rune_parts.LabelPlaceNum.BottomColor = Color.white;
			rune_parts.LabelPlaceNum.transform.localPosition = new Vector3( 4.0f, -22.0f, -15.0f );
			rune_parts.LabelPlaceNum.transform.localScale = new Vector3( 20.0f, 20.0f, 1.0f );
		}

		// 装備中アイコン
		if( _icon_info.m_is_equip ) {
			GameObject equip_object = MenuLayoutParts.CreateChild( "equip", rune_parts.Null, rune_parts.Null.layer );
			rune_parts.SpriteEquiped = MenuLayoutParts.CreateSprite(
				_game_object	: equip_object,
				_atlas	: _icon_info.m_parts_atlas,
				_pivot			: UIWidget.Pivot.TopLeft,
				_sprite		: "ico_equip",
				_depth			: 3
				);
			equip_object.transform.localPosition = new Vector3( 2.0f, -4.0f, -10.0f );
		}

		// アイコン
		if( rune_info != null ) {
			// テクスチャ読んで作る
			string path = "Menu/Icon/itm" + rune_info.GetIconID().ToString( "d9" ) + ".png";
				// Rune textures always use TextureUIHelper, so OnDestroy releases them through
				// TexUiCtx and MergeCtx stays null.
				ret.TexUiCtx = TextureUIHelper.LoadRequestTexture( path );
			UISprite icon = TextureUIHelper.CreateRequestNGUIObject( ret.TexUiCtx, "Icon", rune_parts.Null, Vector3.zero, sm_use_shader, false );
			icon.transform.localScale = new Vector3( 108.0f, 108.0f, 1.0f );
			// With scale 108 the sprite centre lands at (54 + 10, -54 − 4) = (64, -58), which puts
			// its top-left corner at (10, -4). A z of 5 keeps it behind the labels at -15.
			icon.transform.localPosition = new Vector3( (icon.transform.localScale.x * 0.5f) + 10.0f, -(icon.transform.localScale.y * 0.5f) - 4.0f, 5.0f );
			icon.gameObject.layer = rune_parts.Null.layer;
			rune_parts.SpriteIcon = icon;
		}else if( _icon_info.m_is_visible_blank ) {
			// 移動元用の未配置状態はデフォの空ベクターアイコンを出しておく
			GameObject empty_blank = MenuLayoutParts.CreateChild( "rune_blank", rune_parts.Null, rune_parts.Null.layer );
			rune_parts.SpriteIcon = MenuLayoutParts.CreateSprite(
				_game_object	: empty_blank,
				_atlas	: _icon_info.m_win_atlas,
				_pivot			: UIWidget.Pivot.TopLeft,
				_sprite		: "rune_blank",
				_depth			: 0
				);
			// The blank placeholder is drawn only when there is no rune and the info asks for it;
			// otherwise SpriteIcon stays null and the lock code skips dimming.
			empty_blank.transform.localPosition = new Vector3( 14.0f, -9.0f, 5.0f );
			empty_blank.transform.localScale = new Vector3( 100.0f, 100.0f, 1.0f );
		}

		// 鍵アイコン
		if( _icon_info.m_is_lock ) {
			// ロック自体はパーツで
			GameObject lock_object = MenuLayoutParts.CreateChild( "lock1", rune_parts.Null, rune_parts.Null.layer );
			rune_parts.SpriteLock = MenuLayoutParts.CreateSprite(
				_game_object	: lock_object,
				_atlas	: _icon_info.m_parts_atlas,
				_pivot			: UIWidget.Pivot.TopLeft,
				_sprite		: "lock1",
				_depth			: 2
				);
			lock_object.transform.localPosition = new Vector3( 37.0f, -20.0f, -10.0f );
			lock_object.transform.localScale = new Vector3( 54.0f, 63.0f, 1.0f );

			// 鍵描画オフ指定の場合は非表示
			if( _icon_info.m_is_lock_icon_off == false ) {
				// The lock sprite is always created when locked, and m_is_lock_icon_off only
				// decides whether it starts hidden.
				lock_object.gameObject.SetActive( true );
			}else{
				lock_object.gameObject.SetActive( false );
			}

			// 鍵表示は最大表示可能数付きのみ
			if( rune_info != null && rune_info.GetNeedSkillTip() > 0 ) {
				// ロック中はレベル表示
				rune_parts.LabelLockNum = FuncCreateLabel.Invoke( "lock_num", rune_parts.Null, UIWidget.Pivot.Center );
				// The required tip count is shown only when the rune actually needs one, that is,
				// when the value is above zero.
				rune_parts.LabelLockNum.text = rune_info.GetNeedSkillTip().ToString();
				rune_parts.LabelLockNum.TopColor = new Color32( 195, 255, 252, 255 );
				rune_parts.LabelLockNum.BottomColor = new Color32( 0, 255, 241, 255 );
				rune_parts.LabelLockNum.transform.localPosition = new Vector3( 64.0f, -92.0f, -15.0f );
				rune_parts.LabelLockNum.transform.localScale = new Vector3( 29.0f, 29.0f, 1.0f );
			}

			// 非表示じゃなければアイコンを暗くしといてやる
			if( rune_parts.SpriteIcon != null ) {
				// A locked rune's icon is dimmed to half intensity.
				rune_parts.SpriteIcon.color = new Color32( 128, 128, 128, 255 );
			}

			// mp表示をオフに
			if( rune_parts.LabelMpNum != null ) {
				// LabelMpNum is hidden only if it was set, so the null check covers runes without
				// an MP label.
				rune_parts.LabelMpNum.gameObject.SetActive( false );
			}
		}

		// 紋章名表示を作る
		rune_parts.LabelName = FuncCreateLabel.Invoke( "rune_name", rune_parts.Null, UIWidget.Pivot.Top );
		// With no rune info, the caller's dummy name is shown instead.
		rune_parts.LabelName.text = ( rune_info != null ) ? rune_info.GetName() : _icon_info.m_dummy_name;
		rune_parts.LabelName.effectStyle = UILabelGradation.EffectGradation.None;
		rune_parts.LabelName.TopColor = Color.white;
		rune_parts.LabelName.BottomColor = Color.white;
		rune_parts.LabelName.transform.localPosition = new Vector3( 64.0f, -124.0f, -15.0f );
		rune_parts.LabelName.transform.localScale = new Vector3( 19.0f, 21.0f, 1.0f );
		rune_parts.LabelName.lineWidth = 114;

		// 紋章ウィンドウ
		GameObject win_object = MenuLayoutParts.CreateChild( "rune_win", rune_parts.Null, rune_parts.Null.layer );
		// Depth -1 draws the window behind the icon and the other parts.
		rune_parts.SpriteWindow = MenuLayoutParts.CreateSprite(
			_game_object	: win_object,
			_atlas	: _icon_info.m_win_atlas,
			_pivot			: UIWidget.Pivot.TopLeft,
			_sprite		: "rune_win",
			_depth			: -1
			);
		win_object.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
		// The root is then moved by half this size, to (-65, 87), so the 130×174 window is centred
		// on _obj.
		win_object.transform.localScale = new Vector3( 130.0f, 174.0f, 1.0f );

		// 基準位置は左上
		rune_parts.Null.transform.localPosition = new Vector3( -win_object.transform.localScale.x * 0.5f, win_object.transform.localScale.y * 0.5f );

		// パーツ保存
		ret.Rune = rune_parts;

		return ret;
	}
	
//==============================================================================
//============================================================================== Destroy
	/// <summary>破棄.</summary>
	/// <param name="_icon">アイコン.</param>
	public static void DestroyIcon( MainMenuItemIcon _icon )
	{
		if( _icon == null )
		{
			return;
		}
		
		// Destroy is deferred to the end of the frame, and OnDestroy releases the texture at that
		// point.
		GameObject.Destroy( _icon.gameObject );
	}

	/// <summary>即時破棄.</summary>
	/// <param name="_icon">アイコン.</param>
	public static void DestroyImmediateIcon( MainMenuItemIcon _icon )
	{
		if( _icon == null )
		{
			return;
		}
		
		// DestroyImmediate runs OnDestroy, and so the texture release, before returning.
		GameObject.DestroyImmediate( _icon.gameObject );
	}

	/// <summary>有効時間が無くなった時の処理.</summary>
	private void OnDestroy()
	{
		// Merged textures are released by path and unmerged ones by context; an icon has at most
		// one of the two.
		if( MergeCtx != null )
		{
			IconManager.UnloadRequestTexture( m_icon_path );
		}

		if (TexUiCtx != null) {
			TextureUIHelper.UnloadRequestTexture(TexUiCtx);
		}
	}
	
	
	/// <summary>更新.</summary>
	private void LateUpdate()
	{
		// Each icon redraws only when the shared index differs from the one it last drew, so a
		// click triggers one update per icon.
		if( sm_easy_status_idx != m_easy_status_index )
		{
			m_easy_status_index = sm_easy_status_idx;
			UpdateEasyStatus();
		}
	}
//==============================================================================
//============================================================================== 設定

	/// <summary>アイコンのリロード.</summary>
	/// <param name="_job">職業タイプ.</param>
	public void ReloadIcon( GameDataCommon.JOB _job = GameDataCommon.JOB.NONE )
	{
		// Rune icons and icons without a sprite never set IconSprite, so for them this method does
		// nothing.
		if( IconSprite == null )
		{
			return;
		}
		
		// デフォルトは空
		string id_str = EMPTY_ICON_SPRITE_NAME;
		if( ItemInfo != null )
		{
			// Equipment, including transform equipment resolved through its base id, is replaced
			// by the entry for the given job, and ItemInfo itself is overwritten. Non-equipment
			// keeps its info.
			GDSItemConfig.EquipInfo equip = ItemInfo as GDSItemConfig.EquipInfo;
			if( equip != null )
			{
				if( equip.GetTransBaseID() != 0 ){
					// 召喚士用装備は中身を召喚士に書き換えて良い
					ItemInfo = GameDataManager.ItemConfig.SearchEquip(	equip.GetTransBaseID(),
					                                                  	_job );
				}else{
					// 装備が来た
					ItemInfo = GameDataManager.ItemConfig.SearchEquip(	ItemInfo.item_id,
					                                                  	_job );
				}
			}
			
			id_str = ItemInfo.GetIconID().ToString( "d9" );
		}
		
		string path = "Menu/Icon/itm" + id_str + ".png";
		// When the job does not change the icon, nothing is rebuilt and nothing is reloaded.
		if( m_icon_path == path )
		{
			// あらそのまま
			return;
		}
			
		Transform win = IconSprite.transform.parent;

		// The old sprite is destroyed and a fresh Background object is made under the same parent,
		// so the new sprite takes the old one's place in the hierarchy.
		GameObject.Destroy( IconSprite.gameObject );
		GameObject win_child = MenuLayoutParts.CreateChild( "Background", win.gameObject, win.gameObject.layer );
		
		if( TexUiCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( TexUiCtx );
			TexUiCtx = TextureUIHelper.LoadRequestTexture( path );
			IconSprite = TextureUIHelper.CreateRequestNGUIObject( TexUiCtx, win_child, sm_use_shader, false );
		}

		if( MergeCtx != null )
		{
			// The old texture is unloaded by m_icon_path before the path is updated below;
			// updating it first would unload the new texture instead.
			IconManager.UnloadRequestTexture( m_icon_path );
			MergeCtx = IconManager.LoadRequestTexture( path );
			IconSprite = IconManager.CreateRequestNGUIObject( MergeCtx, win_child, false );
		}

		IconSprite.pivot = UIWidget.Pivot.Center;
		IconSprite.transform.localScale = ICON_SIZE;
		m_icon_path = path;
	}

	/// <summary>装備済みの表示の切り替え.</summary>
	public void SetVisibleEquip( bool _is_visible, bool _is_set_eff = false )
	{
		if( EquipSprite == null )
		{
			return;
		}
		
		Common.Utility.SetActive( EquipSprite, _is_visible );
		// SetEffSprite exists only on non-empty Equip and CharaView icons, so the set-bonus line
		// is passed as null for other icons.
		MenuUtil.SetSetEffectLine( SetEffSprite, _is_set_eff );
	}

	/// <summary>装備方法のマーキング.</summary>
	/// <param name="_mark">装備方法.</param>
	public void SetEquipMark( MenuUtil.EQUIP_MARK _mark )
	{
		if( EquipSprite == null )
		{
			return;
		}

		MenuUtil.SetEquipMarkSprite( EquipSprite, _mark );
	}
	
	/// <summary>重要アイテム表示の切り替え.</summary>
	public void SetVisibleNotice( bool _is_visible )
	{
		if( NoticeLabel == null )
		{
			return;
		}
		
		NoticeLabel.gameObject.SetActive( _is_visible );
	}
	
	/// <summary>警告テキストの変更.</summary>
	public void SetNoticText( string _text )
	{
		if( NoticeLabel == null )
		{
			return;
		}

		NoticeLabel.text = _text;
	}
	
	/// <summary>暗幕表示の切り替え.</summary>
	public void SetVisibleCover( bool _is_visible )
	{
		if( CoverSprite == null )
		{
			return;
		}
		
		CoverSprite.gameObject.SetActive( _is_visible );
	}

	/// <summary>選択破棄表示の切り替え.</summary>
	public void SetVisibleTrash( bool _is_visible )
	{
		if( TrashSprite == null )
		{
			return;
		}
		
		TrashSprite.gameObject.SetActive( _is_visible );
	}

	/// <summary>エフェクトの段階変更.</summary>
	/// <param name="_val">エフェクトの段階数.</param>
	public void SetEff( int _val )
	{
		if( EffectSpriteList == null )
		{
			return;
		}

		int length = EffectSpriteList.Length;
		for( int i = 0; i < length; i ++ )
		{
			// Sprites are lit from the end of the list, so _val 2 with five sprites shows indices
			// 4 and 3 and hides 0–2. A value of zero or less hides all, and 5 or more shows all.
			EffectSpriteList[ length - 1 - i ].gameObject.SetActive( i < _val );
		}
	}
	
	/// <summary>ランクの変更.</summary>
	/// <param name="_rank">アイテムのランク.</param>
	public void SetRank( int _rank )
	{
		if( RankLabel == null )
		{
			return;
		}
		
		RankLabel.text = MainMenuItemStatus.GetRankText( _rank );
	}
	
	/// <summary>ストック数の変更.</summary>
	/// <param name="_num">ストック数.-1の場合は非表示.</param>
	public void SetNum( int _num )
	{
		if( NumLabel == null )
		{
			return;
		}
		
		// マイナスが来たら無しの事だ
		if( _num >= 0 )
		{
			// The count is capped for display, so 1234567 is shown as 999999; negative values hide
			// the label.
			if( _num > STOCK_NUM_MAX )
			{
				// 桁数あふれみてーなもん、、な、なんでもないよ！(ぇ
				_num = STOCK_NUM_MAX;
			}
			
			NumLabel.gameObject.SetActive( true );
			NumLabel.text = _num.ToString();
		}else{
			NumLabel.gameObject.SetActive( false );
		}
	}
	
	/// <summary>レアリティのテキスト取得.</summary>
	/// <param name="_rare">アイテムのレアリティ.</param>
	public static string GetRareText( int _rare )
	{
		// Only rarities 1 to 3 have text, read from entries 0 to 2 of the system text list;
		// anything else returns an empty string.
		if( _rare > 0 && _rare < 4 )
		{
			return( GameDataManager.SearchSystemTextString( "itm_sta_rare", _rare - 1 ) );
		}

		return string.Empty;
	}

//==============================================================================
//============================================================================== 簡易ステータス.

	/// <summary>簡易ステータスの更新.</summary>
	public void UpdateEasyStatus()
	{
		// The label is created only for non-empty Equip and CharaView icons, which also ensures
		// ItemInfo is non-null for the lookups below.
		if( EasyStatusLavel == null )
		{
			return;
		}

		// ステータステキスト参照を取って置く
		GDSText t_txt = GameDataManager.SystemText;

		// ステータスの装備用データを取っておく
		GDSItemConfig gds_item_config = GameDataManager.ItemConfig;

		// 簡易ステータスのタイトル
		string easy_status_text = t_txt.SearchTextString( "itm_sta_easy_status", m_easy_status_index );

		// 装備と比較する為に装着品の参照を取っておく
		GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;

		// 装備品の情報を取得
		GDSItemConfig.EquipInfo equip_item_info = gds_item_config.SearchEquip( ItemInfo.item_id, GameDataCommon.JOB.NULL );
		// Without equipment data the label keeps its previous text.
		if( equip_item_info == null )
		{
			// なんか出ないしくみてーなもん。。。
			return;
		}

		// 装着品の情報を取得しておく
		GDSItemConfig.EquipInfo now_equip_item_info = null;
		byte now_lv = 0;
		GDSItemConfig.EquipSkill[] equip_skill_list = null;
		// Each non-empty slot of the same item type, or of the transform type, overwrites the
		// comparison values, so the last match wins. Its level and skills are used as the current
		// equipment's values.
		foreach( GDDCharaStatus.EquipItemStatus item in chara_status.EquipSlot )
		{
			if( item == null )
			{
				continue;
			}

			if( MenuUtil.IsSameItemType( item.item_id, ItemInfo.item_id ) || GDSItemConfig.GetType( item.item_id ) == GDSItemConfig.TYPE.TRANSFORM )
			{
				now_equip_item_info = gds_item_config.SearchEquip( item.item_id, GameDataCommon.JOB.NULL );
				now_lv = item.item_lv;
				equip_skill_list = item.eskill_list;
			}
		}

		// 表を作る
		GDSItemConfig.EQUIP_PARAM n = GDSItemConfig.EQUIP_PARAM.NUM;
		string t = string.Empty;
		string i = string.Empty;
		// Indices 0–5 pick a stat and the placeholder tag to replace in the title text, and index
		// 6 picks the element. Any other value leaves the label as it was; the click handler keeps
		// the shared index within 0–6.
		switch( m_easy_status_index )
		{
		case 0://筋力
			n = GDSItemConfig.EQUIP_PARAM.STR;
			t = "<ATK_VAL>";
			break;
		case 1://頑強
			n = GDSItemConfig.EQUIP_PARAM.MND;
			t = "<DEF_VAL>";
			break;
		case 2://幸運
			n = GDSItemConfig.EQUIP_PARAM.DEX;
			t = "<MAG_VAL>";
			break;
		case 3://速度
			n = GDSItemConfig.EQUIP_PARAM.QUI;
			t = "<AGI_VAL>";
			break;
		case 4://知力
			n = GDSItemConfig.EQUIP_PARAM.DEF;
			t = "<INT_VAL>";
			break;
		case 5://技巧
			n = GDSItemConfig.EQUIP_PARAM.AGI;
			t = "<TEC_VAL>";
			break;
		case 6://属性
			i = ApiMenuUtil.GetAttrIconString( equip_item_info.element_type );
			t = "<ATR_TYP>";
			break;
		default://知りません
			return;
		}

		// Only index 6 reaches this branch. It shows the element icon tag, or the "no attribute"
		// text when the element yields an empty string.
		if( m_easy_status_index >= 6 )
		{
			// 属性
			if( !string.IsNullOrEmpty( i ) )
			{
				// 何かしらの属性
				easy_status_text = easy_status_text.Replace( t, "<" + i + ">" );
			}else{
				easy_status_text = easy_status_text.Replace( t, t_txt.SearchTextString( "itm_sta_atr_none" ) );
			}
		}else{
			// 基礎ステータス
			string bf_text = string.Empty;
			Color after_color;
			if( now_equip_item_info != null )
			{
				// The currently equipped value, at its own level and skills, is compared with this
				// item's value at Plus and its skills. The out colour shows whether the change is
				// up or down.
				bf_text = MainMenuItemStatus.GetStatusValueText( 0,
				                                       MenuUtil.CalcEquipBaseParam( now_equip_item_info, n, now_lv, equip_skill_list ),
				                                       MenuUtil.CalcEquipBaseParam( equip_item_info, n, (byte)Plus, EquipSkillList ),
				                                       out after_color );
			}else{
				// When nothing comparable is equipped, this item's value is compared against 0.
				bf_text = MainMenuItemStatus.GetStatusValueText( 0, 0, MenuUtil.CalcEquipBaseParam( equip_item_info, n, (byte)Plus, EquipSkillList) , out after_color );
			}
			
			// 色構成
			string after_color_text = MenuUtil.GetTextColorTag( after_color );
			string last_color_text = MenuUtil.GetTextColorTag( new Color32( 0, 0, 0, 255 ) );
			
			// The value is wrapped in the comparison colour and then black again, so the rest of
			// the title keeps the base colour.
			easy_status_text = easy_status_text.Replace( t, after_color_text + bf_text + last_color_text );
		}

		EasyStatusLavel.text = MenuUtil.GetTextColorTag( new Color32( 0, 0, 0, 255 ) ) + easy_status_text;
	}

	/// <summary>簡易ステータスボタンイベント.</summary>
	private void OnEasyStatusClick( GameObject _obj )
	{
		// Wraps from 6 back to 0, and every icon picks up the new index in its next LateUpdate.
		sm_easy_status_idx = ( sm_easy_status_idx + 1 ) % 7;
	}
//==============================================================================
//============================================================================== 定義

	/// <summary>作成時の情報.</summary>
	public struct IconInfo
	{
		public UIAtlas m_win_atlas;							// ウィンドウアトラス
		public UIAtlas m_parts_atlas;						// パーツアトラス
		public UIAtlas m_ctgy_icon_atlas;					// 非情報時の装備品アイコン用
		public GDSItemConfig.BaseInfo m_item;				// アイテム
		public UIFont m_rodin_font;							// フォント
		public GameObject m_reciever;						// イベント
		public string m_click_method;						// クリック
		public IconType m_type;								// タイプ
		public INVENTORY_HANDLE m_handle;					// プレイヤーデータのハンドル
		public int m_stack_num;								// 表示数
		public int m_plus;									// プラス
		public bool m_over;									// オーバーさせるか
		public bool m_is_enable_equip;						// 装備可能
		public bool m_is_icon_not_merge;					// マージしたアイコンかノーマルか
		public bool m_origin;								// Nullを作るかどうか
		public GDDCharaStatus.EQUIUP_PARTS m_equip_parts;	// カテゴリ用のタイプ
		public GDDCharaStatus m_chara_status;				// キャラのステータス

		/// <summary>リセット.</summary>
		public void Reset()
		{
			m_win_atlas = null;
			m_parts_atlas = null;
			m_ctgy_icon_atlas = null;
			m_item = null;
			m_rodin_font = null;
			m_reciever = null;
			m_click_method = string.Empty;
			m_type = IconType.None;
			m_stack_num = -1;
			m_plus = 0;
			m_is_icon_not_merge = false;
			m_origin = false;
			m_equip_parts = GDDCharaStatus.EQUIUP_PARTS.NUM;
			m_is_enable_equip = true;
			m_chara_status = null;
			// After Reset the stack count is -1, so the count label is hidden, and the disabled
			// mark is off because m_is_enable_equip is true. IconInfo is a struct, so Reset and
			// SetupInventoryInfo must be called on a variable, not on a copy returned by a
			// property.
			m_handle = new INVENTORY_HANDLE( 0 );
		}

		/// <summary>インベントリからプレイヤーデータをセットアップ.</summary>
		/// <param name="_handle">インベントリハンドル.</param>
		public void SetupInventoryInfo( INVENTORY_HANDLE _handle )
		{
			GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData( _handle );
			if( equip_data != null )
			{
				// The plus value is taken from the equipment's level when the handle has equipment
				// data; the handle is stored in either case.
				m_plus = equip_data.item_lv;
			}
			m_handle = _handle;
		}
	}

	/// <summary>紋章情報.</summary>
	public class RuneIconInfo
	{
		// アプレンディスク素材
		public UIAtlas	m_win_atlas;				// ウィンドウアトラス
		public UIAtlas	m_parts_atlas;				// パーツアトラス
		public UIFont	m_rodin_font;				// フォント

		// 各種フラグ
		public GDSItemConfig.RuneInfo m_rune_info;	// 紋章情報
		public bool	m_is_equip;						// 装備中か
		public bool	m_is_visible_blank;				// 空のアイコン表示
		public bool	m_is_lock;						// 鍵装備中に使用するか
		public bool	m_is_lock_icon_off;				// 鍵アイコンを非表示にするか
		/// <summary>
		/// The -1 default means no place number label is created.
		/// </summary>
		public int	m_place_idx			= -1;		// 配置番号・表示外して未表示
		public string m_dummy_name		= string.Empty;		// ダミー情報入っている場合は名前
	}

	/// <summary>紋章パーツ.</summary>
	public class RuneParts
	{
		/// <summary>
		/// All other parts are children of this object, and moving it moves the whole rune icon.
		/// </summary>
		public GameObject	Null;			// 実際の起点点
		public UISprite		SpriteLock;		// 鍵
		public UISprite		SpriteEquiped;	// 装備中
		public UILabelGradation LabelLockNum;	// 鍵数
		public UILabelGradation LabelMpNum;		// MP表示
		public UILabelGradation LabelPlaceNum;		// 配置番号
		public UISprite		SpriteIcon;		// アイコン
		public UILabelGradation LabelName;		// 名前
		public UISprite		SpriteWindow;	// 窓
	}

	/// <summary>アイコンタイプ.</summary>
	public enum IconType
	{
		/// <summary>
		/// None builds no window sprite; the other three choose the window sprite, the cover height
		/// and whether easy status is shown.
		/// </summary>
		None = 0,
		Equip,
		Item,
		CharaView,
	}
	
}
