/*
 * Drives a character-creation screen that edits a CharaMakeData plus name, job, preset and color
 * index for each sex and body combination. Start builds a table of LoopParam records, pushes the
 * chosen one onto m_loop_data_stack and registers one page object per Loop value with
 * m_controller. UI callbacks are forwarded to the controller as named events. The page objects
 * call back into the public helpers here to read or write the top stack entry, toggle buttons, lay
 * out items, animate panels and rebuild the preview character. The stack holds a single entry from
 * Start onward, because every later change pops one and pushes one. ShowFinish writes the result
 * into the player status and ends the scene; ShowCheckReturn discards it, restores the saved
 * character in edit modes and ends the scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CharaMakeLogic : MonoBehaviour {

	/// <summary>
	/// Normal and Prorogue build a new character: a job is chosen, a weapon is shown and ShowFinish
	/// saves new data. MemoryDome and Remake start from the saved character, with Remake also
	/// unequipping everything on finish. Start turns Normal into Prorogue when
	/// PlayDataManager.IsPrologeFlg is set, so most checks treat the two the same way.
	/// </summary>
	[System.Serializable]
	public enum Mode {
		Normal		= 0,
		MemoryDome			,
		Remake				,
		Prorogue			,
	}

	// ループの 
	[System.Serializable]
	public enum Loop : int {
		/// <summary>
		/// These values serve as the loop ids passed to m_controller.AddLoop and as tab parameters,
		/// and UpdateChara casts CurrentLoopId back to Loop. Renumbering them changes which page
		/// each id and tab refers to. Num is a count, not a page.
		/// </summary>
		Sex						= 0,
		Body					,
		Hair					,
		Face					,
		Color					,
		Voice					,
		Name					,
		Job						,
		Easy					,
		FaceSelectOutline		,
		FaceSelectEyebrow		,
		FaceSelectEye			,
		FaceSelectMouth			,
		FaceSelectSpecial		,
		ColorSelectSkin			,
		ColorSelectHair			,
		ColorSelectEye			,
		ColorSelectLip			,
		FaceMoveEyebrow			,
		FaceMoveEye				,
		MakeCheck				,
		Prorogue				,
		Num						,
	}

	// メインキャラのカメラ (MainMenuChara.CameraIndex).
	public enum CameraIndex : int {
		/// <summary>
		/// Each value mirrors a MainMenuChara camera constant, so both enums stay in step with that
		/// class.
		/// </summary>
		Head	= MainMenuChara.CameraIndexTop,
		Whole	= MainMenuChara.CameraIndexCenter,
	}

	// 位置参照用
	[System.Serializable]
	public enum Pos : int {
		/// <summary>
		/// Each value is an index into main.m_PosList, so the order here must match the order of
		/// that serialized list. GetPosList reads the S2, S3, S4 and S5 groups as complete layouts
		/// but reads only the first two entries of S6 and S8, as row anchors for larger grids.
		/// GetMovePos indexes from M4_0.
		/// </summary>
		S2_0 = 0		, S2_1			,

		S3_0			, S3_1			, S3_2			,
		
		S6_0			, S6_1			, S6_2			, S6_3			,
		S6_4			, S6_5			, S6_6			, S6_7			,
		
		S4_0 			, S4_1			, S4_2			, S4_3			,
		M4_0 			, M4_1			, M4_2			, M4_3			,

		S8_0			, S8_1			, S8_2			, S8_3			,
		S8_4			, S8_5			, S8_6			, S8_7			,
		S8_8			, S8_9			,
		
		S5_0			, S5_1			, S5_2			, S5_3			,
		S5_4			,	
	}

	/// <summary>パラメタ情報構造体.</summary>
	public struct LoopParam {
		/// <summary>
		/// LoopParam is a struct, so every copy taken from the stack or the table is independent.
		/// An edit persists only if it is written back, which is why SetLoopObj pops and re-pushes,
		/// and Start reassigns table slots after changing a copy.
		/// </summary>
		public uint m_color_idx	;	// どの色を選択しているか（ループに応じてカラーの方をさしている）.
		public uint m_preset_idx; 	// どのプリセットが選択されたか.
		public string m_name;		// 名前.
		public uint m_job			;	// id.
		public CharaMakeData m_make_data;	// キャラメイクデータ.
		// コンストラクタ.
		public LoopParam( CharaMakeData _make_data, uint _job_id ) {
			// A fresh entry starts with color index 0, preset 1, an empty name, and the given make
			// data and job.
			m_color_idx		= 0;
			m_preset_idx	= 1;
			m_name = string.Empty;
			m_make_data = _make_data;
			m_job = _job_id;
		}
	}

	// 初期装備.
	const uint		INIT_ITEM_BODY		= 50200151;
	const string	INIT_ITEM_ARM		= "cb0010";
	/// <summary>
	/// UpdateChara dresses the preview in fixed body and leg items and chooses the waist item by
	/// sex: the _M id for MALE and the _L id for any other sex value.
	/// </summary>
	const uint		INIT_ITEM_WAIST_M	= 50300151;
	const uint		INIT_ITEM_WAIST_L	= 50300152;
	const uint		INIT_ITEM_LEG		= 50500151;
	const uint		INIT_ITEM_CRYSTAL	= 40100101;
	const uint		INIT_ITEM_SKILL		= 80000101;

	// リソース名.
	const string	RES_NAME_YES_NO_WIN	= "YesNoWindow";
	const string	RES_NAME_TCH_WIN	= "TouchWaitWindow";
	const string	RES_NAME_CHARA		= "MainMenuChara";

	/// <summary>
	/// Holds every scene reference that the helpers below dereference. It must be set in the
	/// inspector or through Property before Start runs.
	/// </summary>
	[SerializeField] CharaMakeScript main;
	
	public CharaMakeScript Property {
		set { main = value; }
	}

	/// <summary>
	/// The page state machine. Update ticks it every frame, and the button handlers forward events
	/// to it by name.
	/// </summary>
	MainMenuLoopController m_controller = new MainMenuLoopController();

	// キャラクター.
	MainMenuChara m_main_menu_chara;

	// ウィンドウ.
	MenuTouchWaitWindow m_touch_win;
	MenuYesNoWindow m_yes_no_win;

	// ボイス再生用.
	SoundSet[][] m_voice_sound_list;

	// ループ.
	CharaMakeLoopSex					m_loop_sex					= new CharaMakeLoopSex();
	/// <summary>
	/// Each page object is registered in Start under its Loop id and then given this object through
	/// CharaMakeSetup.
	/// </summary>
	CharaMakeLoopBody					m_loop_body					= new CharaMakeLoopBody();
	CharaMakeLoopHair					m_loop_hair					= new CharaMakeLoopHair();
	CharaMakeLoopFace					m_loop_face					= new CharaMakeLoopFace();
	CharaMakeLoopColor					m_loop_color				= new CharaMakeLoopColor();
	CharaMakeLoopVoice					m_loop_voice				= new CharaMakeLoopVoice();
	CharaMakeLoopName					m_loop_name					= new CharaMakeLoopName();
	CharaMakeLoopJob					m_loop_job					= new CharaMakeLoopJob();
	CharaMakeLoopEasy					m_loop_easy					= new CharaMakeLoopEasy();
	CharaMakeLoopFaceSelectOutline		m_loop_face_select_outline	= new CharaMakeLoopFaceSelectOutline();
	CharaMakeLoopFaceSelectEyebrow		m_loop_face_select_eyebrow	= new CharaMakeLoopFaceSelectEyebrow();
	CharaMakeLoopFaceSelectEye			m_loop_face_select_eye		= new CharaMakeLoopFaceSelectEye();
	CharaMakeLoopFaceSelectMouth		m_loop_face_select_mouth	= new CharaMakeLoopFaceSelectMouth();
	CharaMakeLoopFaceSelectSpecial		m_loop_face_select_special	= new CharaMakeLoopFaceSelectSpecial();
	CharaMakeLoopColorSelectSkin		m_loop_color_select_skin	= new CharaMakeLoopColorSelectSkin();
	CharaMakeLoopColorSelectHair		m_loop_color_select_hair	= new CharaMakeLoopColorSelectHair();
	CharaMakeLoopColorSelectEye			m_loop_color_select_eye		= new CharaMakeLoopColorSelectEye();
	CharaMakeLoopColorSelectLip			m_loop_color_select_lip		= new CharaMakeLoopColorSelectLip();
	CharaMakeLoopFaceMoveEyebrow		m_loop_face_move_eyebrow	= new CharaMakeLoopFaceMoveEyebrow();
	CharaMakeLoopFaceMoveEye			m_loop_face_move_eye		= new CharaMakeLoopFaceMoveEye();
	CharaMakeLoopMakeCheck				m_loop_make_check			= new CharaMakeLoopMakeCheck();
	CharaMakeLoopProrogue				m_loop_prorogue				= new CharaMakeLoopProrogue();

	// 現在のパラメタ.
	Stack<LoopParam> m_loop_data_stack = new Stack<LoopParam>();
	
	public MainMenuLoopController LoopController {
		get { return m_controller; }
	}
	
	public MainMenuChara MainChara {
		get { return m_main_menu_chara; }
	}

	public SoftwareKeyboard Keyboard{
		get { return main.m_SoftwareKeyboard; }
	}
		
	/// <summary>
	/// Static, so the mode is set by whoever opens the screen and outlives this instance. OnAwake
	/// can replace it with a non-Normal serialized mode, and Start can promote Normal to Prorogue.
	/// </summary>
	static Mode m_mode = Mode.Normal;
	public static Mode MenuMode{
		set { m_mode = value; }
		get { return m_mode; }
	}
	
	/// <summary>
	/// A one-shot request, read by Start only in new-character modes, to load
	/// PlayDataManager.ProrogueMakeData. Start clears it after use.
	/// </summary>
	static bool m_is_use_edit;
	public static bool IsUseEdit{
		get { return m_is_use_edit; }
		set { m_is_use_edit = value; }
	}

	public GameObject ListMenuNull {
		get { return main.m_ListMenuNull; }
	}
	public GameObject NameMenuNull {
		get { return main.m_NameMenuNull; }
	}
	public GameObject JobMenuNull {
		get { return main.m_JobMenuNull; }
	}
	public GameObject CheckMenuNull {
		get { return main.m_CheckMenuNull; }
	}
	public UIPanel MakeCheckEnd1Panel {
		get { return main.m_MakeCheckEnd1Panel; }
	}
	public UIPanel MakeCheckEnd2Panel {
		get { return main.m_MakeCheckEnd2Panel; }
	}
	public UIPanel MakeCheckEnd3Panel {
		get { return main.m_MakeCheckEnd3Panel; }
	}
	public UIPanel MakeCheckIconPanel {
		get { return main.m_MakeCheckIconPanel; }
	}
	public UIPanel MakeCheckWindowPanel {
		get { return main.m_MakeCheckWindowPanel; }
	}
	public UILabelGradation UseCoinHaveLabel {
		get { return main.m_UseCoinHaveLabel; }
	}
	public UILabelGradation UseCoinNumLabel {
		get { return main.m_UseCoinNumLabel; }
	}
	public UILabelGradation RemakeTicketNumLabel {
		get { return main.m_RemakeTicketNumLabel; }
	}
	public UILabelGradation FinalCheckLabel {
		get { return main.m_FinalCheckLabel; }
	}
	public MenuTouchWaitWindow TouchWin {
		get { return m_touch_win; }
	}
	public MenuYesNoWindow YesNoWin {
		get { return m_yes_no_win; }
	}

	// 男女、体型の並びの定義.
	LoopParam[][] m_loop_data_table;

	// 値の設定（汎用）.
	public void SetLoopValU( Loop _loop, uint _val ) {
		// The uint, int and string setters all go through SetLoopObj, which decides the target
		// field from _loop.
		SetLoopObj( _loop, _val );
	}
	public void SetLoopValS( Loop _loop, int _val ) {
		SetLoopObj( _loop, (uint)_val );
	}
	public void SetLoopStr( Loop _loop, string _val ) {
		SetLoopObj( _loop, _val );
	}

	/// <summary>
	/// Pops the top entry, writes the value into the field chosen by _loop and pushes the copy
	/// back; editing a copy from Peek would be lost because LoopParam is a struct. Numeric loops
	/// expect a boxed uint, because unboxing a boxed int as uint throws InvalidCastException, which
	/// is why SetLoopValS converts before boxing. Byte and short targets are narrowed without
	/// checks, so SetLoopValU(Loop.Sex, 300) stores 44. Loops without a case (Easy, MakeCheck,
	/// Prorogue, Num) change nothing but still pop and push.
	/// </summary>
	public void SetLoopObj( Loop _loop, object _val ) {
		// パラメタ設定.
		LoopParam param = m_loop_data_stack.Pop();
		switch ( _loop ) {
		case Loop.Sex:				param.m_make_data.m_sex_type		= (byte)(uint)_val;								break;
		case Loop.Body:				param.m_make_data.m_body_type	= (byte)(uint)_val;								break;
		case Loop.Hair:				param.m_make_data.HairID			= (uint)_val;									break;
		case Loop.Face:				param.m_preset_idx					= (uint)_val;									break;
		case Loop.Color:			param.m_color_idx					= (uint)_val;									break;
		case Loop.Voice:			param.m_make_data.m_voice_no				= (ushort)(uint)_val;							break;
		case Loop.Name:				param.m_name						= (string)_val;									break;
		case Loop.Job:				param.m_job							= (uint)_val;									break;
		case Loop.FaceSelectOutline:		param.m_make_data.OutlineID			= (uint)_val;								break;
		case Loop.FaceSelectEyebrow:		param.m_make_data.BrowID			= (uint)_val;								break;
		case Loop.FaceSelectEye:			param.m_make_data.EyeID				= (uint)_val;								break;
		case Loop.FaceSelectMouth:			param.m_make_data.MouthID			= (uint)_val;								break;
		case Loop.FaceSelectSpecial:		param.m_make_data.SpecialID			= (uint)_val;								break;
		case Loop.ColorSelectSkin:	param.m_make_data.m_color_skin	= (byte)(uint)_val;							break;
		case Loop.ColorSelectHair:	param.m_make_data.m_color_hair	= (byte)(uint)_val;							break;
		case Loop.ColorSelectEye:	param.m_make_data.m_color_eye	= (byte)(uint)_val;							break;
		case Loop.ColorSelectLip:	param.m_make_data.m_color_lip	= (byte)(uint)_val;							break;
		// The offset loops expect an int[] holding at least x at index 0 and y at index 1, the
		// same shape GetLoopObj returns, and each value is truncated to short.
		case Loop.FaceMoveEyebrow:
			param.m_make_data.m_offset_brow_x = (short)((int[])_val)[0];
			param.m_make_data.m_offset_brow_y = (short)((int[])_val)[1];
			break;
		case Loop.FaceMoveEye:
			param.m_make_data.m_offset_eye_x = (short)((int[])_val)[0];
			param.m_make_data.m_offset_eye_y = (short)((int[])_val)[1];
			break;
		}
		// Pushing the edited copy back keeps the stack at one entry.
		m_loop_data_stack.Push( param );
	}

	// 値の取得.
	public uint GetLoopValU( Loop _loop ) {
		// GetLoopObj is evaluated twice. A null result reads as 0; otherwise the value is unboxed
		// as uint, so this suits only loops that box a uint, not Name or the FaceMove loops.
		return ( GetLoopObj( _loop ) != null) ? (uint)GetLoopObj( _loop ) : 0;
	}

	/// <summary>
	/// Every loop that returns a number boxes it as uint, so it is unboxed as uint and then cast
	/// to int. Loops that return null read as 0.
	/// </summary>
	public int GetLoopValS( Loop _loop ) {
		// The uint-to-int cast is unchecked, so a stored 4294967295 comes back as -1.
		return ( GetLoopObj( _loop ) != null) ? (int)(uint)GetLoopObj( _loop ) : 0;
	}

	/// <summary>
	/// Only Loop.Name yields a string, and loops with no case return null.
	/// </summary>
	public string GetLoopStr( Loop _loop ) {
		return ( GetLoopObj( _loop ) != null) ? (string)GetLoopObj( _loop ) : null;
	}

	/// <summary>
	/// Reads the top entry without removing it, so an empty stack before Start pushes throws
	/// InvalidOperationException. Numeric fields are widened and boxed as uint to match the
	/// setters. The FaceMove loops return a new int[2] each call, so a caller can change the array
	/// without touching the stored offsets. Loops with no case return null.
	/// </summary>
	public object GetLoopObj( Loop _loop ) {
		LoopParam param = m_loop_data_stack.Peek();
		switch ( _loop ) {
		case Loop.Sex:					return (uint)param.m_make_data.m_sex_type;
		case Loop.Body:					return (uint)param.m_make_data.m_body_type;
		case Loop.Hair:					return (uint)param.m_make_data.HairID;
		case Loop.Face:					return (uint)param.m_preset_idx;
		case Loop.Color:				return (uint)param.m_color_idx;
		case Loop.Voice:				return (uint)param.m_make_data.m_voice_no;
		case Loop.Name:					return param.m_name;
		case Loop.Job:					return param.m_job;
		case Loop.FaceSelectOutline:	return (uint)param.m_make_data.OutlineID;
		case Loop.FaceSelectEyebrow:	return (uint)param.m_make_data.BrowID;
		case Loop.FaceSelectEye:		return (uint)param.m_make_data.EyeID;
		case Loop.FaceSelectMouth:		return (uint)param.m_make_data.MouthID;
		case Loop.FaceSelectSpecial:	return (uint)param.m_make_data.SpecialID;
		case Loop.ColorSelectSkin:		return (uint)param.m_make_data.m_color_skin;
		case Loop.ColorSelectHair:		return (uint)param.m_make_data.m_color_hair;
		case Loop.ColorSelectEye:		return (uint)param.m_make_data.m_color_eye;
		case Loop.ColorSelectLip:		return (uint)param.m_make_data.m_color_lip;
		case Loop.FaceMoveEyebrow:		return new int[]{ (int)param.m_make_data.m_offset_brow_x, (int)param.m_make_data.m_offset_brow_y };
		case Loop.FaceMoveEye:			return new int[]{ (int)param.m_make_data.m_offset_eye_x, (int)param.m_make_data.m_offset_eye_y };
		}
		return null;
	}

	// キャラメイク用のデータを返す.
	public CharaMakeData GetLoopMakeData() {
		// UpdateChara() and the page objects use this to reach the make data of the entry being
		// edited.
		return m_loop_data_stack.Peek().m_make_data;
	}

	// 情報の登録.
	public void SetupLoopParam( GDSCharaMake.SexType _sex, GDSCharaMake.BodyType _body ) {
		// 前のを保存.
		LoopParam param = m_loop_data_stack.Pop();
		// Files the current entry under the sex and body stored in its own make data, not under
		// the arguments, then pushes the stored entry for the new combination. From MALE/FAT
		// switching to FEMALE/SLIM, the top is saved at [MALE][FAT] and [FEMALE][SLIM] becomes
		// current. Edits made under each combination are therefore kept when switching back. The
		// stack size stays at one.
		m_loop_data_table[(int)param.m_make_data.m_sex_type][(int)param.m_make_data.m_body_type] = param;
		// 次の読み出し.
		m_loop_data_stack.Push( m_loop_data_table[(int)_sex][(int)_body] );
	}

	// ドラッグの許可.
	public void SetDragEnable( bool _is_enable ) {
		// Toggles dragging together with its scrollbar and side arrows, and resets the clip range
		// and panel position. It also sets m_page_change_break, so a running PageChange stops on
		// its next frame instead of fighting the reset.
		UIDraggablePanel panel = main.m_DragPanel.gameObject.GetComponent<UIDraggablePanel>();
		panel.enabled = _is_enable;
		panel.horizontalScrollBar.gameObject.SetActive(_is_enable);
		main.m_DragPanel.clipRange = new Vector4( 320.0f, -874.0f, 640.0f, 256.0f );
		// パネルのずれは移動位置でリセット.
		SetDragPos( Vector3.zero );
		// 移動矢印.
		main.m_SideArrow.gameObject.SetActive(_is_enable);
		// フレームのめくり停止.
		m_page_change_break = true;
	}

	// ドラッグの描画サイズ／開始位置変更.
	public void SetDragSize( int _num, float _init_x, float _elem_size ) {
		// Items are laid out in two rows, so the column count is ceil(_num / 2) and each column
		// takes _elem_size plus 5. For _num = 7, _elem_size = 180 and _init_x = 40, that gives 4
		// columns and 740 units of content. The collision is then scaled to 740 + 80 = 820, and
		// the side arrow gets PageNum 4 and a scroll width of 820 minus the screen width.
		float calc_elem_size = _elem_size + 5.0f;
		float drag_size_x = Mathf.Ceil(_num / 2.0f) * calc_elem_size;
		// コリジョン計算.
		Vector3 drag_pos = main.m_DragCollision.transform.localPosition;
		Vector3 drag_scale = main.m_DragCollision.transform.localScale;
		float add_x = _init_x;
		// The collision is kept centered on the panel origin, and only its width grows with the
		// content. Update and PageChange later read this width as the scroll extent.
		drag_pos.x = 0.0f;
		drag_scale.x = drag_size_x + ( add_x * 2 );
		// コリジョンセット.
		main.m_DragCollision.transform.localPosition = drag_pos;
		main.m_DragCollision.transform.localScale = drag_scale;
		
		// サイドスクロールセット.
		main.m_SideArrow.ScreenWidth = drag_scale.x - Common.UI.ScreenSize.x;
		main.m_SideArrow.ElementWidth = calc_elem_size;
		// The arrows receive the same column count and column width, so one arrow step corresponds
		// to one column of items.
		main.m_SideArrow.PageNum = Mathf.Ceil(_num / 2.0f);
		main.m_SideArrow.ScrollRate = 0.0f;
		main.m_SideArrow.UpdateScroll();
		main.m_SideArrow.UpdateAlpha(1.0f);
	}

	// ドラッグのポジションを設定（Z位置は無視）.
	public void SetDragPos( Vector3 _pos ) {
		// Moves the panel directly and removes any SpringPanel. Otherwise a spring animation still
		// running would pull the panel back toward its old target on the next frames.
		main.m_DragPanel.transform.localPosition = _pos;
		if( main.m_DragPanel.GetComponent<SpringPanel>() != null) {
			GameObject.Destroy(main.m_DragPanel.GetComponent<SpringPanel>());
		}
	}

	// SelectButtonのON/OFF.
	public void SetButtonOkEnable( bool _is_enable, string _text_id, int _sub_id = 0 ) {
		// The label is looked up in the system text table only when the button is shown. Hiding it
		// leaves the old text in place.
		main.m_ButtonOk.SetActive( _is_enable );
		if ( _is_enable ) {
			UILabel label = main.m_ButtonOk.GetComponentInChildren<UILabel>();
			label.text = GameDataManager.SystemText.SearchTextString( _text_id, _sub_id );
		}
	}
	// 詳細ボタンのON/OFF.
	public void SetButtonDetailEnable( bool _is_enable ) {
		main.m_ButtonDetail.SetActive( _is_enable );
	}
	// ボイス設定ボタンのON/OFF.
	public void SetButtonEasyEnable( bool _is_enable ) {
		main.m_ButtonEasy.SetActive( _is_enable );
	}
	// 詳細ボタン(生成枠右)のON/OFF.
	public void SetButtonDetailMoreEnable( bool _is_enable ) {
		main.m_ButtonDetailMore.SetActive( _is_enable );
	}
	// 前ページボタンのON/OFF.
	public void SetButtonPrevEnable( bool _is_enable, bool _is_dark = false ) {
		// Dark mode keeps the button visible but tints every widget except its shadow to half gray
		// and disables the collider, so it cannot be pressed. Showing it without dark mode
		// restores white and the collider. Hiding it changes neither.
		main.m_ButtonPrev.SetActive( _is_enable );
		if ( _is_enable ) {
			MenuCommonButton button = main.m_ButtonPrev.GetComponentInChildren<MenuCommonButton>();
			foreach ( UIWidget widget in main.m_ButtonPrev.GetComponentsInChildren<UIWidget>() ) {
				if ( button.Shadow != widget ) {
					if ( _is_dark ) {
						widget.color = new Color(0.5f,0.5f,0.5f);
					} else {
						widget.color = Color.white;
					}
				}
			}
			button.collider.enabled = !_is_dark;
		}
	}
	// 次ページボタンのON/OFF.
	public void SetButtonNextEnable( bool _is_enable, bool _is_dark = false ) {
		// Mirrors SetButtonPrevEnable for the next-page button.
		main.m_ButtonNext.SetActive( _is_enable );
		if ( _is_enable ) {
			MenuCommonButton button = main.m_ButtonNext.GetComponentInChildren<MenuCommonButton>();
			foreach ( UIWidget widget in main.m_ButtonNext.GetComponentsInChildren<UIWidget>() ) {
				if ( button.Shadow != widget ) {
					if ( _is_dark ) {
						widget.color = new Color(0.5f,0.5f,0.5f);
					} else {
						widget.color = Color.white;
					}
				}
			}
			button.collider.enabled = !_is_dark;
		}
	}
	// 終了ボタンのON/OFF.
	public void SetButtonFinishEnable( bool _is_enable, string _text_id, int _sub_id = 0 ) {
		main.m_ButtonFinish.SetActive( _is_enable );
		if ( _is_enable ) {
			UILabel label = main.m_ButtonFinish.GetComponentInChildren<UILabel>();
			label.text = GameDataManager.SystemText.SearchTextString( _text_id, _sub_id );
		}
	}
	// キャンセルボタンのON/OFF.
	public void SetButtonCanselEnable( bool _is_enable, string _text_id = "" ) {
		main.m_ButtonCansel.SetActive( _is_enable );
	}
	
	// 初期化ボタンのON/OFF.
	public void SetButtonResetEnable( bool _is_enable ) {
		main.m_ButtonReset.SetActive( _is_enable );
	}

	// 詳細設定ボタンのON/OFF.
	public void SetButtonDetailInEnable( bool _is_enable ) {
		main.m_ButtonDetailIn.SetActive( _is_enable );
	}
	// ボイス設定ボタンのON/OFF.
	public void SetButtonEasyInEnable( bool _is_enable ) {
		main.m_ButtonEasyIn.SetActive( _is_enable );
	}

	// SelectButtonのON/OFF.
	public void SetButtonCheckYes( bool _is_enable, string _text ) {
		// Unlike the OK and finish buttons, the check buttons take the final label text, not a
		// text id.
		main.m_ButtonCheckYes.SetActive( _is_enable );
		if ( _is_enable ) {
			UILabel label = main.m_ButtonCheckYes.GetComponentInChildren<UILabel>();
			label.text = _text;
		}
	}
	// SelectButtonのON/OFF.
	public void SetButtonCheckYes2( bool _is_enable ) {
		main.m_ButtonCheckYes2.SetActive( _is_enable );
	}
	// CancelButtonのON/OFF.
	public void SetButtonCheckNo( bool _is_enable, string _text ) {
		main.m_ButtonCheckNo.SetActive( _is_enable );
		if ( _is_enable ) {
			UILabel label = main.m_ButtonCheckNo.GetComponentInChildren<UILabel>();
			label.text = _text;
		}
	}
	
	public void SetButtonNameEnable( bool _is_enable ) {
		main.m_ButtonName.SetActive( _is_enable );
	}

	// 名前設定.
	public void SetPlayerName( string _name ) {
		m_main_menu_chara.CharaName = _name;
	}
	// 選択中の名前を変更.
	public void SetSelectName( string _name ) {
		main.m_SelectNameLabel.text = _name;
	}

	public void SetCtrlLockCol( bool _is_lock ) {
		main.m_FrontCollision.gameObject.SetActive( _is_lock );
	}

	// 詳細の各説明を差し替える.
	public void SetJobWindow( bool _is_enable, string _text_id ) {
		main.m_JobWin.SetActive( _is_enable );
		if ( _is_enable ) {
			UILabel label = main.m_JobWin.GetComponentInChildren<UILabel>();
			// The job description text is always read with sub id 1 of the given text id.
			label.text = GameDataManager.SystemText.SearchTextString( _text_id, 1 );
		}
	}

	// 座標.
	Vector3 GetBottonPos( CharaMakeLogic.Pos _pos_type ) {
		// Reads the local position of the anchor object at the enum's index in main.m_PosList.
		return main.m_PosList[(int)_pos_type].transform.localPosition;
	}
	Vector3[] GetPosList( int _num ) {
		// Counts 2 to 5 return one position per item. Count 6, count 8 and every other count
		// return only two anchors, one per row, which GetItemPos extends column by column.
		switch ( _num ) {
		case 2:		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S2_0), this.GetBottonPos(CharaMakeLogic.Pos.S2_1) };
		case 3:		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S3_0), this.GetBottonPos(CharaMakeLogic.Pos.S3_1), this.GetBottonPos(CharaMakeLogic.Pos.S3_2) };
		case 4:		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S4_0), this.GetBottonPos(CharaMakeLogic.Pos.S4_1), this.GetBottonPos(CharaMakeLogic.Pos.S4_2), this.GetBottonPos(CharaMakeLogic.Pos.S4_3) };
		case 5:		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S5_0), this.GetBottonPos(CharaMakeLogic.Pos.S5_1), this.GetBottonPos(CharaMakeLogic.Pos.S5_2), this.GetBottonPos(CharaMakeLogic.Pos.S5_3), this.GetBottonPos(CharaMakeLogic.Pos.S5_4) };
		case 6:		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S6_0), this.GetBottonPos(CharaMakeLogic.Pos.S6_1) };
		case 8:		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S8_0), this.GetBottonPos(CharaMakeLogic.Pos.S8_1) };
		}
		return new Vector3[]{ this.GetBottonPos(CharaMakeLogic.Pos.S6_0), this.GetBottonPos(CharaMakeLogic.Pos.S6_1) };
	}
	public Vector3 GetItemPos( int _num, int _idx, bool _is_small_icon = false ) {
		// For 2 to 5 items _idx selects a fixed slot, so an _idx outside that count throws
		// IndexOutOfRangeException. Larger counts use a two-row grid: _idx % 2 picks the row
		// anchor and _idx / 2 picks the column, spaced 184 units (138 for small icons). For
		// example, _idx = 5 with large icons gives the S6_1 anchor plus (368, 0).
		switch ( _num ) {
		case 2:		return this.GetPosList(2)[_idx];
		case 3:		return this.GetPosList(3)[_idx];
		case 4:		return this.GetPosList(4)[_idx];
		case 5:		return this.GetPosList(5)[_idx];
		}
		if ( _is_small_icon ) {
			return this.GetPosList(8)[_idx % 2] + new Vector3(_idx / 2 * 138, 0 );
		} else {
			return this.GetPosList(6)[_idx % 2] + new Vector3(_idx / 2 * 184, 0 );
		}
	}
	public Vector3 GetMovePos( int _idx ) {
		// _idx 0 to 3 map to M4_0 through M4_3. Larger values run on into the S8 entries that
		// follow in the enum.
		return main.m_PosList[(int)CharaMakeLogic.Pos.M4_0 + _idx].transform.localPosition;
	}
	// SimpleIconの表示位置.
	public Vector3 GetMakeCheckIconPos( int _idx ) {
		// The returned position is the icon anchor shifted by (64, -44).
		return main.m_MakeCheckIconPosList[_idx].transform.localPosition + new Vector3(64,-44);
	}

	// キャラ反映.
	public void UpdateChara( Action _dlg = null ) {
		// Rebuilds the preview from the top stack entry.
		UpdateChara( GetLoopMakeData(), _dlg );
	}
	/// <summary>
	/// Decides the preview's equipment and motion from the current page and mode, then reloads the
	/// main character. The job and check pages in new-character modes attach the job's starting
	/// weapon; every other page detaches it. If the skeleton type for the new sex and body differs
	/// from the current one, the motion set is loaded again after the model update. Otherwise only
	/// the model is updated and the weapon attachment reapplied. _dlg runs once loading finishes.
	/// </summary>
	void UpdateChara( CharaMakeData _make_data, Action _dlg = null ) {
		EditChara edit_chara = CharaMakeUtility.GetMainChara(0);
		Loop loop_type = (Loop)m_controller.CurrentLoopId;
		// 職業選択と確認では武器を持たせる.
		bool is_btl_loop = false;
		if ( loop_type == Loop.Job || loop_type == Loop.MakeCheck ) {
			if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
				is_btl_loop = true;
			}
		}
		// 簡単設定中は画面外へ.
		if ( loop_type == Loop.Easy ) {
			// While the Easy page loads, the character is parked far off screen, and on_loaded
			// brings it back to the origin.
			edit_chara.transform.localPosition = new Vector3( 10000.0f, 10000.0f, 0.0f );
		}
		// 骨格の比較.
		GDSCharaPartsList.SkeletonType prev_skeleton = default(GDSCharaPartsList.SkeletonType);
		if ( edit_chara != null ) {
			prev_skeleton = edit_chara.skeletonType;
		}
		GDSCharaPartsList.SkeletonType next_skeleton = CharaMakeUtility.GetSkeletonType( (GDSCharaMake.SexType)_make_data.m_sex_type, (GDSCharaMake.BodyType)_make_data.m_body_type );

		// 装備.
		bool is_detach_wep = false;
		// Slots 0 and 1 get the job's starting equipment only on battle pages. Slots 4, 5 and 7
		// get the fixed outfit, and all other slots stay 0.
		uint[] equip_slot = new uint[GDDCharaStatus.EQUIUP_PARTS_NUM];
		if ( is_btl_loop ) {
			GameDataCommon.JOB job = (GameDataCommon.JOB)(int)GetLoopValU( Loop.Job );
			GDSCharaParam.CharaParam chara_param = GameDataManager.CharaParam.SearchCharaParam( job );
			equip_slot[0] = chara_param.init_equip[0];
			equip_slot[1] = chara_param.init_equip[1];
			// The weapon is enabled only while none is attached, so repeated updates on the job
			// page do not enable it again.
			if ( !m_main_menu_chara.IsAttachWeapon && chara_param != null ) {
				m_main_menu_chara.EnableWeapon( chara_param.init_equip[0], chara_param.init_equip[1], job, true );
			}
		} else {
			m_main_menu_chara.DisableWeapon();
			is_detach_wep = true;
		}
		equip_slot[4] = INIT_ITEM_BODY;
		equip_slot[5] = ( _make_data.m_sex_type == (byte)GDSCharaMake.SexType.MALE ) ? INIT_ITEM_WAIST_M : INIT_ITEM_WAIST_L;
		equip_slot[7] = INIT_ITEM_LEG;

		// 読み込み完了時.
		Action on_loaded = delegate() {
			// Captures loop_type, is_detach_wep and is_btl_loop from this call, so the motion
			// chosen matches the page that requested the update, even if the page changed while
			// loading.
			if ( loop_type == Loop.Easy ) {
				CharaMakeUtility.GetMainChara(0).transform.localPosition = Vector3.zero;
			}
			if ( is_detach_wep ) {
				m_main_menu_chara.SetNormalMotion( false );
			} else if ( is_btl_loop ) {
				m_main_menu_chara.SetBattleMotion( false );
			}
			if ( _dlg != null ) {
				_dlg();
			}
		};
		GameDataCommon.JOB job_id = (GameDataCommon.JOB)(int)GetLoopValU( Loop.Job );
		CharaMakeParam make_param = new CharaMakeParam(){ make_data = _make_data, equip_slot = equip_slot, job = job_id };
		// On a skeleton change, the model update gets no callback and on_loaded is tied to the
		// motion load instead. _dlg therefore fires only after the new motions exist.
		if ( prev_skeleton != next_skeleton ) {
			// 骨格が変わったのでモーションも読み直す.
			CharaMakeUtility.UpdateMainChara( make_param, null, CharaMakeUtility.LoadMode.CharaMake );
			CharaMakeUtility.LoadMotion( CharaMakeUtility.GetMainChara(0), "wa001000", on_loaded, CharaMakeUtility.LoadMode.CharaMake, false, true );
		} else {
			// With the same skeleton, on_loaded rides on the model update, and the weapon
			// attachment is reapplied right away from IsAttachWeapon.
			CharaMakeUtility.UpdateMainChara( make_param, on_loaded, CharaMakeUtility.LoadMode.CharaMake );
			CharaManager.ChangeWeaponAttach( CharaMakeUtility.GetMainChara(0), m_main_menu_chara.IsAttachWeapon );
		}
		// Runs synchronously, before either load reports completion.
		m_main_menu_chara.SetupEditChara();
	}

	// ボイス再生.
	public void PlayVoice( GDSCharaMake.SexType _type, uint _id ) {
		// Female voices come from row 1 and every other sex from row 0. Start builds six sets per
		// row, so _id must be 0 to 5. A null set is skipped without sound.
		SoundSet sound = null;
		if ( _type == GDSCharaMake.SexType.FEMALE ) {
			sound = m_voice_sound_list[1][_id];
		} else {
			sound = m_voice_sound_list[0][_id];
		}
		if ( sound != null ) {
			SoundManager.Play( SND_TYP.SE, sound, 100, 1.0f, 0.0f, 0.0f );
		}
	}

	// 項目ボタンの生成.
	public GameObject CreateItemButton( string _name, uint _id, int _idx = 0 ) {
		// _idx picks the parent and parts atlas: 0 for the drag panel, 1 for the job panel with
		// the job atlas, 2 for the make-check icon node. Other values leave obj null. The button
		// sends OnItemButtonClick to this gameObject, which forwards it to the controller.
		GameObject obj = null;
		UIAtlas parts_atlas = null;
		if ( _idx == 1 ) {
			obj = MenuLayoutParts.CreateChild( _name, main.m_JobPanel.gameObject, main.m_JobPanel.gameObject.layer );
			parts_atlas = main.m_AtlasCharaMakeJob;
		} else if ( _idx == 0 ) {
			obj = MenuLayoutParts.CreateChild( _name, main.m_DragPanel.gameObject, main.m_DragPanel.gameObject.layer );
			parts_atlas = main.m_AtlasCharaMakeParts;
		} else if ( _idx == 2 ) {
			obj = MenuLayoutParts.CreateChild( _name, main.m_MakeCheckIconNull, main.m_MakeCheckIconNull.layer );
			parts_atlas = main.m_AtlasCharaMakeParts;
		}
		CharaMakeItem item = obj.AddComponent<CharaMakeItem>();
		item.CharaMakeAtlas = main.m_AtlasCharaMake;
		item.CharaMakePartsAtlas = parts_atlas;
		item.CharaMakeWinAtlas = main.m_AtlasCharaMakeWin;
		item.CharaMakeFont = main.m_FontRodin;
		item.Id = _id;
		item.CreateButton( "OnItemButtonClick", gameObject );
		return obj;
	}

	// 項目アイコンの生成（ボタンなし）.
	public GameObject CreateItemIcon( string _name, uint _id, int _idx = 0 ) {
		// Same construction as CreateItemButton, without creating a button, so the icon does not
		// raise click events.
		GameObject obj = null;
		UIAtlas parts_atlas = null;
		if ( _idx == 1 ) {
			obj = MenuLayoutParts.CreateChild( _name, main.m_JobPanel.gameObject, main.m_JobPanel.gameObject.layer );
			parts_atlas = main.m_AtlasCharaMakeJob;
		} else if ( _idx == 0 ) {
			obj = MenuLayoutParts.CreateChild( _name, main.m_DragPanel.gameObject, main.m_DragPanel.gameObject.layer );
			parts_atlas = main.m_AtlasCharaMakeParts;
		} else if ( _idx == 2 ) {
			obj = MenuLayoutParts.CreateChild( _name, main.m_MakeCheckIconNull, main.m_MakeCheckIconNull.layer );
			parts_atlas = main.m_AtlasCharaMakeParts;
		}
		CharaMakeItem item = obj.AddComponent<CharaMakeItem>();
		item.CharaMakeAtlas = main.m_AtlasCharaMake;
		item.CharaMakePartsAtlas = parts_atlas;
		item.CharaMakeWinAtlas = main.m_AtlasCharaMakeWin;
		item.CharaMakeFont = main.m_FontRodin;
		item.Id = _id;
		return obj;
	}

	// 選択可能なパーツ一覧.
	public GDSCharaMake.PartsInfo[] GetPartsList( Loop _loop ) {
		// Parts are collected for the current sex and body and then filtered by IsEnableParts, so
		// the result can be empty.
		GDSCharaMake chara_make = GameDataManager.CharaMake;
		GDSCharaMake.SexType sex = (GDSCharaMake.SexType)GetLoopValU( Loop.Sex );
		GDSCharaMake.BodyType body = (GDSCharaMake.BodyType)GetLoopValU( Loop.Body );
		GDSCharaMake.PartsInfo[] parts_list = null;
		switch ( _loop ) {
		case Loop.Hair:					parts_list = chara_make.CollectParts( sex, body, GDSCharaMake.PartsType.HAIR );		break;
		case Loop.FaceSelectEye:		parts_list = chara_make.CollectParts( sex, body, GDSCharaMake.PartsType.EYE );		break;
		case Loop.FaceSelectEyebrow:	parts_list = chara_make.CollectParts( sex, body, GDSCharaMake.PartsType.BROW );		break;
		case Loop.FaceSelectMouth:		parts_list = chara_make.CollectParts( sex, body, GDSCharaMake.PartsType.MOUTH );	break;
		case Loop.FaceSelectOutline:	parts_list = chara_make.CollectParts( sex, body, GDSCharaMake.PartsType.OUTLINE );	break;
		case Loop.FaceSelectSpecial:	parts_list = chara_make.CollectParts( sex, body, GDSCharaMake.PartsType.SPECIAL );	break;
		// Loops that are not part pages return null rather than an empty array.
		default:
			return null;
		}
		List<GDSCharaMake.PartsInfo> enable_list = new List<GDSCharaMake.PartsInfo>();
		foreach ( GDSCharaMake.PartsInfo parts in parts_list ) {
			if ( parts.IsEnableParts ) {
				enable_list.Add( parts );
			}
		}
		return enable_list.ToArray();
	}

	// プリセット一覧.
	public GDSCharaMake.PresetInfo[] GetPresetList() {
		return GameDataManager.CharaMake.GetPreset( (GDSCharaMake.SexType)GetLoopValU( Loop.Sex ), (GDSCharaMake.BodyType)GetLoopValU( Loop.Body ) );
	}

	// 選択可能な色一覧.
	public GDSCharaMake.ColorInfo.ColorData[] GetColorList( Loop _loop ) {
		// Colors are looked up by type only, not by sex or body, and are filtered by
		// IsEnableColor. Loops that are not color pages return null.
		GDSCharaMake.ColorInfo.ColorData[] color_list = null;
		GDSCharaMake chara_make = GameDataManager.CharaMake;
		switch ( _loop ) {
		case Loop.ColorSelectEye:		color_list = chara_make.SearchColor( GDSCharaMake.ColorType.EYE ).m_color_list;	break;
		case Loop.ColorSelectHair:		color_list = chara_make.SearchColor( GDSCharaMake.ColorType.HAIR ).m_color_list;	break;
		case Loop.ColorSelectSkin:		color_list = chara_make.SearchColor( GDSCharaMake.ColorType.SKIN ).m_color_list;	break;
		case Loop.ColorSelectLip:		color_list = chara_make.SearchColor( GDSCharaMake.ColorType.LIP ).m_color_list;	break;
		default:
			return null;
		}
		List<GDSCharaMake.ColorInfo.ColorData> enable_list = new List<GDSCharaMake.ColorInfo.ColorData>();
		foreach ( GDSCharaMake.ColorInfo.ColorData color in color_list ) {
			if ( color.IsEnableColor ) {
				enable_list.Add( color );
			}
		}
		return enable_list.ToArray();
	}

	// 選択中の色.
	public GDSCharaMake.ColorInfo.ColorData GetLoopColor( Loop _loop ) {
		// Returns the enabled color whose m_id equals the stored value, or null when that id is
		// absent or disabled.
		uint id = GetLoopValU( _loop );
		foreach ( GDSCharaMake.ColorInfo.ColorData color in GetColorList( _loop ) ) {
			if ( id == color.m_id ) {
				return color;
			}
		}
		return null;
	}

	// ボイス番号一覧（重複なし）.
	public uint[] GetVoiceList() {
		// Keeps the first occurrence of each voice number in list order, so duplicates in the data
		// yield one entry.
		GDSCharaMake.VoiceInfo[] voice_list = GameDataManager.CharaMake.GetVoiceList( (GDSCharaMake.SexType)GetLoopValU( Loop.Sex ) );
		List<uint> no_list = new List<uint>();
		foreach ( GDSCharaMake.VoiceInfo voice in voice_list ) {
			if ( !no_list.Contains( voice.No ) ) {
				no_list.Add( voice.No );
			}
		}
		return no_list.ToArray();
	}

	// 初期化.
	void OnAwake() {
		// A non-Normal mode serialized on main overrides the static MenuMode. The job window
		// widgets start fully transparent for FadeInJobWindow.
		if ( main.m_MenuMode != Mode.Normal ) {
			MenuMode = main.m_MenuMode;
		}
		foreach ( UIWidget w in main.m_JobWin.GetComponentsInChildren<UIWidget>() ) {
			w.alpha = 0.0f;
		}
		// The table is allocated 3 by 4 and indexed by (int)SexType and (int)BodyType. Start fills
		// only the MALE and FEMALE entries for BASE, FAT and SLIM, and this allocation has to
		// exist before that happens.
		m_loop_data_table = new LoopParam[3][];
		for ( int i = 0; i < m_loop_data_table.Length; ++i ) {
			m_loop_data_table[i] = new LoopParam[4];
		}
	}

	// 後処理.
	void OnDestroy() {
		// 音声リリース.
		if ( m_voice_sound_list != null ) {
			// A null list means Start never reached voice loading. Each loaded set is released and
			// its slot cleared.
			for ( int i = 0; i < m_voice_sound_list.Length; ++i ) {
				for ( int j = 0; j < m_voice_sound_list[i].Length; ++j ) {
					// 一括解放.
					SoundManager.UnloadSoundSet( m_voice_sound_list[i][j] );
					m_voice_sound_list[i][j] = null;
				}
			}
		}
	}
	
	// UPDATE.
	void Update() {
		// The controller is ticked before the scroll rate is computed, so page logic that moves
		// the panel this frame is reflected at once.
		m_controller.Update();

		// フレームのスライド.
		if ( main.m_DragPanel.enabled ) {
			// 最大幅を取得.
			float width_collision = main.m_DragCollision.transform.localScale.x;
			float width_max = width_collision - Common.UI.ScreenSize.x;
			// 現在座標を算出.
			float x = main.m_DragPanel.transform.localPosition.x;
			// The panel x is clamped to [-width_max, 0] before the rate is taken, so spring
			// overshoot does not push the arrows past their ends.
			if ( x > 0.0f ) {
				x = 0.0f;
			} else if ( x < -width_max ) {
				x = -width_max;
			}
			float now_width = Mathf.Abs(x);
			// With a collision width of 1600 and a screen width of 960, width_max is 640, and x =
			// -320 gives a rate of 0.5.
			float rate = now_width / width_max;
			main.m_SideArrow.ScrollRate = Mathf.Clamp01(rate);
		}
	}

	// ボタン系の通知. 
	void OnTabButtonClick( GameObject _obj ) {
		// These are the message targets of the UI buttons, for example CreateItemButton registers
		// OnItemButtonClick on this gameObject. Each one forwards its argument to
		// m_controller.CallEvent under its own name.
		m_controller.CallEvent( "OnTabButtonClick", _obj );
	}
	void OnOkButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnOkButtonClick", _obj );
	}
	void OnDetailButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnDetailButtonClick", _obj );
	}
	void OnEasyButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnEasyButtonClick", _obj );
	}
	void OnPrevButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnPrevButtonClick", _obj );
	}
	void OnNextButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnNextButtonClick", _obj );
	}
	void OnFinishButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnFinishButtonClick", _obj );
	}
	void OnBackButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnBackButtonClick", _obj );
	}
	void OnNameButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnNameButtonClick", _obj );
	}
	void OnResetButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnResetButtonClick", _obj );
	}

	void OnItemButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnItemButtonClick", _obj );
	}
	void OnDetailInButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnDetailInButtonClick", _obj );
	}
	void OnEasyInButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnEasyInButtonClick", _obj );
	}

	void OnDetailMoreButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnDetailMoreButtonClick", _obj );
	}

	void OnCheckNoButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnCheckNoButtonClick", _obj );
	}
	void OnCheckYesButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnCheckYesButtonClick", _obj );
	}
	void OnCheckYes2ButtonClick( GameObject _obj ) {
		m_controller.CallEvent( "OnCheckYes2ButtonClick", _obj );
	}

	void OnColliderClick( GameObject _obj ) {
		m_controller.CallEvent( "OnColliderClick", _obj );
	}

	// ガイド文適時修正.
	void OnInputTextChanged( string _text ) {
		m_controller.CallEvent( "OnInputTextChanged", _text );
	}
	void OnInputTextDone( string _text ) {
		m_controller.CallEvent( "OnInputTextDone", _text );
	}
	void OnMoveButtonPress( MenuCommonButton.PressInfo _press ) {
		// Face-move presses bypass CallEvent and go straight to the current loop, but only when
		// that loop is a CharaMakeLoopFaceMove.
		CharaMakeLoopFaceMove move = m_controller.GetLoop<CharaMakeLoopFaceMove>( m_controller.CurrentLoopId );
		if ( move != null) {
			move.OnMoveButtonPress( _press );
		}
	}
	void OnArrowLeftClick() {
		// The left arrow sends +1 and the right arrow sends -1. PageChange adds sign times the
		// screen width to the panel x, so +1 moves toward x = 0, the first items.
		m_controller.CallEvent( "OnArrowClick", 1 );
	}
	void OnArrowRightClick() {
		m_controller.CallEvent( "OnArrowClick", -1 );
	}

	// シーン終演.
	void CommonEndReset() {
		// キャラ削除.
		m_main_menu_chara.DestroyMenu();
		// メインキャラを非表示.
		CharaManager.GetMainChara(0).gameObject.SetActive(false);
	}
	bool IsSceneChange() {
		return true;
	}

	// シーン終演 戻る確認.
	public IEnumerator ShowCheckReturn() {
		// キャンセルウィンドウの生成待ち.
		while ( YesNoWin == null ) {
			yield return null;
		}
		// YesNoWin is created in Start, so this waits for it. The message sub id is 0 for
		// new-character modes, 1 for MemoryDome and 2 for Remake.
		YesNoWin.ResetParam();
		if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
			YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString( "cm_check_return", 0 );
		} else	if ( MenuMode == Mode.MemoryDome ) {
			YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString( "cm_check_return", 1 );
		} else {
			YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString( "cm_check_return", 2 );
		}
		YesNoWin.IsUseBackDark = true;
		yield return StartCoroutine( YesNoWin.ShowWindow() );

		// Declining leaves everything as it was, and the editor keeps running.
		if ( YesNoWin.Result ) {
			// UIコントロール禁止.
			GameManager.DisableUIControl();

			// フェードアウト.
			MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
			while ( MenuFade.IsPlaying() ) {
				yield return null;
			}
			// 画面削除.
			MapManager.ClearMainMap();

			// やりなおしの場合だけ、装備を元に戻す.
			if ( MenuMode != Mode.Normal && MenuMode != Mode.Prorogue ) {
				// プレイヤーデータに基づいて、セットするよう.
				bool is_end = false;
				// Edit modes never wrote into the player status, so the saved character is rebuilt
				// from it. Its motion set is then loaded from the item in equip slot 0.
				GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;
				CharaMakeUtility.UpdateMainChara( CharaMakeParam.CreateByCharaStatus(chara_status,0), delegate(){
					// 終了完了.
					is_end = true;
				} );
				while ( !is_end ) {
					yield return null;
				}
				// メインキャラモーション.
				GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( chara_status.EquipIdList[0], GameDataCommon.JOB.NONE );
				// Without equip info for slot 0, no motion is loaded and the flow goes straight to
				// the end.
				if ( equip_info != null ) {
					bool is_mot_load = false;
					CharaMakeUtility.LoadMotion( CharaMakeUtility.GetMainChara(0), equip_info.model_id, delegate(){
						is_mot_load = true;
					}, CharaMakeUtility.LoadMode.Default, true, true );
					while ( !is_mot_load ) {
						yield return null;
					}
				}					
			}

			// 終了処理.
			CommonEndReset();
			yield return null;

			// 終了メッセージ.
			if ( IsSceneChange() == true ) {
				// シーン削除.
				ChangeSceneParam prm = new ChangeSceneParam();
				prm.m_next_scene = 0;	// メインホームに戻る.
				SceneManager.RequestEndScene( this.gameObject, prm );
				SoundManager.StopBGM( 1.0f );
			} else {	// Sceneの切り替えが無い場合は普通にGameObject破棄.
				this.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Carries the next scene index to SceneManager.RequestEndScene. ShowCheckReturn uses 0, and
	/// ShowFinish uses 1, or 2 when PlayDataManager.IsJumpFesta is set.
	/// </summary>
	public class ChangeSceneParam {
		public int m_next_scene;
	}

	public IEnumerator ShowFinish() {
		{
			// UI input stays disabled for the whole finish sequence. In the flow shown here it is
			// not re-enabled, because the scene is ended afterwards.
			GameManager.DisableUIControl();

			// The name comes from the menu character's CharaName, not from the entry's m_name. The
			// job is written only in new-character modes, while make data is written in every
			// mode.
			LoopParam loop_data = m_loop_data_stack.Peek();

			// プレイヤーデータ作成（キャラメイク）.
			GDDCharaStatus player_status = PlayDataManager.PlayerData.PlayerStatus;
			player_status.Name = m_main_menu_chara.CharaName;
			if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
				player_status.CurJobID = (GameDataCommon.JOB)(int)loop_data.m_job;
			}
			player_status.CharaMake = loop_data.m_make_data;
			// 通常とプロローグは新規作成.
			if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
				// New-character modes first fetch all save data. Any error shows the
				// return-to-title message and leaves the coroutine parked, so nothing is saved.
				GnGetSaveData sd = new GnGetSaveData();
				sd.InitGetAllSaveData();
				IEnumerator get_save_data = sd.GetAllSaveData();
				// The fetch is stepped by hand with MoveNext, one step per frame. Values the inner
				// enumerator yields, such as wait instructions, are not honored by Unity.
				while ( get_save_data.MoveNext() ) {
					yield return null;
				}
				if (sd.HasError)
				{
					NetTask.ShowMessageEx(false, NetTask.MessType.ReturnTitle);

					while (NetTask.IsShowMessageEx())
					{
						yield return null;
					}
					GameManager.ReturnToTitle();
					// An endless yield keeps this coroutine from running the save steps while the
					// game returns to the title.
					while( true ) {
						yield return null;
					}
				}
				// セーブのタイミング（新規作成）.
				// onlineスタート.
				PlayDataManager.SetupOnlineStart();
				// プロローグメイクデータを初期化しないと、Playerstatus等を復元しようとする.
				PlayDataManager.ProrogueMakeData.Reset();
				PlayDataManager.IsPrologeClearFlg = false;
				PlayDataManager.NetworkSystemData.fromProrogue = false;				
				// Saving is forced on for this one save, and the previous enabled state is
				// restored afterwards.
				bool prev_enable = SaveData.IsEnableSave();
				SaveData.EnableSave();
				PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
				if ( prev_enable == false ) {
					SaveData.DisableSave();
				}
				// チャージサーバ送信.
				PlayDataManager.NetworkSystemData.SaveChargeReserve( false );
			} else if( MenuMode == Mode.Remake ) {
				// 全身はずす.
				{
					// Remake sets all eight equip parts to INVENTORY_HANDLE(0) and then sends the
					// equipment change to the server.
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.HEAD,			new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.BODY,			new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.WAIST,			new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.ARM,			new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.LEG,			new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1,	new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2,	new INVENTORY_HANDLE(0), true );
					PlayDataManager.PlayerData.SetEquip( GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3,	new INVENTORY_HANDLE(0), true );
					bool is_upd = false;
					bool result = false;
					// The callback sets is_upd whatever the result, so the wait below ends on both
					// success and failure.
					StartCoroutine(MenuGameDataUtil.SendChangeEquipCoroutine((bool b) => {
						result = b;
						is_upd = true;
					}));

					while (!is_upd)
					{
						yield return null;
					}


					// A failed send returns to the title and parks the coroutine, just as a failed
					// save-data fetch does.
					if (!result)
					{
						MenuGameDataUtil.ReturnToTitle();
						while (true)
						{
							yield return null;
						}
					}
				}
			}
			// ジョブ決定.
			GDSCharaParam.CharaParam chara_param = GameDataManager.CharaParam.SearchCharaParam( player_status.CurJobID );
			// The starting weapons come from CurJobID. In MemoryDome and Remake that is the saved
			// job, because it was not overwritten above.
			m_main_menu_chara.ResetSavedSlot();
			m_main_menu_chara.EquipSlot[0] = chara_param.init_equip[0];
			m_main_menu_chara.EquipSlot[1] = chara_param.init_equip[1];

			// フェードアウト.
			MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
			while ( MenuFade.IsPlaying() ) {
				yield return null;
			}

			// キャラ作る.
			EditChara edit_chara = CharaMakeUtility.GetMainChara(0);
			// The map is cleared after the fade-out completes, so the clearing is not visible.
			MapManager.ClearMainMap();
			// ボイスアップデート.
			if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
				// The voice is applied only in new-character modes, using the voice id stored in
				// the chosen make data.
				CharaMakeUtility.UpdateVoice( edit_chara, loop_data.m_make_data.VoiceID );
			}
			// メインキャラを作成.
			bool is_load_end = false;
			CharaMakeUtility.CreateMainChara( 0, delegate(){
				is_load_end = true;
			} );
			while ( !is_load_end ) {
				yield return null;
			}

			// メインキャラモーション.
			GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( m_main_menu_chara.EquipSlot[0], GameDataCommon.JOB.NONE );
			// Without equip info for slot 0, the motion load is skipped and the face animation
			// plays on the model as it is.
			if ( equip_info != null ) {
				bool is_mot_load = false;
				CharaMakeUtility.LoadMotion( edit_chara, equip_info.model_id, delegate(){
					is_mot_load = true;
				}, CharaMakeUtility.LoadMode.Default, true, true );
				while ( !is_mot_load ) {
					yield return null;
				}
			}			
			// 表情再生.
			if ( edit_chara != null ) {
				edit_chara.PlayFaceAnime( GameCharaLogic.FaceType.Normal );
			}
			// キャラクター登録.
			CharaManager.CaptureMainChara( true, 0, PlayDataManager.PlayerData.PlayerStatus.PlayerID );
		}
		
		// 終了処理.
		yield return null;
		// Four idle frames pass before CommonEndReset destroys the menu character.
		yield return null;
		yield return null;
		yield return null;
		CommonEndReset();
		yield return null;

		// 終了メッセージ.
		if ( IsSceneChange() == true ) {
			// シーン削除.
			ChangeSceneParam prm = new ChangeSceneParam();
			prm.m_next_scene = 1;	// メインホームに戻る.
			// ジャンプフェス直前.
			if( PlayDataManager.IsJumpFesta ) {
				// This branch reloads the save, then reapplies the name, job and make data from
				// the top entry and changes to that job. Saved equipment is re-equipped except
				// indices 0 and 1, using the first inventory handle found for each id. HP and MP
				// are recovered, and each party member is created one at a time and then hidden.
				PlayDataManager.Reset( false, false );
				PlayDataManager.Load( PlayDataManager.SAVE_MODE.NORMAL, false );
				LoopParam loop_data = m_loop_data_stack.Peek();
				uint[] equip_id_list = PlayDataManager.PlayerData.PlayerStatus.EquipIdList;
				PlayDataManager.PlayerData.PlayerStatus.Name = m_main_menu_chara.CharaName;
				PlayDataManager.PlayerData.PlayerStatus.CurJobID = (GameDataCommon.JOB)(int)loop_data.m_job;
				PlayDataManager.PlayerData.PlayerStatus.CharaMake = loop_data.m_make_data;
				PlayDataManager.PlayerData.ChangeJob( (GameDataCommon.JOB)(int)loop_data.m_job, false );
				for ( int i = 0; i < equip_id_list.Length; ++i ) {
					if ( i == 0 || i == 1 ) {
						continue;
					}
					// An id with no handle leaves that part as ChangeJob left it.
					INVENTORY_HANDLE[] handles = PlayDataManager.InventoryStatus.SearchHandle( equip_id_list[i] );
					if ( handles != null ) {
						PlayDataManager.PlayerData.SetEquip( (GDDCharaStatus.EQUIUP_PARTS)i, handles[0], true );
					}
				}
				// HP/MP回復.
				PlayDataManager.PlayerData.PlayerStatus.RecoverHpMp();
				while ( CharaMakeUtility.IsCharaLoadingAll ) {
					yield return null;
				}
				for ( int i = 0; i < PlayDataManager.PlayerData.PartyNum; ++i ) {
					// Party character objects are named with a two-digit index, so index 3 gives
					// "MainChara03".
					CharaManager.SetMainChara( (uint)i, CharaMakeUtility.CreateChara( "MainChara"+i.ToString("00"), PlayDataManager.PlayerData.PartyStatus[i], null, CharaMakeUtility.LoadMode.Default ) );
					while ( CharaMakeUtility.IsCharaLoadingAll ) {
						yield return null;
					}
					// 素材が格納された時点でダミーは破棄できるはず.
					CharaManager.GetMainChara( (uint)i ).gameObject.SetActive( false );
				}
				// Index 2 replaces the default 1 only on this branch.
				prm.m_next_scene = 2;
			}
			SceneManager.RequestEndScene( this.gameObject, prm );
			SoundManager.StopBGM( 1.0f );
		} else {	// Sceneの切り替えが無い場合は普通にGameObject破棄.
			this.gameObject.SetActive( false );
		}
	}

	// 生成画面開始.
	IEnumerator Start () {
		// 前のシーン（ロビー）の終了を待つ.
		SceneLauncher scene_launcher = FindObjectOfType( typeof(SceneLauncher) ) as SceneLauncher;
		// Waits until the launcher from the previous scene reports it has loaded. Without a
		// launcher it goes on at once.
		if ( scene_launcher != null ) {
			while ( !scene_launcher.IsLoaded ) {
				yield return null;
			}
		}

		// This promotion has to happen before the title, table and message setup below, because
		// all of them branch on MenuMode.
		if ( MenuMode == Mode.Normal && PlayDataManager.IsPrologeFlg ) {
			MenuMode = Mode.Prorogue;
		}
		// The boost preset is applied only for MemoryDome and Remake.
		if ( MenuMode != Mode.Normal && MenuMode != Mode.Prorogue ) {
			// 再作成の場合はプリセット.
			MenuBoost.SetPreset(MenuBoost.Preset.CharaMake);
		}
		// 「確認」ウィンドウ生成.
		m_yes_no_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>( RES_NAME_YES_NO_WIN );
		// The windows are attached beside this object, under the same parent, not as its children.
		m_yes_no_win.transform.parent = transform.parent;

		// タッチ待ち.
		m_touch_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>( RES_NAME_TCH_WIN );
		m_touch_win.transform.parent = transform.parent;

		// タイトルを差し替え.
		if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
			// タイトルアトラスを差し替え.
			main.m_TitleSprite.spriteName="title_f_cm";
			// Each mode picks its own title sprite, and MakePixelPerfect resizes the sprite to its
			// new image.
			main.m_TitleSprite.MakePixelPerfect();
		}
		else if ( MenuMode == Mode.MemoryDome ) {
			// タイトルアトラスを差し替え.
			main.m_TitleSprite.spriteName="title_f_remake01";
			main.m_TitleSprite.MakePixelPerfect();
		} else if ( MenuMode == Mode.Remake ) {
			// タイトルアトラスを差し替え.
			main.m_TitleSprite.spriteName="title_f_remake02";
			main.m_TitleSprite.MakePixelPerfect();
		}
		// Icon textures requested by earlier screens are all queued for unloading before the
		// character assets load.
		IconManager.UnloadRequestTextureAll();

		// メニューキャラ作成.
		GameObject chara = MenuResourceManager.CreateGameObject( RES_NAME_CHARA );
		chara.transform.parent = transform.parent;
		chara.transform.localPosition = Vector3.zero;
		// The menu character comes from a prefab parented beside this object. All later chara
		// calls go through this component.
		m_main_menu_chara = chara.GetComponentInChildren<MainMenuChara>();
		// シェーダー等.
		m_main_menu_chara.SetupEditChara();
		// The character is set up and shown before loading finishes, and the loop below waits for
		// every pending load.
		m_main_menu_chara.Chara.gameObject.SetActive( true );
		m_main_menu_chara.MenuMode = MainMenuChara.Mode.CharaMake;
		
		while ( CharaMakeUtility.IsCharaLoadingAll ) {
			yield return null;	// Loading待ち.
		}
		// The main character is fetched only after loading, so it exists for the motion load.
		EditChara edit_chara = CharaMakeUtility.GetMainChara(0);		//Editに変更.
		
		// 武器指定がないとロードできない.
		bool is_btl_end = false;
		// Loads the same motion set UpdateChara uses after a skeleton change. Both the global
		// loading flag and the callback must clear before the map is created.
		CharaMakeUtility.LoadMotion( edit_chara, "wa001000", delegate(){
			is_btl_end = true;
		}, CharaMakeUtility.LoadMode.CharaMake, false, true );
		while ( CharaMakeUtility.IsCharaLoadingAll ) {
			yield return null;	// Loading待ち.
		}
		// The callback can arrive after IsCharaLoadingAll turns false, so both waits are needed.
		while( !is_btl_end ) {
			yield return null;
		}
		
		// マップ生成.
		bool is_map_delete = false;
		// Creates the editor map and waits for its callback before wiring the arrows and starting
		// the BGM.
		MapManager.CreateMainMap( "mc01", true, delegate(){
			is_map_delete = true;
		} );
		while( !is_map_delete ) {
			yield return null;
		}
	
		// 左右矢印の通知先.
		main.m_SideArrow.OnLeftArrowClick = OnArrowLeftClick;
		main.m_SideArrow.OnRightArrowClick = OnArrowRightClick;
		
		// 薄膜を非表示にします.
		TrialReset.FadeIn( 0.001f );
		SoundManager.Play( SND_TYP.BGM, "snd10002" );

		// ループパラメタセットアップ（パラメタ、プリセット情報、アセットの生成）.
		Action<GDSCharaMake.SexType,GDSCharaMake.BodyType> SetupLoopParams = delegate(GDSCharaMake.SexType x, GDSCharaMake.BodyType y ) {
			// Each combination gets fresh data: reset, then filled with that combination's default
			// preset. Sex and body are written after the preset so the table index and the data
			// agree. The LoopParam constructor sets job 1.
			CharaMakeData data = new CharaMakeData();
			data.Reset();
			data.SetPreset( GameDataManager.CharaMake.GetDefaultPresset( x,y ) );
			data.m_sex_type = (byte)x;
			data.m_body_type = (byte)y;
			// Stored by value, so later edits to data through the table need a reassignment, as in
			// the branches below.
			m_loop_data_table[(int)x][(int)y] = new LoopParam( data, 1 );
		};
		SetupLoopParams( GDSCharaMake.SexType.MALE, GDSCharaMake.BodyType.BASE );
		SetupLoopParams( GDSCharaMake.SexType.MALE, GDSCharaMake.BodyType.FAT );
		SetupLoopParams( GDSCharaMake.SexType.MALE, GDSCharaMake.BodyType.SLIM );
		SetupLoopParams( GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.BASE );
		SetupLoopParams( GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.FAT );
		SetupLoopParams( GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.SLIM );
		
		// New characters start from MALE/FAT unless IsUseEdit supplies data.
		int sex_type = (int)GDSCharaMake.SexType.MALE;
		int body_type = (int)GDSCharaMake.BodyType.FAT;

		// 初期値は読みこんだセーブデータから取得する.
		if ( MenuMode != Mode.Normal && MenuMode != Mode.Prorogue ) {
			// Edit modes overwrite the slot for the saved sex and body with the saved make data,
			// name and job. The other combinations keep their defaults.
			GDDCharaStatus player_status = PlayDataManager.PlayerData.PlayerStatus;
			CharaMakeData make_data = player_status.CharaMake;
			LoopParam load_param = m_loop_data_table[ make_data.m_sex_type][make_data.m_body_type ];
			load_param.m_make_data	= make_data;
			load_param.m_name		= player_status.Name;
			load_param.m_job		= (uint)player_status.CurJobID;
			sex_type			= make_data.m_sex_type;
			body_type			= make_data.m_body_type;
			m_loop_data_table[make_data.m_sex_type][make_data.m_body_type] = load_param;
		}
		// キャラメイクデータからこられた場合.
		else if ( IsUseEdit )
		{
			// Used only in new-character modes, because this is an else-if. Only the make data is
			// loaded; name and job keep the defaults.
			CharaMakeData data = PlayDataManager.ProrogueMakeData;
			// ロードしたのを登録.
			LoopParam prorogue_param = m_loop_data_table[data.m_sex_type][data.m_body_type];
			prorogue_param.m_make_data = PlayDataManager.ProrogueMakeData;
			sex_type = data.m_sex_type;
			body_type = data.m_body_type;
			m_loop_data_table[data.m_sex_type][data.m_body_type] = prorogue_param;
			// フラグオフ.
			IsUseEdit = false;
		}
		
		
		// 初期情報の設定.
		LoopParam param = m_loop_data_table[ sex_type ][ body_type ];
		// The single stack entry is pushed here, and every later SetLoop, GetLoop and
		// SetupLoopParam call depends on it.
		m_loop_data_stack.Push( param );
		
		// キャラメイク専用のカメラ操作に変更.
		m_main_menu_chara.CameraIndex = 0;
		
		// ループの登録.
		m_controller.AddLoop( (int)Loop.Sex					, m_loop_sex					);	// 性別の選択.
		// All twenty-two page objects from Sex through Prorogue are registered under their Loop
		// ids before any page receives setup or a ChangeLoop call.
		m_controller.AddLoop( (int)Loop.Body				, m_loop_body					);	// 体形の選択.
		m_controller.AddLoop( (int)Loop.Hair				, m_loop_hair					);	// 髪型の選択.
		m_controller.AddLoop( (int)Loop.Face				, m_loop_face					);	// 顔パーツの選択（セット）.
		m_controller.AddLoop( (int)Loop.Color				, m_loop_color					);	// 色パーツの選択（セット）.
		m_controller.AddLoop( (int)Loop.Voice				, m_loop_voice					);	// ボイスの選択.
		m_controller.AddLoop( (int)Loop.Name				, m_loop_name					);	// 名前の設定.
		m_controller.AddLoop( (int)Loop.Job					, m_loop_job					);	// 職業の選択.
		m_controller.AddLoop( (int)Loop.Easy				, m_loop_easy					);	// 仮の設定（簡単）.
		
		m_controller.AddLoop( (int)Loop.FaceSelectOutline	, m_loop_face_select_outline	);	// 顔の形を変更.
		m_controller.AddLoop( (int)Loop.FaceSelectEyebrow	, m_loop_face_select_eyebrow	);	// 眉の形を変更.
		m_controller.AddLoop( (int)Loop.FaceSelectEye		, m_loop_face_select_eye		);	// 目の形を変更.
		m_controller.AddLoop( (int)Loop.FaceSelectMouth		, m_loop_face_select_mouth		);	// 口の形を変更.
		m_controller.AddLoop( (int)Loop.FaceSelectSpecial	, m_loop_face_select_special	);	// アクセサリーの形を変更.
		
		m_controller.AddLoop( (int)Loop.ColorSelectSkin		, m_loop_color_select_skin		);	// 肌の色を変更.
		m_controller.AddLoop( (int)Loop.ColorSelectHair		, m_loop_color_select_hair		);	// 髪の色を変更.
		m_controller.AddLoop( (int)Loop.ColorSelectEye		, m_loop_color_select_eye		);	// 目の色を変更.
		m_controller.AddLoop( (int)Loop.ColorSelectLip		, m_loop_color_select_lip		);	// 口紅の色を変更.
		
		m_controller.AddLoop( (int)Loop.FaceMoveEyebrow		, m_loop_face_move_eyebrow		);	// 眉毛の
		m_controller.AddLoop( (int)Loop.FaceMoveEye			, m_loop_face_move_eye			);	// 目の
		m_controller.AddLoop( (int)Loop.MakeCheck			, m_loop_make_check				);	// 確認.
		m_controller.AddLoop( (int)Loop.Prorogue			, m_loop_prorogue				);	// プロローグ前デモ呼び出し.

		// タブにパラメタ.
		main.m_CommonTab.m_Tabs[0].m_Param = Loop.Sex		;
		// Each tab button carries the Loop it opens, so the tab order in each scene tab group must
		// match these indices.
		main.m_CommonTab.m_Tabs[1].m_Param = Loop.Body		;
		main.m_CommonTab.m_Tabs[2].m_Param = Loop.Hair		;
		main.m_CommonTab.m_Tabs[3].m_Param = Loop.Face		;
		main.m_CommonTab.m_Tabs[4].m_Param = Loop.Color		;
		main.m_CommonTab.m_Tabs[5].m_Param = Loop.Voice		;
		
		main.m_FaceTab.m_Tabs[0].m_Param = Loop.FaceSelectOutline	;
		main.m_FaceTab.m_Tabs[1].m_Param = Loop.FaceSelectEyebrow	;
		main.m_FaceTab.m_Tabs[2].m_Param = Loop.FaceSelectEye		;
		main.m_FaceTab.m_Tabs[3].m_Param = Loop.FaceSelectMouth		;
		main.m_FaceTab.m_Tabs[4].m_Param = Loop.FaceSelectSpecial	;
		
		main.m_ColorTab.m_Tabs[0].m_Param = Loop.ColorSelectSkin	;
		main.m_ColorTab.m_Tabs[1].m_Param = Loop.ColorSelectHair	;
		main.m_ColorTab.m_Tabs[2].m_Param = Loop.ColorSelectEye		;
		main.m_ColorTab.m_Tabs[3].m_Param = Loop.ColorSelectLip		;
		
		main.m_MoveTab.m_Tabs[0].m_Param = Loop.FaceMoveEyebrow	;
		main.m_MoveTab.m_Tabs[1].m_Param = Loop.FaceMoveEye		;
		
		// Setup runs after registration and tab assignment. The name, job, easy, check and
		// prorogue pages take no tab group.
		m_loop_sex.CharaMakeSetup( this, main.m_CommonTab );
		m_loop_body.CharaMakeSetup( this, main.m_CommonTab );
		m_loop_hair.CharaMakeSetup( this, main.m_CommonTab );
		m_loop_face.CharaMakeSetup( this, main.m_CommonTab );
		m_loop_color.CharaMakeSetup( this, main.m_CommonTab );
		m_loop_voice.CharaMakeSetup( this, main.m_CommonTab );
		m_loop_name.CharaMakeSetup( this );
		m_loop_job.CharaMakeSetup( this );
		m_loop_easy.CharaMakeSetup( this );
		m_loop_face_select_outline.CharaMakeSetup( this, main.m_FaceTab );
		m_loop_face_select_eyebrow.CharaMakeSetup( this, main.m_FaceTab );
		m_loop_face_select_eye.CharaMakeSetup( this, main.m_FaceTab );
		m_loop_face_select_mouth.CharaMakeSetup( this, main.m_FaceTab );
		m_loop_face_select_special.CharaMakeSetup( this, main.m_FaceTab );
		m_loop_color_select_skin.CharaMakeSetup( this, main.m_ColorTab );
		m_loop_color_select_hair.CharaMakeSetup( this, main.m_ColorTab );
		m_loop_color_select_eye.CharaMakeSetup( this, main.m_ColorTab );
		m_loop_color_select_lip.CharaMakeSetup( this, main.m_ColorTab );
		m_loop_face_move_eyebrow.CharaMakeSetup( this, main.m_MoveTab );
		m_loop_face_move_eye.CharaMakeSetup( this, main.m_MoveTab );
		m_loop_make_check.CharaMakeSetup( this );
		m_loop_prorogue.CharaMakeSetup( this );
		
		// 影の生成.
		MainMenuCommon.TabObj[] tabs;
		tabs = main.m_CommonTab.m_Tabs;
		// A shadow is created on every tab button in all four groups.
		for ( int i = 0; i < tabs.Length; ++i ) {
			MainMenuCommon.TabObj tab = tabs[i];
			tab.m_Button.CreateShadow();
		}
		tabs = main.m_FaceTab.m_Tabs;
		for ( int i = 0; i < tabs.Length; ++i ) {
			MainMenuCommon.TabObj tab = tabs[i];
			tab.m_Button.CreateShadow();
		}
		tabs = main.m_ColorTab.m_Tabs;
		for ( int i = 0; i < tabs.Length; ++i ) {
			MainMenuCommon.TabObj tab = tabs[i];
			tab.m_Button.CreateShadow();
		}
		tabs = main.m_MoveTab.m_Tabs;
		for ( int i = 0; i < tabs.Length; ++i ) {
			MainMenuCommon.TabObj tab = tabs[i];
			tab.m_Button.CreateShadow();
		}
		
		// 処理を開始.
		m_controller.Setup();
		// Dragging is disabled until a page enables it. MemoryDome locks the sex, body, face and
		// voice tabs and opens the hair page; every other mode opens the sex page.
		SetDragEnable( false );
		if ( MenuMode == Mode.MemoryDome ) {
			// プロローグのみパーツを指定されているので、それ以外は固定.
			main.m_CommonTab.m_Tabs[0].Lock=true;
			main.m_CommonTab.m_Tabs[1].Lock=true;
			main.m_CommonTab.m_Tabs[3].Lock=true;
			main.m_CommonTab.m_Tabs[5].Lock=true;
			// 髪型ページから開始.
			m_controller.ChangeLoop( (int)Loop.Hair, false );
		} else {
			// 性別選択から開始.
			m_controller.ChangeLoop( (int)Loop.Sex, false );
		}

		// キャラ反映.
		UpdateChara( param.m_make_data, null );

		// The first preview uses the entry pushed above. The wait lets that load finish before
		// voice loading starts.
		while ( CharaMakeUtility.IsCharaLoadingAll ) {
			yield return null;	// Loading待ち.
		}

		// キャラ読み込んだので最初の反映がおわってる.
		
		// ボイス再生用.
		m_voice_sound_list = new SoundSet[2][];
		// Two rows of six voice sets: row 0 is loaded with false and row 1 with true, the same
		// layout PlayVoice reads.
		for ( int i = 0; i < m_voice_sound_list.Length; ++i ) {
			m_voice_sound_list[i] = new SoundSet[6];
			// 全種聞けるようにしておく.
			for ( int j = 0; j < m_voice_sound_list[i].Length; ++j ) {
				m_voice_sound_list[i][j] = CharaManager.LoadCharaVoiceSoundSet( i == 0 ? false	// 男.
				                                                               : true,				// 女.
				                                                               j );						// 全ボイス.
			}
		}

		// Half a second passes before the fade-in begins.
		yield return new WaitForSeconds(0.5f);

		// フェードイン.
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while ( MenuFade.IsPlaying() ) {
			yield return null;
		}
		
		// 初回説明.
		if ( MenuMode == Mode.Normal || MenuMode == Mode.Prorogue ) {
			// キャラネームを出してから表示するように.
			ControlMessage.Setup(
				"control_message_chara_make_start",
				ControlMessage.DepthLevel.System,
				ControlMessage.ApperPos.CharaMake,
				ControlMessage.ColorPresetType.Default );
		} else if ( MenuMode == Mode.MemoryDome ) {
			ControlMessage.Setup(
				"control_message_chara_make_start1",
				ControlMessage.DepthLevel.System,
				ControlMessage.ApperPos.CharaMake,
				ControlMessage.ColorPresetType.Default );
		} else if ( MenuMode == Mode.Remake ) {
			ControlMessage.Setup(
				"control_message_chara_make_start2",
				ControlMessage.DepthLevel.System,
				ControlMessage.ApperPos.CharaMake,
				ControlMessage.ColorPresetType.Default );
		}
		// The opening message is chosen by mode and opened only after the fade-in has finished.
		ControlMessage.Open();
		print("CHARA MAKE START");
	}

	// 決定をして、次に進む.
	public static IEnumerator JobSelectFinish(MainMenuChara _menu_chara, Action _finish = null) {
		// Plays the job-confirm sequence on main character 0. It turns the character to face
		// front, swaps in the battle stance if no weapon is attached, plays win101 once and then
		// win102, waits a second and restores everything. Sound sets load at the start and unload
		// at the end, and staff effects load and unload around the motions. _finish is called
		// last.
		EditChara edit_chara = CharaManager.GetMainChara(0);
		
		// サウンドロード.
		edit_chara.LoadSoundSet();
		
		// char_ctrl can be null, so every use of it is guarded.
		EquipCharaControl char_ctrl = _menu_chara.transform.parent.GetComponentInChildren<EquipCharaControl>();
		// The EquipCharaControl object is switched off while the character turns and back on at
		// the end. Every use is null-guarded.
		if ( char_ctrl != null ) {
			// 回転時は、照明なし.
			char_ctrl.gameObject.SetActive(false);
		}
		if ( _menu_chara.IsAttachWeapon == false ) {
			// BattleModeに.
			_menu_chara.SetBattleMotion(false);
		}
		// OnZoomOutEvent is broadcast to the menu character's hierarchy, with no error if nothing
		// receives it.
		_menu_chara.BroadcastMessage( "OnZoomOutEvent", SendMessageOptions.DontRequireReceiver );
		Vector3 angle = edit_chara.transform.localRotation.eulerAngles;
		// The target keeps the x and z angles and sets yaw to 0.
		Quaternion target = Quaternion.Euler( angle.x, 0, angle.z );
		float wait_time = 0.5f;
		while ( true ) {
			// フレームレートで計算.
			float frame_rate = Time.deltaTime * 30;								// フレームの理想値は30.
			// frame_rate scales the blend to elapsed time: at 30 fps deltaTime is about 0.033, so
			// t is 0.2, and at 60 fps t is 0.1.
			wait_time -= Time.deltaTime;
			Quaternion quat = Quaternion.Lerp( edit_chara.transform.localRotation, target, 0.2f*frame_rate );
			// The loop ends only when yaw is within 1 degree and at least 0.5 s have passed. Then
			// the exact target is applied.
			if ( ( Mathf.Abs( quat.eulerAngles.y ) <= 1.0f ) && wait_time <= 0.0f ) {			// 合ったら抜ける.
				edit_chara.transform.localRotation = target;
				break;
			}
			edit_chara.transform.localRotation = quat;
			if ( char_ctrl != null ) {
				char_ctrl.ResetRotation();
			}
			yield return null;
		}
		// 杖の場合は光の玉のエフェクトを読み込む
		if ( edit_chara.wepCategory == CharaManager.WeaponCategory.Staff ) { // 杖未装備の場合はwepCategory == Noneになるので注意
			GDSEffectData effectData		= GameDataManager.EffectData;
			
			// Tries up to ten numbered effect names, skips names with no effect data, and loads
			// each found effect before trying the next.
			for ( int nEffNo = 0; nEffNo < 10; ++nEffNo )
			{
				string			effectName	= "eb080" + (int)edit_chara.wepCategory + 1;	// 杖エフェクトのファイル名.
				effectName					+= nEffNo;

				GDSEffectData.EffectDataInfo	data		= effectData.SearchData( effectName );

				if ( data == null )			continue;

				EffectManager.LoadResourceRequest( effectName, EffectManager.GROUP_ID.EFFECT_ATACH );
			
				while(EffectManager.IsLoadedResource(effectName)==false){
					yield return null;
				}
			}
		}
		// ***win101***
		edit_chara.animation.CrossFade( "win101", 0.2f );
		// The clip's wrap mode is saved and set to Once, so the wait below ends when the clip
		// finishes. The saved mode is restored afterwards.
		WrapMode wrap_mode = edit_chara.animation["win101"].wrapMode;
		edit_chara.animation["win101"].wrapMode = WrapMode.Once;
		int se_id = 0;
		// ***モーション毎にSE取得（win101）***
		se_id = GameDataManager.CharaSE.SearchSeId( "win101", edit_chara.wepCategory );
		// A sound id of 0 is treated as no sound for that motion.
		if(se_id!=0){
			Debug.Log("Play Chara SE["+ edit_chara + ":win101] SE_ID:" + se_id);
			SoundManager.Play( SND_TYP.SE, se_id );
		}

		// 終了待ち.
		while ( edit_chara.animation.isPlaying ) {
			// Waits for win101 to end before cross-fading to win102.
			yield return null;
		}
		// ***win102***
		edit_chara.animation["win101"].wrapMode = wrap_mode;
		// win102 starts with the original wrap mode back on win101.
		edit_chara.animation.CrossFade( "win102", 0.2f );
		// ***モーション毎にSE取得（win102）***
		se_id = GameDataManager.CharaSE.SearchSeId( "win102", edit_chara.wepCategory );
		if(se_id!=0){
			Debug.Log("Play Chara SE["+ edit_chara + ":win102] SE_ID:" + se_id);
			SoundManager.Play( SND_TYP.SE, se_id );
		}

		// 1秒カウント.
		float wait = 1.0f;
		// Counts one second of frame time while win102 plays.
		while ( wait > 0.0f ) {
			wait -= Time.deltaTime;
			yield return null;
		}
		
		if ( char_ctrl != null ) {
			// 照明再表示.
			char_ctrl.gameObject.SetActive(true);
		}
		// サウンドアンロード.
		edit_chara.UnLoadSoundSet();
		// 杖の場合は光の玉のエフェクトのアンロード
		if ( edit_chara.wepCategory == CharaManager.WeaponCategory.Staff ) { // 杖未装備の場合はwepCategory == Noneになるので注意
			// The unload is guarded by the same staff check as the load, so other weapons leave
			// effects untouched.
			EffectManager.DeleteEffectObjectAll();
			EffectManager.RemoveResourceGroup(EffectManager.GROUP_ID.EFFECT_ATACH);
		}

		if ( _finish != null ) {
			_finish();
		}
	}

	// キャラの列を回転状態をリセットする.
	public IEnumerator RotationCenter( Action _dlg = null ) {
		// The same frame-rate-scaled turn to zero yaw as in JobSelectFinish, with the same exit
		// rule, but without the lighting toggle. _dlg runs afterwards.
		EditChara edit_chara = CharaManager.GetMainChara(0);
		Vector3 angle = edit_chara.transform.localRotation.eulerAngles;
		Quaternion target = Quaternion.Euler( angle.x, 0, angle.z );
		float wait_time = 0.5f;
		while ( true ) {
			// フレームレートで計算.
			float frame_rate = Time.deltaTime * 30;								// フレームの理想値は30.
			wait_time -= Time.deltaTime;
			Quaternion quat = Quaternion.Lerp( edit_chara.transform.localRotation, target, 0.2f*frame_rate );
			if ( ( Mathf.Abs( quat.eulerAngles.y ) <= 1.0f ) && wait_time <= 0.0f ) {			// 合ったら抜ける.
				edit_chara.transform.localRotation = target;
				break;
			}
			edit_chara.transform.localRotation = quat;
			yield return null;
		}
		if ( _dlg != null ) {
			_dlg();
		}
	}

	// テキスト入力ルーチン.
	public IEnumerator ChangeNameLoop( Action _finish ) {
		// 座標計算.
		Vector3 base1 = main.m_CharaMakePanel.transform.localPosition;
		// Not an iterator, so the base positions are read when this is called, not when the
		// animation starts. Over 0.25 s the make panel, with the tab panel following it, moves one
		// screen width left while the name panel moves in by the same offset.
		Vector3 base2 = main.m_NamePanel.transform.localPosition;
		Vector3 ofs = new Vector3( -Common.UI.ScreenSize.x, 0.0f );
		return Common.Enumerator.TimeAnimation((p, r) => {
			Vector3 v1 = Common.Math.LerpDec( base1, base1 + ofs, r );
			Vector3 v2 = Common.Math.LerpInc( base2, base2 + ofs, r );
			main.m_CharaMakePanel.transform.localPosition = v1;
			main.m_NamePanel.transform.localPosition = v2;
			main.m_TabPanel.transform.localPosition = v1;
		}, null, 0.25f, 0.0f, p => { if ( _finish != null ) { _finish(); } } );
	}
	
	// ジョブ画面へのループ.
	public IEnumerator ChangeJobLoop( Action _finish ) {

		// ジョブ選択へのフェードイン予約.
		foreach ( UIWidget w in main.m_JobWin.GetComponentsInChildren<UIWidget>() ) {
			// Runs at call time, because there is no yield, so the job window is hidden before the
			// caller runs the slide.
			w.alpha = 0.0f;
		}
		// 座標計算.
		Vector3 base1 = main.m_NamePanel.transform.localPosition;
		Vector3 base2 = main.m_JobPanel.transform.localPosition;
		Vector3 ofs = new Vector3( -Common.UI.ScreenSize.x, 0.0f );
		// Name and job panels slide one screen width left over 0.25 s from the positions read at
		// call time, and _finish runs at the end.
		return Common.Enumerator.TimeAnimation((p, r) => {
			Vector3 v1 = Common.Math.LerpDec( base1, base1 + ofs, r );
			Vector3 v2 = Common.Math.LerpInc( base2, base2 + ofs, r );
			main.m_NamePanel.transform.localPosition = v1;
			main.m_JobPanel.transform.localPosition = v2;
		}, null, 0.25f, 0.0f, p => { if ( _finish != null ) { _finish(); } } );
	}

	// 名前変更ページのリセット.
	public void ResetNameLoop() {
		// 位置リセット.
		main.m_ListMenuNull.transform.localPosition = Vector3.zero;
		// The list menu returns to the origin and the name menu waits one screen width to the
		// right, ready for ChangeNameLoop.
		main.m_NameMenuNull.transform.localPosition = new Vector3( Common.UI.ScreenSize.x, 0.0f, 0.0f );
	}
	
	// ジョブ詳細へのフェードイン予約.
	public void ResetJobLoop() {
		// 位置リセット.
		main.m_NameMenuNull.transform.localPosition = Vector3.zero;
		// The same reset one step later: the name menu is at the origin and the job menu waits off
		// screen to the right.
		main.m_JobMenuNull.transform.localPosition = new Vector3( Common.UI.ScreenSize.x, 0.0f, 0.0f );
	}

	// 指定パネルの位置設定.
	public void ResetMenuPos( GameObject _obj, bool _is_in ) {
		// In means the origin, and out means one screen width to the right.
		if ( _is_in ) {
			_obj.transform.localPosition = Vector3.zero;
		} else {
			_obj.transform.localPosition = new Vector3( Common.UI.ScreenSize.x, 0.0f, 0.0f );
		}
	}

	// ページめくり.
	bool m_page_change_break = true;
	/// <summary>
	/// Slides the drag panel one screen width in the _sign direction. The page-break flag is true
	/// at rest, and SetDragEnable sets it to stop a running slide.
	/// </summary>
	public IEnumerator PageChange( int _sign ) {
		// ドラッグを停止.
		UIDraggablePanel draggable = main.m_DragPanel.GetComponent<UIDraggablePanel>();

		// 押してる方向にめくり済みならば抜ける.
		if ( draggable.enabled == false ) {
			// A slide already running has disabled the draggable, so a second press during it does
			// nothing.
			yield break;
		}

		// ドラッグを不許可.
		draggable.enabled = false;
		// Removing the spring keeps it from fighting the scripted movement.
		SpringPanel spring = draggable.gameObject.GetComponent<SpringPanel>();
		if ( spring != null ) {
			GameObject.Destroy( spring );
		}
		
		// 最大幅を取得.
		float width_collision = main.m_DragCollision.transform.localScale.x;
		float width_max = width_collision - Common.UI.ScreenSize.x;
		
		// 座標移動値を計算.
		Vector3 pos = main.m_DragPanel.transform.localPosition;
		Vector4 range = main.m_DragPanel.clipRange;
		// The target is clamped to [-width_max, 0]. At x = 0 with sign +1 the target stays 0, and
		// the loop below ends at once.
		float trg_x = pos.x + ( _sign *  Common.UI.ScreenSize.x );
		if ( trg_x > 0.0f ) {
			trg_x = 0.0f;
		} else if ( trg_x < -width_max ) {
			trg_x = -width_max;
		}
		
		// 緊急停止.
		this.m_page_change_break = false;
		
		// フレームを移動. 
		while ( true ) {
			// 中断命令が届いた場合は、ずれない. 
			if ( m_page_change_break ) {
				// Leaves at once when SetDragEnable has taken over, without snapping or
				// re-enabling.
				yield break;
			}
			pos = draggable.transform.localPosition;
			// The slide stops once sqrt(|trg_x² − x²|) is below 4. For trg_x = -640 that needs x
			// of about -639.99, while for trg_x = 0 it means x within 4 of 0.
			float len = Mathf.Sqrt( Mathf.Abs(trg_x*trg_x - pos.x * pos.x) );
			if ( len < 4.0f ) {
				break;
			}
			pos.x = Mathf.Lerp( pos.x, trg_x, 0.3f );
			draggable.transform.localPosition = pos;
			// The clip center moves opposite to the panel, starting from the same 320 used by
			// SetDragEnable, so the visible window stays fixed on screen while the content moves.
			range.x = 320.0f - pos.x;
			main.m_DragPanel.clipRange = range;
			draggable.UpdateScrollbars(false);
			yield return null;
		}
		// 中断命令が届いた場合は、ずれない.
		if ( m_page_change_break ) {
			yield break;
		}

		// 座標を合わせる.
		draggable.transform.localPosition = new Vector3( trg_x, pos.y, pos.z );
		// ドラッグを許可.
		draggable.enabled = true;
		// Dragging is re-enabled only after a finished slide, once the position has been snapped
		// exactly to the target.
		yield break;
	}

	// ドラッグパネルをそのまま滑り込ませる.
	public IEnumerator DragPanelSlideIn( Action _finish ) {

		// UI input is disabled for the 0.25 s slide and enabled again after _finish.
		GameManager.DisableUIControl();

		// ドラッグを停止.
		UIDraggablePanel draggable = main.m_DragPanel.GetComponent<UIDraggablePanel>();
		// The previous draggable state is restored afterwards, so a panel that was not draggable
		// stays that way.
		bool is_enable = draggable.enabled;
		draggable.enabled = false;
		if ( draggable.gameObject.GetComponent<SpringPanel>() != null) {
			GameObject.Destroy( draggable.gameObject.GetComponent<SpringPanel>() );
		}
		
		// 座標計算.
		Vector3 ofs = new Vector3( Common.UI.ScreenSize.x, 0.0f, 0.0f );
		// The panel starts one screen width to the right and lerps to the origin.
		yield return StartCoroutine( Common.Enumerator.TimeAnimation((p, r) => {
			// Lerp.
			Vector3 v1 = Common.Math.LerpDec( ofs, Vector3.zero, r );
			main.m_DragPanel.transform.localPosition = v1;
		}, null, 0.25f ) );

		// ドラッグを許可.
		draggable.enabled = is_enable;
		// 終了を通知.
		if ( _finish != null ) {
			_finish();
		}
		GameManager.EnableUIControl();
	}
	
	// ページの表示を変更する.
	public IEnumerator PanelFade( float _from, float _to, Action _finish ) {
		// All ten panels share one alpha, lerped from _from to _to over 0.15 s. IsPanelFadeout
		// later reads only the drag panel's alpha.
		yield return StartCoroutine( Common.Enumerator.TimeAnimation((p, r) => {
			float level = Mathf.Lerp( _from, _to, r );
			main.m_DragPanel.alpha = level;
			main.m_CharaMakePanel.alpha = level;
			main.m_JobPanel.alpha = level;
			main.m_TabPanel.alpha = level;
			main.m_NamePanel.alpha = level;
			main.m_MakeCheckWindowPanel.alpha = level;
			main.m_MakeCheckIconPanel.alpha = level;
			main.m_MakeCheckEnd1Panel.alpha = level;
			main.m_MakeCheckEnd2Panel.alpha = level;
			main.m_MakeCheckEnd3Panel.alpha = level;
		}, null, 0.15f ) );
		if ( _finish != null ) {
			_finish();
		}
	}

	public IEnumerator SlideAnime( GameObject _obj, bool _is_in, int _dir, Action _finish ) {
		// With _dir = 1, sliding in enters from the right and sliding out leaves to the left; -1
		// reverses both. Each slide takes 0.15 s and calls _finish at the end.
		if ( _is_in ) {
			// フェードイン.
			Vector3 _from = new Vector3( Common.UI.ScreenSize.x * _dir, 0.0f );
			Vector3 _to = Vector3.zero;
			return Common.Enumerator.TimeAnimation((p, r) => {
				// Lerp.
				Vector3 v1 = Common.Math.LerpDec( _from, _to, r );
				_obj.transform.localPosition = v1;
			}, null, 0.15f, 0.0f, p => { if ( _finish != null ) { _finish(); } } );
		} else {
			// フェードアウト.
			Vector3 _from = Vector3.zero;
			// Slides out toward the opposite side from where a slide with the same _dir comes in.
			Vector3 _to = new Vector3( -Common.UI.ScreenSize.x * _dir, 0.0f );
			return Common.Enumerator.TimeAnimation((p, r) => {
				// Lerp.
				Vector3 v1 = Common.Math.LerpInc( _from, _to, r );
				_obj.transform.localPosition = v1;
			}, null, 0.15f, 0.0f, p => { if ( _finish != null ) { _finish(); } } );
		}
	}

	// ジョブ説明のフェード.
	public IEnumerator FadeInJobWindow() {
		// The widget list is taken when this is called, so widgets added later are not faded. Each
		// listed widget goes from alpha 0 to 1.
		UIWidget[] widgets = main.m_JobWin.GetComponentsInChildren<UIWidget>();
		return Common.Enumerator.TimeAnimation((p, r) => {
			// Lerp.
			float level = Mathf.Lerp( 0.0f, 1.0f, r );
			foreach ( UIWidget w in widgets ) {
				w.alpha = level;
			}
		}, null, 0.25f, 2.5f );
	}
	public void ResetFadeJobWindow() {
		foreach ( UIWidget w in main.m_JobWin.GetComponentsInChildren<UIWidget>() ) {
			w.alpha = 0.0f;
		}
	}
	
	public bool IsPanelFadeout() {
		// Any drag panel alpha below 1 counts as faded out, including a fade still in progress.
		return ( main.m_DragPanel.alpha < 1.0f );
	}

	public IEnumerator ShowError( string _text_id ) {
		// Fills TouchWin, which Start creates, with the error text and dims the background. It
		// returns the window's Show enumerator for the caller to run.
		TouchWin.ResetParam();
		TouchWin.WinText.text = GameDataManager.SystemText.SearchTextString( _text_id );
		TouchWin.IsUseDark = true;
		return TouchWin.Show();
	}
}
