/*
 * Drives one map spot built from two tagged child objects: an operated side with the image button,
 * collider, main sprite and optional bright and lock sprites, and a correction side that carries
 * the center sprite. Awake finds both by tag. Fade levels are shared by every button through two
 * static alphas. ResetButtonAlpha zeroes them, UpdateButtonAlpha advances them once for the
 * current scale mode, and each instance's UpdateButton then applies them with its own alpha
 * factors, locks or unlocks input, eases its scale and resizes its collider. SetState chooses
 * sprite names, while SetButtonLock and SetControlLock switch appearance and input separately.
 */
using UnityEngine;

/**
 *  @brief フィールドボタンクラス.
 *  任意のスプライトのUIButtonの配置・座標系と、3D空間でのパースやスケール補正などを同時に機能させる.
 *  ボタン二種類使用する
 *  座標系だけのButton1と、スケール補正だけのButton2
 *  役割としては、Button1はユーザが操作するもので、各種アクション操作がある
 *  Button2はUI配置の為に用意したもの
 */

public class FieldButton : MonoBehaviour
{
	/** フィールドアイコンのタグネーム */
	public const string TagFieldIcon = "FieldIcon";
	/** ボタン操作側のタグネーム */
	public const string TagFieldButtonS = "FieldButtonS";
	/** ボタン補正側のタグネーム */
	public const string TagFieldButtonM = "FieldButtonM";
	/** 未開放スポット名 */
	public const string SpriteNamePoint = "fld_point1";
	/** 通行止めスポット名 */
	public const string SpriteNamePointBarrier = "fld_magic";
	/** フィールドボタン画像1 */
	public const string SpriteNameButtonPoint1 = "btn_fld_point1";
	/** フィールドボタン画像2 */
	public const string SpriteNameButtonPoint2 = "btn_fld_point2";
	/** フィールドボタン画像3 */
	public const string SpriteNameButtonPoint3 = "btn_fld_point3";
	/** フィールドボタン画像4 */
	public const string SpriteNameButtonPoint4 = "btn_fld_point4";
	/** フィールドボタン画像5 */
	public const string SpriteNameButtonPoint5 = "btn_fld_point5";
	/** ロックアイコン画像名 */
	public const string SpriteNameLock = "lock";

	/** ボタン状態種別 */
	public	enum State
	{
		/// <summary>
		/// SetState maps Normal to the point3 and point4 sprites and Visited to the point1 and
		/// point2 sprites.
		/// </summary>
		Normal	= 0,
		Visited,
	}

	/** 属性 */
	public enum	Attribute
	{
		/// <summary>
		/// Barrier makes SetState use the barrier sprite for every image button state, whatever
		/// state is passed.
		/// </summary>
		Normal	= 0,
		Barrier,
	}

	/** ボタン操作側 */
	private	GameObject				m_button_s;
	/** ボタン補正側 */
	private	GameObject				m_button_m;
	/** ボタン操作側のコンポーネント */
	private	UIImageButton			m_image_button;
	/** ボタンのコンポーネント取得 */
	private	MenuCommonButton		m_menu_common_button;
	/** 通常状態Spriteのコンポーネント */
	private	UISprite				m_max_sprite;
	/** 通常状態の強調Spriteのコンポーネント */
	private	UISprite				m_max_bright_sprite;
	/** 中心部分のSpriteのコンポーネント */
	private	UISprite				m_center_sprite;
	/** ロックアイコンSprite */
	private	UISprite				m_lock_sprite;
	/** コリジョン */
	private	BoxCollider				m_box_collider;
	/** 共通コンポーネント操作 */
	private MenuCommonObject		m_max_common;

	/** 通常状態Spriteの透明値 */
	private	float					m_max_alpha			= 1.0f;
	/** 通常状態の強調Spriteの透明値 */
	private float					m_max_bright_alpha	= 1.0f;
	/** α値の追加値 */
	private	float					m_offset_alpha		= 1.0f;
	/** 移動可能状態かどうかのフラグ */
	private bool					m_is_around			= false;
	/** 通常状態のコリジョンのサイズ */
	private	Vector3					m_collider_size		= Vector3.one;
	/** コントロール外に設定されてるかのフラグ:用途はMenuStateCtrlをアタッチしてるかしてないやつのみ */
	private	bool					m_is_ctrl_lock		= false;
	/** 中心のフェードアルファ値 */
	private static float			sm_center_sprite_alpha;
	/** 画像のフェードアルファ値 */
	private static float			sm_max_sprite_alpha	= 1.0f;

