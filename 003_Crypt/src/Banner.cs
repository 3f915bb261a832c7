/*
 * Runs one on-screen place-name banner through a static singleton: the first Banner to wake stores
 * itself in sm_instance, and the public members, all of them static, forward to it. Most of them
 * return a default or do nothing when no instance exists. Awake saves the tweens' start and end
 * values and durations, so Setup can restore them each time and the no-argument animation
 * overloads can replay the original timings. A typical run is Setup, then the BannerIn coroutine,
 * then BannerOut (slide up and show the small text) or BannerOut2 (fade out and deactivate). Each
 * move method also points m_SyncBanner.SyncPosition at the transform of the tween it plays.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// 
/// Banner
/// 
/// 
/// </summary>
public class Banner : MonoBehaviour 
{
	/// <summary>
	/// Selects a camera depth in SetDepthLevel: System 95, Status 41, Menu 10. Each level is paired
	/// with a matching TrialReset depth.
	/// </summary>
	public enum DepthLevel
	{
		System,		// 汎用など用（一番上に表示）
		Menu,		// プロトボードメニュー用
		Status,		// ステータス用（７メニュー用）
	}

	/// <summary>
	/// Stored by Setup and read back through BannerType; Dungeon also triggers SetupDungeonPos.
	/// </summary>
	public enum MenuType
	{
		Town,
		Dungeon,
		Field,
	}

	#region SerializeField
	[SerializeField] Camera m_Camera;
	/// <summary>
	/// Each move method repoints its SyncPosition to the transform of the tween it just started.
	/// </summary>
	[SerializeField] SyncTransform m_SyncBanner;
	[SerializeField] TweenAlpha m_TweenAlpha;
	[SerializeField] TweenAlpha m_TweenBackAlpha;
	[SerializeField] TweenPosition m_TweenMoveUp;
	[SerializeField] TweenPosition m_TweenMoveUpOut;
	[SerializeField] TweenPosition m_TweenMoveDown;
	[SerializeField] TweenScale m_TweenPlate;
	[SerializeField] TweenAlpha m_TweenTextAlpha1;
	[SerializeField] TweenAlpha m_TweenTextAlpha3;
	[SerializeField] TweenAlpha m_TweenBackPanelAlpha;
	[SerializeField] TweenAlpha m_TweenBannerAlpha;
	[SerializeField] TweenScale m_TweenBannerScale;
	[SerializeField] TweenPosition m_TweenBannerIn;
	[SerializeField] TweenAlpha m_TweenBackSpriteAlpha;
	/// <summary>
	/// Its from x and y seed the back panel's clip range in Setup, and OpenSyncMask copies its
	/// animated position into that clip range.
	/// </summary>
	[SerializeField] TweenPosition m_TweenMask;
	[SerializeField] TweenAlpha m_TweenBgAlpha;
	[SerializeField] UIPanel m_Panel;
	[SerializeField] UIPanel m_BackPanel;
	[SerializeField] UIPanel m_BgPanel;
	[SerializeField] GameObject m_Null;
	[SerializeField] UILabel m_NameLabel;
	[SerializeField] UILabel m_PlaceNameLabel;
	[SerializeField] UISprite m_Sprite;
	[SerializeField] UISprite m_BackSprite;
	#endregion


	#region Constant Field
	/// <summary>
	/// Durations saved from the tweens in Awake. The overloads that take a time write into
	/// tween.duration, so without these copies a quick call such as QuickShow's 0.001 would become
	/// the duration for every later no-argument call.
	/// </summary>
	private float m_fade_time				= 0.0f;
	private float m_back_fade_time			= 0.0f;
	private float m_move_time				= 0.0f;
	private float m_move_time2				= 0.0f;
	private float m_move_time3				= 0.0f;
	private float m_plate_in_time			= 0.0f;
	private float m_small_text_fade_time	= 0.0f;
	private float m_place_name_fade_time	= 0.0f;
	#endregion

	#region User Field
	/// <summary>
	/// Tween endpoints saved in Awake. Setup writes them back because SetupDungeonPos overwrites
	/// MoveDownTo and MoveUpFrom, and a later Town or Field banner would otherwise keep the dungeon
	/// positions.
	/// </summary>
	private Vector3 m_base_move_up_from = Vector3.zero;
	private Vector3 m_base_move_up_to = Vector3.zero;
	private Vector3 m_base_move_down_from = Vector3.zero;
	private Vector3 m_base_move_down_to = Vector3.zero;
	private Vector3 m_base_plate_in_from = Vector3.zero;
	private Vector3 m_base_plate_in_to = Vector3.zero;
	/// <summary>
	/// Restored by Setup for the same reason, since SetupDungeonPos moves the small text through
	/// SmallTextPos.
	/// </summary>
	private Vector3 m_base_name_pos = Vector3.zero;
	private Banner.MenuType m_menu_type = Banner.MenuType.Town;
	private UIWidget.Pivot m_base_small_text_pivot = UIWidget.Pivot.TopLeft;
	#endregion
	

	#region Property
	/// <summary>
	/// Set only by the first Banner whose Awake runs; later instances skip the whole Awake body, so
	/// they neither register nor hide themselves.
	/// </summary>
	static private Banner sm_instance = null;
	#endregion


	#region TweenValue
	/// <summary>
	/// MoveUp
	/// </summary>
	static public Vector3 MoveUpFrom 
	{
		// These endpoint accessors read or write the live tween values; without an instance,
		// getters return Vector3.zero and setters are ignored.
		get
		{
			if (sm_instance == null)
				return Vector3.zero;
			return sm_instance.m_TweenMoveUp.from;
		}
		set
		{
			if (sm_instance == null)
				return;
			sm_instance.m_TweenMoveUp.from = value;
		}
	}
	static public Vector3 MoveUpTo
	{
		get
		{
			if (sm_instance == null)
				return Vector3.zero;
			return sm_instance.m_TweenMoveUp.to;
		}
		set
		{
			if (sm_instance == null)
				return;
			sm_instance.m_TweenMoveUp.to = value;
		}
	}

	/// <summary>
	/// MoveDown 
	/// </summary>
	static public Vector3 MoveDownFrom 
	{
		get
		{
			if (sm_instance == null)
				return Vector3.zero;
			return sm_instance.m_TweenMoveDown.from;
		}
		set
		{
			if (sm_instance == null)
				return;
			sm_instance.m_TweenMoveDown.from = value;
		}
	}
	static public Vector3 MoveDownTo
	{
		get
		{
			if (sm_instance == null)
				return Vector3.zero;
			return sm_instance.m_TweenMoveDown.to;
		}
		set
		{
			if (sm_instance == null)
				return;
			sm_instance.m_TweenMoveDown.to = value;
		}
	}


	/// <summary>
	/// Moves m_NameLabel, the small label that Setup fills with the place name.
	/// </summary>
	static public Vector3 SmallTextPos
	{
		get
		{
			if (sm_instance == null)
				return Vector3.zero;
			return sm_instance.m_NameLabel.transform.localPosition;
		}
		set
		{
			if (sm_instance == null)
				return;
			sm_instance.m_NameLabel.transform.localPosition = value;
		}
	}
	static public UIWidget.Pivot SmallTextPivot
	{
		get
		{
			if (sm_instance == null)
				return UIWidget.Pivot.TopLeft;
			return sm_instance.m_NameLabel.pivot;
		}
		set
		{
			if (sm_instance == null)
				return;
			sm_instance.m_NameLabel.pivot = value;
		}
	}
	#endregion


	#region MonoBehaviour Method
	/// <summary>
	/// Awake
	/// </summary>
	private void Awake()
	{
		// Singleton
		if (sm_instance == null)
		{
			// The snapshot below must run before anything can change the tweens, because Setup
			// later treats these values as the defaults.
			sm_instance = this;
			m_base_move_up_from = m_TweenMoveUp.from;
			m_base_move_up_to = m_TweenMoveUp.to;

			m_base_move_down_from = m_TweenMoveDown.from;
			m_base_move_down_to = m_TweenMoveDown.to;

			m_base_plate_in_from = m_TweenPlate.from;
			m_base_plate_in_to = m_TweenPlate.to;

			m_base_name_pos = m_NameLabel.transform.localPosition;
			m_base_small_text_pivot = m_NameLabel.pivot;

			// From here on, these times are what FadeIn(), MoveUp() and the other no-argument
			// overloads pass on.
			m_fade_time = m_TweenAlpha.duration;
			m_back_fade_time = m_TweenBackAlpha.duration;
			m_move_time = m_TweenMoveUp.duration;
			m_move_time2 = m_TweenMoveDown.duration;
			m_move_time3 = m_TweenMoveUpOut.duration;
			m_plate_in_time = m_TweenPlate.duration;
			m_small_text_fade_time = m_TweenTextAlpha1.duration;
			m_place_name_fade_time = m_TweenTextAlpha3.duration;
			// Panels and labels start fully transparent and the object is then deactivated, so
			// nothing shows until a caller activates it.
			m_Panel.alpha = 0.0f;
			m_BackPanel.alpha = 0.0f;
			m_NameLabel.alpha = 0.0f;
			m_PlaceNameLabel.alpha = 0.0f;

			// 非表示
			Common.Utility.SetActive(this.gameObject, false);
		}
	}
	#endregion


	#region Static Public Method
	/// <summary>
	/// SetDepthLevel
	/// </summary>
	static public void SetDepthLevel(DepthLevel _depth)
	{
		if (sm_instance == null)
			return;

		// Changes both the banner camera depth and TrialReset's camera depth, so the two layers
		// stay in the same relative order; a value outside the three members changes neither.
		switch ( _depth )
		{
		case DepthLevel.System:
			sm_instance.m_Camera.depth = 95;
			TrialReset.CameraDepth(TrialReset.Depth.System);
			break;
		case DepthLevel.Menu:
			sm_instance.m_Camera.depth = 10;
			TrialReset.CameraDepth(TrialReset.Depth.Normal);
			break;
		case DepthLevel.Status:
			sm_instance.m_Camera.depth = 41;
			TrialReset.CameraDepth(TrialReset.Depth.Status);
			break;
		}
	}

	static public UISprite BannerSprite
	{
		get
		{
			if (sm_instance == null)
				return null;

			return sm_instance.m_Sprite;
		}
	}
	static public UISprite BackLoadSprite
	{
		get
		{
			if (sm_instance == null)
				return null;

			return sm_instance.m_BackSprite;
		}
	}

	/// <summary>
	/// アクティブ状態を制御する
	/// </summary>
	static public void SetActive(bool _is_active)
	{
		if (sm_instance == null)
			return;

		// Toggles the GameObject through the shared utility; IsActive reads the result back via
		// activeSelf.
		Common.Utility.SetActive(sm_instance, _is_active);
	}
	/// <summary>
	/// プレートは表示状態か
	/// </summary>
	static public bool IsActive
	{
		get
		{
			if (sm_instance == null)
				return false;
			// activeSelf reflects only this object's own flag, not whether its parents are active.
			return sm_instance.gameObject.activeSelf;
		}
	}

	static public Banner.MenuType BannerType
	{
		get
		{
			// Without an instance this reports Field, not the Town value that m_menu_type starts
			// with.
			if (sm_instance == null)
				return Banner.MenuType.Field;
			return sm_instance.m_menu_type;
		}
	}

	/// <summary>
	/// 画像のセッティング
	/// </summary>
	static public void Setup(MenuType _menu_type, UIAtlas _atlas, string _sprite_name, string _place_name, 
		UIAtlas _bg_atlas = null, string _bg_sprite = "")
	{
		// Loads one banner: it stores the type, zeroes the alphas, assigns sprites and text,
		// restores the saved tween endpoints, resets the tweens and then applies any per-type
		// layout. Call it before BannerIn or QuickShow.
		if (sm_instance == null)
			return;

		// typeを控えておく
		sm_instance.m_menu_type = _menu_type;

		// アルファを初期化
		sm_instance.m_Panel.alpha = 0.0f;
		// After this, the back panel's clip range is reset to x 320 and width 640. The mask
		// tween's starting x and y go into the y and height slots, the same slots OpenSyncMask
		// animates.
		sm_instance.m_BackPanel.alpha = 0.0f;

		// 背景マスクの情報を初期化
		sm_instance.m_BackPanel.clipRange = new Vector4(320.0f, sm_instance.m_TweenMask.from.x, 640.0f, sm_instance.m_TweenMask.from.y);

		sm_instance.m_BgPanel.alpha = 0.0f;

		// テクスチャ設定
		sm_instance.m_Sprite.atlas = _atlas;
		// MakePixelPerfect sizes the sprite to its image, but the scale is then set to the banner
		// scale tween's end value, and Setup later forces the x scale to 634.
		sm_instance.m_Sprite.spriteName = _sprite_name;
		sm_instance.m_Sprite.alpha = 0.0f;
		sm_instance.m_Sprite.MakePixelPerfect();
		sm_instance.m_Sprite.MarkAsChangedLite();
		sm_instance.m_Sprite.transform.localPosition = Vector3.zero;
		sm_instance.m_Sprite.transform.localScale = sm_instance.m_TweenBannerScale.to;

		// With the default arguments, the background sprite gets a null atlas and an empty name.
		sm_instance.m_BackSprite.atlas = _bg_atlas;
		sm_instance.m_BackSprite.spriteName = _bg_sprite;
		sm_instance.m_BackSprite.alpha = 1.0f;
		sm_instance.m_BackSprite.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		sm_instance.m_BackSprite.MarkAsChangedLite();

		// NameLabel
		sm_instance.m_NameLabel.text = _place_name;
		// Both labels receive the same _place_name. The small label's pivot and position come back
		// from the Awake snapshot, which undoes any earlier SetupDungeonPos.
		sm_instance.m_NameLabel.alpha = 0.0f;
		sm_instance.m_NameLabel.pivot = sm_instance.m_base_small_text_pivot;
		sm_instance.m_NameLabel.transform.localPosition = sm_instance.m_base_name_pos;
		sm_instance.m_NameLabel.transform.localScale = new Vector3(32.0f, 32.0f, 1.0f);
		sm_instance.m_NameLabel.MarkAsChangedLite();

		// PlaceName
		sm_instance.m_PlaceNameLabel.text = _place_name;
		// 60 is the base size for the place name; names longer than 9 characters are shrunk
		// further below.
		sm_instance.m_PlaceNameLabel.alpha = 0.0f;
		sm_instance.m_PlaceNameLabel.transform.localScale = new Vector3(60.0f, 60.0f, 1.0f);
		sm_instance.m_PlaceNameLabel.MarkAsChangedLite();



		// Move座標の上書き
		// branch
		sm_instance.m_TweenMoveUp.from = sm_instance.m_base_move_up_from;
		// Restores every saved endpoint before the type-specific changes, so each Setup starts
		// from the inspector values.
		sm_instance.m_TweenMoveUp.to = sm_instance.m_base_move_up_to;
		sm_instance.m_TweenMoveDown.from = sm_instance.m_base_move_down_from;
		sm_instance.m_TweenMoveDown.to = sm_instance.m_base_move_down_to;
		sm_instance.m_TweenPlate.from = sm_instance.m_base_plate_in_from;
		sm_instance.m_TweenPlate.to = sm_instance.m_base_plate_in_to;


		// リセット
		TweenReset();

		// 横の幅なんだけどしょうがねぇべ
		Vector3 scale = BannerSprite.transform.localScale;
		// Only the width is fixed at 634; y and z keep the banner scale end values set above.
		BannerSprite.transform.localScale = new Vector3(634.0f, scale.y, scale.z);

		// Scale becomes 60 × 9 / length. For a 12-character name, rate = 0.75 and the size is 60 −
		// 60 × 0.25 = 45; names of 9 characters or fewer stay at 60.
		if (_place_name.Length > 9)
		{
			float rate = 9.0f/_place_name.Length;
			float new_font_size = 60.0f - (60.0f*(1.0f-rate));
			sm_instance.m_PlaceNameLabel.transform.localScale = new Vector3(new_font_size, new_font_size, 1.0f);

		}


		// ダンジョンは特殊対応
		if ( _menu_type == MenuType.Dungeon )
		{
			// Runs last so that the dungeon values override the endpoints just restored.
			SetupDungeonPos();
		}

	}


	static void SetupDungeonPos()
	{
		// The move-down tween ends, and the move-up tween starts, at y −362 with x unchanged. The
		// two-argument Vector3 constructor sets z to 0.
		MoveDownTo = new Vector3(MoveDownFrom.x, -362.0f);
		MoveUpFrom = new Vector3(MoveUpFrom.x, -362.0f);
		// Lowers the banner sprite to y −24 and places the small text at (25, −22, −10).
		BannerSprite.transform.localPosition = new Vector3(0.0f, -24.0f, 0.0f);
		SmallTextPos = new Vector3(25.0f, -22.0f, -10.0f);

	}


	/// <summary>
	/// すぐに表示する
	/// </summary>
	static public void QuickShow()
	{
		// Jumps to the shown state without checking sm_instance. Each animation gets 0.001 s, so
		// it finishes almost at once: the place name fades in and straight back out, the panel
		// moves up, and the small text ends visible at Menu depth.
		sm_instance.m_Sprite.alpha = 1.0f;
		sm_instance.m_Sprite.transform.localPosition = sm_instance.m_TweenBannerIn.to;
		sm_instance.m_Sprite.transform.localScale = sm_instance.m_TweenBannerScale.to;
		
		FadeIn(0.001f);
		PlaceNameFadeIn(0.001f);
		MoveUp(0.001f);

		PlaceNameFadeOut(0.001f);

		SetDepthLevel(DepthLevel.Menu);
		SmallTextFadeIn(0.001f);
	}


	/// <summary>
	/// Reset
	/// </summary>
	static public void Reset()
	{
		if (sm_instance == null)
			return;
		Banner.SetDepthLevel(Banner.DepthLevel.Menu);
		// Material changes are flagged on the panel before the sprites' atlas and material
		// references are cleared. After clearing, AssetLoader.UnloadUnUsedAssetsNoLoading is
		// called.
		sm_instance.m_Panel.MarkMaterialAsChanged(sm_instance.m_Sprite.material, true);
		sm_instance.m_Panel.MarkMaterialAsChanged(sm_instance.m_BackSprite.material, true);
		Banner.SetDepthLevel(Banner.DepthLevel.Menu);

		sm_instance.m_Sprite.atlas = null;
		sm_instance.m_Sprite.material = null;
		sm_instance.m_Sprite.spriteName = string.Empty;
		sm_instance.m_BackSprite.atlas = null;
		sm_instance.m_BackSprite.material = null;
		sm_instance.m_BackSprite.spriteName = string.Empty;

		sm_instance.m_Panel.alpha = 0.0f;
		sm_instance.m_BackPanel.alpha = 0.0f;

		sm_instance.m_NameLabel.text = string.Empty;
		sm_instance.m_PlaceNameLabel.text = string.Empty;

		sm_instance.m_NameLabel.text = string.Empty;
		sm_instance.m_PlaceNameLabel.text = string.Empty;

		AssetLoader.UnloadUnUsedAssetsNoLoading();
	}


	/// <summary>
	/// Resets the fade, mask, move-up, banner and text tweens; m_TweenMoveDown, m_TweenMoveUpOut
	/// and m_TweenPlate are not in this list.
	/// </summary>
	static public void TweenReset()
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenAlpha.Reset();
		sm_instance.m_TweenBackPanelAlpha.Reset();
		sm_instance.m_TweenBgAlpha.Reset();
		sm_instance.m_TweenMask.Reset();
		sm_instance.m_TweenMask.Reset();
		sm_instance.m_TweenBackAlpha.Reset();
		sm_instance.m_TweenMoveUp.Reset();

		sm_instance.m_TweenBannerAlpha.Reset();
		sm_instance.m_TweenBannerIn.Reset();
		sm_instance.m_TweenBannerScale.Reset();
		
		sm_instance.m_TweenTextAlpha1.Reset();
		sm_instance.m_TweenTextAlpha3.Reset();
		
		sm_instance.m_TweenBackSpriteAlpha.Reset();
	}


	/// <summary>
	/// Returns 0 when there is no instance, the same value Setup and Reset leave on the panel.
	/// </summary>
	static public float GetPanelAlpha()
	{
		if (sm_instance == null)
			return 0.0f;

		return sm_instance.m_Panel.alpha;
	}

	/// <summary>
	/// FadeIn
	/// </summary>
	static public void FadeIn()
	{
		if (sm_instance == null)
			return;
		FadeIn(sm_instance.m_fade_time);
	}
	/// <summary>
	/// The same duration goes to all three alpha tweens so they finish together. Play(true) runs
	/// them forward; FadeOut plays the same tweens with false.
	/// </summary>
	static public void FadeIn(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenAlpha.duration = _fade_time;
		sm_instance.m_TweenBackPanelAlpha.duration = _fade_time;
		sm_instance.m_TweenBgAlpha.duration = _fade_time;
		sm_instance.m_TweenAlpha.Play(true);
		sm_instance.m_TweenBackPanelAlpha.Play(true);
		sm_instance.m_TweenBgAlpha.Play(true);
	}

	/// <summary>
	/// FadeOut
	/// </summary>
	static public void FadeOut()
	{
		if (sm_instance == null)
			return;
		FadeOut(sm_instance.m_fade_time);
	}
	static public void FadeOut(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenAlpha.duration = _fade_time;
		sm_instance.m_TweenBackPanelAlpha.duration = _fade_time;
		sm_instance.m_TweenBgAlpha.duration = _fade_time;
		sm_instance.m_TweenAlpha.Play(false);
		sm_instance.m_TweenBackPanelAlpha.Play(false);
		sm_instance.m_TweenBgAlpha.Play(false);
	}

	/// <summary>
	/// Returns the duration last written by FadeIn or FadeOut, which can differ from the saved
	/// m_fade_time; BannerIn waits on it.
	/// </summary>
	static public float FadeTime
	{
		get
		{
			if (sm_instance == null)
				return 0f;
			return sm_instance.m_TweenAlpha.duration;
		}
	}

	/// <summary>
	/// BackFadeIn
	/// </summary>
	static public void BackFadeIn()
	{
		if (sm_instance == null)
			return;
		BackFadeIn(sm_instance.m_back_fade_time);
	}
	/// <summary>
	/// Affects only m_TweenBackAlpha, independent of the three tweens that FadeIn drives.
	/// </summary>
	static public void BackFadeIn(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenBackAlpha.duration = _fade_time;
		sm_instance.m_TweenBackAlpha.Play(true);
	}

	/// <summary>
	/// BackFadeOut
	/// </summary>
	static public void BackFadeOut()
	{
		if (sm_instance == null)
			return;
		BackFadeOut(sm_instance.m_back_fade_time);
	}
	static public void BackFadeOut(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenBackAlpha.duration = _fade_time;
		sm_instance.m_TweenBackAlpha.Play(false);
	}
	static public float BackFadeTime
	{
		get
		{
			if (sm_instance == null)
				return 0f;
			return sm_instance.m_TweenBackAlpha.duration;
		}
	}



	/// <summary>
	/// 小ロゴ
	/// </summary>
	static public void SmallTextFadeIn()
	{
		if (sm_instance == null)
			return;
		SmallTextFadeIn(sm_instance.m_small_text_fade_time);
	}
	/// <summary>
	/// The small text uses m_TweenTextAlpha1, timed by m_small_text_fade_time unless a time is
	/// given.
	/// </summary>
	static public void SmallTextFadeIn(float _fade_time)
	{

		if (sm_instance == null)
			return;
		sm_instance.m_TweenTextAlpha1.duration = _fade_time;
		sm_instance.m_TweenTextAlpha1.Play(true);
	}

	static public void SmallTextFadeOut()
	{
		if (sm_instance == null)
			return;
		SmallTextFadeOut(sm_instance.m_small_text_fade_time);
	}
	static public void SmallTextFadeOut(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenTextAlpha1.duration = _fade_time;
		sm_instance.m_TweenTextAlpha1.Play(false);
	}

	static public float SmallTextFadeTime
	{
		get
		{
			if (sm_instance == null)
				return 0f;
			return sm_instance.m_TweenTextAlpha1.duration;
		}
	}


	static public void PlaceNameFadeIn()
	{
		if (sm_instance == null)
			return;
		 PlaceNameFadeIn(sm_instance.m_place_name_fade_time);
	}

	/// <summary>
	/// The large place name uses m_TweenTextAlpha3, which BannerOut2 also stops and zeroes
	/// directly.
	/// </summary>
	static public void PlaceNameFadeIn(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenTextAlpha3.duration = _fade_time;
		sm_instance.m_TweenTextAlpha3.Play(true);
	}

	static public void PlaceNameFadeOut()
	{
		if (sm_instance == null)
			return;
		PlaceNameFadeOut(sm_instance.m_place_name_fade_time);
	}
	static public void PlaceNameFadeOut(float _fade_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenTextAlpha3.duration = _fade_time;
		sm_instance.m_TweenTextAlpha3.Play(false);
	}
	static public float PlaceNameFadeTime
	{
		get
		{
			if (sm_instance == null)
				return 0f;
			return sm_instance.m_TweenTextAlpha3.duration;
		}
	}



	/// <summary>
	/// MoveUp
	/// </summary>
	static public void MoveUp()
	{
		if (sm_instance == null)
			return;
		MoveUp(sm_instance.m_move_time);
	}
	/// <summary>
	/// Snapping the transform to from before playing means the move always starts from the
	/// beginning, wherever the last move left it. MoveDown plays the same tween backward from to.
	/// </summary>
	static public void MoveUp(float _move_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenMoveUp.transform.localPosition = sm_instance.m_TweenMoveUp.from;
		sm_instance.m_TweenMoveUp.duration = _move_time;
		sm_instance.m_TweenMoveUp.Play(true);
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveUp.transform;
	}


	/// <summary>
	/// MoveDown
	/// </summary>
	static public void MoveDown()
	{
		if (sm_instance == null)
			return;
		// The no-argument reverse move reuses m_move_time, the move-up duration, not m_move_time2.
		MoveDown(sm_instance.m_move_time);
	}
	static public void MoveDown(float _move_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenMoveUp.transform.localPosition = sm_instance.m_TweenMoveUp.to;
		sm_instance.m_TweenMoveUp.duration = _move_time;
		sm_instance.m_TweenMoveUp.Play(false);
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveUp.transform;
	}

	/// <summary>
	/// MoveDown2
	/// </summary>
	static public void MoveDown2()
	{
		if (sm_instance == null)
			return;
		MoveDown2(sm_instance.m_move_time2);
	}
	/// <summary>
	/// MoveDown2 and MoveUp2 drive m_TweenMoveDown the same way, forward from from and backward
	/// from to, timed by m_move_time2.
	/// </summary>
	static public void MoveDown2(float _move_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenMoveDown.transform.localPosition = sm_instance.m_TweenMoveDown.from;
		sm_instance.m_TweenMoveDown.duration = _move_time;
		sm_instance.m_TweenMoveDown.Play(true);
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveDown.transform;
	}

	/// <summary>
	/// MoveUp2
	/// </summary>
	static public void MoveUp2()
	{
		if (sm_instance == null)
			return;
		MoveUp2(sm_instance.m_move_time2);
	}
	static public void MoveUp2(float _move_time)
	{
		if (sm_instance == null)
			return;

		sm_instance.m_TweenMoveDown.transform.localPosition = sm_instance.m_TweenMoveDown.to;
		sm_instance.m_TweenMoveDown.duration = _move_time;
		sm_instance.m_TweenMoveDown.Play(false);
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveDown.transform;
	}

	/// <summary>
	/// MoveUpOut
	/// </summary>
	static public void MoveUpOut()
	{
		if (sm_instance == null)
			return;
		MoveUpOut(sm_instance.m_move_time3);
	}
	static public void MoveUpOut(float _move_time)
	{
		MoveUpOutDelay(_move_time, 0f);
	}
	/// <summary>
	/// Does not check sm_instance before reading m_move_time3.
	/// </summary>
	static public void MoveUpOutDelay(float _delay_time)
	{
		MoveUpOutDelay(sm_instance.m_move_time3, _delay_time);
	}
	/// <summary>
	/// Always writes the delay; MoveUpOut passes 0, so a delay from an earlier call does not carry
	/// over.
	/// </summary>
	static public void MoveUpOutDelay(float _move_time, float _delay_time)
	{
		if (sm_instance == null)
			return;

		sm_instance.m_TweenMoveUpOut.transform.localPosition = sm_instance.m_TweenMoveUpOut.from;
		sm_instance.m_TweenMoveUpOut.duration = _move_time;
		sm_instance.m_TweenMoveUpOut.delay = _delay_time;
		sm_instance.m_TweenMoveUpOut.Play(true);
		sm_instance.m_TweenMoveUpOut.Reset();
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveUpOut.transform;
	}

	/// <summary>
	/// MoveDownIn
	/// </summary>
	static public void MoveDownIn()
	{
		if (sm_instance == null)
			return;
		MoveDownIn(sm_instance.m_move_time3);
	}
	static public void MoveDownIn(float _move_time)
	{
		MoveDownInDelay(_move_time, 0f);
	}
	static public void MoveDownInDelay(float _delay_time)
	{
		MoveDownInDelay(sm_instance.m_move_time3, _delay_time);
	}
	/// <summary>
	/// The reverse of MoveUpOutDelay on the same m_TweenMoveUpOut, starting from its to position.
	/// </summary>
	static public void MoveDownInDelay(float _move_time, float _delay_time)
	{
		if (sm_instance == null)
			return;

		sm_instance.m_TweenMoveUpOut.transform.localPosition = sm_instance.m_TweenMoveUpOut.to;
		sm_instance.m_TweenMoveUpOut.duration = _move_time;
		sm_instance.m_TweenMoveUpOut.delay = _delay_time;
		sm_instance.m_TweenMoveUpOut.Play(false);
		sm_instance.m_TweenMoveUpOut.Reset();
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveUpOut.transform;
	}

	/// <summary>/// MoveUpTime/// </summary>
	static public float MoveUpTime
	{
		// Current move-up duration, last written by MoveUp or MoveDown; BannerOut times its depth
		// change from it.
		get
		{
			if (sm_instance == null)
				return 0f;
			return sm_instance.m_TweenMoveUp.duration;
		}
	}

	/// <summary>
	/// MoveDownTime
	/// </summary>
	static public float MoveDownTime
	{
		get
		{
			if (sm_instance == null)
				return 0f;
			return sm_instance.m_TweenMoveDown.duration;
		}
	}

	/// <summary>
	/// PlateIn
	/// </summary>
	static public void PlateIn()
	{
		if (sm_instance == null)
			return;
		PlateIn(sm_instance.m_plate_in_time);
	}
	/// <summary>
	/// PlateIn plays m_TweenPlate forward and PlateOut plays it backward; both default to
	/// m_plate_in_time.
	/// </summary>
	static public void PlateIn(float _move_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenPlate.transform.localPosition = sm_instance.m_TweenPlate.from;
		sm_instance.m_TweenPlate.duration = _move_time;
		sm_instance.m_TweenPlate.Play(true);
	}

	/// <summary>
	/// PlateOut
	/// </summary>
	static public void PlateOut()
	{
		if (sm_instance == null)
			return;
		PlateOut(sm_instance.m_plate_in_time);
	}
	static public void PlateOut(float _move_time)
	{
		if (sm_instance == null)
			return;
		sm_instance.m_TweenPlate.transform.localPosition = sm_instance.m_TweenPlate.to;
		sm_instance.m_TweenPlate.duration = _move_time;
		sm_instance.m_TweenPlate.Play(false);
	}


	/// <summary>
	/// BannerIn
	/// </summary>
	static public IEnumerator BannerIn()
	{
		// Puts the banner camera on the System depth so it draws above the menu while it appears.
		// The no-argument FadeIn below resets the fade duration to m_fade_time.
		Banner.SetDepthLevel(Banner.DepthLevel.System);

		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);

		FadeIn();
		PlaceNameFadeIn(0.01f);
		
		// The sprite is placed directly at its final alpha, position and scale rather than
		// animated.
		sm_instance.m_Sprite.alpha = 1.0f;
		sm_instance.m_SyncBanner.SyncPosition = sm_instance.m_TweenMoveUp.transform;
		sm_instance.m_Sprite.transform.localPosition = sm_instance.m_TweenBannerIn.to;
		sm_instance.m_Sprite.transform.localScale = sm_instance.m_TweenBannerScale.to;
		// FadeTime equals m_fade_time here because of FadeIn() above; with 0.5 s the coroutine
		// finishes after 0.5 + 0.1 = 0.6 s.
		yield return new WaitForSeconds(FadeTime);

		yield return new WaitForSeconds(0.1f);
	}

	IEnumerator OpenSyncMask()
	{
		// Instance coroutine: it starts the mask tween from its first position, then each frame
		// copies the tween's x and y into the clip range's y and height. It stops once the tween
		// component is disabled.
		m_TweenMask.transform.localPosition = m_TweenMask.from;
		m_TweenMask.Play(true);

		while ( m_TweenMask.enabled )
		{
			Vector4 range = m_BackPanel.clipRange;
			range.y = m_TweenMask.transform.localPosition.x;
			range.w = m_TweenMask.transform.localPosition.y;
			m_BackPanel.clipRange = range;
			yield return null;
		}
	}


	static public IEnumerator BannerOut()
	{
		// Starts the slide up and the place-name fade-out together, then waits for half of the
		// move.
		MoveUp();
		PlaceNameFadeOut();
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		// MoveUpTime − MoveUpTime × 0.5, so 0.8 s gives 0.4 s; at that midpoint the camera drops
		// to Menu depth and the small text fades in.
		yield return new WaitForSeconds(MoveUpTime - (MoveUpTime*0.5f));
		SetDepthLevel(DepthLevel.Menu);

		SmallTextFadeIn();

		yield return new WaitForSeconds(0.125f);
	}

	static public IEnumerator BannerOut2()
	{
		// Fades the panel out and the place name out, then waits one place-name fade time before
		// stopping them.
		FadeOut();
		
		PlaceNameFadeOut();
		yield return new WaitForSeconds(sm_instance.m_place_name_fade_time);

		// Tween だけ時間に成ったら強制再生
		sm_instance.m_TweenAlpha.Play(true);
		// Together with the forward play just above, these calls are followed by Reset, disabling
		// and zeroing alpha. The four alpha tweens therefore end stopped at 0, whatever point they
		// had reached.
		sm_instance.m_TweenBackPanelAlpha.Play(true);
		sm_instance.m_TweenBgAlpha.Play(true);
		sm_instance.m_TweenTextAlpha3.Play(true);
		
		// Tween 監視を停止、値を初期化
		sm_instance.m_TweenAlpha.Reset();
		sm_instance.m_TweenBackPanelAlpha.Reset();
		sm_instance.m_TweenBgAlpha.Reset();
		sm_instance.m_TweenTextAlpha3.Reset();
		
		// Disabling keeps these tweens from running again on the next frames.
		sm_instance.m_TweenAlpha.enabled					= false;
		sm_instance.m_TweenBackPanelAlpha.enabled			= false;
		sm_instance.m_TweenBgAlpha.enabled					= false;
		sm_instance.m_TweenTextAlpha3.enabled				= false;
		
		// Sets the alpha of the four stopped tweens to 0.
		sm_instance.m_TweenAlpha.alpha						= 0f;
		sm_instance.m_TweenBackPanelAlpha.alpha				= 0f;
		sm_instance.m_TweenBgAlpha.alpha					= 0f;
		sm_instance.m_TweenTextAlpha3.alpha					= 0f;
		

		SetDepthLevel(DepthLevel.Menu);

		// Waits one frame at Menu depth before the object is deactivated.
		yield return null;

		SetActive(false);
	}

	#endregion

}
