/*
 * Runs the shared behaviour of every character-creation step. Each step keeps a CharaMakeLogic
 * reference and an optional tab set. In OnStart it builds a cursor whose elements wrap item
 * buttons, and in OnEnd it destroys those buttons again. Most button handlers here only play a
 * sound effect, gated by m_is_play_se, so subclasses call the base handler first and then add
 * their own navigation. The fade, slide, touch-wait and character-update helpers set
 * IsUserEventLock before starting asynchronous work and clear it in the completion callback, so
 * input stays blocked until that work reports back. CharaMakeSetup must run before OnStart,
 * because OnStart reads m_main.
 */
using UnityEngine;

/***********
 * ループクラスの基底
 */
public class CharaMakeLoop : MainMenuLoopBase {
	//----------------------------------
	//	定数.
	//----------------------------------
	protected static readonly string[]		SEX_SPR_LIST		= { "10000", "20000" };
	/// <summary>
	/// The derived steps index these text lists by button position i, so each list needs at least
	/// as many entries as that step creates buttons: 2 for sex, 3 for body and 5 for face.
	/// </summary>
	protected static readonly string[]		SEX_TEXT_LIST		= { "cm_sex_men", "cm_sex_women" };
	protected static readonly string[]		BODY_TEXT_LIST		= { "cm_body_small", "cm_body_normal", "cm_body_big", };
	protected static readonly string[]		FACE_TEXT_LIST		= { "cm_tab_10", "cm_tab_11", "cm_tab_12", "cm_tab_13", "cm_tab_14", };
	/// <summary>
	/// Each colour list is a pair that CharaMakeLoopColor passes whole to CreateColor, one pair per
	/// category in skin, hair, eye, lip order.
	/// </summary>
	protected static readonly string[]		SKIN_COLOR_SPR_LIST	= { "color0_bg", "color0_tex", };
	protected static readonly string[]		HAIR_COLOR_SPR_LIST	= { "color1_bg", "color1_tex", };
	protected static readonly string[]		EYE_COLOR_SPR_LIST	= { "color2_bg", "color2_tex", };
	protected static readonly string[]		LIP_COLOR_SPR_LIST	= { "color3_bg", "color3_tex", };



	//----------------------------------
	//	メンバ.
	//----------------------------------
	protected CharaMakeLogic				m_main;
	/// <summary>
	/// This may be null, and every use in this class checks for that, but CharaMakeLoopTop indexes
	/// m_tab.m_Tabs without a check, so top-course steps need a tab set.
	/// </summary>
	protected MainMenuCommon.TabSet			m_tab;
	/// <summary>
	/// OnStart creates this lazily and DestroyCursor sets it back to null, so each start of a step
	/// begins with a fresh cursor whose elements the subclass fills in.
	/// </summary>
	protected MainMenuCommon.Cursor			m_cursor;

	/// <summary>
	/// The ID is resolved once in OnSetup and then played through SoundManager by the OK, finish
	/// and check-yes handlers, while the other handlers use SoundUtil with fixed IDs.
	/// </summary>
	protected int							m_finish_btn_se;			// 完了ボタンのSE
	/// <summary>
	/// CharaMakeLoopVoice clears this only around its base.OnItemButtonClick call and then sets it
	/// back to true.
	/// </summary>
	protected bool							m_is_play_se		= true;	// SE派生で鳴らさないようにできるフラグ（アイテムでSE重なるため追加）


	//----------------------------------
	//	メソッド.
	//----------------------------------
	//--------
	// セットアップ
	//--------
	public virtual void CharaMakeSetup( CharaMakeLogic _main, MainMenuCommon.TabSet _tab = null ) {
		m_main = ( _main );
		m_tab = ( _tab );

		// The tab set is optional; when one is passed, it is set up again on each CharaMakeSetup
		// call.
		if( m_tab != null ) {
			m_tab.Setup();
		}
	}

	public override void OnSetup() {
		base.OnSetup();

		m_finish_btn_se = GameDataManager.SoundData.SearchSEID( GDSSoundData.SE_OK_ID );
	}

	//--------
	// 開始
	//--------
	public override void OnStart() {
		if( m_tab != null ) {
			m_tab.IsActive = ( true );
		}

		// OnEnd always nulls the cursor, so in the normal start/end cycle this creates a new one;
		// an existing cursor is kept only if OnStart runs twice without OnEnd.
		if( m_cursor == null ) {
			m_cursor = ( new MainMenuCommon.Cursor() );
		}

		// フェードインが必要かチェック
		if( m_main.IsPanelFadeout() ){
			// No caller callback is passed, so when the fade finishes only the input lock is
			// released.
			FadeIn( null );
		}
	}