	/** スポットID */
	public	uint					Id
	{
		get;
		set;
	}
	/** 通常状態の最大アルファ */
	public	float					MaxAlpha
	{
		// Restored by SetButtonLock on unlock, multiplied into the center alpha in Max mode and
		// the max alpha in Center mode, and compared to 1 by IsEnableMove.
		get{ return m_max_alpha; }
		set{ m_max_alpha = value; }
	}
	/** 通常状態の強調最大アルファ */
	public	float					MaxBrightAlpha
	{
		get{ return m_max_bright_alpha; }
		set{ m_max_bright_alpha = value; }
	}
	/** αオフセット */
	public	float					OffsetAlpha
	{
		// Multiplies both shared static alphas before any other factor in UpdateButton, so 0 keeps
		// this button's center and max sprites at alpha 0 whatever the fade.
		get{ return m_offset_alpha; }
		set{ m_offset_alpha = value; }
	}
	/** 移動可能かのフラグ */
	public	bool					IsAround
	{
		// Chooses the scale limit in UpdateButton: the current button grows to 1, other buttons
		// with this flag shrink to 0.75, and the rest shrink to 0.5.
		get{ return m_is_around; }
		set{ m_is_around = value; }
	}
	/** 通常状態のコリジョンのサイズ */
	public	Vector3					ColliderSize
	{
		// Unscaled collider size; UpdateButton divides its x and y by the current offset scale,
		// then scales it by the collider scale argument.
		get{ return m_collider_size; }
		set{ m_collider_size = value; }
	}
	/** ロックされているか */
	public	bool					IsLock
	{
		// SetControlLock ORs this into its argument, so while it is true the collider and button
		// components stay disabled whatever is passed.
		get;
		set;
	}
	/** 開放条件で表示される訪問済みアイコンをロックするか */
	public	bool					IsVisitLock
	{
		get;
		set;
	}
	/** ロックされたアイコンを取得 */
	public	UISprite				LockSprite
	{
		get{ return m_lock_sprite; }
	}
	/** スポットの属性 */
	public	Attribute				Attr
	{
		get;
		set;
	}
	/** 後から行動制限を行うフラグ取得 */
	public	bool					IsControlLock
	{
		// The stored flag counts only while the FieldPoint menu state is Show; any other state
		// reads as false.
		get
		{
			if( MenuStateCtrl.GetMenuState( MenuStateCtrl.MenuMask.FieldPoint ) != MenuStateCtrl.MenuState.Show )
			{
				return false;
			}
			return m_is_ctrl_lock;
		}
		set{ m_is_ctrl_lock = value; }
	}
	
	/** 初期化 */
	private void Awake()
	{
		// Only direct children are scanned; a later child with the same tag overwrites the
		// references taken from an earlier one.
		foreach( Transform tr in transform )
		{
			if( tr.gameObject.tag == TagFieldButtonS )
			{
				m_button_s = tr.gameObject;
				m_menu_common_button = tr.gameObject.GetComponent<MenuCommonButton>();
				m_image_button = tr.gameObject.GetComponent<UIImageButton>();
				// GetComponentInChildren also checks the image button's own object, so the sprite
				// may sit on that object itself.
				m_max_sprite = m_image_button.GetComponentInChildren<UISprite>();
				// Bright and Lock children are optional and their sprites stay null when the
				// prefab lacks them.
				Transform bright_tr = tr.FindChild( "Bright" );
				if( bright_tr != null )
				{
					m_max_bright_sprite = bright_tr.gameObject.GetComponent<UISprite>();
				}
				Transform lock_tr = tr.FindChild( "Lock" );
				if( lock_tr != null )
				{
					m_lock_sprite = lock_tr.gameObject.GetComponent<UISprite>();
				}
				m_box_collider = tr.gameObject.GetComponent<BoxCollider>();
				m_max_common = tr.gameObject.GetComponent<MenuCommonObject>();
			}
			else if( tr.gameObject.tag == TagFieldButtonM )
			{
				m_button_m = tr.gameObject;
				m_center_sprite = tr.gameObject.GetComponent<UISprite>();
			}
		}
		// IsLock is cleared first because SetControlLock ORs it in; the button then starts with
		// its collider and input disabled.
		IsLock = false;
		SetControlLock( true );
	}

