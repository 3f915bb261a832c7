using UnityEngine;

/// <summary>
/// 画面全体のフェード.
/// One instance covers the screen with a plain colour (black, or white for a flash). FadeOut takes
/// the cover to full (the screen is hidden), FadeIn takes it away. The instance is made on first
/// use and its Update moves the fade on; IsPlaying stays true until the fade has reached its end.
/// </summary>
public class MenuFade : MonoBehaviour
{
	/// <summary>
	/// フェード用カメラの深度.
	/// </summary>
	public enum FadeDepth
	{
		Bottom		= 20,
		NormalFront	= 40,
		Front		= 80,
		Top			= 90,
	}

	private static MenuFade s_Instance = null;

	private static float s_fade_time = 0.5f;
	private static float s_loading_delay = 0.0f;

	[SerializeField] private UITexture		m_FadeTexture = null;
	[SerializeField] private Camera			m_Camera = null;
	[SerializeField] private BlurUIScript	m_Blur = null;

	private float		m_rate = 0.0f;		// 0:見えている 1:覆われている.
	private float		m_from = 0.0f;
	private float		m_to = 0.0f;
	private float		m_sec = 0.0f;
	private float		m_time = 0.0f;
	private bool		m_is_playing = false;
	private bool		m_is_simple = false;
	private FadeDepth	m_depth = FadeDepth.Bottom;

	/// <summary>
	/// 標準のフェード時間(秒).
	/// </summary>
	public static float FadeTime { get { return s_fade_time; } }

	/// <summary>
	/// 今のフェードの深度.
	/// </summary>
	public static FadeDepth Depth { get { return Instance.m_depth; } }

	public static bool IsBluring
	{
		get { return Instance.m_Blur != null && Instance.m_Blur.IsBluring; }
	}

	private static MenuFade Instance
	{
		get
		{
			if( s_Instance == null )
			{
				GameObject obj = new GameObject( "MenuFade" );
				Object.DontDestroyOnLoad( obj );
				obj.AddComponent<MenuFade>();
			}
			return s_Instance;
		}
	}

	private void Awake()
	{
		if( s_Instance != null && s_Instance != this )
		{
			Object.Destroy( this );
			return;
		}
		s_Instance = this;

		if( m_FadeTexture == null )
		{
			m_FadeTexture = GetComponentInChildren<UITexture>();
		}
		if( m_FadeTexture == null )
		{
			// 覆い用のテクスチャを作り、FadeUIScript に白テクスチャを貼らせる.
			GameObject tex = new GameObject( "FadeTexture" );
			tex.transform.parent = transform;
			m_FadeTexture = tex.AddComponent<UITexture>();
			gameObject.AddComponent<FadeUIScript>();
		}
		if( m_Camera == null )
		{
			m_Camera = GetComponentInChildren<Camera>();
		}
		if( m_Blur == null )
		{
			m_Blur = GetComponentInChildren<BlurUIScript>( true );
		}
		Apply();
	}

	private void OnDestroy()
	{
		if( s_Instance == this )
		{
			s_Instance = null;
		}
	}

	private void Update()
	{
		if( !m_is_playing )
		{
			return;
		}
		m_time += Time.deltaTime;
		float t = ( m_sec > 0.0f ) ? Mathf.Clamp01( m_time / m_sec ) : 1.0f;
		m_rate = Mathf.Lerp( m_from, m_to, t );
		if( t >= 1.0f )
		{
			m_rate = m_to;
			m_is_playing = false;
		}
		Apply();
	}

	private void Apply()
	{
		if( m_FadeTexture != null )
		{
			m_FadeTexture.alpha = m_rate;
			m_FadeTexture.gameObject.SetActive( m_rate > 0.0f );
		}
	}

