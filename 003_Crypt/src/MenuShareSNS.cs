/*
 * Shows a modal menu that lets the player post a message to Twitter or Facebook, then claims a
 * posting bonus. The static RunShare loads the "ShareSNS" prefab, sets mode, type and text on the
 * new instance, and runs its ShowWindow coroutine until it finishes. ShowWindow is a state loop:
 * button handlers only write m_state_next, and whenever that differs from m_state_now the loop
 * fades the open window out, switches panels and fades the new one in. Posting states reuse or add
 * an SnsPostTwitter or SnsPostFacebook component, and full posts first set m_capture so that OnGUI
 * turns the screen into PNG bytes before the upload. A successful post leads to the Benefit state,
 * which requests the bonus over the network and plays the item animation; at End the loop saves
 * any daily-off change and hides the object.
 */
using UnityEngine;
using System;
using System.Collections;
using Net;

/// <summary>
/// SNS共有メニュー
/// </summary>
public class MenuShareSNS : MonoBehaviour
{
	/// <summary>
	/// Values are cast to int and used as indexes into the "sns_menu_view" and "sns_menu_message"
	/// system texts, so the order must match those tables; CampMode also selects the Free type and
	/// a shorter text limit.
	/// </summary>
	public enum Mode
	{
		None = -1,				// 
		BattleLevelUp = 0,		// 戦士レベルアップ
		PickingLevelUp = 1,		// 採集レベルアップ
		MakingLevelUp = 2,		// 製造レベルアップ
		BattleGetS = 3,			// バトルSレア獲得
		LotteryGetS = 4,		// 精霊幕間Sレア獲得
		LotteryGetU = 5,		// 精霊幕間Uレア獲得
		WinRankBoss = 6,		// ランクボス撃破
		WinGrandBoss = 7,		// ネナ、エヴォリア撃破
		CampMode = 8,			// キャンプ完走
		DungeonGetS = 9,		// 精霊の穴SSレア獲得
		DungeonGetU = 10,   	// 精霊の穴USレア獲得
		WinStoryHaunt = 11,		// 幕間脅威撃破
	};
	
	public static string  REDIRECT_URL				{ get { return "http://np.example/"; } }
	/// <summary>
	/// The Twitter pair is passed to SnsPostTwitter.Setup right before each Twitter post.
	/// </summary>
	public static string  TWITTER_CONSUMER_KEY		{ get { return "YOUR_TWITTER_CONSUMER_KEY"; } }
	public static string  TWITTER_CONSUMER_SECRET	{ get { return "YOUR_TWITTER_CONSUMER_SECRET"; } }
	/// <summary>
	/// The Facebook pair is passed to SnsPostFacebook.Setup right before each Facebook post.
	/// </summary>
	public static string  FACEBOOK_APP_ID			{ get { return "YOUR_FACEBOOK_APP_ID"; } }
	public static string  FACEBOOK_APP_SECRET		{ get { return "YOUR_FACEBOOK_APP_SECRET"; } }
	public static string  FACEBOOK_SCOPE			{ get { return "publish_actions"; } }
	/// <summary>
	/// Appended to every posted text, and its length is subtracted in POST_TEXT_MAX, so editing it
	/// changes how much the player may type.
	/// </summary>
	public static string  POST_TEXT_FOOTER			{ get { return "\n\n　Android:http://goo.gl/ZYI3g1\n　iOS:http://goo.gl/o9qJ6T　\n"; } }

