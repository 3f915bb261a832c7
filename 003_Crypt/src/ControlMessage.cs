/*
 * A single shared instance shows a short on-screen message, either as text (one line, or two lines
 * split at a newline) or as an image loaded in the background, and fades it in and out. Callers
 * first set the content with Setup, SetupForText or SetupImage. Each of these hides the panel,
 * resets the tweens and sets depth, position and colours. Then Open fades in, holds and fades out,
 * while OpenNotClose only fades in and leaves CloseAlpha or Close to end it. Image loads are
 * tracked by handle and polled in Update, and only the newest handle's texture is shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ControlMessage : MonoBehaviour
{

	[SerializeField]
	private UILabelGradation	m_one_line_text;
	[SerializeField]
	private UILabelGradation	m_line_0_text;
	[SerializeField]
	private UILabelGradation	m_line_1_text;
	[SerializeField]
	private UITexture		m_telop_texture;
	[SerializeField]
	private UIPanel			m_panel;
	[SerializeField]
	private UISprite			m_base;
	[SerializeField]
	private Camera			m_camera;
	[SerializeField]
	private UIPanel			m_panelEvent;
	public enum ApperPos
	{
		Top,		// 通常の大枠を浮かせただけ
		FeverTop,	// fever時
		Bottom,		// 通常の大枠の下に配置
		BottomField, // 下にゲージとかあるとき
		CharaMake, // キャラメイクの上で設定した時
		MakePuzzle, // 開発中パズルの上
	};
	public class FontColorPreset
	{
		public Color	m_font_color		= Color.white;
		public Color	m_grad_top_color	= Color.white;
		public Color	m_grad_bottom_color	= Color.white;
		public Color	m_effect_color		= Color.white;
		public void Apply( UILabelGradation _label )
		{
			_label.color = m_font_color;
			_label.TopColor = m_grad_top_color;
			_label.BottomColor = m_grad_bottom_color;
			_label.effectColor = m_effect_color;
		}
	}
	/// <summary>
	/// Indexed by (int)ColorPresetType, so entry order must match that enum: 0 is Default and 1 is
	/// Heal. m_font_color is left white in both entries.
	/// </summary>
	private static readonly FontColorPreset[] COLOR_PRESET = new FontColorPreset[]
	{
		new FontColorPreset()
		{
			m_effect_color		= new Color32( 105, 37, 0, 255 ),
			m_grad_top_color	= new Color32( 254, 204, 14, 255 ),
			m_grad_bottom_color	= new Color32( 242, 91, 1, 255 ),
		},
		new FontColorPreset()
		{
			m_effect_color		= new Color32( 0, 56, 16, 255 ),
			m_grad_top_color	= new Color32( 26, 218, 28, 255 ),
			m_grad_bottom_color	= new Color32( 184, 244, 126, 255 ),
		},
	};
	/// <summary>
	/// Used directly as an index into COLOR_PRESET, so any value added here needs a matching preset
	/// entry or SetupForText indexes out of range.
	/// </summary>
	public enum ColorPresetType
	{
		Default,
		Heal,
	};

	public enum Mode
	{
		Text,
		Texture,
	};
	public enum DepthLevel
	{
		System,
		TrapRoulette,
	}
	/// <summary>
	/// Does nothing when no instance exists. An enum value without a case leaves the camera depth
	/// unchanged.
	/// </summary>
	public static void SetDepthLevel( DepthLevel _depth )
	{
		if( sm_instance == null ) return;
		switch( _depth )
		{
		case DepthLevel.System:			sm_instance.m_camera.depth = 15f; break;
		case DepthLevel.TrapRoulette:	sm_instance.m_camera.depth = 51f; break;
		}
	}

	private static ControlMessage	sm_instance = null;
	public 	static ControlMessage	Instance { get { return sm_instance; } }

	/// <summary>
	/// True while the panel is active, that is from Open until the fade-out callback or Close
	/// deactivates it.
	/// </summary>
	public static bool IsShowing
	{
		get
		{
			if( sm_instance == null ) return false;
			return sm_instance.m_panel.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Has no instance check, so reading this before Awake has registered an instance throws.
	/// </summary>
	public static UIPanel PanelEvent
	{
		get
		{
			return sm_instance.m_panelEvent;
		}
	}

	[SerializeField]
	private float	m_show_second		= 2.5f;
	[SerializeField]
	private float	m_fade_in_duration	= 0.3f;
	[SerializeField]
	private float	m_fade_out_duration	= 0.3f;

	/// <summary>
	/// Chooses whether Update applies a finished texture load and whether OpenMessage waits for the
	/// texture.
	/// </summary>
	private Mode	m_mode		= Mode.Text;
	// ロードしているアセットのリスト
	private List<int> m_load_hdl_list = new List<int>();
	// 最後にリクエストしたハンドル
	private int m_newest_load_hdl;
	/// <summary>
	/// Holds the chain built by Open, which runs OpenMessage and then CloseMessage.
	/// </summary>
	private CoroutineTask m_task;
	/// <summary>
	/// One-shot suppression flag set by Setup. When it is false, the next Open or OpenNotClose
	/// shows nothing and only sets it back to true.
	/// </summary>
	private bool m_enable_show = true;


	/// <summary>
	/// Only the first instance becomes the shared one. Later instances just hide their own panel
	/// and are never reached by the static methods.
	/// </summary>
	void Awake()
	{
		if( sm_instance == null )
		{
			sm_instance = this;
			m_one_line_text.text = string.Empty;
			m_line_0_text.text = string.Empty;
			m_line_1_text.text = string.Empty;
			SetDepthLevel( DepthLevel.System );
			m_panel.gameObject.SetActive( false );
		}
		else
		{
			if( m_panel.gameObject.activeSelf )
			{
				m_panel.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Polls every outstanding load handle. Finished handles are released and collected in a
	/// separate list, because removing from m_load_hdl_list inside its own foreach would throw.
	/// </summary>
	void Update()
	{
		List<int> removeAsset = new List<int>();
		foreach ( int id in m_load_hdl_list )
		{
			if ( AssetLoader.IsDone( id ) )
			{
				// 最後にロードしていしたものの時だけテクスチャの変更を行う
				if ( id == m_newest_load_hdl && m_mode == Mode.Texture )
				{
					m_telop_texture.enabled = true;
					m_telop_texture.mainTexture = AssetLoader.GetAsset<Texture2D>( id );
					m_telop_texture.MakePixelPerfect();
					// Runs after MakePixelPerfect so the scale tween starts from the texture's
					// native size.
					ControlMessage.SetTextureSize();
				}
				AssetLoader.Delete( id );
				removeAsset.Add( id );
			}
		}
		foreach ( int id in removeAsset )
		{
			m_load_hdl_list.Remove( id );
		}
	}
	/// <summary>
	/// 表示の切り替え
	/// </summary>
	public static void Setup( string _system_text_id, DepthLevel _depth = DepthLevel.System, ApperPos apper_pos = ApperPos.Top, ColorPresetType _preset = ColorPresetType.Default )
	{
		// Looks up the message text by id. The show condition for that id then decides whether the
		// next Open is skipped once.
		string message = GameDataManager.SystemText.SearchTextString( _system_text_id );
		// 表示と非表示の切り替えを行います
		if( sm_instance )
		{
			sm_instance.m_enable_show = GameDataManager.ControlMessageCond.IsEnableMessageShow( _system_text_id );
		}
		SetupForText( message, _depth, apper_pos, _preset );
	}
	/// <summary>
	/// 表示の切り替え
	/// </summary>
	public static void SetupForText( string _system_text, DepthLevel _depth = DepthLevel.System, ApperPos apper_pos = ApperPos.Top, ColorPresetType _preset = ColorPresetType.Default )
	{
		if( sm_instance == null )
		{
			return;
		}

		string text = _system_text;
		if ( sm_instance.m_panel.gameObject.activeSelf )
		{
			sm_instance.m_panel.gameObject.SetActive( false );
		}
		sm_instance.m_mode = Mode.Text;

		sm_instance.m_one_line_text.gameObject.SetActive( true );
		sm_instance.m_line_0_text.gameObject.SetActive( true );
		sm_instance.m_line_1_text.gameObject.SetActive( true );
		sm_instance.m_telop_texture.gameObject.SetActive( false );
		// 改行でテキストを分け、それぞれにあてかう
		// 改行がないときは片方ずつ入っている状態
		// 改行が１つあるときは２行用の方に入れる
		// テキスト表示時はテクスチャを非表示する
		sm_instance.m_telop_texture.enabled = false;
		sm_instance.m_telop_texture.mainTexture = null;
		sm_instance.m_telop_texture.material = null;
		SetDepthLevel( _depth );

		if( text.Contains( "\n" ) == false )
		{
			sm_instance.m_one_line_text.text = text;
			sm_instance.m_line_0_text.text = string.Empty;
			sm_instance.m_line_1_text.text = string.Empty;
		}
		else
		{
			// Only the first two pieces are used, so in "A\nB\nC" the "C" is dropped.
			string[] buf = text.Split( new char[] { '\n' } );
			sm_instance.m_line_0_text.text = buf[0];
			sm_instance.m_line_1_text.text = buf[1];
			sm_instance.m_one_line_text.text = string.Empty;
		}
		// 位置設定
		sm_instance.m_panel.transform.localPosition = GetApparPos( apper_pos );
		// 色設定
		FontColorPreset preset = COLOR_PRESET[(int)_preset];
		// All three labels get the same preset, whichever of them ends up holding the text.
		preset.Apply( sm_instance.m_line_0_text );
		preset.Apply( sm_instance.m_line_1_text );
		preset.Apply( sm_instance.m_one_line_text );
		// 文字サイズ変更
		SetNormalSizeFont();
		// The font sizes were just reset to normal, so an earlier SetSmallSizeFont or SetFontSize
		// does not carry over. TweenReset leaves the panel at alpha 0, so the next Open fades in
		// from transparent.
		TweenReset();
	}
	/// <summary>
	/// 画像を表示するもの
	/// </summary>
	/// <param name="_sprite_name"></param>
	public static void SetupImage( string _sprite_name, DepthLevel _depth = DepthLevel.System, ApperPos apper_pos = ApperPos.Top )
	{
		if( sm_instance == null )
		{
			return;
		}

		if( sm_instance.m_panel.gameObject.activeSelf )
		{
			sm_instance.m_panel.gameObject.SetActive( false );
		}
		sm_instance.m_mode = Mode.Texture;
		// テキストを確実になしにする
		sm_instance.m_one_line_text.gameObject.SetActive( false );
		sm_instance.m_line_0_text.gameObject.SetActive( false );
		sm_instance.m_line_1_text.gameObject.SetActive( false );
		// テクスチャをアクティブに
		sm_instance.m_telop_texture.gameObject.SetActive( true );
		// The texture stays disabled until Update applies the loaded asset, and OpenMessage waits
		// on this enabled flag.
		sm_instance.m_telop_texture.enabled = false;
		sm_instance.m_telop_texture.mainTexture = null;
		sm_instance.m_telop_texture.material = null;
		SetDepthLevel( _depth );
		// 表示Oss出し方を指定した場所に設定する
		sm_instance.m_panel.transform.localPosition = GetApparPos( apper_pos );
		TweenReset();
		// Loads "Menu/Image/ControlMessage/<name>.png". For example, "clear" loads
		// "Menu/Image/ControlMessage/clear.png".
		int load_hdl = AssetLoader.LoadRequest(
							"Menu/Image/ControlMessage/" + _sprite_name + ".png",
							null,
							AssetLoader.COMMON_PRIORITY
							);
		sm_instance.m_load_hdl_list.Add( load_hdl );
		// Overwriting the newest handle makes any still-pending earlier load be discarded when it
		// finishes.
		sm_instance.m_newest_load_hdl = load_hdl;
	}
	/// <summary>
	/// Returns a downward offset in panel-local units. For example, Bottom gives (0, -876, 0), and
	/// an unlisted value falls back to zero like Top.
	/// </summary>
	private static Vector3 GetApparPos( ApperPos _pos )
	{
		switch( _pos )
		{
		case ApperPos.Top:		return Vector3.zero;
		case ApperPos.Bottom:	return Vector3.down * 876f;
		case ApperPos.FeverTop:	return Vector3.down * 33f;
		case ApperPos.BottomField:	return Vector3.down * 700f;
		case ApperPos.CharaMake: return Vector3.down * 558f;
		case ApperPos.MakePuzzle: return Vector3.down * 484f;
		default:				return Vector3.zero;
		}
	}

	/// <summary>
	/// Sets the panel alpha to 0 and rewinds the alpha tween and every label and texture scale
	/// tween that exists. This way each new message starts its animation from the beginning.
	/// </summary>
	public static void TweenReset()
	{
		if( sm_instance == null )
		{
			return;
		}
		sm_instance.m_panel.alpha = 0;
		TweenAlpha alpha = sm_instance.m_panel.gameObject.GetComponent<TweenAlpha>();
		if( alpha != null )
		{
			alpha.duration = 0f;
			alpha.Play( true );
			alpha.Reset();
		}
		TweenScale scale = sm_instance.m_line_0_text.GetComponent<TweenScale>();
		if( scale != null )
		{
			scale.Reset();
		}
		scale = sm_instance.m_line_1_text.GetComponent<TweenScale>();
		if( scale != null )
		{
			scale.Reset();
		}
		scale = sm_instance.m_one_line_text.GetComponent<TweenScale>();
		if( scale != null )
		{
			scale.Reset();
		}
		// テクスチャ用
		scale = sm_instance.m_telop_texture.GetComponent<TweenScale>();
		if( scale != null )
		{
			scale.Reset();
		}
	}

	/// <summary>
	/// StopAllCoroutines ends any earlier open, hold or close chain before the new one starts.
	/// </summary>
	public static void Open()
	{
		if( sm_instance == null )
		{
			return;
		}
		if( !sm_instance.m_enable_show )
		{
			sm_instance.m_enable_show = true;
			return;
		}
		sm_instance.m_panel.gameObject.SetActive( true );
		sm_instance.StopAllCoroutines();
		// OpenMessage waits for the texture when needed, fades in and holds for m_show_second, and
		// the chained CloseMessage then fades out.
		sm_instance.m_task = new CoroutineTask( sm_instance.OpenMessage() );
		sm_instance.m_task = sm_instance.m_task.ContinuousTask( sm_instance.CloseMessage() );
		sm_instance.StartCoroutine( sm_instance.m_task );
	}
	/// <summary>
	/// Same as Open without the fade-out, so the panel stays visible until CloseAlpha or Close is
	/// called.
	/// </summary>
	public static void OpenNotClose()
	{
		if( sm_instance == null )
		{
			return;
		}
		if( !sm_instance.m_enable_show )
		{
			sm_instance.m_enable_show = true;
			return;
		}
		sm_instance.m_panel.gameObject.SetActive( true );
		sm_instance.StopAllCoroutines();
		sm_instance.StartCoroutine( sm_instance.OpenMessage() );
	}
	/// <summary>
	/// Starts the fade-out without stopping other coroutines.
	/// </summary>
	public static void CloseAlpha()
	{
		if( sm_instance == null )
		{
			return;
		}
		sm_instance.StartCoroutine( sm_instance.CloseMessage() );
	}

	/// <summary>
	/// Hides the panel at once without a fade and leaves the texture assigned.
	/// </summary>
	public static void Close()
	{
		if( sm_instance == null )
		{
			return;
		}
		sm_instance.m_panel.gameObject.SetActive( false );
	}

	public IEnumerator OpenMessage()
	{
		//最後にロードしていたものがテクスチャだったら、
		//一番最後にロードしていたものが読み込めるまで待つ
		//読み込めたらフェードインする
		if ( m_mode == Mode.Texture )
		{
			// If Update already applied the texture before Open, it is enabled here. Otherwise the
			// loop waits frame by frame until Update enables it, so the fade-in never starts on an
			// empty image.
			if( m_telop_texture.mainTexture != null )
			{
				m_telop_texture.enabled = true;
			}
			while( !m_telop_texture.enabled )
			{
				yield return null;
			}
		}
		TweenAlpha alpha = sm_instance.m_panel.gameObject.GetComponent<TweenAlpha>();
		if( alpha != null )
		{
			// Played backward with zero duration to return the tween to its start, before the real
			// fade-in duration is set.
			alpha.duration = 0f;
			alpha.Play( false );
			alpha.duration = m_fade_in_duration;
			m_panel.alpha = 0;
			// Clears a fade-out callback left by an earlier CloseMessage, so that callback cannot
			// hide this new message.
			alpha.onFinished = null;
			TweenScale scale = null;
			if( m_mode == Mode.Text )
			{
				// A non-empty single-line label means the text had no newline, so only that label
				// pops. Otherwise both line labels are scaled.
				if ( sm_instance.m_one_line_text.text != string.Empty )
				{
					scale = sm_instance.m_one_line_text.GetComponent<TweenScale>();
					if ( scale != null )
					{
						scale.Reset();
						scale.Play( true );
					}
				}
				else
				{
					scale = sm_instance.m_line_0_text.GetComponent<TweenScale>();
					if ( scale != null )
					{
						scale.Reset();
						scale.Play( true );
					}
					scale = sm_instance.m_line_1_text.GetComponent<TweenScale>();
					if ( scale != null )
					{
						scale.Reset();
						scale.Play( true );
					}
				}
			}
			else
			{
				scale = sm_instance.m_telop_texture.GetComponent<TweenScale>();
				if( scale != null )
				{
					scale.Reset();
					scale.Play( true );
				}
			}
			alpha.Reset();
			alpha.Play( true );
		}
		// The hold starts right after the fade-in begins, so m_show_second includes the fade-in
		// time. When chained by Open, CloseMessage runs after this.
		yield return new WaitForSeconds( m_show_second );
	}

	/// <summary>
	/// Plays the panel alpha tween backward over m_fade_out_duration. Its callback clears the
	/// texture, hides the panel and then removes itself so it fires only once. Without a TweenAlpha
	/// the panel is not hidden here.
	/// </summary>
	private IEnumerator CloseMessage()
	{
		TweenAlpha alpha = sm_instance.m_panel.gameObject.GetComponent<TweenAlpha>();
		if( alpha != null )
		{
			alpha.duration = m_fade_out_duration;
			alpha.Play( false );
			alpha.onFinished = ( x ) =>
			{
					m_telop_texture.mainTexture = null;
					m_telop_texture.material = null;
				m_panel.gameObject.SetActive( false );
				x.onFinished = null;
			};
		}
		yield return null;
	}

	/// <summary>
	/// Every label scales from 45 to 49. This throws if there is no instance or a label lacks a
	/// TweenScale.
	/// </summary>
	public static void SetSmallSizeFont()
	{
		TweenScale scale = sm_instance.m_line_0_text.GetComponent<TweenScale>();
		scale.from = new Vector3( 45, 45, 0 );
		scale.to = new Vector3( 49, 49, 0 );
		scale = sm_instance.m_line_1_text.GetComponent<TweenScale>();
		scale.from = new Vector3( 45, 45, 0 );
		scale.to = new Vector3( 49, 49, 0 );
		scale = sm_instance.m_one_line_text.GetComponent<TweenScale>();
		scale.from = new Vector3( 45, 45, 0 );
		scale.to = new Vector3( 49, 49, 0 );
	}
	/// <summary>
	/// Called by SetupForText, so each text message starts at 51 scaling to 55.
	/// </summary>
	public static void SetNormalSizeFont()
	{
		TweenScale scale = sm_instance.m_line_0_text.GetComponent<TweenScale>();
		scale.from = new Vector3( 51, 51, 0 );
		scale.to = new Vector3( 55, 55, 0 );
		scale = sm_instance.m_line_1_text.GetComponent<TweenScale>();
		scale.from = new Vector3( 51, 51, 0 );
		scale.to = new Vector3( 55, 55, 0 );
		scale = sm_instance.m_one_line_text.GetComponent<TweenScale>();
		scale.from = new Vector3( 51, 51, 0 );
		scale.to = new Vector3( 55, 55, 0 );
	}
	/// <summary>
	/// Changes only the two line labels and leaves the single-line label as it was. For example, 40
	/// gives from (40, 40) to (44, 44).
	/// </summary>
	public static void SetFontSize( float _size )
	{
		TweenScale scale = sm_instance.m_line_0_text.GetComponent<TweenScale>();
		scale.from = new Vector3( _size, _size, 0 );
		scale.to = new Vector3( _size + 4, _size + 4, 0 );
		scale = sm_instance.m_line_1_text.GetComponent<TweenScale>();
		scale.from = new Vector3( _size, _size, 0 );
		scale.to = new Vector3( _size + 4, _size + 4, 0 );
	}

	//テクスチャのtweenスケール設定
	public static void SetTextureSize()
	{
		// Scales from the current size to 10% larger, with z fixed at 1. For example, 200x100
		// grows to 220x110.
		TweenScale scale = sm_instance.m_telop_texture.GetComponent<TweenScale>();
		Vector3 tmp = sm_instance.m_telop_texture.transform.localScale;
		scale.from = tmp;
		scale.to = new Vector3( tmp.x * 1.1f, tmp.y * 1.1f, 1 );
	}
}