	//--------
	// 終了
	//--------
	public override void OnEnd() {
		if( m_tab != null ) {
			m_tab.IsActive = false;
		}

		// The cursor is destroyed before the control message is closed; the order does not depend
		// on anything else here.
		DestroyCursor();

		// コントロールメッセージは自動で消す
		if( ControlMessage.IsShowing ){
			ControlMessage.Close();
		}
	}


	//--------
	// カーソルの削除
	//--------
	protected void DestroyCursor() {
		if( m_cursor != null ) {
			if( m_cursor.m_Elements != null ) {
				// Each element's m_Parent is the item button GameObject that a subclass created in
				// OnStart, so the buttons are destroyed along with the cursor.
				foreach( MainMenuCommon.CursorElement elem in m_cursor.m_Elements ) {
					Object.Destroy( elem.m_Parent );
				}
				m_cursor.m_Elements = null;
			}
			m_cursor.SetActiveCursor( string.Empty );

			m_cursor = null;
		}
	}
	//--------
	// カーソルの位置をIDの位置にする
	//--------
	virtual protected void SetActiveCursorFromId( uint _id ) {
		// This is a linear scan for the element whose CharaMakeItem.Id equals _id. The first match
		// wins, elements without a CharaMakeItem are skipped, and when nothing matches the cursor
		// keeps its current state. For example, a stored body type of Normal highlights the button
		// created with that ID.
		if( m_cursor != null && m_cursor.m_Elements != null ) {
			foreach( MainMenuCommon.CursorElement elem in m_cursor.m_Elements ) {
				CharaMakeItem ci = elem.m_Parent.GetComponent<CharaMakeItem>();
				if( ci == null ) { continue; }

				if( ci.Id == _id ) {
					m_cursor.SetActiveCursor( elem.Name );
					break;
				}
			}
		}
	}
	//--------
	// カーソルのIDを返す
	//--------
	protected uint GetCursorElementId( MainMenuCommon.CursorElement _elem ) {
		// This returns 0 both for a null element and for one without a CharaMakeItem, so a caller
		// cannot tell those cases apart from a real ID of 0.
		if( _elem == null ) {
			return 0;
		}
		CharaMakeItem ci = _elem.m_Parent.GetComponent<CharaMakeItem>();
		if( ci == null ) {
			return 0;
		}
		return ci.Id;
	}

	//--------
	// キャラクタ更新
	//--------
	protected void UpdateChara() {
		// Input stays locked until CharaMakeLogic.UpdateChara invokes finish_call.
		this.IsUserEventLock = ( true );
		System.Action finish_call = new System.Action( delegate() {
			this.IsUserEventLock = ( false );
		});

		m_main.UpdateChara(finish_call);
	}

	//--------
	// フェードイン
	//--------
	protected void FadeIn( System.Action _finish ) {
		this.IsUserEventLock = ( true );
		System.Action finish_call = new System.Action( delegate() {
			// The caller's callback runs before the unlock, so it still executes while input is
			// blocked; SlideIn and SlideOut use the opposite order.
			if( _finish != null ) { _finish(); }
			this.IsUserEventLock = ( false );
		});

		// The panel fades from 0 to 1; FadeOut uses the same coroutine from 1 to 0.
		m_main.StartCoroutine( m_main.PanelFade( 0f, 1f, finish_call ));
	}

	//--------
	// フェードアウト
	//--------
	protected void FadeOut( System.Action _finish ) {
		this.IsUserEventLock = ( true );
		System.Action finish_call = new System.Action( delegate() {
			if( _finish != null ) { _finish(); }
			this.IsUserEventLock = ( false );
		});

		m_main.StartCoroutine( m_main.PanelFade( 1f, 0f, finish_call ));
	}

	//--------
	// スライドアニメ
	//--------
	protected void SlideIn( GameObject _obj, int _dir, System.Action _dlg = null ) {
		this.IsUserEventLock = true;

		System.Action finish_call = new System.Action( delegate() {
			// The lock is released before _dlg runs, so _dlg executes with input already accepted.
			this.IsUserEventLock = false;
			if( _dlg != null ) { _dlg(); }
		});
		// The completion is handed to SlideAnime itself, so LoopCoroutine gets null; true means
		// slide in, and SlideOut passes false.
		LoopCoroutine( m_main.SlideAnime( _obj, true, _dir, finish_call ), null );
	}
	
	protected void SlideOut( GameObject _obj, int _dir, System.Action _dlg ) {
		this.IsUserEventLock = true;
		
		System.Action finish_call = new System.Action( delegate() {
			this.IsUserEventLock = false;
			if( _dlg != null ) { _dlg(); }
		});
		LoopCoroutine( m_main.SlideAnime( _obj, false, _dir, finish_call ), null );
	}

