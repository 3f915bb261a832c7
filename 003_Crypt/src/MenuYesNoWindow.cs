/*
 * Runs a modal yes/no dialog as a coroutine. ShowWindow fades the panel in, turns input on, and
 * waits until a button press settles the answer. It then fades out, reports the answer through
 * EndEvent, and hides or destroys itself. Presses arrive through OnButtonClick and reach
 * OnClickButton, which records Result and sets the flag that ShowWindow polls each frame.
 * ResetParam clears every option and callback and runs in Awake, so callers set these after it and
 * before starting ShowWindow.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// YES・NO ウィンドウ.
/// ShowWindow shows the window, waits for the Yes or No button (their MenuCommonButton sends
/// OnButtonClick here), gives the answer to ClickEvent, fades out and calls EndEvent with
/// the answer. With IsClickEndYes false a Yes keeps the window open for another question.
/// </summary>
public class MenuYesNoWindow : MonoBehaviour
{
	public delegate void OnFadeEvent();
	public delegate void OnClickEvent( bool _is_yes );
	public delegate void OnEndEvent( bool _is_yes );

	[SerializeField] private GameObject	m_Window = null;		// ウィンドウ本体.
	[SerializeField] private UIPanel	m_Panel = null;
	[SerializeField] private GameObject	m_Win = null;			// 白背景.
	[SerializeField] private UISprite	m_WinSpr = null;
	[SerializeField] private UILabel	m_WinText = null;
	[SerializeField] private GameObject	m_Yes = null;
	[SerializeField] private GameObject	m_No = null;
	[SerializeField] private UISprite	m_YesSpr = null;
	[SerializeField] private UILabel	m_YesText = null;
	[SerializeField] private UILabel	m_NoText = null;
	[SerializeField] private BoxCollider m_BackCollision = null;	// 背景マスク.
	[SerializeField] private UISprite	m_BackSprite = null;		// 背景の暗幕.

	private float	m_dark_alpha = 0.5f;
	/// <summary>
	/// Set once an answer ends the wait; ShowWindow clears it at each start.
	/// </summary>
	private bool	m_is_clicked = false;

	public bool IsShow { get; set; }
	public bool Result { get; private set; }
	public float FadeTime { get; set; }
	public bool IsUseFadeIn { get; set; }
	public bool IsUseFadeOut { get; set; }
	public bool IsAutoDelete { get; set; }
	public bool IsAutoResize { get; set; }
	/// <summary>
	/// YES で閉じるかどうか. false なら YES でも開いたまま (NO は常に閉じる).
	/// </summary>
	public bool IsClickEndYes { get; set; }

	public OnFadeEvent FadeInEvent { get; set; }
	public OnFadeEvent FadeOutEvent { get; set; }
	/// <summary>
	/// 入力待ちの直前.
	/// </summary>
	public OnFadeEvent PreWaitYesNoEvent { get; set; }
	public OnClickEvent ClickEvent { get; set; }
	public OnEndEvent EndEvent { get; set; }

	public GameObject Window { get { return m_Window; } set { m_Window = value; } }
	public GameObject WinRoot { get { return m_Win; } set { m_Win = value; } }
	public UIPanel Panel { get { return m_Panel; } set { m_Panel = value; } }
	public UISprite WinSpr { get { return m_WinSpr; } set { m_WinSpr = value; } }
	public UILabel WinText { get { return m_WinText; } set { m_WinText = value; } }
	public GameObject Yes { get { return m_Yes; } set { m_Yes = value; } }
	public GameObject No { get { return m_No; } set { m_No = value; } }
	public UISprite YesSpr { get { return m_YesSpr; } set { m_YesSpr = value; } }
	public UILabel YesText { get { return m_YesText; } set { m_YesText = value; } }
	public UILabel NoText { get { return m_NoText; } set { m_NoText = value; } }
	public BoxCollider BackCollision { get { return m_BackCollision; } set { m_BackCollision = value; } }
	public UISprite BackSprite { get { return m_BackSprite; } set { m_BackSprite = value; } }

	public float DarkAlpha
	{
		get { return m_dark_alpha; }
		set { m_dark_alpha = value; }
	}

	public bool IsUseBackDark
	{
		// Whether the background is dark is read back from the sprite's alpha, so with no
		// BackSprite this is always false.
		get { return m_BackSprite != null && m_BackSprite.alpha > 0; }
		set
		{
			if( m_BackSprite != null )
			{
				m_BackSprite.alpha = value ? m_dark_alpha : 0;
			}
		}
	}

	void Awake()
	{
		ResetParam();
	}

	/// <summary>
	/// パラメーターリセット.
	/// </summary>
	public void ResetParam()
	{
		if( m_Window != null )
		{
			m_Window.transform.localPosition = new Vector3( 320f, -530f, 0f );
		}
		IsShow = false;
		Result = false;
		FadeTime = 0.25f;
		IsUseFadeIn = true;
		IsUseFadeOut = true;
		IsAutoDelete = false;
		IsAutoResize = false;
		IsClickEndYes = true;
		// Goes through the property setter, so this also sets the back sprite's alpha to zero.
		IsUseBackDark = false;
		FadeInEvent = null;
		FadeOutEvent = null;
		PreWaitYesNoEvent = null;
		ClickEvent = null;
		EndEvent = null;
	}

	/// <summary>
	/// YES・NO ボタン (MenuCommonButton) から.
	/// </summary>
	public void OnButtonClick( GameObject _obj )
	{
		if( _obj == m_Yes )
		{
			OnClickButton( true );
		}
		else if( _obj == m_No )
		{
			OnClickButton( false );
		}
	}

	private void OnClickButton( bool _is_yes )
	{
		// Presses are dropped while the window is not shown or after an answer was taken, so a
		// second press cannot report again.
		if( !IsShow || m_is_clicked )
		{
			return;
		}
		Result = _is_yes;
		if( ClickEvent != null )
		{
			ClickEvent( _is_yes );
		}
		// With IsClickEndYes off, Yes still sets Result and fires ClickEvent, but the flag stays
		// unset and the window keeps waiting. No always ends the wait.
		if( _is_yes && !IsClickEndYes )
		{
			return;
		}
		m_is_clicked = true;
	}

	/// <summary>
	/// ウィンドウ表示. 答えが出て閉じ終わると終わる.
	/// </summary>
	public IEnumerator ShowWindow()
	{
		// Remembers whether UI control was on beforehand, so the end turns it back on only in that
		// case. Input is off during both fades and is on only while waiting for a press.
		bool is_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();

		m_is_clicked = false;
		Result = false;
		gameObject.SetActive( true );
		IsShow = true;

		if( IsAutoResize && m_WinText != null && m_WinSpr != null )
		{
			// Vector3.Max keeps each axis at least its current size, so auto-resize can grow the
			// window to fit the text but never shrinks it.
			m_WinSpr.transform.localScale = Vector3.Max( m_WinSpr.transform.localScale, MenuUtil.CalcWindowSize( m_WinText, m_WinText.transform.localScale ) );
		}

		// フェードイン.
		if( FadeInEvent != null )
		{
			FadeInEvent();
		}
		IEnumerator fade_in = Fade( 0.0f, 1.0f, IsUseFadeIn );
		// Stepping the inner enumerator here and yielding its values runs the fade inside this
		// coroutine, one frame per step.
		while( fade_in.MoveNext() )
		{
			yield return fade_in.Current;
		}

		if( PreWaitYesNoEvent != null )
		{
			PreWaitYesNoEvent();
		}
		GameManager.EnableUIControl();

		while( !m_is_clicked )
		{
			yield return null;
		}
		GameManager.DisableUIControl();

		// フェードアウト.
		if( FadeOutEvent != null )
		{
			FadeOutEvent();
		}
		IEnumerator fade_out = Fade( 1.0f, 0.0f, IsUseFadeOut );
		while( fade_out.MoveNext() )
		{
			yield return fade_out.Current;
		}

		if( is_ctrl )
		{
			GameManager.EnableUIControl();
		}
		// IsShow goes false before EndEvent, so OnClickButton ignores any press from then on.
		// EndEvent runs before the object is deactivated or destroyed.
		IsShow = false;
		if( EndEvent != null )
		{
			EndEvent( Result );
		}
		gameObject.SetActive( false );

		if( IsAutoDelete )
		{
			Object.Destroy( gameObject );
		}
	}

	private IEnumerator Fade( float _from, float _to, bool _is_use )
	{
		float time = 0.0f;
		// With fading off, or with FadeTime zero or less, the loop is skipped and the end alpha is
		// set at once, so there is no division by zero. Example: FadeTime 0.25 with frames of 0.1
		// s gives 0.4, 0.8, then 1.0 for a fade in.
		while( _is_use && time < FadeTime )
		{
			time = Mathf.Min( time + Time.deltaTime, FadeTime );
			SetAlpha( Mathf.Lerp( _from, _to, time / FadeTime ) );
			yield return null;
		}
		SetAlpha( _to );
	}

	private void SetAlpha( float _alpha )
	{
		if( m_Panel != null )
		{
			m_Panel.alpha = _alpha;
		}
		if( m_BackCollision != null )
		{
			// The back collider is enabled whenever the panel is at all visible, so it catches
			// touches meant for what lies behind it.
			m_BackCollision.enabled = _alpha > 0;
		}
	}
}