	[SerializeField] UIPanel			 m_Panel;				// パネル
	[SerializeField] BoxCollider		 m_BackCollision;		// 背景あたり判定
	[SerializeField] UISprite			 m_BackSprite;			// 背景
	[SerializeField] GameObject			 m_SelectMenu;			// メニュー選択ウィンドウ
	/// <summary>
	/// The ...Menu objects are switched active to choose the visible panel; the ...Window objects
	/// inside them carry the MenuCommonAnimation that FadeIn and FadeOut play, which only runs
	/// while the menu above is active.
	/// </summary>
	[SerializeField] GameObject			 m_SelectWindow;		// メニュー選択ウィンドウ
	[SerializeField] UILabel			 m_SelectMainText;		// メインテキスト
	[SerializeField] UILabel			 m_SelectInfoText;		// 注釈テキスト
	[SerializeField] UISprite			 m_SelectDailySprite;	// ボタン内スプライト（デイリーのみ）
	[SerializeField] UILabel			 m_SelectDailyText;		// ボタン内テキスト（デイリーのみ）
	[SerializeField] GameObject			 m_SelectCancel;		// 閉じるボタン
	/// <summary>
	/// OnButtonClick compares button GameObjects by name, so every button here needs a distinct
	/// name.
	/// </summary>
	[SerializeField] GameObject			 m_SelectTwitter;		// 選択：Twitterボタン
	[SerializeField] GameObject			 m_SelectFacebook;		// 選択：Facebookボタン
	[SerializeField] GameObject			 m_SelectDaily;			// 選択：本日のみ非表示ボタン
	[SerializeField] GameObject			 m_ShareTextMenu;		// 定型文投稿ウィンドウ
	[SerializeField] GameObject			 m_ShareTextWindow;		// 定型文投稿ウィンドウ
	[SerializeField] UILabel			 m_ShareTextHeadText;	// 投稿見出しテキスト
	[SerializeField] UILabel			 m_ShareTextBodyText;	// 投稿内容テキスト
	[SerializeField] GameObject			 m_ShareTextCancel;		// キャンセルボタン
	[SerializeField] GameObject			 m_ShareTextDecide;		// 投稿ボタン
	[SerializeField] GameObject			 m_ShareFreeMenu;		// 自由投稿ウィンドウ
	[SerializeField] GameObject			 m_ShareFreeWindow;		// 自由投稿ウィンドウ
	[SerializeField] UILabel			 m_ShareFreeHeadText;	// 投稿見出しテキスト
	[SerializeField] UILabel			 m_ShareFreeBodyText;	// 投稿内容テキスト
	[SerializeField] UILabel			 m_ShareFreeRestText;	// 残り文字テキスト
	[SerializeField] public GameObject	 m_ShareFreeKeyRoot;	// キーボードのルート
	/// <summary>
	/// Also acts as a button: a click on this barrier closes the keyboard through OnButtonClick.
	/// </summary>
	[SerializeField] public BoxCollider  m_ShareFreeKeyCol;		// キーボード開くときの背景バリア
	[SerializeField] public SoftwareKeyboard m_ShareFreeKeyObj;	// キーボード
	[SerializeField] GameObject			 m_ShareFreeCancel;		// キャンセルボタン
	[SerializeField] GameObject			 m_ShareFreeDecideText;	// 自由投稿ボタン
	[SerializeField] GameObject			 m_ShareFreeDecideFull;	// フル投稿ボタン
	[SerializeField] GameObject			 m_ShareFreeKeyboard;	// キーボードボタン

	public BoxCollider BackCollision { get { return m_BackCollision; } }

	/// <summary>
	/// Set by RunShare; picks the text indexes and the character limit.
	/// </summary>
	Mode			m_mode = Mode.None;		// モード

	/// <summary>
	/// Free only for CampMode, where the editable window is used and the daily-hide button is
	/// hidden; otherwise Text.
	/// </summary>
	Type			m_type;					// メニュータイプ
	/// <summary>
	/// Handlers write m_state_next and ShowWindow acts when it differs from m_state_now; None means
	/// a transition is under way.
	/// </summary>
	State			m_state_now;			// 現在の状態
	State			m_state_next;			// 次の状態
	/// <summary>
	/// True from the start of ShowWindow until its loop ends; RunShare polls it.
	/// </summary>
	bool			m_working;				// 処理中
	public bool IsWorking { get { return m_working; } }

	float			m_dark_alpha = 0.5f;	// 背景黒幕の透明値
	float			m_fade_time = 0.25f;	// フェード時間

	/// <summary>
	/// Set by a full-post state and cleared by OnGUI after the screen is read; the posting
	/// coroutine waits until it is false.
	/// </summary>
	bool			m_capture;				// キャプチャ依頼
	/// <summary>
	/// Set when the daily-off flag is toggled, so the save data is written once when the menu
	/// closes.
	/// </summary>
	bool			m_update_savedata;		// セーブデータ更新
	string			m_post_text;			// 投稿したいテキスト内容
	/// <summary>
	/// PNG bytes filled by OnGUI, handed to PostImage, then cleared.
	/// </summary>
	byte[]			m_post_data;			// 投稿したい画像データ
	SnsPost			m_sns_post;				// SNS投稿処理
	/// <summary>
	/// Stepped once per frame in Update.
	/// </summary>
	Coroutiner		m_coroutiner = new Coroutiner();

	/// <summary>
	/// The limit for both the remaining-count label and the keyboard: 140 minus the footer length,
	/// and for CampMode 26 fewer, e.g. CampMode gives 140 - 26 - footer length.
	/// </summary>
	public int POST_TEXT_MAX
	{
		get
		{
			int max = 140;
			// フル投稿時はシェアベネフィットの文字数分短くする
			if(m_mode == Mode.CampMode)
			{
				max -= 26;
			}
			max -= POST_TEXT_FOOTER.Length;
			return max;
		}
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	static GameObject s_instance = null;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		// Kept hidden until ShowWindow activates it.
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		m_coroutiner.MoveNext();
	}

	/// <summary>
	/// ボタン押したとき
	/// </summary>
	/// <param name="_info">情報</param>
	void OnButtonPress(MenuCommonButton.PressInfo _info)
	{
	}

