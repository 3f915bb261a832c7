/*
 * Fills one friend-list panel through Setup: name, level, clamped job icon and name, greeting,
 * downloaded character image, optional present icon, party sign and unread chat count, and it ties
 * its click receivers to the panel index. A ViewObj bit mask controls which parts show: bit i maps
 * to m_objects[i] and ViewType value i, and ObjViewStatus reads and writes that mask. Texture
 * contexts for the character and item icons are unloaded before being replaced, and again in
 * OnDestroy.
 */
using UnityEngine;

public class MenuFriend_FriendPanel : MonoBehaviour
{
	/// <summary>
	/// Bit i enables m_objects[i]; the Set and Type values are preset combinations, and All =
	/// 0xFFFF sets the low 16 bits.
	/// </summary>
	[System.Flags]
	public enum ViewObj
	{
		None        = 0,
		Flag_Status = (1 << 0),
		Flag_Present= (1 << 1),
		Flag_Agree  = (1 << 2),
		Flag_Refuse = (1 << 3),
		Flag_Apply  = (1 << 4),
		Flag_Cancel = (1 << 5),
		Flag_Dissolve=(1 << 6),
		Flag_Block  = (1 << 7),
		Flag_Unlock = (1 << 8),
		Flag_Item   = (1 << 9),
		Flag_Friend = (1 << 10),
		Flag_Chat   = (1 << 11),

		SetFriend   = (Flag_Status|Flag_Present|Flag_Item|Flag_Friend|Flag_Chat),
		SetAgree    = (Flag_Status|Flag_Agree|Flag_Refuse),
		SetApply    = (Flag_Status|Flag_Apply),
		SetSearch	= (Flag_Status|Flag_Apply),
		SetCancel   = (Flag_Status|Flag_Cancel),
		SetDissolve = (Flag_Status|Flag_Dissolve|Flag_Friend),
		SetBlock    = (Flag_Status|Flag_Block|Flag_Friend),
		SetUnlock   = (Flag_Status|Flag_Unlock),

		Type_A      = SetFriend,
		Type_B      = (Flag_Status|Flag_Agree|Flag_Refuse|Flag_Apply|Flag_Friend),
		Type_C      = (Flag_Status|Flag_Cancel|Flag_Dissolve|Flag_Friend),
		Type_D      = (Flag_Status|Flag_Block|Flag_Unlock|Flag_Friend),


		All         = 0xFFFF,
	}

	/// <summary>
	/// Index into m_objects, in the same order as the ViewObj bits.
	/// </summary>
	public enum ViewType
	{
		Status,
		Present,
		Agree,
		Refuse,
		Apply,
		Cancel,
		Dissolve,
		Block,
		Unlock,
		Item,
		Friend,
		Chat,
	}

	[SerializeField]
	private UILabelGradation    m_chara_name;
	[SerializeField]
	private GameObject          m_chara_icon;
	[SerializeField]
	private UILabelGradation    m_chara_party_sign;
	[SerializeField]
	private UILabelGradation    m_chara_level;
	[SerializeField]
	private UISprite            m_chara_job_icon;
	[SerializeField]
	private UILabelGradation    m_chara_job_name;
	/// <summary>
	/// Chat collider whose receiver is wired separately in Setup.
	/// </summary>
	[SerializeField]
	private BoxCollider 		m_chat_col = null;
	[SerializeField]
	private GameObject      	m_chat_pop;
	[SerializeField]
	private UILabelGradation	m_chat_num;
	/// <summary>
	/// Parts toggled by ObjViewStatus, indexed by ViewType; null entries are skipped.
	/// </summary>
	[SerializeField]
	private GameObject[]        m_objects;
	[SerializeField]
	private UISprite            m_item_icon;
	[SerializeField]
	private UISprite			m_item_icon_bg;
	[SerializeField]
	private UISprite			m_item_icon_ok;
	[SerializeField]
	private	GameObject			m_buttons_parent;
	[SerializeField]
	private UILabelGradation	m_talk_message;

