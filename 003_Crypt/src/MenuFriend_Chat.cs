/*
 * Runs a one-to-one chat screen with a friend. A build event starts a coroutine that loads NG-word
 * data and the talk window, fetches the past log from the server, builds the chat, fades in and
 * then enables input. Typed text is checked, line-wrapped, widened and posted. After that,
 * comments newer than m_last_update are fetched and appended. Update, the pull-to-refresh
 * callbacks and the static CHAT_LAST_UPDATE together decide when the write button and refresh are
 * allowed. Every coroutine runs through m_coroutiner, which Update advances each frame, and the
 * last update time is saved per friend on each fetch and on close.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// チャットメニュー.
/// </summary>
public class MenuFriend_Chat : MenuManagerBase
{
	// パラメータ.

	private enum SendResult
	{
		Success = 0,	// 成功.
		Error_NoLetter,	// 空白文字.
		Error_ForbiddenWord, // 禁止ワード(本文).
		Error_Empty,	// 空のテキストボックス.
	}

	/// <summary>
	/// Chat entry handed to the talk window; ReceiveLog and ReceiveFriendChatMessage fill it from
	/// server comments, with m_is_my_word true for every comment whose sender is not the friend.
	/// </summary>
	public struct WordData
	{
		public string	m_string;
		public bool		m_is_my_word;	// 自分の発言か.
		public System.DateTime	m_date;
	}

	/// <summary>
	/// Static, so the cooldown outlives a single menu instance; its default value (year 1) makes
	/// the first elapsed-time check in Update pass, and each successful fetch resets it to the
	/// device clock.
	/// </summary>
	public static System.DateTime	CHAT_LAST_UPDATE = new System.DateTime();	// これと比較して、経過時間を調べている.

	readonly string	MENU_NAME_TALK		= "LineTalk";		// タッチウィンドウ
	readonly string	MENU_NAME_MESSAGE_WINDOW	= "MessageWindow";	// メッセージウィンドウ

	/// <summary>
	/// WORD_LEN_MAX limits both the keyboard and CheckInputText; WORD_LINE_CHAR_MAX is the run of
	/// non-newline characters after which SeqOnInputTextDone forces a line break.
	/// </summary>
	readonly int	WORD_LEN_MAX		= 60;	// 最大文字数.
    readonly int    WORD_LINE_CHAR_MAX  = 15;   // 改行を行える文字数


    // 変数.

    [SerializeField]
    private SoftwareKeyboard    m_keyboard;
	[SerializeField]
	private GameObject			m_input_collision = null;
	[SerializeField]
	private MenuTalk			m_menu_talk      = null;
	[SerializeField]
	private MenuCommonButton	m_button_write   = null;
	[SerializeField]
	private float m_chat_update_interval;	// チャット文更新間隔(秒).
	[SerializeField]
	private UILabelGradation	m_chat_update_interval_label; // チャット文更新間隔を表示するラベル.

	private Coroutiner	m_coroutiner = new Coroutiner();
	private MenuFriend.FriendInfoSet	m_friend_data;	// フレンドデータ.

	private string	m_input_tmp		= string.Empty;	// テキスト入力のテンポラリ.
	/// <summary>
	/// Server-derived time (converted to UTC plus nine hours) of the last fetch, possibly pushed
	/// later by a friend's message; it is the date sent with the next current-comment request and
	/// is saved per friend.
	/// </summary>
	private System.DateTime		m_last_update;			// 最終更新時刻.
	/// <summary>
	/// Scratch time shared by ReceiveLog and SendMyChatMessage: first set from the device clock,
	/// then replaced by the server time when that request succeeds.
	/// </summary>
	System.DateTime				m_jp_time;				// 日本の現在時刻

	/// <summary>
	/// Start of the 5-second throttle on pull refreshes; its default value lets the first pull
	/// through.
	/// </summary>
	private System.DateTime		m_last_receive_time;	// 最終受信時刻.

	private bool	m_chat_enable	= false;	// チャットメニュー開始フラグ.
	/// <summary>
	/// Set when a pull passes its peak while updates are allowed, consumed on release, and cleared
	/// after every fetch attempt.
	/// </summary>
	private bool	m_chat_update_reserve	= false;	// 更新予約フラグ.
	private bool	m_msg_is_empty	= false;	// メッセージが空か.
	private bool	m_update_enable = false;	// 更新可能か.

	// 関数.

	/// <summary>
	/// 初期化.
	/// </summary>
	private	void	Awake()
	{
		// The menu event system calls these handlers on build and after close; m_fnc_table belongs
		// to MenuManagerBase.
		m_fnc_table.Add( MenuEventManager.EventType.BUILD_MENU, new EventFunc( BuildMenu ) );
		m_fnc_table.Add( MenuEventManager.EventType.CLOSE_MENU_PST, new EventFunc( CloseMenu ) );
	}

	private void	Update()
	{
		if( m_chat_enable )
		{
			// Example: interval 30 and 12.7 seconds since CHAT_LAST_UPDATE leave updates disabled,
			// and the label gets 30 - floor(12.7) = 18.
			double	interval_second = ( System.DateTime.Now - CHAT_LAST_UPDATE ).TotalSeconds;
			m_update_enable = ( interval_second > m_chat_update_interval );
			// The write button and refresh notice are usable only when the cooldown has passed, no
			// refresh is pending and UI control is on; the notice also stays hidden while the chat
			// has no messages.
			bool	is_enable = m_update_enable && !m_chat_update_reserve && GameManager.IsEnableUIControl();

			m_menu_talk.ChatUpdateNotice.gameObject.SetActive( is_enable && !m_msg_is_empty );
			MenuUtil.ButtonAction( m_button_write, is_enable );
			m_chat_update_interval_label.gameObject.SetActive( !m_update_enable );
			if( !m_update_enable )
			{
				string	str = GameDataManager.SearchSystemTextString( "friend_chat_rest_time" );
				m_chat_update_interval_label.text = string.Format(str, m_chat_update_interval-System.Math.Floor(interval_second) );
			}
		}

		// Runs every frame, even before the chat is enabled, because the build, send and close
		// sequences advance only through this call.
		m_coroutiner.MoveNext();
	}


	//----------------------.


	/// <summary>
	/// メニュー作成
	/// </summary>
	private	MenuEventManager.EventResult BuildMenu( GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param )
	{
		MenuEventManager.SetBuilding( true );

		// Falls back to an empty FriendInfoSet when no user parameter is passed; its player_id is
		// used for every request and for saving.
		m_friend_data = new MenuFriend.FriendInfoSet();
		if( _user_param != null && MenuEventManager.CheckParamNum( ref _user_param, 1 ) )
		{
			m_friend_data = (MenuFriend.FriendInfoSet)_user_param[0];
		}
		
		m_coroutiner.Start( SeqBuildMenu(m_friend_data) );
		// Returns CONTINUE while SeqBuildMenu runs; the building flag is cleared at its end or
		// when the talk window cannot be created.
		return	MenuEventManager.EventResult.CONTINUE;
	}

	private IEnumerator	SeqBuildMenu(MenuFriend.FriendInfoSet _friend_data)
	{
		// NGワードのロード.
		GameDataManager.LoadAsyncGameData( GameDataManager.DataType.NGWord );
		// NG-word data is loaded before anything else and kept until SeqCloseMenu clears it.
		while( GameDataManager.IsLoadingGameData )
		{
			yield return null;
		}

		// タッチウィンドウ生成.
		MenuResourceManager.LoadResource( MENU_NAME_TALK, 0 );
		while( !MenuResourceManager.IsLoadedResource( MENU_NAME_TALK ) )
		{
			yield return null;
		}
		m_menu_talk = MenuResourceManager.CreateGameObject<MenuTalk>( MENU_NAME_TALK );
		// The resource is released right after instantiation; a null window aborts the build with
		// the building flag cleared.
		MenuResourceManager.RemoveResource( MENU_NAME_TALK );
		if( m_menu_talk == null )
		{
			MenuEventManager.SetBuilding( false );
			yield break;
		}

		// 親設定.
		m_menu_talk.transform.parent = transform.parent;

		// 表示範囲を変更する
		m_menu_talk.SetBounds( new Bounds( new Vector3( 320, -507, 0 ), new Vector3( 640, 792, 0 ) ) );

		// チャット文の読み込みを行う
		m_menu_talk.SetTalkType( MenuTalk.Type.FriendChat );

		// Pulling past the peak only reserves a refresh; the fetch itself happens on release in
		// OnDragFinished.
		m_menu_talk.OnPeakOver = () =>
		{
			// 引っ張り終わったら更新予約を入れる
			if( m_update_enable )
			{
				m_chat_update_reserve = true;
			}
		};
		m_menu_talk.OnDragFinished = () =>
		{
			// 指を離したときに更新予約があったら更新を行う
			if( m_update_enable && m_chat_update_reserve )
			{
				// Refreshes at most once per 5 seconds of device time, on top of the cooldown held
				// in m_update_enable.
				if( ( System.DateTime.Now - m_last_receive_time ).TotalSeconds > 5 )
				{
					m_coroutiner.Start( ReceiveFriendChatMessage( m_friend_data.m_info.player_id ) );
					m_last_receive_time = System.DateTime.Now;
				}
			}
		};
		m_menu_talk.gameObject.SetActive( true );

		// ログを取ってくる.
		WordData[] past_word = null;
		// past_word stays null when the log request fails or returns no list, and Chat_Build
		// receives it as is.
		yield return m_coroutiner.StartChild( ReceiveLog(
			m_friend_data.m_info.player_id, ( _word ) =>
		{
			past_word = _word;
		} ), null );

		// チャットを生成.
		yield return m_coroutiner.StartChild( m_menu_talk.Chat_Build( _friend_data, past_word ), null );

		// フェードイン再生.
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while( !MenuFade.IsFadeIn() )
		{
			yield return null;
		}

		// 操作を有効にする.
		GameManager.EnableUIControl();

		// From here on, Update drives the write button, the notice and the cooldown label.
		m_chat_enable = true;

		// An empty log keeps the refresh notice hidden until a fetched message clears this flag.
		m_msg_is_empty = ( past_word==null || past_word.Length==0 );	// 文章があるかどうか確認.

		MenuEventManager.SetBuilding( false );
	}
	
	/// <summary>
	/// メニュー終了.
	/// </summary>
	private	MenuEventManager.EventResult CloseMenu( GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param )
	{
		// メニューを終了させる.
		MenuEventManager.SetClosing( true );
		m_coroutiner.Start( SeqCloseMenu() );
		return	MenuEventManager.EventResult.CONTINUE;
	}

	private IEnumerator	SeqCloseMenu()
	{
		// Stops Update from touching the talk window before it is destroyed below.
		m_chat_enable = false;
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
		while( !MenuFade.IsFadeOut() )
		{
			yield return null;
		}

		// タッチウィンドウ削除.
		Destroy( m_menu_talk.gameObject );

		// NGワードのリソースを破棄.
		GameDataManager.ClearGameData( GameDataManager.DataType.NGWord );

		// Saved after the window is gone, so the last fetch or friend-adjusted time persists for
		// this friend.
		PlayDataManager.PlayerData.SetChatLastDate( m_friend_data.m_info.player_id, m_last_update );
		MenuEventManager.SetClosing( false );
	}


	/// <summary>
	/// 書き込みボタンが押されたら、入力を開始する.
	/// </summary>
	private void	OnClick_Write()
	{
        // Reopens the keyboard with any text kept from an earlier input, limited to WORD_LEN_MAX
        // characters.
        m_keyboard.Open(m_input_tmp, WORD_LEN_MAX, true, false);
        m_input_collision.SetActive(true);
    }

    /// <summary>
    /// テキスト書き込み終了
    /// </summary>
    private void    OnClick_InputEnd()
    {
		// Keeps the typed text so that the next OnClick_Write resumes it.
		m_input_tmp = m_keyboard.Text;
        m_keyboard.Close();
        m_input_collision.SetActive(false);
    }

    public void OnInputTextDone(string _text)
    {
        // The callback only starts the sequence; all checking and sending runs inside
        // m_coroutiner.
        m_coroutiner.Start(SeqOnInputTextDone(_text));
    }

    private IEnumerator SeqOnInputTextDone(string _text)
    {
		// Input stays locked for the whole check-and-send sequence and is unlocked at the end on
		// both paths.
		GameManager.DisableUIControl();

		MenuUtil.ButtonAction(m_button_write, false);
		m_menu_talk.ChatUpdateNotice.gameObject.SetActive( false );

		// 書き込みテキストのチェックを行う.
		if( GameManager.CheckInputText( _text, WORD_LEN_MAX ) )
		{
			string	text = _text;

			// 指定された文字数が経ったら文章の起点が改行("\n")の時はチャット文が変になる為、一定の文字数が来たら、改行を強制的に入れる.
			char[]	chr_list = _text.ToCharArray();
			int		chr_num = chr_list.Length;

			int		count = 0;
			int		ofs = 0;

			for( int i = 0; i < chr_num; ++i )
			{
				if( chr_list[i] != '\n' )
				{
					count++;	// 改行が入っていなければ、カウントが進む.
				}else
				{
					count = 0;	// 改行が入っていたら、カウントを初期化する.
				}
				if( count > WORD_LINE_CHAR_MAX )
				{
					text = text.Insert( i + ofs, "\n" );	// 改行文字を挿入する.
					ofs++;
					// Restarts at 1, not 0, because the character at i begins the new line.
					count = 1;
				}
			}

			text = GameManager.ConvTextToWide( text );

            yield return m_coroutiner.StartChild(SendMyChatMessage(text, m_friend_data.m_info.player_id), null);

			// Cleared only after a valid message was sent; after a failed check the text stays for
			// the next attempt.
			m_input_tmp = string.Empty;	// 書き込んだら、テンポラリの内容消す.

			// 履歴を見る機能を有効にする.
			m_chat_enable = true;
		}

		m_keyboard.Close();
		m_input_collision.SetActive(false);

		GameManager.EnableUIControl();
    }

	/// <summary>
	///	メッセージウィンドウ.
	/// </summary>
	private	IEnumerator	RunMessageWindow( string _text_id, int _text_sub_id )
	{
		// リソース準備.
		MenuResourceManager.LoadResource( MENU_NAME_MESSAGE_WINDOW, 0 );
		// Loads the window prefab, instantiates it and releases the resource, fills the text from
		// the system text table, then waits for ShowWindow before destroying the object.
		while( !MenuResourceManager.IsLoadedResource( MENU_NAME_MESSAGE_WINDOW ) )
		{
			yield return null;
		}

		// 生成.
		GameObject	obj = MenuResourceManager.CreateGameObject( MENU_NAME_MESSAGE_WINDOW );
		MenuResourceManager.RemoveResource( MENU_NAME_MESSAGE_WINDOW );
		if( obj == null )
		{
			yield break;
		}

		// スクリプト取得.
		MenuMessageWindow		msg_win = obj.GetComponent<MenuMessageWindow>();
		if ( msg_win == null )
		{
			yield break;
		}

		// メッセージを取得.
		string	text = GameDataManager.SearchSystemTextString( _text_id, _text_sub_id );
		msg_win.WinText.text = text;
		msg_win.IsUseBackDark = false;

		// 生成したギミックメッセージウィンドウが閉じるまで待機.
		yield return m_coroutiner.StartChild( msg_win.ShowWindow(false), null );

		Destroy( obj );
	}

	/// <summary>
	/// サーバー時間を取ってくる(ゲームの時刻を使うとユーザーがゲーム時刻をバグらせて、いたずらして不正をする)
	/// </summary>
	private IEnumerator GetSeraverTime(System.Action<System.DateTime> _on_end)
	{
		int task_id = NetTask.Regist(
			Net.ActionApi.GetServerTime_get_time(), null, false, false, 0 );
		while( !NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		// ゲームの現在時刻を取ってくる.
		Net.GetServerTimeAction.ResponseParam_get_time	res = Net.ActionApi.GetServerTime_get_timeResponse( NetTask.GetResult( task_id ) );
		NetTask.Unregist( task_id );	// タスクの登録を解除.

		// Device-clock fallback; _on_end always receives either this value or the server's
		// local_time converted the same way.
		System.DateTime	ret_time = System.TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now) + new System.TimeSpan( 9, 0, 0 );

		// 失敗したら端末の時間を使う.
		if( res != null && res.is_ok )
		{
			// サーバーの時刻が帰ってきたら、サーバー時刻を使う.
			ret_time = System.TimeZoneInfo.ConvertTimeToUtc(res.local_time) + new System.TimeSpan( 9, 0, 0 );
		}

		if( _on_end != null )
		{
			_on_end(ret_time);
		}
	}

    /// <summary>
    /// ログを取ってくる.
    /// </summary>
    private IEnumerator ReceiveLog(string _player_id, System.Action<WordData[]> _on_end)
    {
		// Device-time default in case the server time request fails; the callback overwrites it
		// with the server value.
		m_jp_time = System.TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now) + new System.TimeSpan( 9, 0, 0 );
		yield return m_coroutiner.StartChild( GetSeraverTime( (System.DateTime _time)=>{ m_jp_time = _time; } ), null );

		WordData[] word_list = null;

		// ログを取ってくる.
		int	task_id = NetTask.Regist(
			Net.ActionApi.FriendExtraStored_get_past_chat_comment(
				new Net.FriendExtraStoredAction.RequestParam_get_past_chat_comment()
				{
					player_id = _player_id,
					date = m_jp_time,
				} ), null, false, false, 0 );

		while( !NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.FriendExtraStoredAction.ResponseParam_get_past_chat_comment	res = Net.ActionApi.FriendExtraStored_get_past_chat_commentResponse( NetTask.GetResult( task_id ) );
		NetTask.Unregist( task_id );	// タスクの登録を解除.

		int	num = 0;

		// 成功したら文字列チェック.
		if( res != null && res.is_ok )
		{
			if( res.comment_list != null )
			{
				num = res.comment_list.Length;

				word_list = new WordData[num];

				for( int i = 0; i < num; ++i )
				{
					word_list[i].m_date = res.comment_list[i].created_at;

					// _player_id is the friend, so any comment not sent by them counts as the
					// player's own.
					word_list[i].m_is_my_word = ( res.comment_list[i].sender_id!=_player_id );
					word_list[i].m_string = res.comment_list[i].message;
				}
			}

			// The fetch time becomes the base date for the next ReceiveFriendChatMessage and is
			// saved immediately.
			m_last_update = m_jp_time;	// 日本の現在時刻を、最終更新時刻にする.
			PlayDataManager.PlayerData.SetChatLastDate( _player_id, m_last_update );
			PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
		}else
		{
			// On failure a retry message is shown, and the callback gets a null list.
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
		}

		if( _on_end != null )
		{
			_on_end(word_list);
		}
	}

	/// <summary>
	/// チャット文を送る
	/// </summary>
	private IEnumerator SendMyChatMessage( string _text, string _player_id )
	{
		m_jp_time = System.TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now) + new System.TimeSpan( 9, 0, 0 );
		yield return m_coroutiner.StartChild( GetSeraverTime( (System.DateTime _time)=>{ m_jp_time = _time; } ), null );

		WordData	word = new WordData();
		word.m_date			= m_jp_time;
		word.m_is_my_word	= true;
		word.m_string		= _text;

		// チャット文を送信する.
		int	task_id = NetTask.Regist(
			Net.ActionApi.FriendExtraStored_post_chat_comment(
				new Net.FriendExtraStoredAction.RequestParam_post_chat_comment()
				{
					player_id = _player_id,
					message = _text,
				} ), null, false, false, 0 );

		while( !NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.FriendExtraStoredAction.ResponseParam_post_chat_comment	res = Net.ActionApi.FriendExtraStored_post_chat_commentResponse( NetTask.GetResult( task_id ) );
		NetTask.Unregist( task_id );	// タスクの登録を解除.

		// 応答があれば結果を確認.
		if( res != null )
		{
			// Any response, ok or not, is followed by a fetch, so the sent message appears through
			// ReceiveFriendChatMessage; a null response skips the fetch.
			if( !res.is_ok )
			{
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
			}

			// 返事が来たら、反応を開始.
			yield return m_coroutiner.StartChild( ReceiveFriendChatMessage( _player_id ), null );
		}
	}

	/// <summary>
	/// 返事を受け取る
	/// </summary>
	private IEnumerator ReceiveFriendChatMessage( string _player_id )
	{
		// 今回の更新前の時刻を保持しておく(自分のメッセージが来ているときは、この時刻を使って判定をする)
		System.DateTime	old_update_time = m_last_update;

		// チャットを取ってくる.
		Net.ActionTask	task = new Net.ActionTask();
		// Requests comments after m_last_update in one batched task together with a server time
		// request.
		Net.FriendExtraStoredAction.RequestParam_get_current_chat_comment req_chat = new Net.FriendExtraStoredAction.
			RequestParam_get_current_chat_comment();
		req_chat.player_id = _player_id;
		req_chat.date = m_last_update;
		Net.FriendExtraStoredAction.ResponseParam_get_current_chat_comment res_chat = null;
		task.Add( Net.ActionApi.FriendExtraStored_get_current_chat_comment( req_chat ), ( Net.ActionResult res, object obj ) =>
		{
			res_chat = (Net.FriendExtraStoredAction.ResponseParam_get_current_chat_comment)res.responses;
		} );

		// 時刻も取ってくる.
		bool	time_ok = false;
		task.Add( Net.ActionApi.GetServerTime_get_time(), ( Net.ActionResult res, object obj ) =>
		{
			time_ok = ( res.responses!=null && res.responses.is_ok );
			// time_ok gates the whole result; on success the callback moves m_last_update to the
			// new server time, which is why old_update_time is captured first.
			if( time_ok )
			{
				m_last_update = System.TimeZoneInfo.ConvertTimeToUtc(((Net.GetServerTimeAction.ResponseParam_get_time)res.responses).local_time) + new System.TimeSpan( 9, 0, 0 );
			}
		} );

		int	task_id = NetTask.Regist( task, null, false, 0 );
		while( !NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		NetTask.Unregist( task_id );	// タスクの登録を解除.

		WordData[] word_list = null;

		int	num = 0;

		// 成功したら文字列チェック.
		if( res_chat != null && res_chat.is_ok && time_ok )
		{
			if( res_chat.comment_list != null )
			{
				num = res_chat.comment_list.Length;

				word_list = new WordData[num];

				for( int i = 0; i < num; ++i )
				{
					word_list[i].m_date = res_chat.comment_list[i].created_at;

					word_list[i].m_is_my_word = ( res_chat.comment_list[i].sender_id!=_player_id );
					word_list[i].m_string = res_chat.comment_list[i].message;
				}
			}

			// 未チェックのチャットを追加する.
			for( int i = 0; i < num; i++ )
			{
				// 自分の時刻チェック.
				if( word_list[i].m_is_my_word )
				{
					// Own comments dated less than one second after the previous update time are
					// skipped; all others are appended in order, one child coroutine at a time.
					if( ( word_list[i].m_date - old_update_time ).TotalSeconds < 1 )
					{
						continue;	// スルー.
					}
				}

				// 追加するメッセージがあるので、空フラグを下ろす.
				m_msg_is_empty = false;

				yield return m_coroutiner.StartChild( AddChatMessage( word_list[i] ), null );
			}

			// Restarts the cooldown that Update measures for the write button and refresh.
			CHAT_LAST_UPDATE = System.DateTime.Now;

			// 取ってきた最新の中に、相手のチャットがあったら、
			// 返答時刻 = チャット時刻 + (更新間隔/2) < プレイヤーからの返事可能時刻(new) なら、new = 返答時刻をセットする.

			for( int i = num-1; i >= 0; --i )
			{
				if( !word_list[i].m_is_my_word )
				{
					// 相手から来ている最終チャットの更新時間を取ってくる.
					System.DateTime	other_player_next_update_time = word_list[i].m_date + new System.TimeSpan( 0, 0, (int)(m_chat_update_interval/2) );

					// 相手から来ている最新のチャットの時刻と更新可能な時刻を比較する.
					if( ( m_last_update - other_player_next_update_time ).TotalMilliseconds < 0 )
					{
						// 相手からのチャット時刻を送信可能(書き込み)時刻として使う.
						m_last_update = other_player_next_update_time;
					}
					break;
				}
			}

			// 変更データを保存する.
			PlayDataManager.PlayerData.SetChatLastDate( m_friend_data.m_info.player_id, m_last_update );
			// Persists the possibly adjusted time for this friend right after a successful fetch.
			PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
		}else
		{
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);	// 失敗したら、リトライダイアログを表示する.
		}

		// リロードしたから、予約解除.
		m_chat_update_reserve = false;
	}


	/// <summary>
	/// チャットを追加する.
	/// </summary>
	private IEnumerator AddChatMessage( WordData _word )
	{
		// Waits until the talk window has added the entry, so callers append messages strictly in
		// order.
		yield return m_coroutiner.StartChild( m_menu_talk.Chat_AddWord( _word ), null );
	}
}
