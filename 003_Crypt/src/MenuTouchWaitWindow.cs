/*
 * Shows a speech-bubble window that waits for a touch, with a next-page marker placed at the
 * window's corner. The window drives its own flow through a Coroutiner that Update advances once
 * per frame. Awake records the window's starting position and scales and hides the object, and
 * ResetParam restores those values and the option flags before the window is reused. Show is the
 * touch-wait path: it fades in, loads and places the marker, then waits until the marker finishes,
 * a touch arrives, or Hide sets the force-close flag. It then fades out, restores the earlier
 * UI-control state and raises OnHide and OnFinish. ShowOnlyWindow only fades in, and Hide then
 * fades it out directly.
 */
using UnityEngine;
using System.Collections;
using Common;

//------------------------------------------------------------------------------
// タッチ待ちウィンドウ
//------------------------------------------------------------------------------
/**
 *	タッチ待ちウィンドウ
 */
/**
 *   タッチを待ち、フキダシ開始位置に ▼マークを表示
 *   Prefabs/MenuWindow/parts_window
 */
//------------------------------------------------------------------------------
public class MenuTouchWaitWindow : MonoBehaviour {
	//--------------------------------------------------------------------------
	//	参照関数群
	//--------------------------------------------------------------------------
	public GameObject Win { get { return m_Win; } }
	public UISprite WinSpr { get { return m_WinSprite; } }
	public UILabelGradation WinText { get { return m_Label; } }
	public bool IsUseDark { get; set; }
	public bool IsShow { get; set; }
	//	ウィンドウ表示時にフェイドインを行うか
	public bool IsUseFadeIn  { get; set; }
	//	ウィンドウ表示時にフェイドアウトを行うか
	public bool IsUseFadeOut { get; set; }
	//	テキスト情報でウィンドウのサイズ変更するか
	public bool IsAutoResize { get; set; }
	//	自動でオブジェクトを削除するか
	public bool IsAutoDelete { get; set; }
	//	操作を強制的に許可するか
	public bool IsForceEnableControl { get; set; }
	//	▽演出を使用するか
	public bool IsUseNextIconCol { get { return m_is_use_next_icon_col; } set { m_is_use_next_icon_col = value; } }
	/// <summary>
	/// Fires after the window is deactivated, either at the end of Show or after Hide's fade-out in
	/// show-only mode.
	/// </summary>
	public System.Action OnFinish { get; set; }
	/// <summary>
	/// Raised only on the touch-wait path, once the wait has ended and before the fade-out starts.
	/// </summary>
	public System.Action OnHide   { get; set; }
	/// <summary>
	/// Receives this component. In Show it is called after the fade-in and just before UI control
	/// is enabled; in ShowOnlyWindow it is called from the fade-in completion.
	/// </summary>
	public System.Action<System.Object> OnShow  { get; set; }

	//--------------------------------------------------------------------------
	//	Prefabs Link List
	// 	通常のオブジェクトと同じように参照して使用
	//--------------------------------------------------------------------------
	Vector3				m_save_pos   = Vector3.zero;
	Vector3				m_save_scale = Vector3.one;
	[SerializeField] UIPanel               m_Panel;
	[SerializeField] GameObject            m_Win;
	[SerializeField] UISprite              m_WinSprite;
	[SerializeField] UILabelGradation      m_Label;
	[SerializeField] UISprite              m_BackSprite;
	MenuNextIcon			m_next_icon;
	/// <summary>
	/// Baseline for the sprite scale. SetupAutoResize only ever grows the current scale, so
	/// restoring this value in ResetParam is what lets a reused window become smaller again.
	/// </summary>
	public Vector3  m_save_win_sprite_scale = Vector3.one;
	/// <summary>
	/// Show and the marker animation advance only through the MoveNext call in Update, one step per
	/// frame while this object is active.
	/// </summary>
	Coroutiner				m_coroutiner = new Coroutiner();
	/// <summary>
	/// Set by Hide in touch-wait mode and polled each frame by Show's wait loop.
	/// </summary>
	bool					m_force_close = false;
	bool					m_is_use_next_icon_col = true;
	/// <summary>
	/// Decides how Hide closes the window: TouchWait raises a flag for the running Show loop, while
	/// ShowOnly fades out directly.
	/// </summary>
	enum ShowType
	{
		TouchWait,
		ShowOnly,
	};
	ShowType				m_show_type;

	//--------------------------------------------------------------------------
	//	Unity
	//--------------------------------------------------------------------------
	/**
	 *	Awake
	 */
	void Awake()
	{
		m_save_pos = m_Win.transform.localPosition;
		m_save_scale = m_Win.transform.localScale;
		m_save_win_sprite_scale = m_WinSprite.transform.localScale;
		// Hidden at once, so the window stays invisible until Show or ShowOnlyWindow activates it.
		this.gameObject.SetActive(false);
	}
	/**
	 *	Update
	 */
	void Update()
	{
		m_coroutiner.MoveNext();
	}