	private void Play( float _to, bool _is_simple, float _sec, FadeDepth _depth, bool _is_black )
	{
		m_is_simple = _is_simple;
		SetDepth( _depth );
		if( m_FadeTexture != null )
		{
			m_FadeTexture.color = _is_black ? new Color( 0.0f, 0.0f, 0.0f, m_rate ) : new Color( 1.0f, 1.0f, 1.0f, m_rate );
		}
		m_from = m_rate;
		m_to = _to;
		m_sec = _sec;
		m_time = 0.0f;
		m_is_playing = true;
		if( _sec <= 0.0f )
		{
			// 0秒は即座に終わる.
			m_rate = _to;
			m_is_playing = false;
		}
		Apply();
	}

	private void SetDepth( FadeDepth _depth )
	{
		m_depth = _depth;
		if( m_Camera != null )
		{
			m_Camera.depth = (float)_depth;
		}
	}

	/// <summary>
	/// 画面を覆う (黒へ).
	/// </summary>
	public static void PlayFadeOut( bool IsSimple = false, FadeDepth depth = FadeDepth.Bottom )
	{
		PlayFadeOut( IsSimple, s_fade_time, depth, true );
	}

	/// <summary>
	/// 画面を覆う. _sec 秒で終わる. _is_black が false なら白.
	/// </summary>
	public static void PlayFadeOut( bool IsSimple, float _sec, FadeDepth depth = FadeDepth.Bottom, bool _is_black = true )
	{
		Instance.Play( 1.0f, IsSimple, _sec, depth, _is_black );
	}

	/// <summary>
	/// 覆いを取る.
	/// </summary>
	public static void PlayFadeIn( bool IsSimple = false, FadeDepth depth = FadeDepth.Bottom )
	{
		PlayFadeIn( IsSimple, s_fade_time, depth, true );
	}

	/// <summary>
	/// 覆いを取る. _sec 秒で終わる. _is_black が false なら白から.
	/// </summary>
	public static void PlayFadeIn( bool IsSimple, float _sec, FadeDepth depth = FadeDepth.Bottom, bool _is_black = true )
	{
		MenuFade fade = Instance;
		if( fade.m_rate <= 0.0f && !fade.m_is_playing )
		{
			// 見えている画面を一瞬覆ってから戻す (フラッシュ).
			fade.m_rate = 1.0f;
		}
		fade.Play( 0.0f, IsSimple, _sec, depth, _is_black );
	}

	public static bool IsPlaying()
	{
		return Instance.m_is_playing;
	}

	/// <summary>
	/// 覆い終わったかどうか.
	/// </summary>
	public static bool IsFadeOut()
	{
		return !Instance.m_is_playing && Instance.m_rate >= 1.0f;
	}

	/// <summary>
	/// 覆いが取れたかどうか.
	/// </summary>
	public static bool IsFadeIn()
	{
		return !Instance.m_is_playing && Instance.m_rate <= 0.0f;
	}

	public static void SetFadeDepth( int _depth )
	{
		Instance.SetDepth( (FadeDepth)_depth );
	}

	/// <summary>
	/// キャプチャした画面をぼかしながら覆う.
	/// </summary>
	public static void PlayBlurFadeOut( Texture _capture, float _duration, BlurUIScript.BlurType _type, FadeDepth depth )
	{
		MenuFade fade = Instance;
		fade.SetDepth( depth );
		if( fade.m_Blur != null )
		{
			fade.m_Blur.gameObject.SetActive( true );
			fade.m_Blur.PlayBlur( _capture, _duration, _type, false );
		}
	}

	/// <summary>
	/// ぼかしを止めて覆いを取る.
	/// </summary>
	public static void PlayBlurFadeIn( bool IsSimple = false, FadeDepth depth = FadeDepth.Bottom )
	{
		SetActiveBlurFade( false );
		PlayFadeIn( IsSimple, depth );
	}

	public static void SetActiveBlurFade( bool _active )
	{
		MenuFade fade = Instance;
		if( fade.m_Blur != null )
		{
			if( !_active )
			{
				fade.m_Blur.StopBlur();
			}
			fade.m_Blur.gameObject.SetActive( _active );
		}
	}

	/// <summary>
	/// ロード表示までの待ち時間.
	/// </summary>
	public static void SetLodingDelay( float _delay )
	{
		s_loading_delay = _delay;
	}
}