	/** ボタンがロック状態かどうかを設定
	 * @param is_lock 設定
	 */
	public	void SetButtonLock( bool _is_lock )
	{
		// Only the visuals and the MenuCommonButton lock flag change here; the collider and
		// enabled states belong to SetControlLock.
		if( m_menu_common_button != null )
		{
			m_menu_common_button.IsLock = _is_lock;
		}
		// 通常状態
		if( m_max_sprite != null )
		{
			// Unlocking restores the max sprite to MaxAlpha and enables it; locking never hides it
			// and only raises an alpha below 1 to 1.
			if( !_is_lock )
			{
				if( m_max_sprite.alpha != m_max_alpha )
				{
					m_max_sprite.alpha = m_max_alpha;
				}
				if( !m_max_sprite.enabled )
				{
					m_max_sprite.enabled = true;
				}
			}
			else if( m_max_sprite.alpha < 1.0f)
			{
				m_max_sprite.alpha = 1.0f;
			}
		}
		// 中央のポチ状態
		if( m_center_sprite != null )
		{
			// Unlocking enables the center sprite without touching its alpha; locking sets its
			// alpha to 0 but leaves it enabled.
			if( !_is_lock )
			{
				if( !m_center_sprite.enabled )
				{
					m_center_sprite.enabled = true;
				}
			}
			else if( m_center_sprite.alpha > 0.0f )
			{
				m_center_sprite.alpha = 0.0f;
			}
		}
	}

	/** 実コントロールをロック状態にする.
	 * 見えなくなった(移動不可能になった)ボタンなどで利用
	 * @param _is_lock  ロックするか
	 */
	public void SetControlLock( bool _is_lock )
	{
		// For example SetControlLock(false) with IsLock true still disables the collider, yet
		// IsControlLock stores the raw false.
		bool is_lock	= _is_lock || IsLock;
		bool is_disable = !is_lock;
		// Each component's enabled flag is written only when it differs from the wanted value.
		if( m_box_collider != null && m_box_collider.enabled != is_disable )
		{
			m_box_collider.enabled = is_disable;
		}
		if( m_image_button != null && m_image_button.enabled != is_disable )
		{
			m_image_button.enabled = is_disable;
		}
		if( m_menu_common_button != null && m_menu_common_button.enabled != is_disable )
		{
			m_menu_common_button.enabled = is_disable;
		}
		IsControlLock = _is_lock;
	}
	
	/** フィールドボタンの状態を設定
		@param _state		フィールドボタンの状態
	*/
	public void SetState( State _state )
	{
		// The barrier branch leaves the max sprite's name and size unchanged.
		if( Attr == Attribute.Barrier )
		{
			m_image_button.normalSprite		= SpriteNamePointBarrier;
			m_image_button.hoverSprite		= SpriteNamePointBarrier;
			m_image_button.pressedSprite	= SpriteNamePointBarrier;
			m_image_button.disabledSprite	= SpriteNamePointBarrier;
		}
		else
		{
			switch( _state )
			{
			case State.Normal:
				if( m_image_button != null )
				{
					m_image_button.normalSprite		= SpriteNameButtonPoint3;
					m_image_button.hoverSprite		= SpriteNameButtonPoint3;
					m_image_button.pressedSprite	= SpriteNameButtonPoint4;
					m_image_button.disabledSprite	= SpriteNameButtonPoint1;
				}
				// The max sprite takes the normal sprite's name, and MakePixelPerfect below
				// resizes it to that sprite.
				m_max_sprite.spriteName = SpriteNameButtonPoint3;
				break;
			case State.Visited:
				if( m_image_button != null )
				{
					m_image_button.normalSprite		= SpriteNameButtonPoint1;
					m_image_button.hoverSprite		= SpriteNameButtonPoint1;
					m_image_button.pressedSprite	= SpriteNameButtonPoint2;
					m_image_button.disabledSprite	= SpriteNameButtonPoint1;
				}
				m_max_sprite.spriteName = SpriteNameButtonPoint1;
				break;
			}
			m_max_sprite.MakePixelPerfect();
		}
	}

	/** 移動可能かどうか */
	public	bool IsEnableMove
	{
		// True only at full MaxAlpha; with 0.5 the button counts as not movable and UpdateButton
		// keeps its controls locked in Center mode.
		get{ return( m_max_alpha >= 1.0f ); }
	}
	/** センタースプライト取得 */
	public	UISprite				CenterSprite
	{
		get{ return m_center_sprite; }
	}
	/** マックススプライト */
	public	UISprite				MaxSprite
	{
		get{ return m_max_sprite; }
	}
	/** ボタン操作側取得 */
	public	GameObject				ButtonS
	{
		get{ return m_button_s; }
	}
	/** ボタン補正側取得 */
	public	GameObject				ButtonM
	{
		get{ return m_button_m; }
	}

