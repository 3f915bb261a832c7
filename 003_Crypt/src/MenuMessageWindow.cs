/*
 * Shows a message window that blocks UI input, opens, waits for a touch and closes again.
 * ShowWindow drives the whole sequence: it loads a next-page icon and places it under the window,
 * plays the window's opening and closing animations when enabled, and turns UI control back on at
 * the end only if it was on beforehand. ResetParam, called from Awake, restores the defaults that
 * callers change through the properties before showing. FadeIn and FadeOut are separate
 * panel-alpha fades that callers run on their own.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// エフェクト用メッセージウィンドウ.
/// </summary>
public class MenuMessageWindow : MonoBehaviour
{
	/// <summary>
	/// フェードイベント
	/// </summary>
	public delegate void OnFadeEvent();

	/// <summary>
	/// ウィンドウ終了イベント.
	/// </summary>
	public delegate void OnEndEvent();

	/// <summary>
	/// ウィンドウ本体
	/// </summary>
	[SerializeField]
	private GameObject m_Window = null;
	/// <summary>
	/// パネル
	/// </summary>
	[SerializeField]
	private UIPanel m_Panel = null;
	/// <summary>
	/// 白背景
	/// </summary>
	[SerializeField]
	private GameObject m_Win = null;
	/// <summary>
	/// ウィンドウ画像
	/// </summary>
	[SerializeField]
	private UISprite m_WinSpr;
	/// <summary>
	/// メッセージのテキスト
	/// </summary>
	[SerializeField]
	private UILabel m_WinText;

	/// <summary>
	/// 背景マスク用のコライダー.
	/// </summary>
	[SerializeField]
	private BoxCollider m_BackCollision = null;
	/// <summary>
	/// 背景透過用スプライト.
	/// </summary>
	[SerializeField]
	private UISprite m_BackSprite = null;
	/// <summary>
	/// 背景色.
	/// </summary>
	private float m_dark_alpha = 0.5f;
	/// <summary>
	/// カメラ.
	/// </summary>
	[SerializeField]
	private Camera m_Camera = null;

	private bool m_is_wait_click;

	/// <summary>
	/// 次アイコン
	/// </summary>
	public static readonly string MENU_NAME_NEXT_ICON = "NextIcon";



	/// <summary>
	/// 実行したかどうか.
	/// </summary>
	public bool IsShow{ set; get; }
	/// <summary>
	/// フェードタイム.
	/// </summary>
	public float FadeTime{ set; get; }
	/// <summary>
	/// フェードインを使うかどうか.
	/// </summary>
	public bool IsUseFadeIn{ set; get; }
	/// <summary>
	/// フェードアウトを使うかどうか.
	/// </summary>
	public bool IsUseFadeOut{ set; get; }
	/// <summary>
	/// ポップアップ終了時に自動でオブジェクトを削除するかどうか。
	/// </summary>
	public bool IsAutoDelete{ set; get; }

	/// <summary>
	/// フェードイン開始時.
	/// </summary>
	public OnFadeEvent FadeInEvent{ set; get; }
	/// <summary>
	/// フェードアウト開始時.
	/// </summary>
	public OnFadeEvent FadeOutEvent{ set; get; }
	/// <summary>
	/// 終了時.
	/// </summary>
	public OnEndEvent EndEvent{ set; get; }

	public GameObject Window
	{
		get{ return m_Window; }
	}

	public GameObject WinRoot
	{
		get{ return m_Win; }
	}

	public UISprite WinSpr
	{
		get{ return m_WinSpr; }
	}

	public UILabel WinText
	{
		get{ return m_WinText; }
	}

	public UIPanel Panel
	{
		get{ return m_Panel; }
	}

	public float DarkAlpha
	{
		get{
			return m_dark_alpha;
		}
		set{
			m_dark_alpha = value;
		}
	}

	public bool IsUseBackDark
	{
		// Reads as on whenever the back sprite is visible at all; the setter copies DarkAlpha at
		// that moment, so set DarkAlpha before turning this on.
		get{ return m_BackSprite.alpha > 0;}
		set{
			if( value ) {
				m_BackSprite.alpha = m_dark_alpha;
			}
			else {
				m_BackSprite.alpha = 0;
			}
		}
	}

	/// <summary>
	/// Cameraのdepth情報
	/// </summary>
	public float CameraDepth
	{
		get
		{
			return m_Camera.depth;
		}
		set
		{
			m_Camera.depth = value;
		}
	}

	/// <summary>
	/// 起動時処理.
	/// </summary>
	void Awake()
	{
		ResetParam();
		// The object stays inactive until ShowWindow activates it.
		gameObject.SetActive( false );

		if( m_WinText ) {
			// Lowers the text by the font's vertical spacing, once per Awake.
			m_WinText.transform.localPosition -= new Vector3( 0, m_WinText.font.verticalSpacing, 0 );
		}
	}

	/// <summary>
	/// パネルの透過処理.
	/// </summary>
	public void SetAlpha( float _alpha )
	{
		m_Panel.alpha = _alpha;
		// The background collider blocks input only while the panel is visible at all.
		m_BackCollision.enabled = _alpha > 0;
	}

	/// <summary>
	/// パラメーターリセット.
	/// </summary>
	public void ResetParam()
	{
		if( Window != null ) {
			Window.transform.localPosition = new Vector3( 320f, -530f, 0f );	// ウインドウを黄金位置に表示する
		}

		IsShow = false;
		FadeTime = 0.25f;
		IsUseFadeIn = true;
		IsUseFadeOut = true;
		IsUseBackDark = false;
		FadeInEvent = null;
		FadeOutEvent = null;
		EndEvent = null;
		IsAutoDelete = false;
	}

	/// <summary>
	/// アイコン管理用
	/// </summary>
	private GameObject m_next_icon;
	bool m_is_start = false;

	/// <summary>
	/// Start for set up
	/// </summary>
	void Start()
	{
		m_is_start = true;
	}

	void OnDestroy()
	{
		// Removes the icon if the window is destroyed while ShowWindow still holds it.
		if( m_next_icon != null ){
			GameObject.Destroy( m_next_icon.gameObject );
		}
	}

	/// <summary>
	/// ウィンドウ表示.
	/// </summary>
	public IEnumerator ShowWindow(bool _is_next_icon_show = false)
	{
		// Remembered so the end of the sequence restores control only if it was on before.
		bool is_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();

		MenuResourceManager.LoadResource(MENU_NAME_NEXT_ICON);
		// Polls once per frame until loaded; the resource entry is removed right after the icon is
		// instanced.
		while(!MenuResourceManager.IsLoadedResource(MENU_NAME_NEXT_ICON)){
			yield return null;
		}
		m_next_icon = MenuResourceManager.CreateGameObject(MENU_NAME_NEXT_ICON);
		MenuResourceManager.RemoveResource(MENU_NAME_NEXT_ICON);
		//ウィンドウの下部にアイコン設定
		MenuNextIcon next_icon = m_next_icon.GetComponent<MenuNextIcon>();
		if( next_icon ){
			Vector3 pos = m_Window.transform.localPosition;
			// Example: window at y -530 with a sprite 200 tall puts the icon at y -630, the
			// sprite's bottom edge when it is centred.
			pos.y -= WinSpr.transform.localScale.y * 0.5f;
			next_icon.Position = pos;
		}

		gameObject.SetActive( true );
		IsShow = true;
		// The panel stays transparent for two frames after activation, then is shown fully.
		m_Panel.alpha = 0f;
		yield return null;
		yield return null;


		m_Panel.alpha = 1;

		// フェードイン処理.
		if( IsUseFadeIn ) {
			if( FadeInEvent != null ) {
				FadeInEvent();
			}
			bool is_end = false;

			// Without a MenuCommonAnimation on the window root, no opening animation plays and the
			// sequence goes straight on.
			MenuCommonAnimation canm = m_Win.GetComponent<MenuCommonAnimation>();
			if( canm ) {
				canm.PlayListIndex = 0;
				canm.OnCompeteFunc = () =>
				{
					is_end = true;
				};
				canm.RunTween();

				while( !is_end ) {
					yield return null;
				}
			}
		}
		// Input is turned on for the touch wait below even if it was off before showing.
		GameManager.EnableUIControl();

		if( next_icon ) {
			// The flag chooses between Show and the icon's Play coroutine.
			if(_is_next_icon_show){
				next_icon.Show();
			}
			else {
				StartCoroutine(next_icon.Play());
			}
		}

		//タッチ判定
		while ( ( InputTouch.GetTouchCount() == 0 ) ) {
			yield return null;
		}
		GameManager.DisableUIControl();

		// ウィンドウを消す.
		if( m_next_icon != null ){
			GameObject.Destroy( m_next_icon );
		}

		// フェードアウト処理.
		if( IsUseFadeOut ) {
			if( FadeOutEvent != null ) {
				FadeOutEvent();
			}
			bool is_end = false;

			MenuCommonAnimation canm = m_Win.GetComponent<MenuCommonAnimation>();
			if( canm ) {
				canm.PlayListIndex = 1;
				canm.OnCompeteFunc = () =>
				{
					is_end = true;
				};
				canm.RunTween();

				while( !is_end ) {
					yield return null;
				}
			}
		}

		if( is_ctrl ) {
			GameManager.EnableUIControl();
		}

		IsShow = false;
		if( EndEvent != null ) {
			EndEvent();
		}
		gameObject.SetActive( false );

		// With IsAutoDelete the object is destroyed after EndEvent has run, so EndEvent can still
		// use it.
		if( IsAutoDelete ) {
			GameObject.Destroy( gameObject );
		}
	}

	/// <summary>
	/// 画面のフェードイン処理.
	/// </summary>
	public IEnumerator FadeIn()
	{
		// イベント連絡.
		if( FadeInEvent != null ) {
			FadeInEvent();
		}

		float fade_in = 0f;

		// Example: with FadeTime 0.25 at 60 fps alpha rises by about 0.067 per frame for about 15
		// frames, and the Min clamp makes the last step land exactly on 1. A FadeTime of zero
		// skips the loop and leaves alpha as it was.
		while( fade_in < FadeTime ) {
			fade_in = Mathf.Min( fade_in + Time.deltaTime, FadeTime );

			// アルファ値を更新.
			SetAlpha( Mathf.Lerp( 0, 1f, fade_in / FadeTime ) );

			// フェスーが終わるまで待機.
			yield return null;
		}

		// One more frame passes after the fade before the coroutine ends.
		yield return null;
	}

	/// <summary>
	/// 画面のフェードアウト処理.
	/// </summary>
	public IEnumerator FadeOut()
	{
		// イベント連絡.
		if( FadeOutEvent != null ) {
			FadeOutEvent();
		}

		float fade_out = 0f;

		while( fade_out < FadeTime ) {
			fade_out = Mathf.Min( fade_out + Time.deltaTime, FadeTime );

			// アルファ値を更新.
			SetAlpha( Mathf.Lerp( 1f, 0f, fade_out / FadeTime ) );

			// フェスーが終わるまで待機.
			yield return null;
		}

		yield return null;
	}
}
