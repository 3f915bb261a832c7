/*
 * Builds a speech bubble: it fills an NGUI text label and name label, picks the window sprites by
 * WindowType, and grows the window to fit the text plus a margin. It then places the window and
 * text for a Left, Right or Center talk position. Both BuildWindowText overloads end in
 * __BuildWindow; the ID overload first looks the name up in the character config. __BuildWindow
 * calls SetWindowPos before SetTextPos, because the text position is read from the window
 * transform after it has been moved. CreateCharaIcon is separate and only sends a texture request
 * that targets m_FaceIcon.
 */
using System;
using UnityEngine;

public class MenuTalkWindow : MonoBehaviour {
	// 会話ウインドウの形態
	public enum WindowType {
		Normal	= 0,	// 敵や味方用のウインドウ
		Player	= 1,	// プレイヤーキャラ用のウインドウ
	}

	/// <summary>
	/// One pair of sprite names per window type. sm_win_spr_names is indexed by the int value of
	/// WindowType, so Normal (0) takes the first pair and Player (1) the second.
	/// </summary>
	struct WindowSprite {
		public string   windowName;		// 会話ウインドウ用の名前
		public string   directName;		// 方向ウインドウ用の名前

		public WindowSprite( string _win_name, string _dir_name ) {
			windowName	= _win_name;
			directName	= _dir_name;
		}
	}

	// typeと添え字を一緒に
	static WindowSprite[] sm_win_spr_names = new WindowSprite[] {
		new WindowSprite( "win_talk",        "win_talk_direct" ),
		new WindowSprite( "win_talk_player", "win_talk_player_direct" ),
	};

	// Variable
	[SerializeField] GameObject			m_FaceIcon;
	[SerializeField] Transform			m_WindowRoot;
	[SerializeField] UISprite			m_Window;
	[SerializeField] UISprite			m_WindowDirect;
	[SerializeField] UILabel			m_Text;
	/// <summary>
	/// Cap, in characters, on the label line width. It is also the divisor in the TextLines
	/// estimate: 31 characters with the default 15 give 31/15+1 = 3 lines.
	/// </summary>
	[SerializeField] int				m_MaxLength = 15;
	/// <summary>
	/// Margin between the text and the window edge. It is applied on both sides, so the window
	/// needs 2*m_BlankText more than the text.
	/// </summary>
	[SerializeField] float				m_BlankText = 20.0f;

	public string TextStr { get; private set; }
	public UILabel Text { get { return m_Text; } }

	[SerializeField] UILabel			m_NameLabel;
	[SerializeField] UISprite			m_NamePlate;
	[SerializeField] UISprite			m_NamePlateShadow;

	private MenuTalk.TalkPosition	m_talk_pos = MenuTalk.TalkPosition.Left;

	//
	// プロパティ
	//
	public UISprite SprWindow => m_Window;
	public MenuTalk.TalkPosition TalkPos => m_talk_pos;

	// 会話ウインドウの行数の概算を返す
	public int TextLines => m_Text ? m_Text.text.Length/m_MaxLength+1 : 0;

	/**
	 * キャラNGUI作成リクエスト
	 */
	public void CreateCharaIcon( TexMergeCtx _ctx, TextureMergeSystem _tex_merge_sys=null ) {
		// A null context leaves the face icon as it is.
		if ( _ctx == null ) {
			return;
		}
		// With a merge system the request and the resize go through it; otherwise IconManager
		// handles the request.
		if ( _tex_merge_sys != null ) {
			// リサイズはマージクラスで行う.
			_tex_merge_sys.CreateRequestNGUIObject( _ctx, m_FaceIcon.gameObject, null );
		} else {
			IconManager.CreateRequestNGUIObject( _ctx, m_FaceIcon.gameObject, false );
		}
	}
	// テクスチャ作成リクエストクラスから
	public void CreateCharaIcon( TexUICtx _ctx, Shader _shader=null ) {
		// A null context sends no request.
		if ( _ctx == null ) {
			return;
		}
		TextureUIHelper.CreateRequestNGUIObject( _ctx, m_FaceIcon.gameObject, _shader, true );
	}

	//
	// 文字列から
	//
	public bool BuildWindowText( string _chr_name, string _text, UIAtlas _atlas_window, UIFont _font_msg, UIFont _font_name, MenuTalk.TalkPosition _talk_pos, WindowType _type ) {
		return __BuildWindow( _chr_name, _text, _atlas_window, _font_msg, _font_name, _talk_pos, _type );
	}

	//
	// ID指定
	//
	public bool BuildWindowText( uint _chr_id, string _text, UIAtlas _atlas_window, UIFont _font_msg, UIFont _font_name, MenuTalk.TalkPosition _talk_pos, WindowType _type ) {
		// An unknown ID returns false before any widget is changed.
		GDSCharaConfig.CharaBase c = GameDataManager.CharaConfig.SearchCharaBase( _chr_id );
		if ( c == null ) {
			return false;
		}

		return __BuildWindow( c.GetName(), _text, _atlas_window, _font_msg, _font_name, _talk_pos, _type );
	}