	//--------
	// クリック待ち
	//--------
	protected void ShowTouchWaitWin( System.Action _dlg = null ) {
		// ロックして
		this.IsUserEventLock = true;

		System.Action finish_call = new System.Action( delegate() {
			this.IsUserEventLock = false;
			if( _dlg != null ) { _dlg(); }
		});
		// Here the completion goes to LoopCoroutine, which runs it after TouchWin.Show finishes,
		// rather than to the window coroutine.
		LoopCoroutine( m_main.TouchWin.Show(), finish_call );
	}


	//------------
	// タブボタンクリック
	//------------
	public virtual void OnTabButtonClick( GameObject _obj ){
		if( m_tab != null ) {
			m_tab.SetActiveTab( _obj );
			// The active tab's m_Param is cast to a loop ID and the controller switches straight
			// to that step.
			m_main.LoopController.ChangeLoop( (int)m_tab.ActiveTab.m_Param, false );
		}
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_PAGE_CHANGE_ID, 1f, 0, 0 );	
		}
	}
	
	//------------
	// アイテムボタンクリック
	//------------
	public virtual void OnItemButtonClick( GameObject _obj ){
		if( m_cursor != null ) {
			CharaMakeItem item = _obj.GetComponent<CharaMakeItem>();
			// A button without a CharaMakeItem, or one marked disabled, shows the error text
			// instead and leaves the cursor unchanged. The sound effect still plays either way.
			if( item != null && item.IsDisable == false ) {
				m_cursor.SetActiveCursor( _obj );
			} else {
				m_main.StartCoroutine( m_main.ShowError( "cm_trial_error" ));
			}
		}
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}

	//------------
	// カーソルのアクティブ変化
	//------------
	public virtual void OnCursorActiveChange( MainMenuCommon.CursorElement _elem, bool _is_active ){
		// This assumes _elem and its m_Parent are non-null; a missing CharaMakeItem is simply
		// ignored.
		CharaMakeItem item = _elem.m_Parent.GetComponent<CharaMakeItem>();
		if( item != null ) {
			item.SetCurrentActive( _is_active );
		}
	}
	//------------
	// カーソルのアクティブ変化＠元々コレクションに無い機能なので、無効に
	//------------
	public virtual void OnCursorNotChange( MainMenuCommon.CursorElement _elem, bool _is_active ){
		// The handler only turns off the element's collider, so the element stops receiving
		// clicks.
		_elem.m_Collider.enabled = ( false );
	}


	//------------
	// 決定ボタンクリック
	//------------
	public virtual void OnOkButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			// This plays the sound ID resolved in OnSetup instead of looking it up again.
			SoundManager.Play( SND_TYP.SE, m_finish_btn_se, 1f, 0f, 0f );			
		}
	}

	//------------
	// 詳細ボタンクリック
	//------------
	public virtual void OnDetailButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}

	//------------
	// 簡単ボタンクリック
	//------------
	public virtual void OnEasyButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}

	//--------
	// 詳細・簡単モードのウィンドウ内のボタン押下
	//--------
	public virtual void OnDetailMoreButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}
	public virtual void OnDetailInButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}
	public virtual void OnEasyInButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}

	//--------
	// チェックボタン1押下
	//--------
	public virtual void OnCheckNoButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}

	public virtual void OnCheckYesButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundManager.Play( SND_TYP.SE, m_finish_btn_se, 1f, 0f, 0f );	
		}
	}
	public virtual void OnCheckYes2ButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundManager.Play( SND_TYP.SE, m_finish_btn_se, 1f, 0f, 0f );	
		}
	}
	

	//------------
	// 前へボタンクリック
	//------------
	public virtual void OnPrevButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_PAGE_CHANGE_ID, 1f, 0, 0 );
		}
	}

	//------------
	// 次へボタンクリック
	//------------
	public virtual void OnNextButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_PAGE_CHANGE_ID, 1f, 0, 0 );
		}
	}

	//------------
	// 完了ボタンクリック
	//------------
	public virtual void OnFinishButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundManager.Play( SND_TYP.SE, m_finish_btn_se, 1f, 0f, 0f );	
		}
	}
	
	//------------
	// 戻るボタンクリック
	//------------
	public virtual void OnBackButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_CAN_ID, 1f, 0, 0 );
		}
	}


	//------------
	// 名前設定ボタン押下
	//------------
	public virtual void OnNameButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}
	
	//------------
	// リセットボタンクリック
	//------------
	public virtual void OnResetButtonClick( GameObject _obj ){
		if( m_is_play_se ) {
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1f, 0, 0 );
		}
	}

	//------------
	// スクロールボタン押下（長押しもあり）
	//------------
	public virtual void OnMoveButtonPress( MenuCommonButton.PressInfo _press ){
	}

	//------------
	// 矢印のバニッシュの終端 フェードを開始する
	//------------
	public virtual void OnArrowClick( int _sign ){
		//コルーチンで操作
		m_main.StartCoroutine(m_main.PageChange(_sign));
	}
}
