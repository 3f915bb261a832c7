/*
 * Runs the in-game letter box: it gathers letters from two sources, shows them in a scrolling
 * list, opens one to read, grants its attached presents and deletes config-defined letters. Begin
 * loads the icon prefab and letter text, refreshes letter status over the network, and then
 * RebuildItemInfo merges config letters (GDS) with server letters into m_ItemInfo and sorts them.
 * Tapping an icon sets m_CurrentItemInfo and m_CurrentItemIndex, and BeginRead switches to READ
 * mode. The receive, back and delete buttons drive coroutines that read and change that same
 * current item. Each screen change pairs a Run* method, which disables UI control and starts
 * button fades, with a Play* coroutine that waits for the fades and enables control again, so the
 * Run* call must come first.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;



/// <summary>
/// Sub-menu component. Start begins loading and OnDestroy releases what was loaded, restores the
/// notice check and publishes the unread flag.
/// </summary>
public class Letter : MainMenuBase
{
	public const string LETTER_ICON_PREFAB = "LetterIcon";

	/// <summary>
	/// Screen position of the item icon shown while a present is granted; it is passed to
	/// MenuUtil.PlayGetItem.
	/// </summary>
	public UnityEngine.Vector3 LETTER_PRESENT_ITEM_ICON_POS = new UnityEngine.Vector3(320.0f, -568.0f, 0.0f);
	static readonly UnityEngine.Vector3 LETTER_PRESENT_ICON_SIZE = new UnityEngine.Vector3(150.0f, 150.0f, 1.0f);
	static readonly UnityEngine.Vector3 LETTER_PRESENT_TOUCH_WAIT_POSITION = new UnityEngine.Vector3(320.0f, -941.0f, 0.0f);
	static readonly UnityEngine.Vector3 LETTER_PRESENT_TOUCH_WAIT_SIZE = new UnityEngine.Vector3(592.0f, 168.0f, 0.0f);
	/// <summary>
	/// Fixed scale given to the touch-wait window sprite by ResetTouchWaitWindow; the window's own
	/// scale is saved in m_touchWaitSize and put back by ReverseTouchWaitWindow.
	/// </summary>
	static readonly UnityEngine.Vector3 LETTER_TOUCH_WAIT_SIZE = new UnityEngine.Vector3(592.0f, 168.0f, 0.0f);
	public static readonly UnityEngine.Color MEMO_FONT_COLOR = new UnityEngine.Color32(31, 31, 31, 255);
	public static readonly UnityEngine.Vector3 MEMO_FONT_POSITION = new UnityEngine.Vector3(0.0f, -7.0f, -2.0f);

	/// <summary>
	/// The default of 100 is replaced in Start by letter_box_max from the outside parameters; it is
	/// only shown as the "/max" part of the stock label.
	/// </summary>
	public int LETTER_STOCK_MAX = 100;	
	public const float MEMO_FONT_SIZE = 28.0f;
	/// <summary>
	/// Upper clamp for the day count in the relative-time text, so 1200 days displays as 999.
	/// </summary>
	public const int LETTER_DAYS_MAX = 999;

	public const float BUTTON_FADE_DURATION = 0.1f;

	[SerializeField]
	MenuYesNoWindow m_YesNoWindow;
	/// <summary>
	/// Created lazily from the "YesNoWindow" resource loaded in Start, and parented under this
	/// object so it lives in the menu's hierarchy. Returns null if the object can't be created, but
	/// callers here use the result without checking.
	/// </summary>
	public MenuYesNoWindow YesNoWindow
	{
		get
		{
			if (m_YesNoWindow != null)
				return m_YesNoWindow;

			var obj = MenuResourceManager.CreateGameObject("YesNoWindow");
			if (obj == null)
				return null;

			m_YesNoWindow = obj.GetComponent<MenuYesNoWindow>();
			m_YesNoWindow.transform.parent = transform;

			return m_YesNoWindow;
		}
	}

	[SerializeField]
	MenuTouchWaitWindow m_TouchWaitWindow;
	/// <summary>
	/// Same lazy creation as YesNoWindow, from the "TouchWaitWindow" resource. EventOnClickIcon
	/// reads the backing field instead, so it never forces creation just to check IsShow.
	/// </summary>
	public MenuTouchWaitWindow TouchWaitWindow
	{
		get
		{
			if (m_TouchWaitWindow != null)
				return m_TouchWaitWindow;

			var obj = MenuResourceManager.CreateGameObject("TouchWaitWindow");
			if (obj == null)
				return null;

			m_TouchWaitWindow = obj.GetComponent<MenuTouchWaitWindow>();
			m_TouchWaitWindow.transform.parent = transform;

			return m_TouchWaitWindow;
		}
	}

	[SerializeField]
	public GameObject	m_View;

	/// <summary>
	/// Set by Begin before the icon prefab load starts; OnDestroy frees the prefab and the
	/// LetterText game data only while this is true.
	/// </summary>
	bool	m_LoadResource = false;

	[SerializeField]
	MenuCommonConveyor	m_Conveyor;
	[SerializeField]
	MenuCommonConveyor	m_MemoConveyor;

	[SerializeField]
	UIFont	m_SkipFont;

	[SerializeField]
	UILabel	m_ListError;

	[SerializeField]
	GameObject	m_ListNode;
	[SerializeField]
	GameObject	m_ReadNode;

	[SerializeField]
	MenuCommonButton	m_ListBackButton;

	[SerializeField]
	MenuCommonButton	m_ReceivePresentButton;
	[SerializeField]
	MenuCommonButton	m_PresentOnReadBackButton;
	[SerializeField]
	MenuCommonButton	m_PresentOffReadBackButton;
	[SerializeField]
	GameObject	m_MainNode;

	[SerializeField]
	LetterIcon	m_SenderLetterIcon;

	[SerializeField]
	UIPanel	m_FadePanel;

	[SerializeField]
	UIPanel	m_EventPanel;

	[SerializeField]
	UILabel	m_StockNumLabel;
	[SerializeField]
	UILabel	m_StockNumMaxLabel;

	[SerializeField]
	GameObject	m_ReadTopNode;

	[SerializeField]
	MenuCommonButton  m_DeleteButton;

	public enum MODE
	{
		LIST,
		READ,
		NONE
	}
	/// <summary>
	/// Index of the opened letter in ItemInfo. UpdateItemList tests its bounds, but the sender icon
	/// itself is drawn from m_CurrentItemInfo.
	/// </summary>
	public int m_CurrentItemIndex = 0;


	/// <summary>
	/// SERVER is 0 and GDS is 1; CompareMessageIndex subtracts these values to put GDS letters
	/// first.
	/// </summary>
	public enum LETTER_PUBLISH
	{
		SERVER,
		GDS
	}

	public MODE		m_Mode = MODE.LIST;

	/// <summary>
	/// Present attached to a letter. Each value is kept in a Crypt wrapper, and the plain
	/// properties read and write that wrapper's Value. receive is set once the item has been
	/// granted or the letter has expired, and marks the entry for removal.
	/// </summary>
	public class PRESENT_INFO
	{
		private Crypt.cuint c_item_id     = new Crypt.cuint(0);
		private Crypt.cuint c_item_num    = new Crypt.cuint(0);
		private Crypt.cbool c_receive     = new Crypt.cbool(false);
		private Crypt.cint  c_platform    = new Crypt.cint(0);

		public uint item_id
		{
			get
			{
				return c_item_id.Value;
			}
			set
			{
				c_item_id.Value = value;
			}
		}

		public uint item_num
		{
			get
			{
				return c_item_num.Value;
			}
			set
			{
				c_item_num.Value = value;
			}
		}

		public bool receive
		{
			get
			{
				return c_receive.Value;
			}
			set
			{
				c_receive.Value = value;
			}
		}

		public int platform
		{
			get
			{
				return c_platform.Value;
			}
			set
			{
				c_platform.Value = value;
			}
		}
	}

	/// <summary>
	/// One row of the letter list, built by RebuildItemInfo from either the letter config (GDS) or
	/// the server message list (SERVER). message_index is the letter's position in its source list
	/// and is used for sorting. date_time is only shown when date_time_enable is true.
	/// </summary>
	public class MENU_ITEM_INFO
	{
		public int						message_id;
		public int						message_kind;
		public int						message_state;
		public GDSLetterConfig.SENDER_TYPE	sender_type;

		public int						message_index;
		public LETTER_PUBLISH			publish;

		private Crypt.cbool				c_read = new Crypt.cbool(false);

		public string					title_str = string.Empty;
		public string					body_str = string.Empty;
		public string					name_str = string.Empty;

		public System.DateTime date_time = new System.DateTime();
		public bool	date_time_enable = true;

		public List<PRESENT_INFO>		present_list = new List<PRESENT_INFO>();

		public bool read
		{
			get
			{
				return c_read.Value;
			}
			set
			{
				c_read.Value = value;
			}
		}

		/// <summary>
		/// Read state used for the unread dot and the HasNotRead flag. A GDS letter asks LetterUtil
		/// about its config entry and counts as unread if the entry is missing. A server letter
		/// with message_kind 2 counts as read once its present list is empty. The exception is
		/// message_state 2 with an expired status record, where the stored read flag is used. Every
		/// other server letter returns the stored read flag.
		/// </summary>
		public bool GetRead(System.DateTime _now_time)
		{
			if(publish == LETTER_PUBLISH.GDS)
			{
				GDSLetterConfig.Item data_item_info = GameDataManager.LetterConfig.SearchMessage(message_id);
				if(data_item_info != null)
				{
					return LetterUtil.GetGDSLetterItemRead(data_item_info);
				}
				return false;
			}
			else
			{
				if(message_kind == 2)
				{
					if(message_state == 2)
					{
						GDDLetterStatus.Data gdd_letter_data = PlayDataManager.LetterStatus.SearchData(message_id);
						if(gdd_letter_data != null && gdd_letter_data.IsExpire(_now_time))
						{
							return read;
						}
					}

					return !IsPresent();
				}
			}

			return read;
		}

		public bool IsPresent()
		{
			return present_list.Count > 0 ? true : false;
		}
	}

	/// <summary>
	/// Rebuilt from scratch by each RebuildItemInfo and sorted there; DeleteCheck removes entries
	/// from it.
	/// </summary>
	public List<MENU_ITEM_INFO>	m_ItemInfo = new List<MENU_ITEM_INFO>();
	/// <summary>
	/// Reference to the opened entry inside m_ItemInfo, not a copy, so changes to its read flag and
	/// present list show in the list as well.
	/// </summary>
	public MENU_ITEM_INFO m_CurrentItemInfo = new MENU_ITEM_INFO();

	public string	m_CurrentMemoText = string.Empty;

	/// <summary>
	/// True only after RebuildItemInfo reaches its end; Begin exits the menu while it is false.
	/// </summary>
	bool	m_Build = false;
	
	
	/// <summary>
	/// Server local time used for expiry checks; it is filled in by RebuildItemInfo and refreshed
	/// after presents are received.
	/// </summary>
	public System.DateTime	m_ServerTime = System.DateTime.MinValue;

	bool	m_disalbe_notice_check = false;
	/// <summary>
	/// Sprite scale saved by ResetTouchWaitWindow. A second Reset without a Reverse in between
	/// would overwrite the saved value with the fixed letter size.
	/// </summary>
	Vector3 m_touchWaitSize = Vector3.zero;

	/// <summary>
	/// Returns a new array copied from m_ItemInfo on every access, so loops that index it
	/// repeatedly copy the list each time.
	/// </summary>
	public MENU_ITEM_INFO[]	ItemInfo
	{
		get { return m_ItemInfo.ToArray();}
	}

	/// <summary>
	/// Handler swapped onto the receive button while a talk event is running. It plays the error
	/// sound and shows the talk-lock message instead of receiving.
	/// </summary>
	void OnErrorReceivePresentButtonClick(GameObject _obj)
	{
		SoundUtil.PlaySE("se_sys_error", 1.0f, 0.0f, 0.0f);

		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			GameManager.ShowTalkLockMessage();
			return;
		}
	}


	/// <summary>
	/// The order matters: the window resources are queued before anything can open them, and the
	/// notice check is turned off, with a flag so OnDestroy knows to turn it back on. The view
	/// stays hidden until Begin has built the list.
	/// </summary>
	public override void Start()
	{
		LETTER_STOCK_MAX = GameDataManager.OutSideParam.Param.letter_box_max;

		MenuResourceManager.LoadResource("YesNoWindow", 0);
		MenuResourceManager.LoadResource("TouchWaitWindow", 0);

		m_disalbe_notice_check = true;
		NoticeCheck.DisableCheck();

		m_View.SetActive(false);

		StartCoroutine(Begin());
	}

	/// <summary>
	/// Clears HasNotRead, then sets it again at the first letter that GetRead reports as unread; an
	/// empty list leaves it false.
	/// </summary>
	void UpdateHasNotRead()
	{
		PlayDataManager.LetterStatus.HasNotRead = false;

		for(int i = 0;i < ItemInfo.Length;i++)
		{
			if(!ItemInfo[i].GetRead(m_ServerTime))
			{
				PlayDataManager.LetterStatus.HasNotRead = true;
				break;
			}
		}
	}

	void OnDestroy()
	{
		// Runs first so the unread flag reflects reads and receipts from this visit before the
		// menu goes away.
		UpdateHasNotRead();

		if(m_disalbe_notice_check)
		{
			NoticeCheck.EnableCheck();
			m_disalbe_notice_check = false;
		}

		if (m_LoadResource)
		{
			MenuResourceManager.RemoveResource(LETTER_ICON_PREFAB);

			GameDataManager.ClearGameData(GameDataManager.DataType.LetterText);

			m_LoadResource = false;
		}

		MenuResourceManager.RemoveResource("YesNoWindow");
		MenuResourceManager.RemoveResource("TouchWaitWindow");
	}

	public override void Update()
	{
		base.Update();

		// Refreshed every frame so the relative send times and read/present marks stay current
		// while the list scrolls.
		UpdateItemList();
	}

	/// <summary>
	/// Must be paired with ReverseTouchWaitWindow after the window closes. It resets the window,
	/// saves the sprite's current scale and applies the letter-specific size.
	/// </summary>
	void ResetTouchWaitWindow()
	{
		TouchWaitWindow.ResetParam();
		TouchWaitWindow.IsAutoResize = true;
		m_touchWaitSize = new Vector3(TouchWaitWindow.WinSpr.transform.localScale.x, TouchWaitWindow.WinSpr.transform.localScale.y, TouchWaitWindow.WinSpr.transform.localScale.z);
		TouchWaitWindow.WinSpr.transform.localScale = LETTER_TOUCH_WAIT_SIZE;
	}
	void ReverseTouchWaitWindow()
	{
		TouchWaitWindow.WinSpr.transform.localScale = new Vector3(m_touchWaitSize.x, m_touchWaitSize.y, m_touchWaitSize.z);
	}

	void OnBackButtonClick()
	{
		StartCoroutine( End() );
	}

	void ExitLetter()
	{
		EndSubMenu(false, MenuFade.FadeDepth.Bottom);
	}

	/// <summary>
	/// Blocks input, waits for the bottom-depth fade-out to finish, then closes the sub-menu so the
	/// exit is never visible mid-fade.
	/// </summary>
	public IEnumerator End()
	{
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeOut())
			yield return null;

		ExitLetter();
	}

	/// <summary>
	/// Picks the largest nonzero unit of the time elapsed since _date_time, measured against the
	/// device clock. For example, 2 days 3 hours gives "letter_days" with 2, 0 days 5 hours gives
	/// "letter_hours" with 5, and 30 seconds or a future time falls through to "letter_minutes"
	/// with 0.
	/// </summary>
	string GetDiffNowDateTimeString(System.DateTime _date_time)
	{
		System.TimeSpan diff = System.DateTime.Now - _date_time;
		string str = string.Empty;

		if(diff.Days > 0)
		{
			int view_time = diff.Days;
			if(view_time > LETTER_DAYS_MAX)
			{
				view_time = LETTER_DAYS_MAX;
			}
			str = string.Format(GameDataManager.SearchSystemTextString("letter_days"),view_time);
		}
		else if(diff.Hours > 0)
		{
			int view_time = diff.Hours;
			if(view_time > 24)
			{
				view_time = 24;
			}
			str = string.Format(GameDataManager.SearchSystemTextString("letter_hours"),view_time);
		}
		else if(diff.Minutes > 0)
		{
			int view_time = diff.Minutes;
			if(view_time > 60)
			{
				view_time = 60;
			}
			str = string.Format(GameDataManager.SearchSystemTextString("letter_minutes"),view_time);
		}
		else
		{
			str = string.Format(GameDataManager.SearchSystemTextString("letter_minutes"),0);
		}

		return str;
	}
	
	void UpdateItemList()
	{
		// The conveyor only keeps nodes for visible rows; ObjectIndex maps each node back to an
		// ItemInfo entry, and out-of-range indexes are skipped.
		MenuCommonConveyorNode[] node_list = m_Conveyor.GetComponentsInChildren<MenuCommonConveyorNode>();
		for (int i = 0; i < node_list.Length; ++i)
		{
			LetterIcon icon = node_list[i].GetComponentInChildren<LetterIcon>();
			if(icon != null && node_list[i].ObjectIndex >= 0 && node_list[i].ObjectIndex < ItemInfo.Length)
			{
				icon.SetTimeVisibility(ItemInfo[node_list[i].ObjectIndex].date_time_enable);
				icon.SetTimeText(ItemInfo[node_list[i].ObjectIndex].date_time_enable ? GetDiffNowDateTimeString(ItemInfo[node_list[i].ObjectIndex].date_time) : string.Empty);
				icon.SetRead(ItemInfo[node_list[i].ObjectIndex].GetRead(m_ServerTime),true);
				icon.SetPresent(ItemInfo[node_list[i].ObjectIndex].IsPresent());
			}
		}
		if(m_CurrentItemIndex >= 0 && m_CurrentItemIndex < ItemInfo.Length)
		{
			m_SenderLetterIcon.SetTimeVisibility(m_CurrentItemInfo.date_time_enable);
			m_SenderLetterIcon.SetTimeText(m_CurrentItemInfo.date_time_enable ? GetDiffNowDateTimeString(m_CurrentItemInfo.date_time) : string.Empty);
			m_SenderLetterIcon.SetRead(m_CurrentItemInfo.GetRead(m_ServerTime),false);
			m_SenderLetterIcon.SetPresent(m_CurrentItemInfo.IsPresent());
		}
	}

	/// <summary>
	/// Rebinds the icon callbacks, resets the conveyor, sets one row per letter and forces the
	/// nodes to build. The empty-list error label is shown only when there are no letters.
	/// </summary>
	void SetupConveyor()
	{
		m_Conveyor.CallbackFuncAddObject	= AddIcon;
		m_Conveyor.CallbackFuncRemoveObject = RemoveIcon;
		m_Conveyor.Reset(false, false);

		m_Conveyor.ObjectNum = ItemInfo.Length;
		m_Conveyor.ForceUpdate();

		m_ListError.gameObject.SetActive( ItemInfo.Length == 0 ? true : false );

		
		// The stock count leaves out GDS letters: with 3 GDS and 5 server letters the label reads
		// 5 over LETTER_STOCK_MAX.
		int now_num = 0;
		for(int i = 0;i < ItemInfo.Length;i++)
		{
			if(ItemInfo[i].publish == LETTER_PUBLISH.GDS)
			{
				continue;
			}
			now_num++;
		}
		m_StockNumLabel.text = now_num.ToString();
		m_StockNumMaxLabel.text = "/" + LETTER_STOCK_MAX.ToString();
	}

	/// <summary>
	/// Runs the rebuild to completion; Begin checks m_Build afterwards to decide whether to
	/// continue.
	/// </summary>
	IEnumerator PlayRebuildItem()
	{
		yield return StartCoroutine(RebuildItemInfo());

		if (!m_Build)
			yield break;
	}


	/// <summary>
	/// Fills the icon with title, sender name, relative time, present mark, read state and sender
	/// type. UpdateItemList later overwrites the time and marks each frame.
	/// </summary>
	void SetupLetterIcon(LetterIcon _letterIcon, MENU_ITEM_INFO _info)
	{
		LetterIcon.LetterIconParam param = new LetterIcon.LetterIconParam();
		param.m_title_str = _info.title_str;
		param.m_name_str  = _info.name_str;
		param.m_time_str  = GetDiffNowDateTimeString(_info.date_time);
		param.m_present   = _info.IsPresent();
		param.m_read      = _info.GetRead(m_ServerTime);
		param.m_sender_type = _info.sender_type;

		_letterIcon.SetupIcon(param);
	}

	/// <summary>
	/// Conveyor callback for a row coming into view. It creates an icon from the loaded prefab,
	/// binds the tap to EventOnClickIcon and parents the icon under the row's transform at zero
	/// offset and unit scale.
	/// </summary>
	void AddIcon(int idx, Transform _trns)
	{
		if (idx < 0 || idx >= ItemInfo.Length)
			return;

		GameObject obj = MenuResourceManager.CreateGameObject(LETTER_ICON_PREFAB);
		if (obj == null)
			return;

		LetterIcon icon = obj.GetComponent<LetterIcon>();
		if (icon == null)
			return;
		icon.gameObject.SetActive(true);
		icon.OnReadButtonClickCallback = EventOnClickIcon;
		SetupLetterIcon(icon, ItemInfo[idx]);

		icon.transform.parent = _trns;
		icon.transform.localPosition = Vector3.zero;
		icon.transform.localScale = Vector3.one;

		if(icon.ReadButton != null)
		{
			// The added MenuCommonConveyorContents gets RejectOnClick set on the read button.
			MenuCommonConveyorContents contents= icon.ReadButton.gameObject.AddComponent<MenuCommonConveyorContents>();
			if(contents != null)
			{
				contents.RejectOnClick = true;
			}
		}

		UpdateItemList();
	}

	/// <summary>
	/// Conveyor callback for a row leaving view; it destroys every LetterIcon child immediately so
	/// the row can be reused.
	/// </summary>
	void RemoveIcon(int idx, Transform _trns)
	{
		for (int i = 0; i < _trns.childCount; ++i)
		{
			LetterIcon icon = _trns.GetChild(i).GetComponent<LetterIcon>();
			if (icon != null)
				GameObject.DestroyImmediate(icon.gameObject);
		}
	}

	/// <summary>
	/// Tap handler for a list icon. It ignores taps with a bad index, while a present is being
	/// received (fade panel active), while a touch-wait or yes/no window is open, or when no
	/// conveyor node holds that index. Otherwise it makes the letter current and starts the
	/// list-to-read transition. It returns true on every path.
	/// </summary>
	bool EventOnClickIcon(int idx)
	{
		if (idx < 0 || idx >= ItemInfo.Length )
			return true;

		if(m_FadePanel.gameObject.activeSelf)
			return true;

		if (m_TouchWaitWindow != null && m_TouchWaitWindow.IsShow)
			return true;
		if (m_YesNoWindow != null && m_YesNoWindow.IsShow)
			return true;


		MenuCommonConveyorNode node = m_Conveyor.GetObjetIndexNode(idx);
		if (node == null)
			return true;

		m_CurrentItemInfo = ItemInfo[idx];
		m_CurrentItemIndex = idx;

		RunPushList();
		StartCoroutine(BeginRead());

		return true;
	}

	/// <summary>
	/// The memo conveyor holds a single row, so only index 0 gets a label, which shows the current
	/// memo text with the memo font, color, position and scale.
	/// </summary>
	void AddText(int idx, Transform _trns)
	{
		if (idx != 0)
			return;

		string text = GetMemoText();

		GameObject obj = MenuLayoutParts.CreateChild("Text", gameObject, gameObject.layer);
		UILabel label = MenuLayoutParts.CreateLabel(obj, m_SkipFont, UIWidget.Pivot.TopLeft, text, MEMO_FONT_SIZE,2);
		label.color = MEMO_FONT_COLOR;
		label.transform.parent = _trns;
		label.transform.localPosition = MEMO_FONT_POSITION;
		label.transform.localScale = new Vector3(MEMO_FONT_SIZE, MEMO_FONT_SIZE, 1.0f);
	}

	void RemoveText(int idx, Transform _trns)
	{
		for (int i = 0; i < _trns.childCount; ++i)
		{
			UILabel label = _trns.GetChild(i).GetComponent<UILabel>();
			if (label != null)
				GameObject.DestroyImmediate(label.gameObject);
		}
	}

	/// <summary>
	/// Counts occurrences by removing them and comparing lengths: "a\nb\n" has length 4, then 2
	/// after removal, so the result is 2.
	/// </summary>
	public static int CountChar(string s, char c)
	{
		return s.Length - s.Replace(c.ToString(), string.Empty).Length;
	}

	/// <summary>
	/// Sizes the single memo row to fit the text. Height is line count × MEMO_FONT_SIZE minus
	/// MEMO_FONT_POSITION.y, so 3 lines give 3 × 28 + 7 = 91. The row is then rebuilt through
	/// AddText.
	/// </summary>
	void OnRebuildText()
	{
		m_MemoConveyor.CallbackFuncAddObject	= AddText;
		m_MemoConveyor.CallbackFuncRemoveObject = RemoveText;

		m_MemoConveyor.ObjectSize = new Vector2(m_MemoConveyor.ObjectSize.x, 900.0f);
		string text = GetMemoText();
		int line = CountChar(text, '\n')+1;
		m_MemoConveyor.ObjectSize = new Vector2(m_MemoConveyor.ObjectSize.x, line * MEMO_FONT_SIZE - MEMO_FONT_POSITION.y);

		m_MemoConveyor.Reset(false, false);

		m_MemoConveyor.ObjectNum = 1;
		m_MemoConveyor.ForceUpdate();
	}


	void OnReadBackButtonClick()
	{
		RunPushRead();
		StartCoroutine(PlayReadEnd());
	}
	/// <summary>
	/// Fades out the read-screen buttons, returns to LIST mode and fades the list back in. When
	/// _reset is true the conveyor is rebuilt, which DeleteCheck needs after removing an entry.
	/// </summary>
	IEnumerator PlayReadEnd(bool _reset = false)
	{
		yield return StartCoroutine(PlayPushRead());

		SetMode(MODE.LIST);
		if( _reset )
		{
			SetupConveyor();
		}

		RunPopList(false);
		yield return StartCoroutine(PlayPopList());
	}


	void OnReceivePresentButtonClick()
	{
		RunReceivePresent();
	}

	/// <summary>
	/// Button layout for the opened letter. With a present: receive button and the present-on back
	/// button, no delete. A GDS letter without a present gets the present-on back button plus
	/// delete. A server letter without a present gets only the present-off back button. During a
	/// talk event the receive button's action is replaced with the error handler.
	/// </summary>
	void UpdateSenderInfo()
	{
		m_ReceivePresentButton.gameObject.SetActive(m_CurrentItemInfo.IsPresent());
		
 		if (PlayDataManager.IsRunningTalkEventFlg)
 		{
 			MenuUtil.ButtonAction(m_ReceivePresentButton,false,OnErrorReceivePresentButtonClick);
		}

		if(m_CurrentItemInfo.IsPresent())
		{
			m_PresentOnReadBackButton.gameObject.SetActive(true);
			m_PresentOffReadBackButton.gameObject.SetActive(false);
			m_DeleteButton.gameObject.SetActive(false);
		}
		else
		{
			if(m_CurrentItemInfo.publish == LETTER_PUBLISH.GDS)
			{
				m_PresentOnReadBackButton.gameObject.SetActive(true);
				m_PresentOffReadBackButton.gameObject.SetActive(false);
				
				m_DeleteButton.gameObject.SetActive(true);
			}
			else
			{
				m_DeleteButton.gameObject.SetActive(false);
				m_PresentOnReadBackButton.gameObject.SetActive(false);
				m_PresentOffReadBackButton.gameObject.SetActive(true);
			}
		}
		
		SetupLetterIcon(m_SenderLetterIcon,m_CurrentItemInfo);
	}

	/// <summary>
	/// LIST shows the list node; READ shows the read node and rebuilds the memo and sender area.
	/// m_CurrentMemoText must be set before switching to READ. MODE.NONE only stores the mode.
	/// </summary>
	void SetMode(MODE _mode)
	{
		m_Mode = _mode;

		switch (_mode)
		{
			case MODE.LIST:
				m_ListNode.SetActive(true);
				m_ReadNode.SetActive(false);
				UpdateItemList();
				break;
			case MODE.READ:
				m_ListNode.SetActive(false);
				m_ReadNode.SetActive(true);
				OnRebuildText();
				UpdateSenderInfo();
				UpdateItemList();
				break;
		}
	}

	/// <summary>
	/// First half of the read-to-list or list-to-read change: blocks input and fades out the list
	/// back button; PlayPushList waits for it.
	/// </summary>
	void RunPushList()
	{
		GameManager.DisableUIControl();
		MenuUtil.ButtonFade(m_ListBackButton, false, BUTTON_FADE_DURATION);
	}
	/// <summary>
	/// _bMain chooses whether the whole main node or only the list node is hidden after the fade.
	/// </summary>
	IEnumerator PlayPushList(bool _bMain)
	{
		while (MenuUtil.IsButtonFade(m_ListBackButton))
			yield return null;

		if (_bMain)
			m_MainNode.gameObject.SetActive(false);
		else
			m_ListNode.gameObject.SetActive(false);

		GameManager.EnableUIControl();
	}
	/// <summary>
	/// Shows the main node and fades the list back button in; PlayPopList waits for the fade and
	/// then enables input again.
	/// </summary>
	void RunPopList(bool _bMain)
	{
		GameManager.DisableUIControl();
		m_MainNode.gameObject.SetActive(true);
		MenuUtil.ButtonFade(m_ListBackButton, true, BUTTON_FADE_DURATION);
	}
	IEnumerator PlayPopList()
	{
		while (MenuUtil.IsButtonFade(m_ListBackButton))
			yield return null;

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// The back button that fades out is chosen with the same rule that UpdateSenderInfo uses to
	/// show it.
	/// </summary>
	void RunPushRead()
	{
		GameManager.DisableUIControl();
		MenuUtil.ButtonFade(m_ReceivePresentButton, false, BUTTON_FADE_DURATION);
		if(m_CurrentItemInfo.IsPresent() || m_CurrentItemInfo.publish == LETTER_PUBLISH.GDS)
		{
			MenuUtil.ButtonFade(m_PresentOnReadBackButton, false, BUTTON_FADE_DURATION);
		}
		else
		{
			MenuUtil.ButtonFade(m_PresentOffReadBackButton, false, BUTTON_FADE_DURATION);
		}
		MenuUtil.ButtonFade(m_DeleteButton, false, BUTTON_FADE_DURATION);
	}
	/// <summary>
	/// Waits for every read-screen button fade, hides the read header and enables input again.
	/// </summary>
	IEnumerator PlayPushRead()
	{
		while (MenuUtil.IsButtonFade(m_ReceivePresentButton))
			yield return null;
		
		if(m_CurrentItemInfo.IsPresent())
		{
			while (MenuUtil.IsButtonFade(m_PresentOnReadBackButton))
				yield return null;
		}
		else
		{
			while (MenuUtil.IsButtonFade(m_PresentOffReadBackButton))
				yield return null;
		}

		while (MenuUtil.IsButtonFade(m_DeleteButton))
			yield return null;

		m_ReadTopNode.gameObject.SetActive(false);

		GameManager.EnableUIControl();
	}
	/// <summary>
	/// Restores the read header and fades its buttons back in; the talk-event override is applied
	/// again because the receive button is shown anew.
	/// </summary>
	void RunPopRead()
	{
		GameManager.DisableUIControl();
		m_ReadTopNode.gameObject.SetActive(true);
		MenuUtil.ButtonFade(m_ReceivePresentButton, true, BUTTON_FADE_DURATION);

		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			MenuUtil.ButtonAction(m_ReceivePresentButton,false,OnErrorReceivePresentButtonClick);
		}

		if(m_CurrentItemInfo.IsPresent() || m_CurrentItemInfo.publish == LETTER_PUBLISH.GDS)
		{
			MenuUtil.ButtonFade(m_PresentOnReadBackButton, true, BUTTON_FADE_DURATION);
		}
		else
		{
			MenuUtil.ButtonFade(m_PresentOffReadBackButton, true, BUTTON_FADE_DURATION);
		}
		MenuUtil.ButtonFade(m_DeleteButton, true, BUTTON_FADE_DURATION);
	}
	IEnumerator PlayPopRead()
	{
		while (MenuUtil.IsButtonFade(m_ReceivePresentButton))
			yield return null;

		if(m_CurrentItemInfo.IsPresent())
		{	
			while (MenuUtil.IsButtonFade(m_PresentOnReadBackButton))
				yield return null;
		}
		else
		{
			while (MenuUtil.IsButtonFade(m_PresentOffReadBackButton))
				yield return null;
		}

		while (MenuUtil.IsButtonFade(m_DeleteButton))
			yield return null;

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Raises the fade panel, which also makes EventOnClickIcon ignore taps, then fades out the
	/// read buttons and starts the receive flow.
	/// </summary>
	void RunReceivePresent()
	{
		m_FadePanel.gameObject.SetActive(true);
		RunPushRead();
		StartCoroutine(PlayReceivePresent());
	}
	/// <summary>
	/// Grants each present in turn. An item that would exceed the player's capacity shows the
	/// "full" window instead. A network error with item_too_many shows the same window after any
	/// network message closes. A successful grant plays the get-item sequence and marks the present
	/// received. Afterwards the server time is fetched again, and an expired letter has all its
	/// presents marked received. Received entries are removed, the unread flag and buttons are
	/// refreshed, and the read buttons fade back in.
	/// </summary>
	IEnumerator PlayReceivePresent()
	{
		yield return StartCoroutine(PlayPushRead());
		
		bool bGet = false;
		for(int i = 0;i < m_CurrentItemInfo.present_list.Count;i++)
		{
			uint add_item_id				= m_CurrentItemInfo.present_list[i].item_id;
			uint add_item_num				= m_CurrentItemInfo.present_list[i].item_num;
			int add_item_platform			= m_CurrentItemInfo.present_list[i].platform;
			uint item_addable_num			= MenuUtil.GetPlayerAddableItemNum(add_item_id);
			// For item id 10100011u with a nonzero platform, the capacity check is skipped.
			if(add_item_num <= item_addable_num || (add_item_id == 10100011u && add_item_platform != 0))
			{
				// Saved so that, for item 10100011u, the granted amount can be taken as the change
				// in FairyCoin rather than the requested count.
				int prev_fairy_coin_num = PlayDataManager.PlayerData.FairyCoin;
				
				bool bReceive = true;
				MenuNetBehaviour op = new MenuNetBehaviour(this.gameObject);
				if(m_CurrentItemInfo.publish == LETTER_PUBLISH.GDS)
				{
					op.Run(MenuGameDataUtil.ReceiveGDSLetterPresent(add_item_id,add_item_num));
				}
				else
				{
					op.Run(MenuGameDataUtil.ReceiveLetterPresent(m_CurrentItemInfo.message_id,m_CurrentItemInfo.message_index,add_item_id,add_item_num));
				}
				while (op.CheckBusy())
					yield return null;
				
				if (op.IsError())
				{
					if(op.GetErrorCode() == NetErrorCode.ErrorCode.item_too_many)
					{
						while(NetTask.IsShowMessageEx())
							yield return null;
						
						ResetTouchWaitWindow();
						TouchWaitWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("letter_win_get_present_error_full"),MenuUtil.GetWindowMenuItemName(add_item_id, 0, false),add_item_num);
						yield return StartCoroutine(TouchWaitWindow.Show());

						ReverseTouchWaitWindow();
					}
					
					bReceive = false;
				}

				// Computed after an error as well, but it is used only when bReceive is still
				// true.
				uint get_item_num = add_item_num;
				
				if(add_item_id == 10100011u)
				{
					get_item_num = (uint)(PlayDataManager.PlayerData.FairyCoin - prev_fairy_coin_num);
				}
				
				if (bReceive)
				{
					bGet = true;
					MenuMainStatus.UpdateMainStatusMenu(false);

					ResetTouchWaitWindow();
					yield return StartCoroutine(MenuUtil.PlayGetItem(add_item_id, get_item_num, this, m_EventPanel.gameObject,
																	 LETTER_PRESENT_ITEM_ICON_POS, LETTER_PRESENT_ICON_SIZE,
																	 TouchWaitWindow, LETTER_PRESENT_TOUCH_WAIT_POSITION, LETTER_PRESENT_TOUCH_WAIT_SIZE,
																	 "letter_win_get_present", "letter_win_get_present_s",
																	 gameObject.transform.root.gameObject,
																	 43,
																	 "se_letter_item_get"));
					ReverseTouchWaitWindow();
					m_CurrentItemInfo.present_list[i].receive = true;
				}
			}
			else
			{
				ResetTouchWaitWindow();
				TouchWaitWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("letter_win_get_present_error_full"),MenuUtil.GetWindowMenuItemName(add_item_id, 0, false),add_item_num);
				yield return StartCoroutine(TouchWaitWindow.Show());
				ReverseTouchWaitWindow();
			}
		}
			
		bool bExpire = false;

		// 施策に応じて受取り済みの場合受け取らずに削除する為、サーバーに問い合わせて状態を確認して削除する

		int time_task_id = NetTask.Regist(Net.ActionApi.GetServerTime_get_time());
		while (!NetTask.IsDone(time_task_id))
			yield return null;

		var time_res = Net.ActionApi.GetServerTime_get_timeResponse(NetTask.GetResult(time_task_id));
		NetTask.Unregist(time_task_id);
		
		// If the time request fails, m_ServerTime keeps its earlier value and no expiry marking
		// happens.
		if (time_res != null && time_res.is_ok)
		{
			m_ServerTime = time_res.local_time;

			var letter_data = PlayDataManager.LetterStatus.SearchData(m_CurrentItemInfo.message_id);
			if(letter_data != null)
			{
				if(letter_data.IsExpire(m_ServerTime))
				{
					bExpire = true;
					
					for(int i = 0;i < m_CurrentItemInfo.present_list.Count;i++)
					{
						// 表示しているだけなのでサーバー通信は必要ない
						m_CurrentItemInfo.present_list[i].receive = true;
					}
				}
			}
		}

		if(bGet || bExpire)
		{
			// Removes from the end back to the start so that removals don't shift entries that are
			// not yet checked.
			for(int i = m_CurrentItemInfo.present_list.Count - 1;i >= 0;i--)
			{
				if(m_CurrentItemInfo.present_list[i].receive)
				{
					m_CurrentItemInfo.present_list.Remove(m_CurrentItemInfo.present_list[i]);
				}
			}
		}

		UpdateHasNotRead();

		UpdateSenderInfo();

		m_FadePanel.gameObject.SetActive(false);

		RunPopRead();
		yield return StartCoroutine(PlayPopRead());
	}

	string GetMemoText()
	{
		return m_CurrentMemoText;
	}

	/// <summary>
	/// Startup sequence: icon prefab, LetterText data, end of any running notice check, then the
	/// letter-status update. A network error or an incomplete rebuild exits the menu at once. Only
	/// after a successful build is the view shown, the list filled and the fade-in started.
	/// </summary>
	public IEnumerator Begin()
	{
		m_LoadResource = true;
		MenuResourceManager.LoadResource(LETTER_ICON_PREFAB, 0);
		while (!MenuResourceManager.IsLoadedResource(LETTER_ICON_PREFAB))
			yield return null;

		GameDataManager.MakePathExt ext = new GameDataManager.MakePathExt();
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.LetterText, ext);

		while (GameDataManager.IsLoadingGameData)
			yield return null;

		while (NoticeCheck.IsChecking())
			yield return null;

		MenuNetBehaviour op = new MenuNetBehaviour(this.gameObject);
		op.Run(MenuGameDataUtil.UpdateLetterStatus(true));
		while (op.CheckBusy())
			yield return null;

		if (op.IsError())
		{
			ExitLetter();
			yield break;
		}

		yield return StartCoroutine(PlayRebuildItem());
		if (!m_Build)
		{
			ExitLetter();
			yield break;
		}
		m_View.SetActive(true);

		SetupConveyor();
		SetMode(MODE.LIST);
		OnRebuildText();

		StartCoroutine(FadeIn(true));
	}

	/// <summary>
	/// Hides the list, then records the read. A GDS letter moves from read phase 0 to 1. A server
	/// letter sets the read flag on both the list entry and its status record. Either change is
	/// saved right away. The body is then copied into m_CurrentMemoText before READ mode rebuilds
	/// the memo from it.
	/// </summary>
	IEnumerator BeginRead()
	{
		yield return StartCoroutine(PlayPushList(false));

		GameManager.EnableUIControl();

		if(m_CurrentItemInfo.publish == LETTER_PUBLISH.GDS)
		{
			GDSLetterConfig.Item data_item_info = GameDataManager.LetterConfig.SearchMessage(m_CurrentItemInfo.message_id);
			if(data_item_info != null)
			{
				int read_phase = PlayDataManager.LetterStatus.GetReadPhase(data_item_info.read_index);
				
				Debug.Log("BeginRead read_index = " + data_item_info.read_index + " read_phase = " + read_phase);
				
				if(read_phase == 0)
				{
					PlayDataManager.LetterStatus.SetReadPhase(data_item_info.read_index,1);
					PlayDataManager.Save();
				}
			}
		}
		else
		{
			if(!m_CurrentItemInfo.read)
			{
				m_CurrentItemInfo.read = true;
				GDDLetterStatus.Data gdd_letter_data = PlayDataManager.LetterStatus.SearchData(m_CurrentItemInfo.message_id);
				if(gdd_letter_data != null)
				{
					gdd_letter_data.read = true;
				}
				
				PlayDataManager.Save();
			}
		}

		UpdateHasNotRead();

		m_CurrentMemoText = m_CurrentItemInfo.body_str;

		SetMode(MODE.READ);

		RunPopRead();
		yield return StartCoroutine(PlayPopRead());
	}

	/// <summary>
	/// Sort order: GDS before SERVER, since SERVER is 0 and GDS is 1 and the result is info2 minus
	/// info1. Within one source, the higher message_index comes first: indices 2 and 5 give 5 − 2 =
	/// 3, so the entry with 5 sorts ahead.
	/// </summary>
	static int CompareMessageIndex(MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2)
	{
		// GDSレターが先頭にいく
		if(_info1.publish != _info2.publish)
		{
			return (int)_info2.publish - (int)_info1.publish;
		}

		return _info2.message_index - _info1.message_index;
	}

	/// <summary>
	/// Builds the list in two passes. First come config letters whose valid condition holds and
	/// that are not fully read (read phase 3). A config letter gets a one-item present only if the
	/// player holds none of that item. Then come server letters, after invitation and bonus checks
	/// and one combined request for server time and the message list. A failed message list ends
	/// the coroutine with m_Build still false.
	/// </summary>
	IEnumerator RebuildItemInfo()
	{
		m_Build = false;
		m_ItemInfo.Clear();

		for(int i = 0;i < GameDataManager.LetterConfig.GetItemListCount();i++)
		{
			GDSLetterConfig.Item data_item_info = GameDataManager.LetterConfig.ItemList[i];

			// If the condition can't be evaluated (Calc returns false), the letter is kept; it is
			// skipped only when evaluation succeeds with a false result.
			if(GameDataManager.Expression.Calc(data_item_info.valid_cond))
			{
				if(!GameDataManager.Expression.GetResult(0))
				{
					continue;
				}
			}

			// 全て読んでいるコメントは表示させない
			if(LetterUtil.GetGDSLetterItemRead(data_item_info))
			{
				if(PlayDataManager.LetterStatus.GetReadPhase(data_item_info.read_index) == 3)
				{
					continue;
				}
			}
			
			MENU_ITEM_INFO item_info = new MENU_ITEM_INFO();
			
			item_info.publish = LETTER_PUBLISH.GDS;
			
			item_info.message_id = (int)data_item_info.letter_id;
			
			// Only letters from the character id constant in MenuUtil get the GOD sender type;
			// others keep the default.
			if(data_item_info.chara_id == MenuUtil.MISAKI_CHARA_ID)
			{
				item_info.sender_type = GDSLetterConfig.SENDER_TYPE.GOD;	
			}

			item_info.title_str = GameDataManager.LetterText.SearchTextString(data_item_info.title_id);
			item_info.body_str = GameDataManager.LetterText.SearchTextString(data_item_info.body_id);
			
			item_info.name_str = GameDataManager.SearchSystemTextString("letter_from", (int)item_info.sender_type);
			item_info.date_time_enable = false;
			item_info.read = false;

			if(data_item_info.item_id != 0)
			{
				if(PlayDataManager.InventoryStatus.GetItemNum(data_item_info.item_id) == 0)
				{
					PRESENT_INFO present_info = new PRESENT_INFO();
					present_info.item_id = data_item_info.item_id;
					present_info.item_num = 1;
					item_info.present_list.Add(present_info);
				}
			}

			// 重み付け
			item_info.message_index = i;
			
			m_ItemInfo.Add(item_info);
		}

		// Default request parameters; the response fills res through the callback below.
		Net.GiftStoredAction.RequestParam_message_list req = new Net.GiftStoredAction.RequestParam_message_list();

		Net.GiftStoredAction.ResponseParam_message_list res = null;
		bool is_error_letter = false;

		// 招待報酬受取確認
		Net.ActionTask action_task = new Net.ActionTask();
		NetTask.NoAssetCheckOnce = true;
		NetTask.NoSaveSyncFlag = true;
		action_task.Add(Net.ActionApi.InvitationStoredcheck_invitation_complete());
		int pre_task_id = NetTask.Regist(action_task);
		while (!NetTask.IsDone(pre_task_id))
			yield return null;
		NetTask.Unregist(pre_task_id);

		// ボーナス付与チェック確認
		action_task = new Net.ActionTask();
		action_task.Add(Net.ActionApi.BonusStored_check_bonus());
		pre_task_id = NetTask.Regist(action_task);
		while (!NetTask.IsDone(pre_task_id))
			yield return null;
		NetTask.Unregist(pre_task_id);


		// プレゼント受取クリック対策。現在のサーバー時間を取得
		action_task = new Net.ActionTask();

		NetTask.NoAssetCheckOnce = true;
		NetTask.NoSaveSyncFlag = true;
		action_task.Add(Net.ActionApi.GetServerTime_get_time(), (_result, p) =>
		{
			if (_result.success)
			{
				var res2 = Net.ActionApi.GetServerTime_get_timeResponse(_result);
				if (res2 != null)
				{
					m_ServerTime = res2.local_time;
				}
			}
		});

		// メッセージ状態取得
		NetTask.NoAssetCheckOnce = true;
		NetTask.NoSaveSyncFlag = true;
		action_task.Add(Net.ActionApi.GiftStored_message_list(req), (_result, p) =>
		{
			if (!_result.success)
			{
				is_error_letter = true;
			}
			else
			{
				res = Net.ActionApi.GiftStored_message_listResponse(_result);
				if (res == null || res.message_list == null)
					is_error_letter = true;
			}
		});
		int task_id = NetTask.Regist(action_task);

		while (!NetTask.IsDone(task_id))
			yield return null;

		NetTask.Unregist(task_id);

		if (is_error_letter)
			yield break;

		PlayDataManager.LetterStatus.HasNotRead = false;

		// Server messages with no local status record are skipped, so only letters known to
		// LetterStatus are shown.
		for (int i = 0; i < res.message_list.Length; ++i)
		{
			GDDLetterStatus.Data letter_data = PlayDataManager.LetterStatus.SearchData(res.message_list[i].message_id);
			if (letter_data == null)
				continue;

			MENU_ITEM_INFO item_info = new MENU_ITEM_INFO();

			item_info.message_id = letter_data.message_id;
			item_info.message_kind = letter_data.message_kind;
			item_info.message_state = (int)res.message_list[i].state;
			
			item_info.sender_type = (GDSLetterConfig.SENDER_TYPE)letter_data.sender_type;
			
			item_info.title_str = GDDLetterStatus.MakeLetterTitle(letter_data.title, res.message_list[i].keywords);
			item_info.body_str = GDDLetterStatus.MakeLetterString(letter_data.message, res.message_list[i].keywords);
			item_info.name_str = GameDataManager.SearchSystemTextString("letter_from", (int)item_info.sender_type);
			// An empty send_start_at hides the time; otherwise it is parsed for the relative-time
			// display.
			if(letter_data.send_start_at == string.Empty)
			{
				item_info.date_time_enable = false;
			}
			else
			{
				item_info.date_time_enable = true;
				item_info.date_time = Net.ApiCommonData.DataUtil.ToDateTime(letter_data.send_start_at);
			}
			item_info.read = letter_data.read;

			// A present is attached only for message_kind 2 in the Receive state whose status has
			// not expired at the server time just fetched.
			if (letter_data.message_kind == 2
			 && res.message_list[i].state == Net.GiftStoredAction.MessageInfo.State.Receive
			 && !letter_data.IsExpire(m_ServerTime))
			{
				PRESENT_INFO present_info = new PRESENT_INFO();
				present_info.item_id = (uint)letter_data.gift_item_id;
				present_info.item_num = (uint)letter_data.gift_item_num;
				present_info.platform = letter_data.gift_item_platform;
				item_info.present_list.Add(present_info);
			}

			if (!item_info.GetRead(m_ServerTime))
			{
				PlayDataManager.LetterStatus.HasNotRead = true;
			}

			item_info.message_index = i;
			m_ItemInfo.Add(item_info);
		}
		

		m_ItemInfo.Sort(CompareMessageIndex);

		m_Build = true;
	}

	/// <summary>
	/// Blocks input before the confirmation window opens; every path of DeleteCheck enables it
	/// again.
	/// </summary>
	void OnDeleteButtonClick()
	{
		GameManager.DisableUIControl();
		StartCoroutine(DeleteCheck());
	}
	
	/// <summary>
	/// Asks for confirmation; cancelling only restores input. On yes, the config entry's read phase
	/// is set to 3 so later rebuilds hide it. The entry is removed from the list, and the screen
	/// returns to a rebuilt list. The delete button is shown only for GDS letters without a
	/// present.
	/// </summary>
	IEnumerator DeleteCheck()
	{
		YesNoWindow.ResetParam();
		YesNoWindow.IsUseBackDark = true;
		YesNoWindow.WinText.text = GameDataManager.SearchSystemTextString("letter_delete_win");
		yield return StartCoroutine(YesNoWindow.ShowWindow());

		if (!YesNoWindow.Result)
		{
			GameManager.EnableUIControl();
			yield break;
		}
		
		RunPushRead();
		
		GDSLetterConfig.Item data_item_info = GameDataManager.LetterConfig.SearchMessage(m_CurrentItemInfo.message_id);
		if(data_item_info != null)
		{
			PlayDataManager.LetterStatus.SetReadPhase(data_item_info.read_index,3);
		}

		m_ItemInfo.Remove(m_CurrentItemInfo);

		yield return StartCoroutine(PlayReadEnd(true));

		GameManager.EnableUIControl();
	}
}