	/// <summary>
	/// Owned by this panel: a context being replaced is unloaded first, and any left over is
	/// unloaded in OnDestroy.
	/// </summary>
	private TexUICtx    m_CharaTexUiCtx;
	private TexUICtx    m_ItemTexUiCtx;

	public TexUICtx CharaTexUiCtx
	{
		get
		{
			return	m_CharaTexUiCtx;
		}
		set
		{
			m_CharaTexUiCtx = value;
		}
	}

	public TexUICtx ItemTexUiCtx
	{
		get
		{
			return	m_ItemTexUiCtx;
		}
		set
		{
			m_ItemTexUiCtx = value;
		}
	}


	private	int		m_panel_idx		= 0;
	public int PanelIdx{ get{ return m_panel_idx; } }

	private int		m_party_idx		= 0;
	public int PartyIdx
	{
		get { return m_party_idx; }
		set
		{
			m_party_idx = value;
			// Zero or a negative value hides the sign; otherwise the "friend_party" system text is
			// shown followed by the number.
			if( m_party_idx <= 0 )
			{
				m_chara_party_sign.gameObject.SetActive( false );
			}
			else
			{
				m_chara_party_sign.gameObject.SetActive( true );
				m_chara_party_sign.text = GameDataManager.SearchSystemTextString( "friend_party" ) + m_party_idx.ToString();
			}
		}
	}

	public	bool	IsFriend
	{
		// Reads the live active state of m_objects[10], so it follows the last ObjViewStatus
		// value.
		get { return ( (ObjViewStatus&ViewObj.Flag_Friend) != 0 ); }
	}

	public	bool	IsItem
	{
		// True only when an item icon is assigned; all present handling below depends on it.
		get { return ( m_item_icon != null ); }
	}

	public MenuCommonButton		ApplyButton
	{
		// Apply button under slot 4, or null when that slot is empty.
		get { return ( m_objects[(int)ViewType.Apply] == null ) ? null : m_objects[(int)ViewType.Apply].GetComponentInChildren<MenuCommonButton>(); }
	}


	public ViewObj  ObjViewStatus
	{
		get
		{
			ViewObj ret = ViewObj.None;
			int     num = m_objects.Length;
			for( int i = 0; i < num; ++i )
			{
				if( m_objects[i] != null && m_objects[i].activeSelf )
				{
					// Example: active slots 0 and 11 give Flag_Status | Flag_Chat = 0x801.
					ret = ret | (ViewObj)(1 << i);
				}
			}
			return( ret );
		}
		set
		{
			int     num = m_objects.Length;
			for( int i = 0; i < num; ++i )
			{
				if( m_objects[i] != null )
				{
					// Only bits below the array length have an effect.
					m_objects[i].SetActive( (((int)value&(1<<i)) != 0) ? true : false );
				}
			}
		}
	}

	private readonly string[] JOB_ICON =
	{
		"job01_warrior",
		"job02_magician",
		"job03_thief",
		"job04_minstrel",
	};

	private readonly string[] JOB_NAME_TEXT_ID =
	{
		"job_01",
		"job_02",
		"job_03",
		"job_04",
	};

	public int    ChatNewMessageNum
	{
		get
		{
			int num = 0;
			if( m_chat_num != null )
			{
				// Returns 0 when the label is missing or its text does not parse, including after
				// the setter cleared it.
				int.TryParse( m_chat_num.text, out num );
			}
			return num;
		}
		set
		{
			if( m_chat_pop != null )
			{
				// A positive count shows the badge and number; zero or less hides the badge and
				// clears the text.
				m_chat_pop.SetActive( (value>0) ? true : false );
			}
			if( m_chat_num != null )
			{
				m_chat_num.text = ( value <= 0 ) ? null : value.ToString();
			}
		}
	}

