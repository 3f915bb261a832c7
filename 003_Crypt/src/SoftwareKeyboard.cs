/*
 * キーボード入力クラス
 * -----------------------------------------------
 * キーボードの入力クラス
 */
using System;
using UnityEngine;

//=============================================================================
/*!	キーボード入力クラス */
//=============================================================================
public class SoftwareKeyboard : MonoBehaviour
{
	//==============================
	// 列挙定数
	//==============================
	/*! キーボード入力タイプ */
	[ System.Serializable ]
	public enum KeyboardType : int
	{
		None	= 0,
		Debug	= 1,
		Mobile	= 2,
	}


	//==============================
	// メンバ変数
	//==============================
	[ SerializeField ]
	private GameObject		m_EventReceiver;					//!< イベントレシーバ

	/// <summary>
	/// Names of methods sent to m_EventReceiver with the current text as argument; an empty name
	/// turns that notification off, and because DontRequireReceiver is used, a receiver lacking the
	/// method is ignored.
	/// </summary>
	[ SerializeField ]
	private string			m_OnChangedFunc	= "OnInputTextChanged";	//!< キーボード描画変更通知の関数
	[ SerializeField ]
	private string			m_OnDoneFunc	= "OnInputTextDone";	//!< 入力完了通知の関数

	/// <summary>
	/// Set by Open and released by Close; Update polls it every frame while the component is open.
	/// </summary>
	private UnityEngine.TouchScreenKeyboard	m_keyboard;				//!< TS...キーボード

	private string				m_text					= string.Empty;		//!< テキスト文字列
	/// <summary>
	/// Caps the text read back from the keyboard in ConvText; it is not passed to the native
	/// keyboard.
	/// </summary>
	private int					m_max_char_num			= 1;				//!< 入力可能な最大文字数
	private bool				m_is_open				= false;			//!< オープンしているかどうか
	private bool				m_is_multiline;								//!< 複数行フラグ


	//==============================
	// プロパティ
	//==============================
	/*! オープンしているかどうか */
	public bool IsOpen { get { return m_is_open; } }


	/*! テキスト */
	public string Text { get { return m_text; } }


	/*! OSのネイティブプラットフォームで対応しているキーボードタイプ */
	public static KeyboardType ActivePlatformKeyboardType
	{
		get
		{
			// Reports Mobile on every platform.
			return KeyboardType.Mobile;
		}
	}



	//----------------------------------------------------
	/*!	Unityイベント関数 Awake */
	//----------------------------------------------------
	private void Awake()
	{

	}


	//----------------------------------------------------
	/*!	Unityイベント関数 OnEnable */
	//----------------------------------------------------
	private void OnEnable()
	{

	}


	//----------------------------------------------------
	/*!	Unityイベント関数 OnDisable */
	//----------------------------------------------------
	private void OnDisable()
	{
		//	キーボードを閉じる
		Close();
	}


	//----------------------------------------------------
	/*!	Unityイベント関数 OnDestroy */
	//----------------------------------------------------
	private void OnDestroy()
	{
		//	キーボードを閉じる
		Close();
	}


	//----------------------------------------------------
	/*!	Unityイベント関数 Update */
	//----------------------------------------------------
	private void Update()
	{
		//	オープンしていない時は何もしない
		if( m_is_open == false )
			return;
		
		//	イベントレシーバが無いなら、何もしない
		if( m_EventReceiver == null )
			return;
		
		// Polling needs all three: the open flag, a receiver and a keyboard. Without a receiver
		// the keyboard stays open, and its text is never copied into m_text.
		if( m_keyboard == null )
			return;

		// A cancel only refreshes m_text and sends the change notification. Only the done branch
		// sets this flag, so after a cancel the component stays open until done is seen or Close
		// is called.
		bool isDone = false;
		//	キャンセルされた
		if( m_keyboard.wasCanceled )
		{
			//	文字列取得
			m_text	= ConvText( m_keyboard.text );
			
			//	描画の変更通知メソッド
			if( string.IsNullOrEmpty( m_OnChangedFunc ) == false )
				m_EventReceiver.SendMessage( m_OnChangedFunc, m_text, SendMessageOptions.DontRequireReceiver );
		}
		
		//	キーボードから完了を受信
		if( m_keyboard.done )
		{
			//	文字列取得
			m_text	= ConvText( m_keyboard.text );
			
			//	描画の変更通知メソッド
			if( string.IsNullOrEmpty( m_OnDoneFunc ) == false )
				m_EventReceiver.SendMessage( m_OnDoneFunc, m_text, SendMessageOptions.DontRequireReceiver );

			isDone = true;
		}
		
		// Closing after the notification lets the receiver handle the final text first; m_text and
		// the Text property keep that value after closing.
		if( isDone ) {
			//	キーボードを閉じる
			Close();
		}
	}


	//----------------------------------------------------
	/*!	キーボード描画								@param[out]		戻り値は常にtrue */
	/*
	 * @param	_text			[in]	テキスト
	 * @param	_max_char_num	[in]	文字数制限(全角・半角関係なし)
	 * @param	_is_multiline	[in]	複数行入力か
	 * @param	_is_number_only	[in]	数字のみ入力可能か
	 */
	//----------------------------------------------------
	public bool Open( string _text, int _max_char_num, bool _is_multiline = false, bool _is_number_only = false  )
	{
		//	テキスト
		m_text			= _text;

		//	入力可能な最大文字数
		m_max_char_num	= _max_char_num;

		// The native keyboard is given the text, the keyboard type, autocorrection off and the
		// multiline flag; the character limit is applied only when text is read back.
		m_is_multiline	= _is_multiline;

		//	キーボード描画開始
		m_keyboard = TouchScreenKeyboard.Open(
 				_text,
				_is_number_only ? TouchScreenKeyboardType.NumberPad : TouchScreenKeyboardType.Default,
				false,
				_is_multiline
			);

		//	フラグオン
		m_is_open		= true;

		return true;
	}


	//----------------------------------------------------
	/*!	キーボードを閉じる */
	//----------------------------------------------------
	public void Close()
	{
		// Hides the native keyboard and drops the reference; OnDisable and OnDestroy call this
		// too, and with no keyboard it only clears the open flag.
		if( m_keyboard!=null )
		{
			m_keyboard.active = false;
			m_keyboard        = null;
		}

		m_is_open	= false;
	}


	//----------------------------------------------------
	/*!	テキストを加工

		@note	入力可能最大文字数でのカットを処理
	*/
	//----------------------------------------------------
	private string ConvText( string _text )
	{
		// Cuts by UTF-16 char count: with a limit of 4, abcdef becomes abcd and abc stays abc; a
		// negative limit makes Substring throw.
		return _text.Substring( 0, Mathf.Min( m_max_char_num, _text.Length ) );
	}
}
