/*
 * Static front end for queued modal menu windows and a tutorial arrow, served by the first
 * instance whose Start runs. ShowWindow either dispatches a request at once or appends it to a
 * FIFO queue while another window is up. Each window type goes through LoadAndExecute, which
 * raises the showing flag and the menu layer, loads and instantiates the prefab, lets the caller
 * configure it, then waits until m_cur_obj is cleared. Only then does it lower the layer, drop the
 * flag and show the next queued request. All of these coroutines advance only through Update, via
 * m_coroutiner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 共通UI
/// </summary>
public class MenuCommonUI :  MonoBehaviour
{
	/// <summary>
	/// The enum values are the arrow's Z rotation in degrees.
	/// </summary>
	public enum Direction {
		Down = 0,
		Left = 90,
		Up = 180,	
		Right = 270,
	} 

	/// <summary>
	/// Any callback may be left null. The create, replace-tag and built-text callbacks and
	/// on_closed_window run for every type. on_show_window runs for UnLock, Release and Tutorial,
	/// on_hide_window only for Tutorial, and on_result only for YesNo, which receives the boxed
	/// bool.
	/// </summary>
	public class WindowParam
	{		
		public Action<UILabel, UILabelReplaceTag> on_replace_tag = null;
		public Action<object> on_built_text = null;		///< テキストビルド後
		public Action<object> on_create_window = null;	///< ウィンドウ生成後
		public Action on_closed_window = null;			///< ウィンドウを閉じた時
		public Action<object> on_show_window = null;	///< ウィンドウを表示する時
		public Action on_hide_window = null;			///< ウィンドウを消す時
		public Action<object> on_result = null;			///< 結果を受け取る時
	}

	/// <summary>
	/// Unknown matches no case in __ShowWindow, so such a request shows nothing.
	/// </summary>
	public enum WindowType {
		Unknown,									// 不明
		Common,										// 通常
		UnLock,										// ロック解除
		Release,									// 開放演出
		Tutorial,									// チュートリアル
		YesNo,										// YES・NOウィンドウ
	}

	public class ReserveInfo
	{
		public WindowType type = WindowType.Unknown;
		public string text = string.Empty;
		public WindowParam param = null;
	}

	[Serializable]
	public class Params{
		public float SecFade = 0.3f;
		public float MoveTutoialArrow = 30f;
	}

	[SerializeField]
	UISprite m_TutorialArrow = null;

	[SerializeField]
	Params m_Param = null;

	/// <summary>
	/// Holds the live window component. Every finish callback sets it to null, which is the signal
	/// LoadAndExecute waits for to end the window.
	/// </summary>
	private object m_cur_obj = null;
	private bool m_is_showing_window = false;
	/// <summary>
	/// Only the touch-wait windows assign this, so HideCurWindow can close only those window types.
	/// </summary>
	private Action m_dlg_close = null;
	private Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Pending requests in arrival order; the oldest is shown next.
	/// </summary>
	private List<ReserveInfo> m_rsv_list = new List<ReserveInfo>();

	/// <summary>
	/// Start assigns this only when it is still null, so later instances never replace the first.
	/// </summary>
	private static MenuCommonUI m_this = null;

	/// <summary>チュートリアル矢印が表示中か</summary>
	public static bool IsShowTutorialArrow {
		get {
			if(m_this == null || m_this.m_TutorialArrow == null){
				return false;
			}
			return m_this.m_TutorialArrow.gameObject.activeSelf;
		}
	}

	public static bool IsShowing {
		get {
			// Returns false when no instance has started yet, like the other static members which
			// return early on a null instance.
			if(m_this == null){ return false; }
			// True both while a window is up and while requests are still waiting in the queue.
			return m_this.m_is_showing_window || m_this.m_rsv_list.Count > 0;
		}
	}

	// Use this for initialization
	void Start () {
		if(m_this == null){ m_this = this; }
	}

	// Update is called once per frame
	void Update () {
		// Without this call no window would load, open or close, because every coroutine runs on
		// m_coroutiner.
		m_coroutiner.MoveNext();
	}

	/// <summary>チュートリアル矢印表示</summary>
	/// @param	[in]	_dir			向き
	/// @param	[in]	_pos			表示位置
	public static void ShowTutorialArrow(
		Direction	_dir,
		Vector2		_pos)
	{
		if(m_this == null || m_this.m_TutorialArrow == null){
			return;
		}

		UISprite sp = m_this.m_TutorialArrow;
		m_this.ShowUI(sp.gameObject);

		sp.transform.rotation = Quaternion.Euler( new Vector3(0f, 0f, (int)_dir) );
		
		// The offset is dirVec scaled by (0, MoveTutoialArrow), so the x sign has no effect. With
		// Up, _pos (100,200) and 30 the tween goes to (100,170); with Down, Left or Right it goes
		// to (100,230).
		Vector2 dirVec = Vector2.one;
		if(_dir == Direction.Down){
			dirVec.y = 1f;
			sp.pivot = UIWidget.Pivot.Bottom;
		}
		if(_dir == Direction.Left){
			dirVec.x = -1f;
			sp.pivot = UIWidget.Pivot.Left;
		}
		if(_dir == Direction.Up){
			dirVec.y = -1f;
			sp.pivot = UIWidget.Pivot.Top;
		}

		TweenPosition tw = sp.GetComponent<TweenPosition>();
		if(tw != null){
			tw.from = _pos;
			tw.to = _pos + Vector2.Scale( dirVec, new Vector2(0f, m_this.m_Param.MoveTutoialArrow) );

			// Resetting before enabling restarts the bounce from `from` even if it was already
			// running.
			tw.Reset();
			tw.enabled = true;
		}
	}

	/// <summary>チュートリアル矢印非表示</summary>
	public static void HideTutorialArrow(float _sec = -1f)
	{
		if(m_this == null || m_this.m_TutorialArrow == null){
			return;
		}

		// A negative _sec makes HideUI use the default Params.SecFade.
		m_this.HideUI( m_this.m_TutorialArrow.gameObject, _sec );
	}

	/// <summary>チュートリアル矢印表示設定</summary>
	/// @param	[in]	_alpha			アルファの値(0～1)
	public static void SetTutorialArrowAlpha(float _alpha)
	{
		if(m_this == null || m_this.m_TutorialArrow == null){
			return;
		}

		// Sets the alpha directly, with no tween.
		m_this.m_TutorialArrow.alpha = _alpha;
	}

	/// <summary>タッチ待ちウィンドウ表示</summary>
	void ShowTouchWaitWindow(string _text, WindowParam _param)
	{
		// The window stays current until OnFinish clears m_cur_obj; after that, LoadAndExecute's
		// end callback dequeues the next request.
		this.LoadAndExecute<MenuTouchWaitWindow>(
			"TouchWaitWindow",
			(MenuTouchWaitWindow x) =>
			{
				MenuLayerManager.SetTagInHierarchy(x.gameObject);

				x.ResetParam();
				x.IsAutoResize = true;
				SetupWindowCommon(x, x.WinText, _text, _param);

				x.IsAutoDelete = true;
				x.OnFinish = () =>
				{
					if(_param != null && _param.on_closed_window != null){ _param.on_closed_window(); }
					m_cur_obj = null;
				};
				m_dlg_close = () =>
				{
					x.Hide();
				};

				x.ShowByMyself();
			},
			() =>
			{
				ShowNextWindow();
			}
		);
	}

	/// <summary>UNLOCKウィンドウ表示</summary>
	void ShowUnlockWindow(string _text, WindowParam _param)
	{
		this.LoadAndExecute<UnlockWindow>(
			"UnlockWindow",
			(UnlockWindow x) =>
			{
				MenuLayerManager.SetTagInHierarchy(x.gameObject);

				x.ResetParam();
				SetupWindowCommon(x, x.WinLabel, _text, _param);

				x.IsAutoDelete = true;
				if(_param != null && _param.on_show_window != null){ _param.on_show_window(x); }

				var prm = new UnlockWindow.PARAM();
				prm.text = x.WinLabel.text;
				// The window's Show coroutine is wrapped so that, once it completes, the close
				// callback runs and m_cur_obj is cleared, which ends the wait in LoadAndExecute.
				var task = new CoroutineTask( x.Show(prm) );
				task = task.OnComplete(
					(CoroutineTask y) =>
					{
						if(_param != null && _param.on_closed_window != null){ _param.on_closed_window(); }
						m_cur_obj = null;
					}
				);
				m_coroutiner.StartChildImmediate(task, null);
			},
			() =>
			{
				ShowNextWindow();
			}
		);
	}

	/// <summary>開放演出ウィンドウ表示</summary>
	void ShowReleaseWindow(string _text, WindowParam _param)
	{
		this.LoadAndExecute<UnlockTelop>(
			"UnlockTelop",
			(UnlockTelop x) =>
			{
				MenuLayerManager.SetTagInHierarchy(x.gameObject);

				x.ResetParam();
				SetupWindowCommon(x, x.LabelFirst, _text, _param);

				x.IsAutoDelete = true;
				if(_param != null && _param.on_show_window != null){ _param.on_show_window(x); }

				var prm = new UnlockTelop.PARAM();
				prm.text = x.LabelFirst.text;
				var task = new CoroutineTask( x.Show(prm) );
				task = task.OnComplete(
					(CoroutineTask y) =>
					{
						if(_param != null && _param.on_closed_window != null){ _param.on_closed_window(); }
						m_cur_obj = null;
					}
				);
				m_coroutiner.StartChildImmediate(task, null);
			},
			() =>
			{
				ShowNextWindow();
			}
		);
	}

	/// <summary>チュートリアル用タッチ待ちウィンドウ表示</summary>
	void ShowTouchWaitWindow_Tutorial(string _text, WindowParam _param)
	{
		this.LoadAndExecute<MenuTouchWaitWindow>(
			"TouchWaitWindow",
			(MenuTouchWaitWindow x) =>
			{
				MenuLayerManager.SetTagInHierarchy(x.gameObject);

				x.ResetParam();
				x.IsAutoResize = true;
				SetupWindowCommon(x, x.WinText, _text, _param);

				x.IsAutoDelete = true;
				x.IsForceEnableControl = true;
				x.OnShow = (object next_icon) => {
					if(_param != null && _param.on_show_window != null){ _param.on_show_window(next_icon); }
				};
				x.OnHide = () => { if(_param != null && _param.on_hide_window != null){ _param.on_hide_window(); } };
				x.OnFinish = () => {
					if(_param != null && _param.on_closed_window != null){ _param.on_closed_window(); }
					m_cur_obj = null;
				};
				m_dlg_close = () => {
					x.Hide();
				};

				x.ShowByMyself();
			},
			() => { ShowNextWindow(); }
		);
	}

	/// <summary>YES/NOウィンドウ表示</summary>
	void ShowYesNoWindow(string _text, WindowParam _param)
	{
		this.LoadAndExecute<MenuYesNoWindow>(
			"YesNoWindow",
			(MenuYesNoWindow x) =>
			{
				MenuLayerManager.SetTagInHierarchy(x.gameObject);

				x.ResetParam();
				x.IsAutoResize = true;
				SetupWindowCommon(x, x.WinText, _text, _param);

				x.IsAutoDelete = true;
				// When the window ends, on_closed_window runs before on_result, and the chosen
				// bool is passed on boxed.
				x.EndEvent = (bool ret) =>
				{
					// クローズ
					if(_param != null) {
						if (_param.on_closed_window != null){ _param.on_closed_window(); }
						if(_param.on_result != null) { _param.on_result(ret); }
					}
					m_cur_obj = null;
				};

				m_coroutiner.Start(x.ShowWindow());

			},
			() => { ShowNextWindow(); }
		);
	}

	/// <summary>
	/// The order matters: on_replace_tag configures the tag component before ReplaceTag rewrites
	/// _text, and on_built_text sees the final label text.
	/// </summary>
	void SetupWindowCommon(object _obj, UILabel _label, string _text, WindowParam _param)
	{
		bool exist_prm = (_param != null);

		// create_window
		if(exist_prm && _param.on_create_window != null){
			_param.on_create_window(_obj);
		}

		// Clearing this stops a close action left by the previous window from reaching this one;
		// touch-wait windows assign a new one after this call returns.
		m_dlg_close = null;

		// replace tag
		var rpl = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(_label.gameObject);
		if(exist_prm && _param.on_replace_tag != null){
			_param.on_replace_tag(_label, rpl);
		}
		_label.SetCallbackReplaceTag(rpl.CallbackReplaceTag);
		_label.text = _label.ReplaceTag(_text);

		// built_text
		if(_param != null && _param.on_built_text != null){
			_param.on_built_text(_obj);
		}
	}

	void ReserveWindow(
		WindowType _type,
		string _text,
		WindowParam _param
	)
	{
		var rsv_info = new ReserveInfo();
		rsv_info.type = _type;
		rsv_info.text = _text;
		rsv_info.param = _param;

		// LoadAndExecute raises the flag synchronously, so a second ShowWindow in the same frame
		// is already queued rather than shown.
		if(m_is_showing_window){
			m_rsv_list.Add(rsv_info);
		}
		else{
			__ShowWindow(rsv_info);
		}
	}

	/// <summary>ウィンドウ表示</summary>
	/// @param	[in]	_type				表示するウィンドウ
	/// @param	[in]	_text				文字
	/// @param	[in]	_param				パラメーター
	public static void ShowWindow(
		WindowType _type,
		string _text,
		WindowParam _param = null
	)
	{
		// Requests made before any instance has started are dropped.
		if(m_this != null){
			m_this.ReserveWindow(_type, _text, _param);
		}
	}

	void __ShowWindow(ReserveInfo _rsv_info)
	{
		switch(_rsv_info.type)
		{
			case WindowType.Common:		ShowTouchWaitWindow(_rsv_info.text, _rsv_info.param);			break;
			case WindowType.UnLock:		ShowUnlockWindow(_rsv_info.text, _rsv_info.param);				break;
			case WindowType.Release:	ShowReleaseWindow(_rsv_info.text, _rsv_info.param);				break;
			case WindowType.Tutorial:	ShowTouchWaitWindow_Tutorial(_rsv_info.text, _rsv_info.param);	break;
			case WindowType.YesNo:		ShowYesNoWindow(_rsv_info.text, _rsv_info.param);				break;
			default:																					break;
		}
	}

	/// <summary>
	/// Dispatches the oldest request and then removes it; an empty queue does nothing.
	/// </summary>
	void ShowNextWindow()
	{
		if(m_rsv_list.Count > 0){
			__ShowWindow( m_rsv_list[0] );
			m_rsv_list.RemoveAt(0);
		}
	}

	/// <summary>現在表示中のウィンドウを閉じる</summary>
	public static void HideCurWindow()
	{
		if(m_this != null){
			m_this.__HideCurWindow();
		}
	}
	void __HideCurWindow()
	{
		if(m_dlg_close != null){
			m_dlg_close();
		}
	}

	void ShowUI(GameObject _go)
	{
		if(_go == null){ return; }
		
		_go.SetActive(true);

		// Fades the object from alpha 0 to 1 over SecFade seconds.
		var tw = TweenAlphaChild.Begin(_go, m_Param.SecFade, 1f);
		if(tw != null){
			tw.from = 0f;
			
			tw.Reset();
			tw.enabled = true;
		}
	}

	void HideUI(GameObject _go, float _sec = -1f)
	{
		if(_go == null){ return; }

		// With _sec = -1 and the default Params, the fade takes 0.3 seconds.
		float sec = _sec;
		if(_sec < 0f){
			sec = m_Param.SecFade;
		}
		
		var tw = TweenAlphaChild.Begin(_go, sec, 0f);
		if(tw != null){
			tw.from = 1f;
			// The object is deactivated only once the fade finishes, so IsShowTutorialArrow stays
			// true until then.
			tw.onFinished = (UITweener x) => {
				_go.SetActive(false);
			};
			
			tw.Reset();
			tw.enabled = true;
		}
	}

	void LoadAndExecute<T>(
		string _res_name,
		Action<T> _on_loaded,
		Action _on_end
	)
		where T : Component
	{
		// With no configure callback nothing happens, and the showing flag is not raised.
		if(_on_loaded == null){ return; }

		// NOTE: 解放するタイミングは呼び出し側に注意する
		m_is_showing_window = true;

		// Balanced by DecLayer once the window's wait ends.
		MenuLayerManager.IncLayer();
		MenuResourceManager.LoadResource(_res_name);
		
		// load & add component
		m_coroutiner.StartImmediate(
			Common.Enumerator.WaitExecute(
				() => { return MenuResourceManager.IsLoadedResource(_res_name); },
				() =>
				{
					var t = MenuResourceManager.CreateGameObject<T>(_res_name);
					m_cur_obj = t;
					MenuResourceManager.RemoveResource(_res_name);

					MenuLayerManager.SetTagInHierarchy(t.gameObject);

					_on_loaded(t);

					m_coroutiner.Start(
						Common.Enumerator.WaitExecute(
							() => { return m_cur_obj as Component == null; },
							() =>
							{
									MenuLayerManager.DecLayer();

									// The flag is dropped before _on_end, so the next dispatched
									// window can raise it again.
									m_is_showing_window = false;
									if(_on_end != null){ _on_end(); }
							}
						)
					);
				}
			),
			null
		);
	}
}