	public int    JobLv{ set { m_chara_level.text = value.ToString(); } }
	public int    CurJob
	{
		set
		{
			// value indexes the four-entry arrays directly, so it must be 0 to 3, unlike the
			// clamped job in Setup.
			m_chara_job_icon.spriteName = JOB_ICON[value];
			if( m_chara_job_name != null )
			{
				m_chara_job_name.text = GameDataCommon.SystemText.SearchTextString(JOB_NAME_TEXT_ID[value]);
			}
		}
	}

	public string PcTalkMessage
	{
		set
		{
			if( m_talk_message != null )
			{
				m_talk_message.text = value;
			}
		}
	}

	private	void	Awake()
	{
	}

	private void	OnDestroy()
	{
		if( CharaTexUiCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( CharaTexUiCtx );
			CharaTexUiCtx = null;
		}
		if( ItemTexUiCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( ItemTexUiCtx );
			ItemTexUiCtx = null;
		}
	}

	public  void    Setup( int _panel_idx, ref MenuFriend.FriendInfoSet _friend_data, MenuManagerBase _chat_root, string _player_id )
	{
		m_panel_idx = _panel_idx;

		if( IsItem )
			m_item_icon.gameObject.SetActive( true );

		// Every slot is activated before collecting receivers because GetComponentsInChildren
		// without includeInactive skips inactive objects; all slots are hidden again afterwards.
		this.ObjViewStatus = ViewObj.All;

		// ボタンのコールバックにパネルのIDを設定する
		MenuEventReceiver[] buttons = m_buttons_parent.GetComponentsInChildren<MenuEventReceiver>();
		foreach( var btn in buttons ){
			if( btn ){
				// Each button gets the panel index as user parameter 1 for clicks.
				btn.SetUserParam( MenuEventManager.EventType.CLICK, 1, _panel_idx );
			}
		}

		// チャットは影響受けないボタンだけどアタッチが他と違うので別枠で.
		if( m_chat_col != null )
		{
			MenuEventReceiver receiver = m_chat_col.GetComponent<MenuEventReceiver>();
			if( receiver ){
				// The chat receiver gets the chat root as system parameter 1 and the panel index
				// as user parameter 0, unlike the other buttons.
				receiver.SetSystemParam( MenuEventManager.EventType.CLICK, 1, _chat_root );
				receiver.SetUserParam( MenuEventManager.EventType.CLICK, 0, _panel_idx );
			}
		}

		this.ObjViewStatus = ViewObj.None;
		m_chara_name.text = _friend_data.m_info.name;
		m_chara_level.text = _friend_data.m_info.level.ToString();
		// The job is 1-based; example: job 3 gives index 2, job 0 gives 0 and job 9 gives 3.
		int job = Mathf.Clamp( (int)_friend_data.m_info.job - 1, 0, JOB_ICON.Length-1 );
		m_chara_job_icon.spriteName = JOB_ICON[job];
		if( m_chara_job_name != null )
		{
			m_chara_job_name.text = GameDataCommon.SystemText.SearchTextString(JOB_NAME_TEXT_ID[job]);
		}

		// プレイヤー一言.
		if( m_talk_message != null )
		{
			m_talk_message.text = _friend_data.m_info.bar_message;
		}

		// プレイヤーのアイコン画像.
		if( CharaTexUiCtx != null )
		{
			// Any earlier character texture is unloaded before a new download is requested.
			TextureUIHelper.UnloadRequestTexture( CharaTexUiCtx );
			CharaTexUiCtx = null;
		}
		CharaTexUiCtx = TextureUIHelper.DownloadCharaImageRequest( _player_id );

		// アイテム表示.
		if( IsItem )
		{
			// Consumption items use item_cd and equipment uses equip_id; any other kind leaves 0,
			// which hides all three present sprites.
			uint		item = 0;

			// どちらかが0じゃなければ、送られたアイテム.
			if( _friend_data.m_present.item_type == Net.ApiCommonData.
				ItemKind.Consumption )
			{
				item = (uint)_friend_data.m_present.consume.item_cd;
			}else
			if( _friend_data.m_present.item_type == Net.ApiCommonData.
				ItemKind.Equipment )
			{
				item = (uint)_friend_data.m_present.equipment.equip_id;
			}

			if( item != 0 )
			{
				m_item_icon.gameObject.SetActive( true );
				m_item_icon_ok.gameObject.SetActive( true );

				GDSItemConfig.BaseInfo		temp = GameDataManager.ItemConfig.SearchAll( item );

				if( temp != null )
				{
					if( ItemTexUiCtx != null )
					{
						// 以前のがあったら消去しておく
						TextureUIHelper.UnloadRequestTexture( ItemTexUiCtx );
						ItemTexUiCtx = null;
					}

					// アイコン画像読み込み.
					string iconPath = "Menu/Icon/itm" + temp.GetIconID().ToString( "d9" ) + ".png";
					ItemTexUiCtx = TextureUIHelper.LoadRequestTexture( iconPath );
					if( ItemTexUiCtx != null )
					{
						// NGUIオブジェクトを生成する.
						TextureUIHelper.CreateRequestNGUIObject( ItemTexUiCtx, m_item_icon.gameObject,
							ShaderBank.Find( "Unlit/Transparent Colored", false ), false );
					}
				}

				// アイテムレアリティによる背景画像設定.
				MenuUtil.SetupItemPlate( m_item_icon_bg, temp );
			}else
			{
				m_item_icon.gameObject.SetActive( false );
				m_item_icon_bg.gameObject.SetActive( false );
				m_item_icon_ok.gameObject.SetActive( false );
			}
		}

		PartyIdx = MenuFriend.GetPartyIdx( _friend_data.m_info.player_id );

		// NGUIを生成する.
		if( CharaTexUiCtx != null )
		{
			// The character NGUI object is created from the context requested earlier, after item
			// setup.
			TextureUIHelper.CreateRequestNGUIObject( CharaTexUiCtx, m_chara_icon,
				ShaderBank.Find( "Unlit/Transparent Colored", false ), false );
		}

		// チャットメッセージ数をセットする.
		ChatNewMessageNum = _friend_data.m_talk_num;
	}