	//
	// ウインドウメイン生成
	//
	bool __BuildWindow( string _name, string _text, UIAtlas _atlas_window, UIFont _font_msg, UIFont _font_name, MenuTalk.TalkPosition _talk_pos, WindowType _type ) {
		// If any of these five widgets is missing, nothing is changed and the build fails. The
		// name plate and its shadow are optional.
		if (
			!m_FaceIcon ||
			!m_Text		||
			!m_Window	||
			!m_WindowDirect ||
			!m_NameLabel
		) {
			return	false;
		}

		// ウインドウ設定
		m_Window.atlas		= _atlas_window;
		m_WindowDirect.atlas= _atlas_window;
		m_Text.font		= _font_msg;
		m_NameLabel.font= _font_name;

		// UISpriteにはスプライト名で設定できる
		int idx = (int)_type;
		// A type with no entry in the table keeps whatever sprite names the widgets already have.
		if ( idx < sm_win_spr_names.Length ) {
			m_Window.spriteName = sm_win_spr_names[idx].windowName;
			m_WindowDirect.spriteName = sm_win_spr_names[idx].directName;
		}

		// キャラ名設定
		SetupName( _name );

		// タグ置換(アイコン・ボタン画像).
		TextStr = m_Text.ReplaceTag( _text );

		// テキスト設定
		m_Text.text = TextStr;

		// この時点でのラベルサイズ
		{
			// 最大文字数に制限
			m_Text.lineWidth= (int)(m_Text.transform.localScale.x * Mathf.Min( CountMaxWidth(TextStr), m_MaxLength ));
		}
		
		// ラベルサイズの取得
		Vector3 scale = Vector3.Scale( m_Text.relativeSize, m_Text.transform.localScale );
		// relativeSize is read after lineWidth is set, so scale is the size of the wrapped text in
		// local units. The font's vertical spacing is taken off the height.
		scale.y -= _font_msg.verticalSpacing;

		// ウインドウサイズの取得
		Vector3 window_scale = m_Window.transform.localScale;
		// スケール調整
		Vector3 window_target_scale = new Vector3(
			Mathf.Max( window_scale.x, 2.0f*m_BlankText+scale.x ),
			Mathf.Max( window_scale.y, 2.0f*m_BlankText+scale.y )
		);
		// The window only grows, never shrinks. With m_BlankText 20, text 200x60 and a window of
		// 150x100, the target is max(150,240) x max(100,100) = 240x100.
		m_Window.transform.localScale = window_target_scale;

		// Window座標
		SetWindowPos( _talk_pos );

		// Window座標取得してから
		SetTextPos( _talk_pos, scale, window_scale.x == window_target_scale.x, window_scale.y == window_target_scale.y );

		// The position is stored only after a successful build, and TalkPos reports it.
		m_talk_pos = _talk_pos;
		return true;
	}

	/**
	 * ウインドウ位置設定
	 */
	void SetWindowPos( MenuTalk.TalkPosition _talk_pos ) {
		// Leftはデフォルトなので処理なし
		if ( _talk_pos == MenuTalk.TalkPosition.Left ) {
			// Left uses the prefab layout as it is, so no transform is written.
			return;
		}

		// コンテンツ自身の位置
		Vector3 obj_pos = transform.localPosition;

		// ウインドウの位置を取得
		Vector3 root_window_pos = m_WindowRoot.localPosition;
		Vector3 root_window_scale = m_WindowRoot.localScale;
		Vector3 win_pos = m_Window.transform.localPosition;

		//
		// Right方向
		//	X軸に左右反転
		//	その際に、-方向に見切れしないように画面サイズ左にスライドさせる
		//
		if ( _talk_pos == MenuTalk.TalkPosition.Right ) {
			// 左右反転
			obj_pos.x = -obj_pos.x;

			// 左右反転させると見切れが出るので、
			// 全体移動させて見切れを合わさせる
			Vector2 screen_size = Common.UI.ScreenSize;
			// For Right, this object's x is mirrored and the root is flipped with x scale -1. The
			// root is also shifted by the full screen width so the flipped window lands back on
			// screen.
			root_window_pos.x = screen_size.x;

			// ウインドウの反転
			root_window_scale.x = -1.0f;
		} else
		//
		// Center方向
		//	Left方向と同じだけど、位置だけ真ん中
		//
		if ( _talk_pos == MenuTalk.TalkPosition.Center ) {
			// 位置変更前にウインドウの大きさを取得.
			Bounds bnd = NGUIMath.CalculateRelativeWidgetBounds( transform );

			// The bounds are taken before anything moves. With a half screen width of 480 and
			// bounds 300 wide, obj_pos.x becomes 480-150 = 330.
			Vector2 half_size = Common.UI.ScreenHalf;
			obj_pos.x = half_size.x - 0.5f*bnd.size.x;

			// Root and window x are zeroed so that only obj_pos sets the horizontal place.
			root_window_pos.x = 0.0f;

			win_pos.x = 0.0f;
		}
		// All four values are written back for both Right and Center, including the ones left
		// unchanged.
		transform.localPosition = obj_pos;
		m_WindowRoot.localPosition = root_window_pos;
		m_WindowRoot.localScale = root_window_scale;
		m_Window.transform.localPosition = win_pos;
	}