	/// <summary>
	/// ボタンが押されたとき
	/// </summary>
	/// <param name="_obj">押されたオブジェクト</param>
	void OnButtonClick(GameObject _obj)
	{
		bool is_post = false;
		// Clicks are read by the current state; while ShowWindow switches, m_state_now is None, no
		// case matches and the click is ignored.
		switch(m_state_now)
		{
		case State.Select:
			// Buttons are told apart by name, not by reference.
			if(_obj.name == m_SelectCancel.name)
			{
				m_state_next = State.End;
			}
			else
			if(_obj.name == m_SelectDaily.name)
			{
				// デイリーオフチェック反転
				GDDNetworkSystemData m_save = PlayDataManager.NetworkSystemData;
				// Flips the persisted flag right away, but the file is only saved when ShowWindow
				// ends.
				m_save.snsDailyOffCheck = !m_save.snsDailyOffCheck;
				m_update_savedata = true;
				UpdateDaily();
			}
			else
			if(_obj.name == m_SelectTwitter.name)
			{
				GDDNetworkSystemData m_save = PlayDataManager.NetworkSystemData;
				// Without stored authorization the Error state shows a message and returns to
				// Select.
				if(m_save.snsIsTwitterAuthorized())
				{
					// 次回投稿状態
					m_state_next = m_type == Type.Text ? State.ReadyTextTwitter : State.ReadyFreeTwitter;
				}
				else
				{
					// 未認証エラー
					m_state_next = State.Error;
				}
			}
			else
			if(_obj.name == m_SelectFacebook.name)
			{
				GDDNetworkSystemData m_save = PlayDataManager.NetworkSystemData;
				if(m_save.snsIsFacebookAuthorized())
				{
					// 次回投稿状態
					m_state_next = m_type == Type.Text ? State.ReadyTextFacebook : State.ReadyFreeFacebook;
				}
				else
				{
					// 未認証エラー
					m_state_next = State.Error;
				}
			}
			break;

		case State.ReadyTextTwitter:
		case State.ReadyTextFacebook:
			// Returning to Select makes ShowWindow fade this window out and the select window in.
			if(_obj.name == m_ShareTextCancel.name)
			{
				m_state_next = State.Select;
			}
			else
			if(_obj.name == m_ShareTextDecide.name)
			{
				is_post = true;
				switch(m_state_now)
				{
				case State.ReadyTextTwitter:	m_state_next = State.ShareTextTwitter; break;
				case State.ReadyTextFacebook:	m_state_next = State.ShareTextFacebook; break;
				}
			}
			break;

		case State.ReadyFreeTwitter:
		case State.ReadyFreeFacebook:
			if(_obj.name == m_ShareFreeCancel.name)
			{
				m_state_next = State.Select;
			}
			else
			if(_obj.name == m_ShareFreeKeyboard.name)
			{
				// ソフトキーボードを開く
				OpenKeyboard();
			}
			else
			if(_obj.name == m_ShareFreeKeyCol.name)
			{
				// ソフトキーボードを閉じる
				CloseKeyboard();
			}
			else
			if(_obj.name == m_ShareFreeDecideText.name)
			{
				is_post = true;
				switch(m_state_now)
				{
				// The text-only button reuses the ShareText states, so it posts without a
				// screenshot; the full button below uses ShareFull, which captures the screen.
				case State.ReadyFreeTwitter:	m_state_next = State.ShareTextTwitter; break;
				case State.ReadyFreeFacebook:	m_state_next = State.ShareTextFacebook; break;
				}
			}
			else
			if(_obj.name == m_ShareFreeDecideFull.name)
			{
				is_post = true;
				switch(m_state_now)
				{
				case State.ReadyFreeTwitter:	m_state_next = State.ShareFullTwitter; break;
				case State.ReadyFreeFacebook:	m_state_next = State.ShareFullFacebook; break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// ボタンドラッグ
	/// </summary>
	/// <param name="_info">情報</param>
	void OnButtonDrag(MenuCommonButton.DragInfo _info)
	{
	}

	/// <summary>
	/// 入力テキスト変更
	/// </summary>
	/// <param name="_text">変更後文字列</param>
	void OnInputTextChanged(string _text)
	{
		// Each edit stores the text and refreshes the count and the post buttons.
		m_post_text = _text;

		// フリーテキスト更新
		UpdateFreeText();
	}

	/// <summary>
	/// 入力テキスト確定
	/// </summary>
	/// <param name="_text">確定後文字列</param>
	void OnInputTextDone(string _text)
	{
		// The same refresh as a change, then the keyboard and its barrier are closed.
		m_post_text = _text;

		// フリーテキスト更新
		UpdateFreeText();

		// 入力終了
		CloseKeyboard();
	}

	/// <summary>
	/// フリーテキスト更新
	/// </summary>
	void UpdateFreeText()
	{
		// 空白チェック
		string check_text = m_post_text.Replace(" ", string.Empty).Replace("　", string.Empty);

		// 表示更新
		m_ShareFreeBodyText.text = m_post_text;
		// Remaining characters, e.g. a limit of 100 with 30 typed shows 70.
		m_ShareFreeRestText.text = (POST_TEXT_MAX - m_post_text.Length).ToString();

		// ボタン状態更新
		Color color = check_text.Length > 0 ? Color.white : Color.gray;
		// Both post buttons share one state, so text-only and full posts need the same non-blank
		// text.
		bool active = check_text.Length > 0 ? true : false;
		MenuCommonButton btn;
		btn = m_ShareFreeDecideText.GetComponentInChildren<MenuCommonButton>();
		if(btn != null) MenuUtil.ButtonAction(btn, active);
		btn = m_ShareFreeDecideFull.GetComponentInChildren<MenuCommonButton>();
		if(btn != null) MenuUtil.ButtonAction(btn, active);
	}

	/// <summary>
	/// The screen is read here while m_capture is set; at that point the posting state has already
	/// hidden this menu and its background, so the image shows the game beneath.
	/// </summary>
	void OnGUI()
	{
		if(m_capture)
		{
			// テクスチャ取得
			if(m_sns_post != null)
			{
				int scr_width = Screen.width;
				int scr_height = Screen.height;
				// Reads the whole screen as RGB24 without mipmaps, then encodes it to PNG.
				Texture2D texture = new Texture2D(scr_width, scr_height, TextureFormat.RGB24, false);
				texture.ReadPixels(new Rect(0, 0, scr_width, scr_height), 0, 0);
				texture.Apply();
				m_post_data = texture.EncodeToPNG();
				SnsCommon.DebugLog("Screen Shot Size : " + m_post_data.Length);
				// Only the encoded bytes are kept; the texture is destroyed right away.
				Destroy(texture);
			}

			// Cleared even with no poster so that the waiting coroutine never stalls.
			m_capture = false;
		}
	}

	/// <summary>
	/// ソフトキーボードを開く
	/// </summary>
	void OpenKeyboard()
	{
		// Turns on the barrier behind the keyboard; clicking it closes the keyboard.
		Common.Utility.SetActive(m_ShareFreeKeyCol, true);
		// Opens with the current text and the same limit that UpdateFreeText counts against.
		m_ShareFreeKeyObj.Open(m_post_text, POST_TEXT_MAX, true, false);
	}

	/// <summary>
	/// ソフトキーボードを閉じる
	/// </summary>
	void CloseKeyboard()
	{
		// Barrier and keyboard close together so that the barrier never blocks input on its own.
		Common.Utility.SetActive(m_ShareFreeKeyCol, false);
		m_ShareFreeKeyObj.Close();
	}

	/// <summary>
	/// Alphaを設定
	/// </summary>
	private void SetAlpha(float _alpha)
	{
		bool visible = _alpha > 0 ? true : false;
	}

	// デイリーオフ表示更新
	void UpdateDaily()
	{
		// Free type always shows the off sprite and text index 2; Text type shows index 1 or 0
		// depending on the stored daily-off flag.
		if(m_type == Type.Free)
		{
			m_SelectDailySprite.spriteName = "btn_hide_off";
			m_SelectDailyText.text = GameDataManager.SystemText.SearchTextString("sns_menu_select_daily", 2);
		}
		else
		{
			GDDNetworkSystemData m_save = PlayDataManager.NetworkSystemData;
			if(m_save.snsDailyOffCheck)
			{
				m_SelectDailySprite.spriteName = "btn_hide_on";
				m_SelectDailyText.text = GameDataManager.SystemText.SearchTextString("sns_menu_select_daily", 1);
			}
			else
			{
				m_SelectDailySprite.spriteName = "btn_hide_off";
				m_SelectDailyText.text = GameDataManager.SystemText.SearchTextString("sns_menu_select_daily", 0);
			}
		}
	}

	private enum Type
	{
		None,
		Text,
		Free,
	};

	/// <summary>
	/// Error, Share* and Benefit are handled inside ShowWindow and move on by themselves; Select
	/// and the Ready states wait for buttons; End stops the loop.
	/// </summary>
	private enum State
	{
		None,
		Error,

		Select,

		ReadyTextTwitter,
		ReadyTextFacebook,

		ReadyFreeTwitter,
		ReadyFreeFacebook,

		ShareTextTwitter,
		ShareTextFacebook,

		ShareFullTwitter,
		ShareFullFacebook,

		Benefit,

		End,
	};

	/// <summary>
	/// Runs the whole menu: loads the touch-wait window, shows the panels, then loops through state
	/// changes until End, and finally cleans up and hides itself.
	/// </summary>
	private IEnumerator ShowWindow()
	{
		// ローディング中
		m_working = true;

		// タッチ操作待機ウィンドウの取得
		MenuResourceManager.LoadResource("TouchWaitWindow");
		// The touch-wait prefab must be loaded before it can be created below.
		while(!MenuResourceManager.IsLoadedResource("TouchWaitWindow"))
		{
			yield return null;
		}

		// ゲームデータが利用できるか
		while(GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}

		// タッチ操作待機ウィンドウの生成
		MenuTouchWaitWindow win_touch = null;
		GameObject win_touch_obj = MenuResourceManager.CreateGameObject("TouchWaitWindow");
		// If creation fails, win_touch stays null and every later message window is skipped.
		if(win_touch_obj != null)
		{
			win_touch = win_touch_obj.GetComponent<MenuTouchWaitWindow>();
			// Placed under the same parent as this menu.
			win_touch.transform.parent = this.transform.parent;
		}

		// プレイヤーデータ
		GDDPlayerData player_data = PlayDataManager.PlayerData;
		GDDNetworkSystemData save_data = PlayDataManager.NetworkSystemData;

		// 表示設定
		this.gameObject.SetActive(true);
		m_BackCollision.gameObject.SetActive(true);
		m_BackSprite.gameObject.SetActive(true);
		// All panels start hidden; the first loop pass reveals Select.
		m_SelectMenu.gameObject.SetActive(false);
		m_ShareTextMenu.gameObject.SetActive(false);
		m_ShareFreeMenu.gameObject.SetActive(false);
		m_SelectCancel.gameObject.SetActive(false);
		m_ShareTextCancel.gameObject.SetActive(false);
		m_ShareFreeCancel.gameObject.SetActive(false);
		m_BackCollision.enabled = true;

		// テキスト設定
		m_SelectMainText.text = string.Format(GameDataManager.SystemText.SearchTextString("sns_menu_select_main"), GameDataManager.SystemText.SearchTextString("sns_menu_view", (int)m_mode));
		// Index 0 while the share benefit applies, 1 otherwise.
		m_SelectInfoText.text = GameDataManager.SystemText.SearchTextString("sns_menu_select_info", player_data.IsShareBenefit() ? 0 : 1);

		// 非表示ボタン
		m_SelectDaily.gameObject.SetActive(m_type != Type.Free);

		// 初期状態設定
		m_state_now = State.None;
		// None to Select differs, so the first pass runs at once without a fade-out.
		m_state_next = State.Select;

		while(m_state_now != State.End)
		{
			// 状態が変わるまで待つ
			if(m_state_now == m_state_next)
			{
				yield return null;
				continue;
			}

			// 操作できなくする
			GameManager.DisableUIControl();

			// Skipped on the first pass; otherwise cancel buttons hide and any active window fades
			// out.
			if(m_state_now != State.None)
			{
				// ウィンドウを非表示に
				m_SelectCancel.gameObject.SetActive(false);
				m_ShareTextCancel.gameObject.SetActive(false);
				m_ShareFreeCancel.gameObject.SetActive(false);
				// Starts true and turns false for each fade started; a completion callback sets it
				// true, and the wait also lasts at least m_fade_time, e.g. 0.25 s even when
				// nothing was animated.
				bool isEndHideWindow = true;
				System.Action on_end = () => { isEndHideWindow = true; };
				if(FadeOut(m_SelectWindow, on_end))		{ isEndHideWindow = false; }
				if(FadeOut(m_ShareTextWindow, on_end))	{ isEndHideWindow = false; }
				if(FadeOut(m_ShareFreeWindow, on_end))	{ isEndHideWindow = false; }

				float fade = 0f;
				while(!isEndHideWindow || fade < m_fade_time)
				{
					fade += Time.deltaTime;
					yield return null;
				}
				// None marks that no window is open, so clicks during the change are ignored.
				m_state_now = State.None;
			}
			
			// Set by states whose window should fade in after the switch.
			bool benefit = false;
			switch(m_state_next)
			{
			// Shows the not-authorized message, then leaves m_state_now at Error so the next pass
			// runs the fade-out branch before Select opens again.
			case State.Error:
				{
					SnsCommon.DebugLog("エラー");
					m_SelectMenu.gameObject.SetActive(false);
					m_ShareTextMenu.gameObject.SetActive(false);
					m_ShareFreeMenu.gameObject.SetActive(false);
					if(win_touch)
					{
						win_touch.ResetParam();
						win_touch.IsAutoResize = true;
						win_touch.WinText.text = GameDataManager.SystemText.SearchTextString("sns_menu_not_authorized");
						// タッチ操作待機ウィンドウを表示
						yield return StartCoroutine(win_touch.Show());
					}

					// 選択に戻る
					m_state_now = m_state_next;
					m_state_next = State.Select;
				}
				// continue skips the fade-in and the UI re-enable; the next pass handles Select.
				continue;
			
			case State.Select:
				{
					SnsCommon.DebugLog("選択");
					m_SelectMenu.gameObject.SetActive(true);
					m_ShareTextMenu.gameObject.SetActive(false);
					m_ShareFreeMenu.gameObject.SetActive(false);
					UpdateDaily();
					benefit = true;
				}
				break;
			
			case State.ReadyTextTwitter:
			case State.ReadyTextFacebook:
				{
					SnsCommon.DebugLog("準備");
					m_SelectMenu.gameObject.SetActive(false);
					m_ShareTextMenu.gameObject.SetActive(true);
					m_ShareFreeMenu.gameObject.SetActive(false);
					int index = -1;
					switch(m_state_next)
					{
					// Index 0 is the Twitter title and 1 the Facebook title.
					case State.ReadyTextTwitter:	index = 0; break;
					case State.ReadyTextFacebook:	index = 1; break;
					}
					if(index >= 0)
					{
						m_ShareTextHeadText.text = GameDataManager.SystemText.SearchTextString("sns_menu_share_title", index);
					}
					m_ShareTextBodyText.text = m_post_text;
					benefit = true;
				}
				break;

			case State.ReadyFreeTwitter:
			case State.ReadyFreeFacebook:
				{
					SnsCommon.DebugLog("準備");
					m_SelectMenu.gameObject.SetActive(false);
					m_ShareTextMenu.gameObject.SetActive(false);
					m_ShareFreeMenu.gameObject.SetActive(true);
					int index = -1;
					switch(m_state_next)
					{
					case State.ReadyFreeTwitter:	index = 0; break;
					case State.ReadyFreeFacebook:	index = 1; break;
					}
					if(index >= 0)
					{
						m_ShareFreeHeadText.text = GameDataManager.SystemText.SearchTextString("sns_menu_share_title", index);
					}
					// Refreshes body, count and post buttons for the current text.
					UpdateFreeText();
					benefit = true;
				}
				break;

			case State.ShareTextTwitter:
			case State.ShareTextFacebook:
			case State.ShareFullTwitter:
			case State.ShareFullFacebook:
				{
					SnsCommon.DebugLog("投稿");
					// Background and panels are hidden before posting, so a full post's screenshot
					// shows no menu.
					m_BackSprite.gameObject.SetActive(false);
					m_SelectMenu.gameObject.SetActive(false);
					m_ShareTextMenu.gameObject.SetActive(false);
					m_ShareFreeMenu.gameObject.SetActive(false);

					string token = null;
					string secret = null;
					switch(m_state_next)
					{
					case State.ShareTextTwitter:
					case State.ShareFullTwitter:
						{
							// Reused if present, otherwise added; it is destroyed again after the
							// post.
							SnsPostTwitter twitter = gameObject.GetComponent<SnsPostTwitter>();
							if(twitter == null)
							{
								twitter = gameObject.AddComponent<SnsPostTwitter>();
							}
							twitter.Setup(TWITTER_CONSUMER_KEY, TWITTER_CONSUMER_SECRET);
							m_sns_post = twitter;
							// Tokens come from saved data; Select already checked that they are
							// authorized.
							token = save_data.snsTwitterAccessToken;
							secret = save_data.snsTwitterAccessSecret;
						}
						break;
					case State.ShareTextFacebook:
					case State.ShareFullFacebook:
						{
							SnsPostFacebook facebook = gameObject.GetComponent<SnsPostFacebook>();
							if(facebook == null)
							{
								facebook = gameObject.AddComponent<SnsPostFacebook>();
							}
							facebook.Setup(FACEBOOK_APP_ID, FACEBOOK_APP_SECRET);
							m_sns_post = facebook;
							token = save_data.snsFacebookAccessToken;
							secret = save_data.snsFacebookAccessSecret;
						}
						break;
					}

					if(m_sns_post)
					{
						switch(m_state_next)
						{
						case State.ShareTextTwitter:
						case State.ShareTextFacebook:
							// ここでローディング表示
							NowLoading.Show(true);
							// テキストのみ
							m_sns_post.PostText(token, secret, m_post_text + POST_TEXT_FOOTER);
							break;

						case State.ShareFullTwitter:
						case State.ShareFullFacebook:
							// スクリー＞ショットを取る
							m_capture = true;
							while(m_capture)
							{
								yield return null;
							}
							// テキスト＆画像
							NowLoading.Show(true);
							m_sns_post.PostImage(token, secret, m_post_text + POST_TEXT_FOOTER, ref m_post_data);
							m_post_data = null;
							break;
						}
						// One frame passes before polling for completion.
						yield return null;

						while(!m_sns_post.IsCoroutineEnd())
						{
							yield return null;
						}

						NowLoading.Hide(true);

						// m_state_now takes the share state so the next pass goes through the
						// fade-out branch.
						m_state_now = m_state_next;
						if(m_sns_post.IsSuccess())
						{
							// 成功したら特典受け取り
							if(win_touch)
							{
								win_touch.ResetParam();
								win_touch.IsAutoResize = true;
								win_touch.WinText.text = GameDataManager.SystemText.SearchTextString("sns_menu_share_posted");
								// タッチ操作待機ウィンドウを表示
								yield return StartCoroutine(win_touch.Show());
							}
							m_state_next = State.Benefit;
						}
						else
						{
							// エラー時は再投稿
							if(win_touch)
							{
								win_touch.ResetParam();
								win_touch.IsAutoResize = true;
								win_touch.WinText.text = string.Format(GameDataManager.SystemText.SearchTextString("sns_menu_error", (int)m_sns_post.GetResult()), m_sns_post.GetErrorCodeString());
								// タッチ操作待機ウィンドウを表示
								yield return StartCoroutine(win_touch.Show());
							}

							// 投稿画面に戻る
							switch(m_state_next)
							{
							case State.ShareTextTwitter:
							case State.ShareFullTwitter:
								m_state_next = m_type == Type.Text ? State.ReadyTextTwitter : State.ReadyFreeTwitter;
								break;
							case State.ShareTextFacebook:
							case State.ShareFullFacebook:
								m_state_next = m_type == Type.Text ? State.ReadyTextFacebook : State.ReadyFreeFacebook;
								break;
							}
						}

						Destroy(m_sns_post);
						m_sns_post = null;
					}

					// The background stays hidden only on the way to Benefit.
					if(m_state_next != State.Benefit)
					{
						m_BackSprite.gameObject.SetActive(true);
					}
				}
				continue;

			case State.Benefit:
				{
					// 特典適用中か
					if(player_data.IsShareBenefit())
					{
						SnsCommon.DebugLog("特典受け取り");
						int task_id = 0;
						int item_cd = 0;
						NowLoading.Show(true);
						// A positive id means the request was registered; otherwise item_cd stays
						// 0 and no reward is shown.
						task_id = NetTask.Regist(ActionApi.BonusStored_get_sns_posting_bonus(), new NetTask.GameDataType[] { NetTask.GameDataType.ChargeItem }, false, false, 0);
						if(task_id > 0)
						{
							while(!NetTask.IsDone(task_id))
							{
								yield return null;
							}
							Net.BonusStoredAction.ResponseParam_get_sns_posting_bonus responce = ActionApi.BonusStored_get_sns_posting_bonusResponse(NetTask.GetResult(task_id));
							item_cd = (int)responce.item_cd;
							NetTask.Unregist(task_id);
							task_id = 0;
						}
						NowLoading.Hide(true);
						if(item_cd > 0)
						{
							// The receive time is recorded only when an item came back.
							player_data.SetShareBenefitRecieveTime();
						
							// 報酬取得演出
							NowLoading.Show(false);
							MenuResourceManager.LoadResource("PrizeInBag");
							while(!MenuResourceManager.IsLoadedResource("PrizeInBag"))
							{
								yield return null;
							}
							NowLoading.Hide(false);
							PrizeInBag m_prize_in_bag = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
							if(m_prize_in_bag != null)
							{
								// 仮演出
								if(3 < item_cd) item_cd = 3;

								// 座標
								Vector2[] pos_1 = {
									new Vector2(320, -440),
								};
								Vector2[] pos_2 = {
									new Vector2(280, -440),
									new Vector2(360, -440),
								};
								Vector2[] pos_3 = {
									new Vector2(320, -400),
									new Vector2(260, -480),
									new Vector2(380, -480),
								};
								Vector2[][] pos_array = {
									pos_1,
									pos_2,
									pos_3,
								};

								// 有効か否か
								uint[] active_array = new uint[item_cd];
								Vector2[] pos = pos_array[item_cd - 1];
								for(uint i=0; i<item_cd; ++i)
								{
									//WIT取得アイコンを表示させる
									active_array[i] = 10100011;
								}

								// スケールとズレ幅
								Vector3 scale = new Vector3(100f, 100f, 1f);
								float deviation = 0.1f;
								yield return StartCoroutine(m_prize_in_bag.ViewItemIconArray(pos, scale, active_array, deviation, new Vector3(320, -440, 0)));

								// 取得ボタンの下にウィンドウを移して取得メッセージを表示する
								if(win_touch)
								{
									Vector3 win_pos = win_touch.Win.transform.localPosition;
									// The message window is moved down to y -756 while shown, then
									// put back.
									Vector3 low_pos = new Vector3(win_pos.x, -756, win_pos.z);
									win_touch.ResetParam();
									win_touch.IsAutoResize = true;
									win_touch.WinText.text = GameDataManager.SystemText.SearchTextString("sns_menu_item_get");
									win_touch.Win.transform.localPosition = low_pos;
									// タッチ操作待機ウィンドウを表示
									yield return StartCoroutine(win_touch.Show());
									win_touch.Win.transform.localPosition = win_pos;
								}
							
								// アイテムを格納するアニメーション
								bool isEndStore = false;
								// The callback sets the flag that the loop below waits on.
								StartCoroutine(m_prize_in_bag.PlayStoringItemSpriteArray(null,null,0.3f,false,() => { isEndStore = true; }));
								while(!isEndStore)
								{
									yield return null;
								}

								// 報酬（WIT）額を更新
								MenuMainStatus.UpdateMainStatusMenu(false);
							}
						}
					}

					// The benefit step always ends the menu, with or without a reward.
					m_state_next = State.End;
				}
				break;

			case State.End:
				// m_state_now becomes End below, so the loop stops; UI control is not enabled
				// here, and RunShare restores it.
				SnsCommon.DebugLog("終了");
				break;
			}

			// Fades in whichever window the new state activated, then shows its cancel button only
			// after the fade.
			if(benefit)
			{
				// ウィンドウを表示
				bool isEndShowWindow = true;
				System.Action on_end = () => { isEndShowWindow = true; };
				if(FadeIn(m_SelectWindow, on_end))		{ isEndShowWindow = false; }
				if(FadeIn(m_ShareTextWindow, on_end))	{ isEndShowWindow = false; }
				if(FadeIn(m_ShareFreeWindow, on_end))	{ isEndShowWindow = false; }

				float fade = 0f;
				while(!isEndShowWindow || fade < m_fade_time)
				{
					fade += Time.deltaTime;
					yield return null;
				}
				m_SelectCancel.gameObject.SetActive(true);
				m_ShareTextCancel.gameObject.SetActive(true);
				m_ShareFreeCancel.gameObject.SetActive(true);
			}

			m_state_now = m_state_next;
			// Input is enabled again after each switch, except when ending.
			if(m_state_now != State.End)
			{
				// 操作できるようにする
				GameManager.EnableUIControl();
			}
		}

		// ウィンドウの破棄
		if(win_touch_obj != null)
		{
			Destroy(win_touch_obj);
			win_touch_obj = null;
		}

		// The daily-off toggle is written to storage once, here.
		if(m_update_savedata)
		{
			save_data.Save();
			m_update_savedata = false;
		}

		// 表示終了
		this.gameObject.SetActive(false);
		// Clears the text so it does not carry over to the next share.
		m_post_text = null;
		m_working = false;
		yield return null;
	}

	/// <summary>
	/// 開く処理
	/// </summary>
	bool FadeIn(GameObject _go, Action _on_end)
	{
		if(!_go.activeInHierarchy)
		{
			return false;
		}
		MenuCommonAnimation anim = _go.GetComponent<MenuCommonAnimation>();
		if(!anim)
		{
			return false;
		}
		anim.PlayListIndex = 0;
		anim.OnCompeteFunc = _on_end;
		anim.RunTween();
		return true;
	}

	/// <summary>
	/// 閉じる処理
	/// </summary>
	bool FadeOut(GameObject _go, Action _on_end)
	{
		if(!_go.activeInHierarchy)
		{
			return false;
		}
		MenuCommonAnimation anim = _go.GetComponent<MenuCommonAnimation>();
		if(!anim)
		{
			return false;
		}
		anim.PlayListIndex = 1;
		anim.OnCompeteFunc = _on_end;
		anim.RunTween();
		return true;
	}


	/// <summary>
	/// Returns the stored daily-off flag, letting callers decide whether to open the menu at all.
	/// </summary>
	public static bool CheckRunOff()
	{
		GDDNetworkSystemData m_save = PlayDataManager.NetworkSystemData;
		return m_save.snsDailyOffCheck;
	}

	/// <summary>
	/// Builds the default message for a mode by replacing &lt;TITLE&gt; with the achievement title
	/// text and &lt;NAME&gt; with the player name.
	/// </summary>
	public static string GetMessage(Mode _mode)
	{
		GDDCharaStatus status = PlayDataManager.PlayerData.PlayerStatus;
		return GameDataManager.SystemText.SearchTextString("sns_menu_message", (int)_mode).Replace("<TITLE>", GameDataManager.AchieveTitleConfig.GetText(status.GetTitleID())).Replace("<NAME>", status.Name);
	}

	/// <summary>
	/// Opens one share menu and waits for it to close, restoring UI control afterwards only if it
	/// was enabled before the call.
	/// </summary>
	public static IEnumerator RunShare(MonoBehaviour _mb, Mode _mode, string _text)
	{
		// 既に実行中なのか
		if(s_instance)
		{
			Debug.Log("!!! Still Running");
			yield break;
		}
		s_running = true;

		// 操作できるか
		bool is_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();
		
		// ----------

		string prefab = "ShareSNS";

		MenuResourceManager.LoadResource(prefab);

		while(!MenuResourceManager.IsLoadedResource(prefab))
		{
			yield return null;
		}

		s_instance = MenuResourceManager.CreateGameObject(prefab);
		// The resource is released right after the instance is created.
		MenuResourceManager.RemoveResource(prefab);

		if(s_instance)
		{
			// 
			MenuShareSNS window = s_instance.gameObject.GetComponent<MenuShareSNS>();
			if(window)
			{
				window.m_mode = _mode;
				window.m_type = _mode == Mode.CampMode ? Type.Free : Type.Text;
				// Detached from any parent so the window sits at scene root.
				window.transform.parent = null;
				// <WBR> markers are removed before the text is shown or posted.
				window.m_post_text = _text.Replace("<WBR>", string.Empty);

				// Runs on the caller's MonoBehaviour, so the caller owns the coroutine.
				yield return _mb.StartCoroutine(window.ShowWindow());

				// 終了するまで待つ
				while(window.IsWorking)
				{
					yield return null;
				}
			}

			// Only here, after the window is done, is the instance destroyed and the guard
			// cleared.
			Destroy(s_instance);
			s_instance = null;
		}

		// 操作できるか
		if(is_ctrl)
		{
			GameManager.EnableUIControl();
		}

		s_running = false;
		yield return null;
	}
	/// <summary>
	/// True from the start of RunShare until it ends; read through IsRunning.
	/// </summary>
	static bool s_running = false;
	public static bool IsRunning()
	{
		return s_running;
	}
	/// <summary>
	/// Destroys the menu at once; the flags are cleared only if an instance exists.
	/// </summary>
	public static void EndShare()
	{
		if(s_instance)
		{
			Destroy(s_instance);
			s_instance = null;
			s_running = false;
		}
	}
}