	public	Vector3		ReceivePresent( GameObject _panel )
	{
		Vector3		offset = Vector3.zero;

		if( IsItem )
		{
			m_item_icon.gameObject.SetActive( false );
			m_item_icon_bg.gameObject.SetActive( false );
			m_item_icon_ok.gameObject.SetActive( false );

			// Adds up local positions from the item icon through its parents until it reaches
			// _panel, giving the icon's offset inside _panel. _panel must be an ancestor, since
			// the loop stops only there. Example: an icon at (10,0) under a frame at (100,50)
			// gives (110,50).
			for( Transform temp = m_item_icon.transform;
				temp.gameObject.Equals( _panel ) == false; temp = temp.parent )
			{
				offset += temp.localPosition;
			}
		}

		return( offset );
	}

	public	void	ReloadItemIcon( uint _item_id )
	{
		// Does nothing for panels without an item icon or for an item id the config does not know.
		if( IsItem == false )
		{
			return;
		}

		GDSItemConfig.BaseInfo			temp = GameDataManager.ItemConfig.SearchAll( _item_id );
		if( temp != null )
		{
			if( ItemTexUiCtx != null )
			{
				// 以前のがあったら消去しておく
				TextureUIHelper.UnloadRequestTexture( ItemTexUiCtx );
				ItemTexUiCtx = null;
			}

			// アイコン画像読み込み.
			string iconPath = "Menu/Icon/itm" + temp.GetIconID().ToString( "d9" ) + ".png";
			ItemTexUiCtx = TextureUIHelper.LoadRequestTexture( iconPath );
			if( ItemTexUiCtx != null )
			{
				// NGUIオブジェクトを生成する.
				TextureUIHelper.CreateRequestNGUIObject( ItemTexUiCtx, m_item_icon.gameObject,
					ShaderBank.Find( "Unlit/Transparent Colored", false ), false );
			}
		}
	}
}