	//--------------------------------------------------------------------------
	//	Function
	//--------------------------------------------------------------------------
	/**
	 *	パラメータリセット
	 */
	public void ResetParam()
	{
		m_Win.transform.localPosition = m_save_pos;
		m_Win.transform.localScale    = m_save_scale;
		m_WinSprite.transform.localScale = m_save_win_sprite_scale;

		IsShow = false;
		IsUseDark = false;
		// Both fades default to on and every other option to off. OnShow and IsUseNextIconCol are
		// not touched here, so they carry over between uses.
		IsUseFadeIn = true;
		IsUseFadeOut = true;
		IsAutoResize = false;
		IsAutoDelete = false;
		IsForceEnableControl = false;
		OnFinish = null;
		OnHide = null;
	}

	/**
	 *	テキストの色を設定
	 */
	public void SetLabelColor(Color _color)
	{
		// Setting both gradient ends to one colour makes the label render in a single flat colour.
		m_Label.BottomColor = _color;
		m_Label.TopColor = _color;
	}

	/**
	 *	独自で表示
	 */
	public void ShowByMyself()
	{
		// Runs Show on this window's own Coroutiner instead of having the caller yield it, so
		// OnFinish is the only completion signal.
		m_coroutiner.StartChildImmediate( Show(), null );
	}

	/**
	 *	テキスト内容にウィンドウのサイズ変更
	 */
	public void SetupAutoResize()
	{
		// The size is measured on the tag-replaced text so markup tags do not count toward the
		// width, and the original text is then put back so the tags still render. Vector3.Max
		// works per component, so the window never shrinks: for example, a current scale of
		// (300,100) and a measured size of (250,140) give (300,140).
		string bac_str = m_Label.text;
		m_Label.text = m_Label.ReplaceTag(m_Label.text);
		m_WinSprite.transform.localScale = Vector3.Max( m_WinSprite.transform.localScale, MenuUtil.CalcWindowSize( m_Label, m_Label.transform.localScale ) );
		m_Label.text = bac_str;
	}

	/**
	 *	表示
	 */
	public IEnumerator Show()
	{
		m_show_type = ShowType.TouchWait;
		this.gameObject.SetActive(true);
		m_BackSprite.gameObject.SetActive( IsUseDark );
		//	コントローラの制御状態を覚えておく
		bool is_ctrl = GameManager.IsEnableUIControl();
		// Controls stay off during the fade-in so touches cannot cut it short.
		GameManager.DisableUIControl();
		IsShow = true;
		// The panel stays transparent for the first active frame and becomes opaque before the
		// resize and fade-in run.
		m_Panel.alpha = 0.0f;
		yield return null;
		m_Panel.alpha = 1.0f;
		if( IsAutoResize )
		{
			SetupAutoResize();
		}
		//	ウィンドウ表示演出開始
		{
			if (IsUseFadeIn)
			{
				bool is_end = false;
				//	フェイドイン
				FadeIn( () => { is_end = true; } );
				//	演出終了待ち
				while(!is_end)
				{
					yield return null;
				}
			}
		}
		// The UICamera is looked up only when forced control is requested; the wait loop
		// re-enables it each frame if it has been disabled.
		UICamera	cm = null;
		if ( IsForceEnableControl )
		{
			cm = this.gameObject.GetComponentInChildren< UICamera >();
		}
		if( OnShow != null )
		{
			OnShow( this );
		}
		// Controls are enabled before the marker loads, so the closing touch can register during
		// the wait.
		GameManager.EnableUIControl();

		//	▼演出
		MenuResourceManager.LoadResource( "NextIcon" );
		while( !MenuResourceManager.IsLoadedResource( "NextIcon" ) ) yield return null;
		bool	is_next_end = false;
		m_next_icon = MenuResourceManager.CreateGameObject< MenuNextIcon >( "NextIcon");
		// The resource entry is removed right after instancing; the created marker object is kept
		// in m_next_icon.
		MenuResourceManager.RemoveResource( "NextIcon" );
		// The marker is placed under the window's parent rather than under the window, and
		// positioned from the window's position and sprite scale.
		m_next_icon.transform.parent = transform.parent;
		m_next_icon.SetPositionFromPosSize( m_Win.transform.localPosition,  m_WinSprite.transform.localScale );
		if( IsUseNextIconCol )
		{
			// With the marker animation on, the wait ends when Play reports completion through
			// is_next_end.
			m_coroutiner.Start( m_next_icon.Play( () => { is_next_end = true; } ) );
		} else {
			m_next_icon.Show();
		}

		// The loop ends in one of three ways: the animation callback, a touch in no-animation
		// mode, or the force-close flag.
		while (!is_next_end)
		{
			//	強制終了
			if( m_force_close ){
				// m_force_close is cleared here, so a later Show on the same object waits again.
				m_force_close = false;
				if( IsUseNextIconCol )
				{
					m_next_icon.ForceEnd();
				} else {
					//	▼演出をつかっていない状態で即座に削除しても表示はされない
					//	フレーム待ちが必要だが最適ではないので即消しを用いる
					if( m_next_icon != null )
					{
						Object.Destroy( m_next_icon.gameObject );
						m_next_icon = null;
					}
				}
				break;
			}
			//	コントローラを強制有効にする場合の処理
			if( IsForceEnableControl && cm !=null && !cm.enabled )
			{
				cm.enabled = true;
			}
			//	▼演出を実施しない場合で、Touchがあれば削除
			if( !IsUseNextIconCol )
			{
				// Touches are checked only in no-animation mode; with the animation on, the
				// marker's Play decides when the wait ends.
				int	touch_cnt = InputTouch.GetTouchCount();
				if( touch_cnt > 0 )
				{
					if( m_next_icon != null )
					{
						Object.Destroy( m_next_icon.gameObject );
						m_next_icon = null;
					}
					is_next_end = true;
				}
			}
			yield return null;
		}
		// Controls are disabled again for the fade-out and are re-enabled below only if they were
		// enabled when Show began.
		GameManager.DisableUIControl();		//	コントローラを一時的に無効にしておく
		//	ウィンドウ終了時通知がある場合
		if( OnHide != null )
		{
			OnHide();
		}

		//	フェイドアウト演出　オプション
		{
			if (IsUseFadeOut)
			{
				bool is_end = false;
				FadeOut(() => { is_end = true; });
				//	演出終了待ち
				while (!is_end)
				{
					yield return null;
				}
			}
		}

		IsShow = false;
		//	コントローラの制御状態も戻す
		if( is_ctrl ) {
			GameManager.EnableUIControl();
		}
		m_BackSprite.gameObject.SetActive( false );
		// OnFinish runs after the window is inactive; when IsAutoDelete is set, the object is
		// destroyed after OnFinish returns.
		this.gameObject.SetActive(false);
		//	終了通知
		if( OnFinish != null )
		{
			OnFinish();
		}
		if( IsAutoDelete )
		{
			GameObject.Destroy( gameObject );
		}
	}

