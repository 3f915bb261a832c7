/*
 * Builds a window listing item rows cloned from a template. Setup takes plain item ids and builds
 * at most five rows; SetupDice takes battle item info and builds at most four, adding icons,
 * effects and delayed popups. Each row is an Element whose widgets are found by child name. The
 * table scales the window sprite and centres the row parent on a fixed window position. Clicking a
 * row loads an item status window on first use and fills it from that row's item id. Effect
 * loading and delayed popups run on a Coroutiner that is advanced only in this component's Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 共通アイテム表示テーブル.
/// </summary>
public class MenuCommonItemTable : MonoBehaviour
{
	const string RES_APPEAR_POPUP = "AppearPopup";
	const string RES_ITEM_STATUS  = "MainMenuItemStatus";	// メインメニューのアイテム詳細表示.
	/// <summary>
	/// Indexed by row in SetupDice; rows at or past the array length get no effect.
	/// </summary>
	private static readonly string[] RES_EQUIP_EFFECT = { "eo002610", "eo002600", string.Empty };	// 装備品取得時エフェクト.

	[Serializable]
	public class Element
	{
		public GameObject m_parent  = null;		// 親オブジェクト.
		public UISprite   m_sprite_icon = null;	// アイコン.
		public UILabel    m_label_dot   = null;	// ドット.
		public UILabel    m_label_name  = null;	// アイテム名.
		public UISprite   m_sprite_line = null;	// 下線.
		public UISprite   m_sprite_arrow = null;	// 矢印.
		public GameObject m_line_head_trans = null;	// 線の頭.
		public BoxCollider m_collider = null;
		
		[HideInInspector]
		public uint m_item_id  = 0;
		[HideInInspector]
		public uint m_item_num = 0;

		/// <summary>
		/// Looks up each widget by child name under the row object. Setup and SetupDice then use
		/// the collider, underline and name label directly, so the template must contain children
		/// named coll, Line and font_item_name.
		/// </summary>
		public Element(GameObject _elem)
		{
			m_parent      = _elem;
			m_sprite_icon = Common.Utility.FindComponentChildren<UISprite>("icon_tre", _elem);
			m_label_dot   = Common.Utility.FindComponentChildren<UILabel>("font_dot", _elem);
			m_label_name  = Common.Utility.FindComponentChildren<UILabel>("font_item_name", _elem);
			m_sprite_line = Common.Utility.FindComponentChildren<UISprite>("Line", _elem);
			m_sprite_arrow = Common.Utility.FindComponentChildren<UISprite>("item_arrow1", _elem);
			m_collider    = Common.Utility.FindComponentChildren<BoxCollider>("coll", _elem);
			m_line_head_trans = Common.Utility.FindChildren("LineHeadPos", _elem);
			m_item_id     = 0;
			m_item_num    = 0;
		}
	};

	[SerializeField]
	private GameObject m_Window          = null;	// ウインドウ.	
	[SerializeField]
	private GameObject m_ElementParent   = null;	// エレメント親オブジェクト.
	[SerializeField]
	private GameObject m_ElementTemplate = null;	// エレメントテンプレートオブジェクト.
	[SerializeField]
	private GameObject m_ElementExtraParent = null;	// エレメント親オブジェクト.
	[SerializeField]
	private GameObject m_ElementExtraTemplate = null;// エレメントテンプレートオブジェクト.
	private Element[]  m_elem_list       = null;	// エレメントリスト.

	private UISprite m_WindowSprite       = null;	// ウインドウスプライト.
	private Vector3 m_window_base_scale  = new Vector3();	// ウインドウスケール.
	/// <summary>
	/// Base position used for the window and for centring the rows in both Setup methods.
	/// </summary>
	private Vector3 m_window_pos         = new Vector3(320.0f, -568.0f);
	[SerializeField]
	private float m_WindowHeight = 248.0f;	// ウインドウ高さ.
	public float WindowHeight { get { return m_WindowHeight; } }
	[SerializeField]
	private float m_ElementHeight = 54.0f;	// エレメント高さ.
	public float ElementHeight { get { return m_ElementHeight; } }

	public Element[] ElementList { get { return m_elem_list; } }

	private MainMenuItemStatus  m_item_status          = null;	// アイテムステータス.
	/// <summary>
	/// Set true by either Setup method and copied into each row collider's enabled state.
	/// </summary>
	private bool                m_is_enable_item_status = false;// アイテムステータス表示可能か.
	/// <summary>
	/// When true, OnItemClick returns before playing a sound or loading anything.
	/// </summary>
	private bool                m_is_ban_item_status    = false; // アイテムステータス表示禁止.
	/// <summary>
	/// True from an accepted click until the status window's hide callback runs; also cleared when
	/// loading or the item lookup fails.
	/// </summary>
	private bool                m_is_item_status_show   = false;// アイテムステータスが開いているか.
	public bool IsBanItemStatus { get { return m_is_ban_item_status; } set { m_is_ban_item_status = value; } }
	public bool IsItemStatusShow { get { return m_is_item_status_show; } }

	private bool m_show_tre_icon = true;	// トレジャーアイコンを表示するか.
	public bool ShowIcon { get { return m_show_tre_icon; } set { m_show_tre_icon = value; } }

	/// <summary>
	/// Stepped once per Update; holds the effect-loading waits and the delayed popup routines.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	/// <summary>
	/// 初期化.
	/// </summary>
	void Awake()
	{
		// m_Window must be assigned. The sprite's base scale is captured once, and both Setup
		// methods derive the window height from it.
		m_WindowSprite = m_Window.GetComponentInChildren<UISprite>();
		if(m_WindowSprite)
		{
			m_window_base_scale = m_WindowSprite.transform.localScale;
		}
	}

  void OnDestroy()
  {
    if( m_item_status != null )
    {
      // The status window is created by this table at runtime, so it is destroyed along with it.
      Destroy( m_item_status.gameObject );
      m_item_status = null;
    }
  }

  void Update()
  {
    m_coroutiner.MoveNext();
  }

	/// <summary>
	/// 初期設定.
	/// </summary>
	/// <param name="_item_list">表示対象アイテムリスト.</param>
	/// <param name="_change_tre_icon_rare_rank">アイコンを変更するレアリティランク (0の場合は無視).</param>
	public void Setup( uint[] _item_list, byte _change_tre_icon_rare_rank = 0 )
	{
		// A null or empty list keeps the previous rows and window as they were.
		if(_item_list == null || _item_list.Length == 0)
		{
			return;
		}

		m_is_enable_item_status = true;

		//前回配置されていたトレジャーボックス用のオブジェクトを破棄.
		Transform[] ta = m_ElementParent.transform.GetComponentsInChildren<Transform>();
		if( ta != null )
		{
			foreach( Transform t in ta )
			{
				// GetComponentsInChildren also returns the parent's own transform, hence the skip.
				// Destroy is deferred to the end of the frame, so the old rows still exist while
				// the new ones are built.
				if( t && t != m_ElementParent.transform )
				{
					Destroy( t.gameObject );
				}
			}
		}
		
		List<Element> elem_list = new List<Element>();
		// At most five rows are built, but the underline test and the centring below use the full
		// list length.
		for(int l = 0; l < Mathf.Min(_item_list.Length, 5); ++l)
		{
			GameObject elem_obj = Instantiate( m_ElementTemplate ) as GameObject;
			elem_obj.SetActive( true );
			Common.Utility.ResetTransform( elem_obj.transform, m_ElementParent.transform );
			if(elem_obj.GetComponent<UIPanel>() != null)
			{
				// Removes a UIPanel copied from the template, so the row does not carry its own
				// panel.
				Destroy(elem_obj.GetComponent<UIPanel>());
			}
			// Names are two-digit indexes such as 00 and 01; OnItemClick parses this name back to
			// find the row in m_elem_list.
			elem_obj.name = l.ToString("d2");

			Element elem = new Element(elem_obj);
			elem.m_item_id  = _item_list[l];
			elem.m_item_num = 1;
			// Every row except the one at index Length - 1 gets an underline, so with more than
			// five items the fifth row keeps its underline.
			elem.m_collider.enabled = m_is_enable_item_status;

			//下線を表示するか?
			elem.m_sprite_line.gameObject.SetActive( l != _item_list.Length - 1 );
			GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(_item_list[l]);
			if( item_info != null )
			{
				elem.m_label_name.text = MenuUtil.GetCategoryIconTagText( item_info ) + " " + MenuUtil.GetMenuItemName( item_info );
			}

			// Rows are stacked downward, one ElementHeight apart.
			elem.m_parent.transform.localPosition = new Vector3(0.0f, -m_ElementHeight * l, 0.0f);

			elem_list.Add(elem);
		}
		m_elem_list = elem_list.ToArray();

		// Shifts the parent up so the stack is centred on the window. Example: 3 items at height
		// 54 give y = 81 - 27 = 54, placing the rows at 54, 0 and -54.
		float y = m_ElementHeight * 0.5f * _item_list.Length - m_ElementHeight * 0.5f;
		m_ElementParent.transform.localPosition = new Vector3(m_window_pos.x, m_window_pos.y + y, 0f);
		m_Window.transform.localPosition        = m_window_pos;
		Vector3 ws = m_window_base_scale;
		// Up to four items scale the height in quarters of 280 (3 items give 210); five or more
		// use 300, ignoring the base scale's y.
		if(_item_list.Length <= 4)
		{
			ws.y = 280.0f;
			ws.y *= 0.25f * _item_list.Length;
		}
		else
			ws.y = 300.0f;
		m_WindowSprite.transform.localScale = ws;
	}

	/// <summary>
	/// ダイスの景品設定.
	/// </summary>
	/// <param name="_item_info_array">表示アイテム情報.</param>
	public void SetupDice( BattleManager.ItemInfo[] _item_info_array )
	{
		// 配列の長さチェック.
		if( _item_info_array == null || _item_info_array.Length == 0 )
		{
			return;
		}

		m_is_enable_item_status = true;

		// Icon sprite per row index; the fourth row keeps the template's icon.
		string[] icon_name_array = {
			"tre_srare",
			"tre_rare",
			"tre_drop",
		};

		//前回配置されていたトレジャーボックス用のオブジェクトを破棄.
		Transform[] ta = m_ElementExtraParent.transform.GetComponentsInChildren<Transform>();
		if( ta != null )
		{
			foreach( Transform t in ta )
			{
				if( t && t != m_ElementExtraParent.transform )
				{
					Destroy( t.gameObject );
				}
			}
		}
		
		// 配列の長さ分, エレメントオブジェクトを作成.
		int array_length = _item_info_array.Length;
		// Unlike Setup, old rows are cleared from the extra parent, and rows are built from the
		// extra template.
		List<Element> elem_list = new List<Element>();
		// No more than 4 rows. An item without master data is skipped, but its index is still used
		// for the icon and effect delay. The name uses the row's place in the list.
		for(int i = 0; i < Mathf.Min(array_length, 4); ++i)
		{
			// アイテム情報.
			BattleManager.ItemInfo item_info = _item_info_array[i];
			
			// アイテムマスタデータ取得.
			GDSItemConfig.BaseInfo item_data = GameDataManager.ItemConfig.SearchAll(item_info.item_id);
			// A skipped item leaves a gap, because later rows are still placed at -ElementHeight *
			// i.
			if(item_data == null)
			{
				continue;
			}
			
			// エレメント作成.
			GameObject elem_obj = Instantiate(m_ElementExtraTemplate) as GameObject;
			elem_obj.SetActive( true );
			Common.Utility.ResetTransform(elem_obj.transform, m_ElementExtraParent.transform);
			if(elem_obj.GetComponent<UIPanel>() != null)
			{
				Destroy(elem_obj.GetComponent<UIPanel>());
			}

			// オブジェクト名に番号を割り当てる.
			elem_obj.name = elem_list.Count.ToString("d2");
			Element elem = new Element(elem_obj);
			elem.m_item_id  = item_data.item_id;
			elem.m_item_num = item_info.item_num;
			elem.m_collider.enabled = m_is_enable_item_status;

			// 下線を表示するか?
			elem.m_sprite_line.gameObject.SetActive(i != array_length - 1);

			// テキスト設定.
			elem.m_label_name.text = MenuUtil.GetCategoryIconTagText( item_data ) + " " + MenuUtil.GetMenuItemName( item_data );
			// Counts above one are appended after a <NUM> tag, e.g. a count of 3 adds <NUM>3.
			if(item_info.item_num > 1)
			{
				elem.m_label_name.text += "<NUM>" + item_info.item_num;
			}
			
			// アイコン.
			if( i < icon_name_array.Length )
			{
				// The sprite is chosen by the input index i, not by the row's place in the list.
				elem.m_sprite_icon.spriteName = icon_name_array[i];
			}

			GDSItemConfig.CATEGORY category = (GDSItemConfig.CATEGORY)item_data.item_ctgy;
			// Items with a medama_lv above zero get the effect and a popup with the level text.
			// Other items get them only if they are weapons or armor in the first two input
			// positions.
			if( item_info.medama_lv > 0 )
			{
				// 装備アイテム取得時エフェクト.
				UILabel item_text = elem_obj.GetComponentInChildren<UILabel>();
				// The effect and popup are chosen by input index, so only the first two or three
				// positions can get them.
				if( i < RES_EQUIP_EFFECT.Length )
				{
					CreateItemNameEffect( RES_EQUIP_EFFECT[i], item_text );

					// Popups are staggered by i * 0.2; e.g. position 1 waits 0.2.
					const float EFFECT_DIFF_TIME = 0.2f;
					int lv = item_info.medama_lv;
					string medama_text = GameDataCommon.SystemText.SearchTextString("dd_menu_table_medama_telop", lv);
					// item_text and medama_text are declared inside the loop, so each delayed call
					// captures its own row's values. The popup routine starts on the same
					// Coroutiner, so it only advances while Update runs.
					m_coroutiner.Start( Common.Enumerator.DelayCall( () => {
						m_coroutiner.Start( ShowAppearPopup(item_text, medama_text) );
					}, i * EFFECT_DIFF_TIME ) );
				}
			}
			else
			{
				// 武器防具アイテム取得時エフェクト.
				if( i < 2 )
				{
					// Same staggered popup as above, but without custom text, so the popup keeps
					// its own label text.
					if( category == GDSItemConfig.CATEGORY.WEAPON ||
					    category == GDSItemConfig.CATEGORY.ARMOR )
					{
						UILabel item_text = elem_obj.GetComponentInChildren<UILabel>();
						if( i < RES_EQUIP_EFFECT.Length )
						{
							CreateItemNameEffect( RES_EQUIP_EFFECT[i], item_text );

							const float EFFECT_DIFF_TIME = 0.2f;
							m_coroutiner.Start( Common.Enumerator.DelayCall( () => {
								m_coroutiner.Start( ShowAppearPopup(item_text) );
							}, i * EFFECT_DIFF_TIME ) );
						}
					}
				}
			}

			// 位置.
			elem.m_parent.transform.localPosition = new Vector3(0.0f, -m_ElementHeight * i, 0.0f);
			
			// 登録.
			elem_list.Add(elem);
		}

		// エレメントリスト.
		m_elem_list = elem_list.ToArray();
		// Centring and height use the input length, not the built row count, so skipped items
		// still take up space.
		float y = m_ElementHeight * 0.5f * array_length - m_ElementHeight * 0.5f;
		m_ElementExtraParent.transform.localPosition = new Vector3(m_window_pos.x, m_window_pos.y + y, 0.0f);
		m_Window.transform.localPosition = m_window_pos;
		Vector3 window_scale = m_window_base_scale;
		// The height scales by quarters of the base y with no cap. Example: 2 items give half the
		// base height, 6 give 1.5 times.
		window_scale.y *= 0.25f * array_length;
		m_WindowSprite.transform.localScale = window_scale;
	}

	/// <summary>
	/// 表示.
	/// </summary>
	public void Show(float _time = 0.25f)
	{
		// Fades this object's alpha to 1 over _time seconds with an NGUI TweenAlpha.
		TweenAlpha.Begin( this.gameObject, _time, 1.0f );
	}

	/// <summary>
	/// 非表示.
	/// </summary>
	public void Hide(float _time = 0.25f)
	{
		// Fades alpha to 0 over _time seconds; the object stays active.
		TweenAlpha.Begin( this.gameObject, _time, 0.0f );
	}

	/// <summary>
	/// アイテム押下.
	/// </summary>
	public IEnumerator OnItemClick( GameObject _obj )
	{
		// A banned click returns before any sound, load or state change.
		if( m_is_ban_item_status )
		{
			yield break;
		}

		SoundManager.Play( SND_TYP.SE, MenuUtil.SOUND_ID_OK );

		// インデックスを取得.
		int idx = -1;
		// The row index is read from the name of the object three levels above the clicked one, so
		// the collider must sit at that depth under the row. Non-numeric names end the click
		// silently.
		if( int.TryParse( _obj.transform.parent.parent.parent.name, out idx ) == false )
		{
			yield break;
		}

		m_is_item_status_show = true;

		// ResourceManagerよりロードをする.
		if(m_item_status == null)
		{
			// Input is blocked while the status prefab loads the first time; later clicks reuse
			// the created instance.
			GameManager.DisableUIControl();
			MenuResourceManager.LoadResource(RES_ITEM_STATUS);
			while(!MenuResourceManager.IsLoadedResource(RES_ITEM_STATUS))
			{
				// Re-arms the click-suppression span every frame of the wait, so taps during
				// loading are not sent.
				MenuCommonButton.s_prevent_send_message_span_click = MenuCommonButton.PREVENT_EVENT_TIME;
				yield return null;
			}
			m_item_status = MenuResourceManager.CreateGameObject<MainMenuItemStatus>( RES_ITEM_STATUS );
			// The resource is released right after instancing, so it is only loaded again if
			// m_item_status is null.
			MenuResourceManager.RemoveResource( RES_ITEM_STATUS );
			GameManager.EnableUIControl();
		}
		MenuCommonButton.s_prevent_send_message_span_click = MenuCommonButton.PREVENT_EVENT_TIME;

		if( m_item_status == null )
		{
			m_is_item_status_show = false;
			yield break;
		}

		// The parsed index is used directly, so it has to match a row built by the latest Setup or
		// SetupDice.
		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll( m_elem_list[ idx ].m_item_id );
		if( item_info == null )
		{
			m_is_item_status_show = false;
			yield break;
		}

		MainMenuItemStatus.ItemParam param = new MainMenuItemStatus.ItemParam();
		param.SetupDefault( item_info );

		// Closing the window hides it with input blocked; the shown flag clears only when the hide
		// finishes.
		m_item_status.OnWindowOutFunc = () => {
			GameManager.DisableUIControl();
			StartCoroutine( m_item_status.Hide(() => {
				m_is_item_status_show = false;
				GameManager.EnableUIControl();
			} ) );
		};
		m_item_status.SetupNormal( param );
		GameManager.DisableUIControl();
		// Input stays disabled until the show routine's callback runs.
		StartCoroutine( m_item_status.Show(() => { GameManager.EnableUIControl(); } ) );
	}

	/// <summary>
	/// トレジャーアイコンを変更する.
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_icon_prefix"></param>
	public void SetTreIconSprite( int _index, int _icon_prefix )
	{
		if( _index < 0 || _index >= m_elem_list.Length )
		{
			return;
		}
		// The sprite name is tre followed by the number, e.g. 2 gives tre2.
		m_elem_list[_index].m_sprite_icon.spriteName = "tre" + _icon_prefix;
	}

	/// <summary>
	/// 矢印アイコンを表示/非表示.
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_active"></param>
	public void SetActiveArrow( int _index, bool _active )
	{
		if( _index < 0 || _index >= m_elem_list.Length )
		{
			return;
		}
		m_elem_list[ _index ].m_sprite_arrow.gameObject.SetActive( _active );
	}
	public void SetActiveArrowAll( bool _active )
	{
		for( int i = 0 ; i < m_elem_list.Length ; ++i )
		{
			SetActiveArrow( i, _active );
		}
	}

	/// <summary>
	/// 線の長さ調整 (アイコンと歯車の座標から、となりのアイコンの座標までの長さで切り貼る想定)
	/// </summary>
	/// <param name="_pos_x"></param>
	public void SetLineHeadPosX( float _pos_x )
	{
		// The head offset is measured from the first row's icon x, so at least one row is needed.
		// Example: _pos_x 200 with the icon at 50 puts every line head at 150.
		float ico_x = m_elem_list[0].m_sprite_icon.transform.localPosition.x;
		float head_x = _pos_x - ico_x;
		for( int i = 0 ; i < m_elem_list.Length ; ++i )
		{
			m_elem_list[i].m_line_head_trans.transform.localPosition = new Vector3( head_x, 0, 0 );
		}
	}

	/// <summary>
	/// ウインドウ位置.
	/// </summary>
	public void SetWindowPos( Vector3 _pos )
	{
		m_Window.transform.localPosition = _pos;
		// Re-centres on the new position using the built row count, unlike the Setup methods,
		// which use the input length. Only m_ElementParent, used by Setup, is moved; SetupDice's
		// parent stays where it is.
		float y = m_ElementHeight * 0.5f * m_elem_list.Length - m_ElementHeight * 0.5f;
		m_ElementParent.transform.localPosition = new Vector3(_pos.x, _pos.y + y, 0.0f);
		m_Window.transform.localPosition = _pos;
	}

	/// <summary>
	/// アイテムのエフェクト生成.
	/// </summary>
	private void CreateItemNameEffect( string _res_name, UILabel _label )
	{
		// A null label or a null or empty name creates nothing.
		if( string.IsNullOrEmpty( _res_name ) || _label == null )
		{
			return;
		}

		// The load is requested now; the object is created inside the Coroutiner once the load
		// reports done.
		EffectManager.LoadResourceRequest ( _res_name, EffectManager.GROUP_ID.NONE, null );
		m_coroutiner.Start( Common.Enumerator.WaitExecute( () => {
			return EffectManager.IsLoadedResource( _res_name );
		}, () => {
			GameObject load_obj;
			load_obj = EffectManager.CreateGameObject ( _res_name, Vector3.zero, default(Quaternion), Vector3.zero );

			// The resource is released right after the single instance is created.
			EffectManager.RemoveResource ( _res_name );
			load_obj.transform.parent = _label.transform.parent;
			Vector3 num_pos = _label.transform.localPosition;
			// Converts the label position to its left-pivot point, with y negated before the call,
			// and keeps the label's z.
			num_pos = Common.UI.CalcPivotPos( UIWidget.Pivot.Left, new Vector2(num_pos.x, -num_pos.y), _label.transform.localScale );
			num_pos.z = _label.transform.localPosition.z;
			var num_size = MenuUtil.CalcLabelSize(_label);
			num_size.z = 1.0f;
			load_obj.transform.localPosition = num_pos;
			load_obj.gameObject.transform.localRotation = Quaternion.Euler( new Vector3( 0, 180, 0 ) );
			// The effect's scale is the label's computed size with z set to 1, so it spans the
			// text.
			load_obj.transform.localScale = num_size;
			Common.Utility.ChangeLayerInChildren ( load_obj, _label.gameObject.layer );
			// パーティクルのみ16レイヤー か14 -> 16
			var particle = load_obj.GetComponentInChildren<ParticleSystem>();
			// The particle object also gets the new layer, read back from the root after
			// ChangeLayerInChildren.
			if( particle != null )
			{
				particle.gameObject.layer = load_obj.layer;
			}
		} ) );
	}
	private IEnumerator ShowAppearPopup( UILabel _label, string _text = "" )
	{
		if( _label == null )
		{
			yield break;
		}

		// The popup prefab is loaded fresh for each call and released right after it is instanced.
		MenuResourceManager.LoadResource(RES_APPEAR_POPUP, 0);
		while (!MenuResourceManager.IsLoadedResource(RES_APPEAR_POPUP))
		{
			yield return null;
		}
		ClearPopup appear_popup = MenuResourceManager.CreateGameObject<ClearPopup>(RES_APPEAR_POPUP);
		MenuResourceManager.RemoveResource(RES_APPEAR_POPUP);

		if (appear_popup == null) yield break;
		appear_popup.transform.parent = this.transform.root;
		ClearPopup pop = appear_popup.GetComponent<ClearPopup>();
		if (pop == null) yield break;
		// Waits one frame after reparenting to the root before activating the popup.
		yield return null;
		appear_popup.gameObject.SetActive(true);

		//テキストを設定
		if( string.IsNullOrEmpty( _text ) == false )
		{
			//MenuTextSetup componentを削除してテキストを書き換える
			MenuTextSetup text_setup = appear_popup.Label.GetComponent<MenuTextSetup>();
			// Only when custom text is given is MenuTextSetup removed and Text overwritten;
			// otherwise the popup keeps its own text.
			if( text_setup != null )
			{
				Destroy( text_setup );
			}
			appear_popup.Text = _text;
		}
		
		// HACK:InGame用レイヤーから、UIレイヤーに変更.
		// layerの値を取得出来ないので、キャッシュしたカメラのdepthから判定で処理.
		UICamera menu_camera = NGUIUtilPos.GetUICamera(this.gameObject);
		// When a menu UI camera is found, the popup's camera is drawn one depth above it.
		if (menu_camera != null)
		{
			UICamera appear_camera = appear_popup.GetComponentInChildren<UICamera>();
			appear_camera.camera.depth = menu_camera.camera.depth + 1.0f;
		}
		// 文字のみ拡大.
		TweenScale wex_scl_text = appear_popup.GetComponentInChildren<TweenScale>();
		// Only the text's scale tween target is raised to 1.1.
		wex_scl_text.to = new Vector3( 1.1f, 1.1f, 1.1f );

		// 左端のアンカーまでからの座標を計算しておく.
		GameObject parent_working = _label.gameObject;
		Vector2 position = Vector2.zero;
		// Sums the local x and y of the label and each parent, stopping at the first object with a
		// UIAnchor. This gives a position relative to that anchor, so such an anchor must exist
		// above the label.
		while((parent_working != null) && (parent_working.GetComponent<UIAnchor>() == null))
		{
			position += new Vector2(parent_working.transform.localPosition.x, parent_working.transform.localPosition.y);
			parent_working = parent_working.transform.parent.gameObject;
		}

		float pos_x = position.x;
		var num_size = MenuUtil.CalcLabelSize(_label);
        // Centres the popup horizontally on the label's text and places it 15 units below it.
        position.x = pos_x + num_size.x * 0.5f;
        position.y -= 15;
		pop.SetPopupPosition( new Vector3(position.x, position.y, pop.transform.localPosition.z) );
		// 再生.
		pop.Play(ClearPopup.Type.APPEAR, null);
		//装備品取得時サウンドを鳴らす.
		SoundManager.Play(SND_TYP.SE, 20214);

		// 再生終了まで待つ.
		while(pop.IsPlaying)
		{
			// Waits for playback to end before destroying the popup.
			yield return null;
		}

		Destroy(pop.gameObject);
	}
}