	/** 光度高めのアイコンを生成.
	 * @param _atlas		アトラス
	 * @param _sprite_name	スプライト名
	 */
	public void CreateBrightIcon( UIAtlas _atlas,  string _sprite_name )
	{
		// Each call adds a new Bright child with depth 1; its starting alpha is the max sprite
		// alpha times MaxBrightAlpha, for example 0.8 × 0.5 = 0.4, the same product UpdateButton
		// applies.
		GameObject bright = MenuLayoutParts.CreateChild( "Bright", m_button_s, m_button_s.layer );
		MenuLayoutParts.CreateSprite( bright, _atlas, UIWidget.Pivot.Center, _sprite_name, 1 );
		m_max_bright_sprite = bright.GetComponent<UISprite>();
		m_max_bright_sprite.alpha = m_max_sprite.alpha * m_max_bright_alpha;
	}

	/** 光度高めのアイコンを削除.
	 */
	public void DeleteBrightIcon()
	{
		// Without a bright sprite nothing happens; otherwise its object is destroyed and the
		// reference cleared so UpdateButton skips it.
		if( m_max_bright_sprite == null )
		{
			return;
		}
		GameObject.Destroy( m_max_bright_sprite.gameObject );
		m_max_bright_sprite = null;
	}

	/// <summary>
	/// The sprite name is "lock" plus the lock type value plus one, with MAX counted as 0, so a
	/// type value of 2 gives "lock3" and MAX gives "lock1".
	/// </summary>
	public void CreateLockIcon( UIAtlas _atlas, GDSDungeonCommon.RANK_LOCK_TYPE _lock_type )
	{
		string lock_s = SpriteNameLock;
		int lock_type = (int)_lock_type;
		if( _lock_type == GDSDungeonCommon.RANK_LOCK_TYPE.MAX )
		{
			lock_type = 0;
		}
		lock_s += ( lock_type + 1 );
		// The Lock child is created once on the root object, 18 units up and at a quarter of its x
		// and y scale; later calls only rename its sprite.
		if( m_lock_sprite == null )
		{
			GameObject lock_ = MenuLayoutParts.CreateChild( "Lock", base.gameObject, base.gameObject.layer );
			MenuLayoutParts.CreateSprite( lock_, _atlas, UIWidget.Pivot.Center, lock_s, 2 );
			lock_.transform.localPosition	= new Vector3( 0.0f, 18.0f, 0.0f );
			lock_.transform.localScale		= Vector3.Scale( lock_.transform.localScale, new Vector3( 0.25f, 0.25f, 1.0f ) );
			m_lock_sprite = lock_.GetComponent<UISprite>();
			m_lock_sprite.alpha = m_max_sprite.alpha;
		}
		else
		{
			m_lock_sprite.spriteName = lock_s;
		}
	}

	/** ロック状態アイコンを削除.
	 */
	public void DeleteLockIcon()
	{
		if( m_lock_sprite == null )
		{
			return;
		}
		GameObject.Destroy( m_lock_sprite.gameObject );
		m_lock_sprite = null;
	}