	/**
	 *	ウィンドウのみ表示
	 */
	public void ShowOnlyWindow()
	{
		// Show-only mode does not change UI control, creates no marker and does not wait; the
		// window stays up until Hide is called.
		m_show_type = ShowType.ShowOnly;
		m_BackSprite.gameObject.SetActive( IsUseDark );
		this.gameObject.SetActive(true);
		m_Panel.alpha = 1.0f;
		FadeIn( () => {
			if( OnShow != null )
			{
				OnShow( this );
			}
		});
	}

	/**
	 *	ウィンドウを閉じる指示
	 */
	public void Hide()
	{
		if( m_show_type == ShowType.TouchWait )
		{
			// The flag stays set until the wait loop reads it, so a Hide that arrives during
			// Show's fade-in ends the wait at its first check.
			m_force_close = true;
		} else
		if ( m_show_type == ShowType.ShowOnly )
		{
			FadeOut( () => {
				this.gameObject.SetActive(false);
				//	終了通知
				if( OnFinish != null )
				{
					OnFinish();
				}
			} );
		}
	}

	// フェイドイン演出
	void FadeIn(System.Action _on_end)
	{
		// FadeIn plays entry 0 and FadeOut plays entry 1 of the window's MenuCommonAnimation, and
		// completion comes back through OnCompeteFunc. With the fade turned off, the callback runs
		// immediately on the same call.
		if (IsUseFadeIn)
		{
			MenuCommonAnimation ani = m_Win.GetComponent<MenuCommonAnimation>();
			if (ani)
			{
				ani.PlayListIndex = 0;      //	とりあえず直に指定
				ani.OnCompeteFunc = _on_end;
				ani.RunTween();
			}
		}
		else
		{
			if (_on_end != null)
				_on_end();
		}
	}

	// フェイドアウト演出
	void FadeOut(System.Action _on_end)
	{
		if (IsUseFadeOut)
		{
			MenuCommonAnimation ani = m_Win.GetComponent<MenuCommonAnimation>();
			if (ani)
			{
				ani.PlayListIndex = 1;      //	とりあえず直に指定		
				ani.OnCompeteFunc = _on_end;
				ani.RunTween();
			}
		}
		else
		{
			if (_on_end != null)
				_on_end();
		}
	}
}

//===========================================================================
//	END
//===========================================================================
