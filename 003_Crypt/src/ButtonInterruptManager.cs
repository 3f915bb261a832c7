/*
 * Holds events that stop a UI button press and show a message in its place, kept in one list on a
 * single live instance that static methods reach. Callers register events with AddEvent. When a
 * button is pressed, InterruptEvent matches its name and the current map or town ID against the
 * list, plays the button's click sound and shows a talk message or a touch-wait window for each
 * match. Shown messages are bracketed by BEGIN_BUTTON_INTR and END_BUTTON_INTR menu events, and
 * ClearEvent drops events by publisher or all at once. Every static entry point does nothing, or
 * returns false, while no instance exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ButtonInterruptManager : MonoBehaviour
{
	public enum	TYPE
	{
		NONE		= -1,
		CONFINEMENT	= 0,
		MESSAGE_WIN,
	}

	/// <summary>
	/// ボタン別のイベント結果を管理するクラス
	/// </summary>
	public class ButtonEvent
	{
		//イベント対象ボタン名
		public string btn_name;
		//イベント種別
		public TYPE type = TYPE.NONE;
		//イベント結果の条件ID（新エリア実装のために作りましたが使わないかも）
		public uint cond_id;
		//イベント結果の情報
		public object[] param;
		//イベント情報を登録したオブジェクト
		public object publisher;
		public System.Action<UILabel, UILabelReplaceTag> OnBuildWinText;

		/// <summary>
		/// イベント結果が同じ対象を指定しているか
		/// メニューシーンで「各エリア開始時(metpack.mnpk 011_awake) 」に余分なボタンチェックをしないための関数
		/// </summary>
		public bool IsSameButton( string _btn_name, uint _id )
		{
			// A cond_id of 0 matches any ID; otherwise the IDs must agree, so an event with
			// cond_id 5 fires on map 5 only, while a check ID of 0 matches only events with
			// cond_id 0.
			return string.Equals( btn_name, _btn_name ) && ( cond_id == 0 || cond_id == _id );
		}

		/// <summary>
		/// 結果の情報をセット
		/// </summary>
		public void SetParam( params object[] _params )
		{
			param = _params;
		}
	}

	#region members
	private List<ButtonEvent>	m_list_btn_evt = new List<ButtonEvent>();
	private Coroutiner m_coroutiner = new Coroutiner();

	// 外部から呼べる様にメンバじゃなくクラス変数にしておく
	private static ButtonInterruptManager m_this = null;
	#endregion

	//メンバープロパティ----------------------------------------------------
	//ダイアログ表示資源の名前
	static readonly string RES_TOUCH_WAIT_WINDOW		= "TouchWaitWindow";

	//Unityイベント----------------------------------------------------

	/// <summary>
	/// （コンポーネントとしてアタッチしてたら）コンポーネントの初期化
	/// </summary>
	void Awake()
	{
		// The first Awake takes the static slot, and later copies remove their own component so
		// every static call reaches one list.
		if( m_this == null )
		{
			m_this = this;
		}
		else
		{
			Destroy( this );
		}
	}
	//---------- Public----------------

	/// <summary>
	/// ボタンイベントを登録する
	/// </summary>
	public static bool AddEvent( TYPE _type, string _btn_name, object[] _param, uint _cond_id = 0, object _publisher = null )
	{
		ButtonEvent	be	= new ButtonEvent();
		be.type			= _type;
		be.btn_name		= _btn_name;
		be.param		= _param;
		be.cond_id		= _cond_id;
		be.publisher	= _publisher;

		// Without an instance the event is dropped and false is returned, the same result as a
		// rejected event.
		return ( m_this != null ) ? m_this.__AddEvent( be ) : false;
	}

	/// <summary>
	/// ボタンイベントを登録する
	/// </summary>
	public static bool AddEvent( ButtonEvent _event )
	{
		return ( m_this != null ) ? m_this.__AddEvent( _event ) : false;
	}
	
	/// <summary>
	/// ボタンイベントを削除する
	/// </summary>
	public static void ClearEvent( object _publisher )
	{
		if( m_this != null )
		{
			m_this.__ClearEvent( _publisher );
		}
	}

	/// <summary>
	/// ボタンイベントで足止めする
	/// </summary>
	public static bool InterruptEvent( string _btn_name )
	{
		return ( m_this != null )? m_this.__InterruptEvent( _btn_name ) : false;
	}

	/// <summary>
	/// ボタンイベントを何かで足止めできずにこちらで実行する
	/// </summary>
	public static void ExecuteEvent( ButtonEvent _evt )
	{
		if( m_this != null )
		{
			m_this.__ExecuteEvent( _evt );
		}
	}

	/// <summary>
	/// ボタンイベントを足止めするかチェック
	/// </summary>
	public static bool IsInterruptEvent( string _btn_name )
	{
		if( m_this != null )
		{
			return m_this.__IsInterruptEvent( _btn_name );
		}
		return false;
	}

	//---------- Private----------------

	/// <summary>
	/// ボタンイベント登録処理
	/// </summary>
	private bool __AddEvent( ButtonEvent _event )
	{
		// Events without a type or a button name are refused and not stored; duplicates are not
		// checked, so the same event added twice runs twice.
		if( _event.type == TYPE.NONE || string.IsNullOrEmpty( _event.btn_name ) )
		{
			return false;
		}

		m_list_btn_evt.Add( _event );
		
		print( "【足止めイベント追加】ボタン名：" + _event.btn_name );

		return true;
	}

	/// <summary>
	/// ボタンイベント削除
	/// </summary>
	private void __ClearEvent( object _publisher )
	{
		if( _publisher != null )
		{
			// Publishers are compared with object.Equals; a null argument clears every event
			// instead, including ones registered with a publisher.
			m_list_btn_evt.RemoveAll( x => object.Equals( x.publisher, _publisher ) );
		}
		else
		{
			m_list_btn_evt.Clear();
		}
	}

	/// <summary>
	/// ボタン足止め
	/// </summary>
	private bool __InterruptEvent( string _btn_name, bool _check_only = false )
	{
		// Outside Dungeon, Field and Town, or with no current scene, the check ID stays 0 and only
		// events with cond_id 0 can match.
		uint	check_id	= 0;

		// エリアごとの条件IDがいったん無くなったので、足止めのタイミングは控えめ・・・

		ISceneState	now_scene	= SceneManager.Instance.NowSceneState;
		if( now_scene != null )
		{
			switch( now_scene.SceneName() )
			{
			case "Dungeon":
			case "Field":
				check_id	= PlayDataManager.PlayerData.CurMapID;
				break;
			case "Town":
				check_id	= PlayDataManager.PlayerData.LastTownID;
				break;
			}
		}

		bool		ret		= false;
		// The loop does not stop at the first match: every matching event plays the click sound
		// and runs, and the result is true if any matched.
		foreach( ButtonEvent evt in m_list_btn_evt )
		{
			if( evt.IsSameButton( _btn_name, check_id ) )
			{
				if( !_check_only )
				{
					GameObject	target_btn	= GameObject.Find( _btn_name );
					if( target_btn != null )
					{
						MenuCommonButtonSound	com		= target_btn.GetComponent<MenuCommonButtonSound>();
						// A SoundIDOnClick of 0 is treated as no sound.
						if( com != null && com.SoundIDOnClick != 0 )
						{
							SoundManager.Play( SND_TYP.SE, com.SoundIDOnClick );
						}
					}
					__ExecuteEvent( evt );
				}
				ret	= true;
			}
		}
		return ret;
	}

	
	/// <summary>
	/// ボタン足止めした上で何かしたいだけを知りたい場合
	/// </summary>

	private bool __IsInterruptEvent( string _btn_name )
	{
		// Runs the same matching with check-only set, so nothing is played or shown.
		return __InterruptEvent( _btn_name, true );
	}
	/// <summary>
	/// ボタン足止め後の処理
	/// エリアイベントではない限りマップ依存しないんですが、システムメッセージをカスタマイズするかどうか次第で入れてます
	/// </summary>
	private void __ExecuteEvent( ButtonEvent be )
	{
		if( be == null )
		{
			return;
		}

		switch( be.type )
		{
		case ButtonInterruptManager.TYPE.CONFINEMENT:
			ShowConfinementMessage( be );
			break;
		case ButtonInterruptManager.TYPE.MESSAGE_WIN:
			ShowMessageWindow( be );
			break;
		}
	}

	/// <summary>
	/// メッセージウィンドウを開く
	/// </summary>
	private static bool ShowConfinementMessage( ButtonEvent _evt )
	{
		// param[0] holds the message text; with no entries nothing is shown.
		if( _evt.param.Length < 1 )
		{
			return false;
		}

		// メッセージ演出を開始
		object[]	param_message	= { _evt.type, _evt.btn_name };
		MenuEventManager.ExecEvent( MenuEventManager.EventType.BEGIN_BUTTON_INTR, null, null, param_message, null );
	
		// エリアイベントは資源化してから参照にすべき
		if( _evt.param[0].GetType() == typeof( string ) )
		{
			string	message	= (string)_evt.param[0];
			return InsertMessage.RequestInsertTalk( message, 0, null, ()=>
			{
				// 終了通知
				MenuEventManager.ExecEvent( MenuEventManager.EventType.END_BUTTON_INTR, null, null, null, null );
			});
		}

		Debug.LogError( "*****[ERROR] Can not csat : " + _evt.param[0].GetType() );
		return false;
	}
	/// <summary>
	/// システムウィンドウを開く
	/// 初見さんを除外すべきかどうか
	/// </summary>
	private void ShowMessageWindow( ButtonEvent _evt )
	{
		// メッセージ演出を開始
		object[]	param_message	= { _evt.type, _evt.btn_name };
		MenuEventManager.ExecEvent( MenuEventManager.EventType.BEGIN_BUTTON_INTR, null, null, param_message, null );

		MenuCommonUI.WindowParam param	= new MenuCommonUI.WindowParam();
		// The window options are applied when MenuCommonUI hands back the created window; any
		// object that is not a MenuTouchWaitWindow is left alone.
		param.on_create_window	= (object x)=>
		{
			MenuTouchWaitWindow window = x as MenuTouchWaitWindow;
			if( window == null ) return;
	
	        window.IsUseDark		= true;
	        window.IsUseFadeIn		= true;
	        window.IsUseFadeOut		= true;
	        window.IsAutoResize		= true;
      		window.IsAutoDelete		= true;
		};
		param.on_replace_tag	= (UILabel x,UILabelReplaceTag y)=>
		{
			if( _evt.OnBuildWinText != null )
			{
				_evt.OnBuildWinText( x, y );
			}
		};
		// Closing the window raises the end event that pairs with the begin event above.
		param.on_closed_window	= ()=>
		{
			// 終了通知
			MenuEventManager.ExecEvent( MenuEventManager.EventType.END_BUTTON_INTR, null, null, null, null );
		};
		// param[0] is taken as the window text.
		MenuCommonUI.ShowWindow( MenuCommonUI.WindowType.Common, (string)_evt.param[0], param );
	}
	/// <summary>
	/// ダイアログを開く処理
	/// エリアイベントではない限りマップ依存しないんですが、でもこれもまだシステムウィンドウ改修前の参考用
	/// </summary>
	private static IEnumerator ShowWindow( ButtonEvent _evt )
	{
		if( _evt.param.Length < 1 )
		{
			yield break;
		}

		MenuResourceManager.LoadResource( RES_TOUCH_WAIT_WINDOW );
		// Polls once per frame until the touch-wait window resource has loaded, then builds the
		// window directly with the same options as ShowMessageWindow.
		while( !MenuResourceManager.IsLoadedResource( RES_TOUCH_WAIT_WINDOW ) )
		{
			yield return null;
		}

        MenuTouchWaitWindow window       = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>( RES_TOUCH_WAIT_WINDOW );
		window.WinText.text 			= (string)_evt.param[0];
        window.IsUseDark                = true;
        window.IsUseFadeIn              = true;
        window.IsUseFadeOut             = true;
        window.IsAutoResize             = true;
        window.IsAutoDelete             = true;

		if( _evt.OnBuildWinText != null )
		{
			// A replace-tag component is added only when a text callback exists, without
			// duplicating one already on the label.
			UILabelReplaceTag	tag	= GameManager.AddComponentNoDuplication<UILabelReplaceTag>(window.WinText.gameObject);
            _evt.OnBuildWinText( window.WinText, tag );
		}

        window.ShowByMyself();
    }

    void Update()
    {
        // Advances the held coroutine runner one step per frame.
        m_coroutiner.MoveNext();
    }

}