	/// <summary>
	/// The statics are shared, so this resets the fade of every FieldButton and the next updates
	/// start from hidden.
	/// </summary>
	public	static void ResetButtonAlpha()
	{
		sm_center_sprite_alpha	= 0.0f;
		sm_max_sprite_alpha		= 0.0f;
	}
	/// <summary>
	/// Each step clamps the stored value to 0..1, then multiplies it by _max_alpha; Center and Min
	/// lower the center alpha and Max raises it.
	/// </summary>
	public	static void UpdateButtonAlpha( float _add_fade, float _max_alpha, FieldMapScaller.IconScaleMode _scale_mode )
	{
		// 点滅スプライトのアルファを非表示軸
		switch( _scale_mode )
		{
		case FieldMapScaller.IconScaleMode.Center:
			sm_center_sprite_alpha = Mathf.Clamp01( sm_center_sprite_alpha - _add_fade ) * _max_alpha;
			break;
		case FieldMapScaller.IconScaleMode.Min:
			sm_center_sprite_alpha = Mathf.Clamp01( sm_center_sprite_alpha - _add_fade ) * _max_alpha;
			break;
		case FieldMapScaller.IconScaleMode.Max:
			sm_center_sprite_alpha = Mathf.Clamp01( sm_center_sprite_alpha + _add_fade ) * _max_alpha;
			break;
		}
		// 最大状態のスプライトアルファを設定
		if( _scale_mode == FieldMapScaller.IconScaleMode.Center )
		{
			sm_center_sprite_alpha = Mathf.Clamp01( sm_center_sprite_alpha - _add_fade ) * _max_alpha;
		}
		else if( _scale_mode == FieldMapScaller.IconScaleMode.Min )
		{
			sm_center_sprite_alpha = Mathf.Clamp01( sm_center_sprite_alpha - _add_fade ) * _max_alpha;
		}
		else if( _scale_mode == FieldMapScaller.IconScaleMode.Max )
		{
			sm_center_sprite_alpha = Mathf.Clamp01( sm_center_sprite_alpha + _add_fade ) * _max_alpha;
		}
		// Only Center raises the max alpha. The stored value is already scaled, so with _max_alpha
		// 0.5 and _add_fade 0.1 Center takes it 1 → 0.5 → 0.3 → 0.2.
		if( _scale_mode == FieldMapScaller.IconScaleMode.Center )
		{
			sm_max_sprite_alpha = Mathf.Clamp01( sm_max_sprite_alpha + _add_fade ) * _max_alpha;
		}
		else
		{
			sm_max_sprite_alpha = Mathf.Clamp01( sm_max_sprite_alpha - _add_fade ) * _max_alpha;
		}
	}

