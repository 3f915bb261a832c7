/*
 * A dungeon message window. Setup picks the frame colour and the text, and the window fades in and
 * out by tweening the object's alpha. Show and Hide start a TweenAlpha toward 1 or 0 over the
 * given number of seconds. IsShowing reads the alpha of a UIPanel, which must be on the same
 * object.
 */
using UnityEngine;

// ダンジョン専用メッセージウィンドウ
public class DungeonMineMessage : MonoBehaviour
{
	// メッセージウィンドウモード
	public enum Mode
	{
		Normal = 0,			// 通常時
		Black,				// 黒色の背景用
	};

	//-----------------------------------------------.
	// 外部変数
	[SerializeField]	private UISprite	m_SpriteWindowBlack;	// 窓(黒)
	[SerializeField]	private UISprite	m_SpriteWindowWhite;	// 窓(白)
	[SerializeField]	private UILabel		m_LabelMessage;			// メッセージを表示するラベル
	
	//-----------------------------------------------.
	// モジュールAPI
	void Awake()
	{
	}

	//-----------------------------------------------.
	// 各種機能API

	// モードの設定
	public void Setup( Mode _mode, string _text )
	{
		// Any mode other than Normal or Black leaves both frames as they were; the text is set in
		// every case.
		if ( _mode == Mode.Normal )
		{
			m_SpriteWindowBlack.gameObject.SetActive( false );
			m_SpriteWindowWhite.gameObject.SetActive( true );
		}
		else if ( _mode == Mode.Black )
		{
			m_SpriteWindowBlack.gameObject.SetActive( true );
			m_SpriteWindowWhite.gameObject.SetActive( false );
		}
		
		m_LabelMessage.text = _text;
	}

	// ウィンドウを表示する
	public void Show( float _time = 0.25f )
	{
		TweenAlpha.Begin( this.gameObject, _time, 1.0f );
	}

	// ウィンドウを非表示にする
	public void Hide( float _time = 0.25f )
	{
		TweenAlpha.Begin( this.gameObject, _time, 0.0f );
	}

	// 表示中かどうか
	public bool IsShowing
	{
		// Becomes true as soon as the alpha rises above 0, and during a fade-out it stays true
		// until the tween reaches 0.
		get { return ( this.gameObject.GetComponent< UIPanel >().alpha > 0.0f ); }
	}
}