	/**
	 * ウインドウ位置設定
	 */
	void SetTextPos( MenuTalk.TalkPosition _talk_pos, Vector3 _scale, bool _is_short_x, bool _is_short_y ) {
		Vector3 text_lpos = m_Text.transform.localPosition;
		// Left and Right place the text from the window's own transform. Center only shifts the
		// text's current x.
		if ( _talk_pos == MenuTalk.TalkPosition.Right || _talk_pos == MenuTalk.TalkPosition.Left ) {
			// ウインドウを元に
			Vector3 window_pos = m_Window.transform.localPosition;
			Vector3 window_scale = m_Window.transform.localScale;
			// Rightの場合文字列はきっちり右に.
			if ( _talk_pos == MenuTalk.TalkPosition.Right ) {
				// On Right the label is pivoted on its right side.
				m_Text.pivot = UIWidget.Pivot.Right;	//Right
			}

			// Windowの子になる
			m_Text.transform.parent = m_Window.transform.parent;
			
			// X軸は等分、Yは上から
			text_lpos.x = (_is_short_x)
						? window_pos.x + 0.5f*( window_scale.x-_scale.x)	// 左右のスペースが同じように
						: window_pos.x + m_BlankText;						// 左右を文字列に合わせる
			// When the window was larger than needed, the text is centered in it on that axis;
			// otherwise it is inset by m_BlankText. After growth, 0.5*(window-text) equals
			// m_BlankText anyway. For a 240-wide window and a 200-wide text, both branches give
			// window x + 20.
			text_lpos.y = (_is_short_y)
						? window_pos.y - 0.5f*( window_scale.y-_scale.y)	// 上下のスペースが同じように
						: window_pos.y - m_BlankText;						// 上下は文字列に合わせる
		} else
		if ( _talk_pos == MenuTalk.TalkPosition.Center ) {
			// ウインドウの位置を無視して
			text_lpos.x -= m_Window.transform.localPosition.x + m_WindowRoot.localPosition.x;
		}
		m_Text.transform.localPosition = text_lpos;
	}

	/// <summary>
	/// An empty or null name hides the name label and any plates present. Otherwise it sets the
	/// text, keeps the label from passing left of x = 0, and fits the plates to it.
	/// </summary>
	void SetupName( string _name ) {
		if ( !m_NameLabel ) {
			return;
		}
		if ( string.IsNullOrEmpty( _name )) {
			m_NameLabel.gameObject.SetActive( false );
			if ( m_NamePlate ) m_NamePlate.gameObject.SetActive( false );
			if ( m_NamePlateShadow ) m_NamePlateShadow.gameObject.SetActive( false );
			return;
		}
		m_NameLabel.text = _name;

		Vector3 lp = m_NameLabel.transform.localPosition;
		// 名前が左に見切れないように位置を補正
		float center = 0.5f*m_NameLabel.relativeSize.x*m_NameLabel.transform.localScale.x;
		// center is half the label's width in local units. For a label 120 wide at scale 1, center
		// is 60, so a label at x 40 is moved to x 60.
		if ( lp.x < center ) {
			lp.x += center-lp.x;
			m_NameLabel.transform.localPosition = lp;
		}

		// The plates are moved and resized only when both exist. They take the same offset, which
		// brings the plate's x onto the label's x.
		if ( m_NamePlate && m_NamePlateShadow ) {
			// 表示されるテクストにフィッティングさせる.
			float width = m_NameLabel.transform.localScale.x * m_NameLabel.relativeSize.x;
			Vector3 mv = new Vector3( lp.x-m_NamePlate.transform.localPosition.x, 0.0f, 0.0f );
			Vector3 ns = m_NamePlate.transform.localScale;
			UIAtlas.Sprite spr = m_NamePlate.GetAtlasSprite();
			// The plate width is the label width plus the sprite's border (outer minus inner
			// width). A label 120 wide with a 24-wide border gives 144.
			ns.x = width + ( spr.outer.width - spr.inner.width );

			m_NamePlate.transform.localPosition += mv;
			m_NamePlateShadow.transform.localPosition += mv;
			m_NamePlate.transform.localScale = ns;
			m_NamePlateShadow.transform.localScale = ns;
		}
	}

	/// <summary>
	/// Returns the character count of the longest '\n'-separated line, not a pixel width. An empty
	/// string splits into one empty line, which gives 0.
	/// </summary>
	int CountMaxWidth( string _text ) {
		// stringで改行を区切って最大の文字列幅を求める
		string[] split_str = _text.Split( new char[] { '\n' } );
		int ct = split_str.Length;
		int max_width = 0;
		for ( int i = 0; i < ct; ++i ) {
			max_width = Mathf.Max( max_width, split_str[i].Length );
		}
		return max_width;
	}
}