	/** フィールドボタンを更新.
	 * @param _add_fade				加算値
	 * @param _scale_mode			拡縮モード
	 * @param _button_collider_scale ボタンのコリジョンのスケール値
	 */
	public void UpdateButton( float _add_fade, FieldMapScaller.IconScaleMode _scale_mode, Vector2 _button_collider_scale, Quaternion _billboard, FieldButton _now_button )
	{
		// 点滅アルファを設定
		if( m_center_sprite != null )
		{
			// Reads the statics, so UpdateButtonAlpha should run first for the frame. Center and
			// Min only disable the sprite at alpha 0 or below, and Max only enables it above 0.
			float center_sprite_alpha = sm_center_sprite_alpha * OffsetAlpha;
			switch( _scale_mode )
			{
			case FieldMapScaller.IconScaleMode.Center:
				if( center_sprite_alpha <= 0.0f && m_center_sprite.enabled )
				{
					m_center_sprite.enabled = false;
				}
				break;
			case FieldMapScaller.IconScaleMode.Min:
				if( center_sprite_alpha <= 0.0f && m_center_sprite.enabled )
				{
					m_center_sprite.enabled = false;
				}
				break;
			case FieldMapScaller.IconScaleMode.Max:
				// Only Max applies MaxAlpha here: shared 0.8, offset 1 and MaxAlpha 0.5 give 0.4.
				center_sprite_alpha *= m_max_alpha;
				if( center_sprite_alpha > 0.0f && (m_center_sprite.enabled == false ) )
				{
					m_center_sprite.enabled = true;
				}
				break;
			}
			if( _scale_mode == FieldMapScaller.IconScaleMode.Center )
			{
				if( center_sprite_alpha <= 0.0f && m_center_sprite.enabled )
				{
					m_center_sprite.enabled = false;
				}
			}
			else if( _scale_mode == FieldMapScaller.IconScaleMode.Min )
			{
				if( center_sprite_alpha <= 0.0f && m_center_sprite.enabled )
				{
					m_center_sprite.enabled = false;
				}
			}
			else if( _scale_mode == FieldMapScaller.IconScaleMode.Max )
			{
				if( center_sprite_alpha > 0.0f && (m_center_sprite.enabled == false ) )
				{
					m_center_sprite.enabled = true;
				}
			}
			if( m_center_sprite.alpha != center_sprite_alpha )
			{
				m_center_sprite.alpha = center_sprite_alpha;
			}
		}

		// 最大スプライトのアルファを設定
		if( m_max_sprite != null )
		{
			// The max sprite is only enabled in Center mode and only disabled in the other modes.
			float max_sprite_alpha = sm_max_sprite_alpha * OffsetAlpha;
			if( _scale_mode == FieldMapScaller.IconScaleMode.Center )
			{
				// In Center mode input unlocks only for buttons at full MaxAlpha; every other mode
				// locks it, and IsLock still overrides through SetControlLock.
				SetControlLock( !(IsEnableMove) );
				// Shared 1, offset 1 and MaxAlpha 0.6 give 0.6, and that button stays locked.
				max_sprite_alpha *= m_max_alpha;
				if( max_sprite_alpha > 0.0f && ( m_max_sprite.enabled == false ) )
				{
					m_max_sprite.enabled = true;
				}
			}
			else
			{
				SetControlLock( true );
				if( max_sprite_alpha <= 0.0f && m_max_sprite.enabled )
				{
					m_max_sprite.enabled = false;
				}
			}
			if( m_max_sprite.alpha != max_sprite_alpha )
			{
				m_max_sprite.alpha = max_sprite_alpha;
			}
			// 強調スプライトのα値を設定
			if( m_max_bright_sprite != null )
			{
				// The bright sprite's enabled state follows MaxBrightAlpha being above 0, not the
				// resulting alpha.
				float max_bright_alpha = max_sprite_alpha * m_max_bright_alpha;
				if( m_max_bright_sprite.alpha != max_bright_alpha )
				{
					m_max_bright_sprite.alpha = max_bright_alpha;
				}
				bool enable = ( m_max_bright_alpha > 0.0f );
				if( m_max_bright_sprite.enabled != enable )
				{
					m_max_bright_sprite.enabled = enable;
				}
			}
			// ロックスプライトのα値を設定
			if( m_lock_sprite != null )
			{
				// The lock icon copies the max sprite's alpha and is disabled once that alpha is 0
				// or below.
				if( m_lock_sprite.alpha != max_sprite_alpha )
				{
					m_lock_sprite.alpha = max_sprite_alpha;
				}
				bool enable = ( max_sprite_alpha > 0.0f );
				if( m_lock_sprite.enabled != enable )
				{
					m_lock_sprite.enabled = enable;
				}
			}

			// Scale easing and collider resizing are skipped when the max sprite has no atlas
			// sprite.
			UIAtlas.Sprite sprite = m_max_sprite.GetAtlasSprite();
			if( sprite != null )
			{
				Vector3 add_value		= new Vector3( _add_fade, _add_fade, 0.0f );
				const float L_badge_start_scale = 1.0f;
				// The scale starts from the current offset scale and moves by _add_fade on x and y
				// per call; z never changes because add_value has z 0.
				Vector3 button_size		= m_max_common.OffsetScale;
				Vector3 limit_scale		= Vector3.one * L_badge_start_scale;
				// カレントボタンのみ、基準のスケールまで大きくする
				if( m_is_around == true && this == _now_button )
				{
					// A current button at 0.8 with _add_fade 0.1 goes to 0.9, then stops at 1.
					Vector3 tmp	= Vector3.Min( button_size + add_value, limit_scale );
					if( object.Equals( button_size, tmp ) == false )
					{
						button_size = tmp;
					}
				}
				// カレントボタン以外の移動可能ボタンは、基準のスケールの0.75倍まで小さくできる
				else if( m_is_around == true )
				{
					// Vector3.Max works per component, so a button below 0.75 jumps straight up to
					// 0.75.
					Vector3 tmp	= Vector3.Max( button_size - add_value, limit_scale * 0.75f );
					if( object.Equals( button_size, tmp ) == false )
					{
						button_size = tmp;
					}
				}
				// 移動不可能ボタンのスケール
				else
				{
					Vector3 tmp	= Vector3.Max( button_size - add_value, limit_scale * 0.50f );
					if( object.Equals( button_size, tmp ) == false )
					{
						button_size = tmp;
					}
				}
				// A collider size of (40,40) at scale 0.8 becomes (50,50); the Vector2 argument
				// converts to a Vector3 with z 0, so the final z size is 0.
				Vector3		collider_size	= m_collider_size;
				collider_size.x	/= button_size.x;
				collider_size.y	/= button_size.y;
				if( m_box_collider != null )
				{
					Vector3		tmp	= Vector3.Scale( collider_size, _button_collider_scale );
					if( object.Equals( m_box_collider.size, tmp ) == false )
					{
						m_box_collider.size	= tmp;
					}
				}
				// MarkAsChangedLite runs only when the offset scale actually changes.
				if( object.Equals( m_max_common.OffsetScale, button_size ) == false )
				{
					m_max_common.OffsetScale = button_size;
					m_max_sprite.MarkAsChangedLite();
				}
			}
		}

		// ロックスプライトがある場合、スポットをビルボードの回転にする.
		if( m_lock_sprite != null )
		{
			// Only buttons with a lock icon turn their whole object to the billboard rotation
			// passed in.
			if( object.Equals( transform.rotation, _billboard ) == false )
			{
				transform.rotation = _billboard;
			}
		}
	}
}
