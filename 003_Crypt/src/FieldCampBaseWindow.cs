/*
 * Shows a scrolling list of either the displayable recollection entries or the owned action-card
 * stances, and fades it in and out behind a black blind. ShowEventMemory and ShowStance fill the
 * conveyor by giving it callbacks, which clone a template button for each index and destroy the
 * clone again when the index is removed. Each then starts a coroutine that waits for IsCloseMenu
 * to become true. On close, the coroutine fades out, unloads requested icon textures, restores the
 * saved atlas shader, destroys the drag collider's children and deactivates the object.
 * ShowWindowFast skips the opening fade that ShowWindow plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Common;

public class FieldCampBaseWindow : MonoBehaviour
{
	/// <summary>
	/// Setting this to true ends the close wait in ShowWindow and ShowWindowFast. Both coroutines
	/// reset it to false when they start.
	/// </summary>
	public bool IsCloseMenu { get { return m_close_clicked; } set { m_close_clicked = value; } }

	public enum ShowType
	{
		Nondisplay,
		EventMemory,
		Stance,
	}
	/// <summary>
	/// 現在の表示状態を取得
	/// </summary>
	public ShowType NowShowState { get { return m_show_type; } }
	/// <summary>
	/// FullBlack sets this to true only for an alpha of exactly 0. The fade coroutines set it to
	/// true while they run, and only StartBlackOut clears it again at its end.
	/// </summary>
	public bool IsUserBlack { get { return m_is_user_black; } }

	/// <summary>
	/// 一番上の位置にスクロールする
	/// </summary>
	public void ResetScroll()
	{
		m_bar.scrollValue = 0.0f;
	}
	/// <summary>
	/// These panels are switched between alpha 0 and 1 together with m_Conveyor.PanelAlpha, so the
	/// list and its frame appear and vanish at the same moment.
	/// </summary>
	[SerializeField] private UIPanel[] m_Panels;
	[SerializeField] private GameObject m_ButtonParent;
	[SerializeField] private Transform m_DragPanelTrs;
	[SerializeField] private BoxCollider m_DragCollider;
	
	[SerializeField] private MenuCommonConveyor m_Conveyor;
	/// <summary>
	/// Template for list rows, kept inactive. It is activated just around Instantiate so that each
	/// clone starts active, then deactivated again.
	/// </summary>
	[SerializeField] private GameObject m_EventButtonRes;

	[SerializeField] private UIPanel m_BackBlind;
	[SerializeField] private MenuCommonAnimation m_BackBlindAnime;

	[SerializeField] private GameObject m_WindowTitleMemory;
	[SerializeField] private GameObject m_WindowTitleAction;

	[SerializeField] private Camera m_3DCamera;

	/// <summary>
	/// Holds the atlas shader captured when a list opens. The close sequence restores it after
	/// ShowStance has switched the atlas shader for its icons.
	/// </summary>
	private Shader m_default_shader = null;

	/// <summary>
	/// The window starts hidden, scrolled to the top, with its close buttons and template inactive
	/// until a Show method runs.
	/// </summary>
	private void Awake()
	{
		m_bar.scrollValue = 0.0f;

		gameObject.SetActive(false);
		m_ButtonParent.SetActive(false);
		m_EventButtonRes.SetActive(false);
	}

	/// <summary>
	/// コライダーの位置調整
	/// </summary>
	private void LateUpdate()
	{
		// Sets the collider's center y to the negative of the drag panel's local y and keeps x and
		// z. For example, a panel at y = 120 gives center.y = -120.
		Vector3 vec = m_DragCollider.center;
		vec.y = -m_DragPanelTrs.localPosition.y;
		m_DragCollider.center = vec;
	}
	/// <summary>
	/// 全体をブラックアウトする
	/// </summary>
	public void FullBlack(float _alpha = 1.0f)
	{
		m_BackBlind.alpha = _alpha;
		m_is_user_black	= (_alpha == 0.0f); 
	}

	/// <summary>
	/// 黒画面からインフェード
	/// </summary>
	public IEnumerator StartBlackIn( System.Action _end_action = null )
	{
		// Uses blind tween list 0 and blocks UI input until the tween reports completion. The
		// optional action runs after input is enabled again, and the black flag stays set
		// afterwards.
		m_is_user_black	= true; 
		GameManager.DisableUIControl();

		bool is_end_blind = false;
		m_BackBlind.alpha = 1.0f;
		m_BackBlindAnime.BaseAlpha	= 1.0f;
		m_BackBlindAnime.PlayListIndex = 0;
		// The completion hook is a single field. A fade must finish before another one is started,
		// because a second assignment replaces this callback and the first wait loop would never
		// see it.
		m_BackBlindAnime.OnCompeteFunc = () =>
		{
			is_end_blind = true;
		};
		m_BackBlindAnime.RunTween();
		while (!is_end_blind) { yield return null; }

		GameManager.EnableUIControl();
		if (_end_action != null) _end_action();
	}

	/// <summary>
	/// 黒画面からアウトフェード
	/// </summary>
	public IEnumerator StartBlackOut( System.Action _end_action = null )
	{
		// Same sequence as StartBlackIn but with tween list 1, and it clears the black flag only
		// after the end action has run.
		m_is_user_black	= true; 
		GameManager.DisableUIControl();

		bool is_end_blind = false;
		m_BackBlind.alpha = 1.0f;
		m_BackBlindAnime.BaseAlpha = 1.0f;
		m_BackBlindAnime.PlayListIndex = 1;
		m_BackBlindAnime.OnCompeteFunc = () =>
		{
			is_end_blind = true;
		};
		m_BackBlindAnime.RunTween();
		while (!is_end_blind) { yield return null; }

		GameManager.EnableUIControl();
		if (_end_action != null) _end_action();
		m_is_user_black	= false; 
	}

	/// <summary>
	/// 冒険記録のリストを開く
	/// </summary>
	/// <param name="_is_fast">高速化する</param>
	public void ShowEventMemory( bool _is_fast = false )
	{
		gameObject.SetActive(true);

		// The condition reduces to "previous list was not EventMemory". Reopening the same list
		// keeps its scroll position, while switching lists resets it.
		if( m_pre_show_type == ShowType.Nondisplay || m_pre_show_type != ShowType.EventMemory )
		{
			ResetScroll();
		}
		if( m_WindowTitleMemory != null && m_WindowTitleAction != null )
		{
			m_WindowTitleMemory.SetActive(true);
			m_WindowTitleAction.SetActive(false);
		}
		m_default_shader = IconManager.GetUIAtlasShader();

		// 冒険記録()			
		GDSRecollection.RecollectionData[] d_arry = GameDataManager.RecollectionConfig.GetData();

		// Only entries with CanDisplay set are counted, so the conveyor gets one slot per visible
		// entry.
		int object_max_num = 0;
		foreach (GDSRecollection.RecollectionData data in d_arry)
		{
			if(data.CanDisplay == false)
			{
				continue;
			}
			object_max_num ++;
		}
		m_Conveyor.Reset( false, false);
		m_conv_panel_list.Clear();
		m_Conveyor.ObjectNum = object_max_num;
		m_Conveyor.ObjectSize = new Vector2(570.0f, 106.0f);
		m_Conveyor.m_SeparatorSize = new Vector2(0.0f, 15.0f);
		m_Conveyor.m_MomentumAmount = 35.0f;
		// The conveyor passes an index among the visible entries only. The loop maps it to the
		// matching entry with CanDisplay set: for entries [hidden, A, hidden, B], index 1 skips
		// the hidden ones and picks B.
		m_Conveyor.CallbackFuncAddObject = ( int _index, Transform _parent) =>
		{
			if( d_arry.Length <= _index )
			{
				return;
			}

			m_EventButtonRes.SetActive( true);

			// 経過イベント
			GDSRecollection.RecollectionData data = d_arry[_index];
			int shown = 0;
			for( int i = 0; i < d_arry.Length; ++ i )
			{
				if( d_arry[i].CanDisplay == false ) continue;
				if( shown == _index ) { data = d_arry[i]; break; }
				++ shown;
			}

			GameObject object_event = Instantiate(m_EventButtonRes) as GameObject;
			Utility.ResetTransform( object_event.transform, _parent);
			// The clone is named after the entry's practice_event, and the EventButton constructor
			// copies that name onto its event_button child.
			object_event.name = data.practice_event;

			object_event.transform.localPosition = new Vector3(0,0,-1);
			EventButton button = new EventButton( object_event);
			button.m_button_label.text = data.text;
			button.m_button.MethodName = "OnToEventButton";
			button.m_button_check.enabled = false;

			// The row's grandparent panel is collected here. The list is cleared each time a list
			// is rebuilt.
			var panel = _parent.parent.gameObject.GetComponent<UIPanel>();
			if(panel != null)
			{
				m_conv_panel_list.Add( panel);
			}
			m_EventButtonRes.SetActive( false);
		};
		m_Conveyor.CallbackFuncRemoveObject   = ( int _index, Transform _parent) =>
		{
			m_EventButtonRes.SetActive( true);

			var button = _parent.GetComponentInChildren<MenuCommonButton>();
			if(button != null)
			{
				// Destroys the button's grandparent object rather than the button alone, so the
				// whole row built under that parent goes away.
				GameObject.Destroy(button.gameObject.transform.parent.parent.gameObject);
			}
			
			m_EventButtonRes.SetActive( false);
		};
		// The conveyor lays out its rows with the 15-unit vertical gap during this update. The
		// field is zeroed only afterwards.
		m_Conveyor.ForceUpdate();
		m_Conveyor.m_SeparatorSize	= Vector2.zero;

		if( _is_fast )
		{
			StartCoroutine(ShowWindowFast( ShowType.EventMemory, null, null));
		}
		else
		{
			StartCoroutine(ShowWindow( ShowType.EventMemory, null, null));
		}
		// Recorded after the coroutine starts. The next Show call uses it to decide whether to
		// reset the scroll.
		m_pre_show_type = ShowType.EventMemory;
	}

	public void ShowStance( int pre_select_id = 0, System.Action<bool> _black_out_action = null, System.Predicate<bool> _termination_condition = null )
	{
		gameObject.SetActive(true);

		if( m_pre_show_type == ShowType.Nondisplay || m_pre_show_type != ShowType.Stance )
		{
			ResetScroll();
		}
		if( m_WindowTitleMemory != null && m_WindowTitleAction != null )
		{
			m_WindowTitleMemory.SetActive(false);
			m_WindowTitleAction.SetActive(true);
		}

		// The action-card catalogue is filtered from ItemConfig.ImportantList once and then cached
		// for later calls.
		if( m_cardList.Count < 1 )
		{
			var config = GameDataManager.ItemConfig;
			foreach( var data in config.ImportantList )
			{
				if( data.item_type == (uint)GDSItemConfig.TYPE.ACTION_CARD )
				{
					m_cardList.Add( data);
				}
			}
		}

		List<uint> owner_list = new List<uint>();
		foreach(var important in PlayDataManager.InventoryStatus.ImportantList)
		{
			if( important == null)
			{
				continue;
			}

			// Reads two decimal digits of the id. For example, 2100005 / 100000 = 21, and 21 % 100
			// = 21, so the item is kept. 1234567 gives 12 and is skipped.
			uint type = ( important.item_id / 100000) % 100;
			if( type != 21u )
			{
				continue;
			}

			owner_list.Add( important.item_id);
		}

		List<GDSItemConfig.BaseInfo> show_list = new List<GDSItemConfig.BaseInfo>();

		// Keeps catalogue order and adds each card at most once, even if the inventory holds its
		// id more than once.
		foreach( var config in m_cardList )
		{
			foreach( var owner in owner_list)
			{
				if( owner == config.item_id)
				{
					show_list.Add( config );
					break;
				}
			}
		}

		m_Conveyor.Reset( false, false);
		m_conv_panel_list.Clear();
		m_Conveyor.ObjectNum = show_list.Count;
		m_Conveyor.ObjectSize = new Vector2(570.0f, 106.0f);
		m_Conveyor.m_SeparatorSize = new Vector2(0.0f, 15.0f);
		m_Conveyor.m_MomentumAmount = 35.0f;

		// An id of 0 means no preselection was given, so the default stance id is checked instead.
		// Only the row whose item_id matches shows its check sprite.
		if(pre_select_id == 0)
		{
			pre_select_id	= FieldCampeScript.BONFIRE_REST_STANCE_ID;
		}
		m_default_shader = IconManager.GetUIAtlasShader();

		m_Conveyor.CallbackFuncAddObject = ( int _index, Transform _parent) =>
		{
			if( show_list.Count <= _index )
			{
				return;
			}

			m_EventButtonRes.SetActive( true);
			
			// 経過イベント
			GDSItemConfig.BaseInfo data = show_list[_index];

			GameObject object_event = Instantiate(m_EventButtonRes) as GameObject;
			Utility.ResetTransform( object_event.transform, _parent);
			object_event.name = "stance_" + data.item_id;

			object_event.transform.localPosition = new Vector3(0,0,0);
			EventButton button = new EventButton( object_event);
			button.m_button_label.text = data.GetName();
			button.m_button.MethodName = "OnChangeActionButton";
			button.m_button_check.enabled = (pre_select_id == data.item_id );

			var icon_null = object_event.transform.Find("null").gameObject;
			if(icon_null != null)
			{
				// The atlas shader is switched before the icon is created. The close sequence puts
				// back the shader saved in m_default_shader.
				IconManager.SetUIAtlasShader( "Unlit/Transparent Colored" );
				TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem( data.item_id);
				UISprite icon = IconManager.CreateRequestNGUIObject(ctx,"action_card_icon",icon_null, Vector3.zero, true);
				icon.enabled = true;
				// The icon sits 232 units to the right of the row center at z = -2.
				icon.transform.localPosition = new Vector3( 232 , 0, -2);

				icon.MakePixelPerfect();
			}

			var panel = _parent.parent.gameObject.GetComponent<UIPanel>();
			if(panel != null)
			{
				m_conv_panel_list.Add( panel);
			}
			m_EventButtonRes.SetActive( false);
		};

		m_Conveyor.CallbackFuncRemoveObject   = ( int _index, Transform _parent) =>
		{
			m_EventButtonRes.SetActive( true);
			
			var button = _parent.GetComponentInChildren<MenuCommonButton>();
			if(button != null)
			{
				GameObject.Destroy(button.gameObject.transform.parent.parent.gameObject);
			}
			
			m_EventButtonRes.SetActive( false);
		};

		m_Conveyor.ForceUpdate();
		m_Conveyor.m_SeparatorSize	= Vector2.zero;

		// Stance always uses the full fade sequence and forwards the caller's blackout action and
		// wait predicate.
		StartCoroutine(ShowWindow( ShowType.Stance, _black_out_action, _termination_condition));
		m_pre_show_type = ShowType. Stance;
	}
	/// <summary>
	/// 冒険記録の中身を見る
	/// </summary>
	private IEnumerator ShowWindowFast( ShowType _show_type, System.Action<bool> _black_out_action, System.Predicate<bool> _termination_condition)
	{
		// Panels appear at once with UI input enabled, and no opening fade is played. is_ctrl
		// remembers whether input was enabled before, so that state can be restored at the end.
		m_show_type = _show_type;
		m_is_user_black	= false; 
		m_close_clicked = false;

		bool is_ctrl = GameManager.IsEnableUIControl();
		GameManager.EnableUIControl();
		
		foreach( var panel in m_Panels)
		{
			panel.alpha = 1.0f;
		}
		m_Conveyor.PanelAlpha = 1.0f;
		m_ButtonParent.SetActive(true);
		while( !m_close_clicked ) { yield return null; }
		GameManager.DisableUIControl();
		
		m_ButtonParent.SetActive(false);

		bool is_end_blind = false;
		
		// 黒塗りアニメ
		m_BackBlind.alpha = 1.0f;
		m_BackBlindAnime.BaseAlpha = 1.0f;
		m_BackBlindAnime.PlayListIndex = 0;
		m_BackBlindAnime.OnCompeteFunc = () =>
		{
			is_end_blind = true;
		};
		m_BackBlindAnime.RunTween();
		while( !is_end_blind ) { yield return null; }
		
		foreach( var panel in m_Panels)
		{
			panel.alpha = 0.0f;
		}
		m_Conveyor.PanelAlpha = 0.0f;
		// Called with false while the screen is black during closing. The optional predicate is
		// then polled once per frame, also with false, until it returns true.
		if(_black_out_action != null) _black_out_action(false);
		if(_termination_condition != null) { while( !_termination_condition(false) ) { yield return null; } } // 待機

		IconManager.UnloadRequestTextureAll();
		IconManager.SetUIAtlasShader( m_default_shader );

		// The 3D camera is turned back on before the blind lifts, so the scene is visible when the
		// list is gone.
		m_3DCamera.enabled = true;
		
		is_end_blind = false;
		// 黒塗りアニメ
		m_BackBlind.alpha = 1.0f;
		m_BackBlindAnime.BaseAlpha = 1.0f;
		m_BackBlindAnime.PlayListIndex = 1;
		m_BackBlindAnime.OnCompeteFunc = () =>
		{
			is_end_blind = true;
		};
		m_BackBlindAnime.RunTween();
		while( !is_end_blind ) { yield return null; }

		// GetComponentsInChildren also returns the collider's own transform. The name check skips
		// it, and any child sharing its name, so only the rows under it are destroyed.
		Transform[] childlen = m_DragCollider.gameObject.GetComponentsInChildren<UnityEngine.Transform>();

		foreach( Transform child in childlen)
		{
			if(m_DragCollider.gameObject.name != child.gameObject.name)
			{
				Destroy( child.gameObject);
			}
		}
		// Input is re-enabled only if it was enabled when the window opened. Otherwise it stays
		// disabled from the close step.
		if(is_ctrl)
		{
			GameManager.EnableUIControl();
		}

		gameObject.SetActive(false);
		m_show_type = ShowType.Nondisplay;
	}

	/// <summary>
	/// 冒険記録の中身を見る
	/// </summary>
	private IEnumerator ShowWindow( ShowType _show_type, System.Action<bool> _black_out_action, System.Predicate<bool> _termination_condition)
	{
		// Input is blocked and the panels are hidden before the opening fade. The 3D camera stays
		// on until the screen is black.
		m_show_type = _show_type;
		m_is_user_black	= false; 
		m_close_clicked = false;

		bool is_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();

		foreach( var panel in m_Panels)
		{
			panel.alpha = 0.0f;
		}
		m_Conveyor.PanelAlpha = 0.0f;

		// 高速化移動
		{
			m_3DCamera.enabled = true;
			
			bool is_end_blind = false;
			// 黒塗りアニメ
			m_BackBlind.alpha = 1.0f;
			m_BackBlindAnime.BaseAlpha = 1.0f;
			m_BackBlindAnime.PlayListIndex = 0;
			m_BackBlindAnime.OnCompeteFunc = () =>
			{
				is_end_blind = true;
			};
			m_BackBlindAnime.RunTween();
			while( !is_end_blind ) { yield return null; }
			
			foreach( var panel in m_Panels)
			{
				panel.alpha = 1.0f;
			}
			m_Conveyor.PanelAlpha = 1.0f;
			
			m_3DCamera.enabled = false;
			// With the screen black, the 3D camera is off and the list is already visible. The
			// action receives true here and false on closing, and the predicate gates the fade
			// back in.
			if(_black_out_action != null) _black_out_action(true);
			if(_termination_condition != null) { while( !_termination_condition(true) ) { yield return null; } } // 待機

			is_end_blind = false;
			// 黒塗りアニメ
			m_BackBlind.alpha = 1.0f;
			m_BackBlindAnime.BaseAlpha = 1.0f;
			m_BackBlindAnime.PlayListIndex = 1;
			m_BackBlindAnime.OnCompeteFunc = () =>
			{
				is_end_blind = true;
			};
			m_BackBlindAnime.RunTween();
			while( !is_end_blind ) { yield return null; }
		}

		// The close buttons and input are enabled only after the opening fade has finished, so the
		// list cannot be closed mid-fade.
		m_ButtonParent.SetActive(true);
		GameManager.EnableUIControl();
		
		while( !m_close_clicked ) { yield return null; }
		GameManager.DisableUIControl();
		
		m_ButtonParent.SetActive(false);

		// 高速化移動
		{
			bool is_end_blind = false;
			// 黒塗りアニメ
			m_BackBlind.alpha = 1.0f;
			m_BackBlindAnime.BaseAlpha = 1.0f;
			m_BackBlindAnime.PlayListIndex = 0;
			m_BackBlindAnime.OnCompeteFunc = () =>
			{
				is_end_blind = true;
			};
			m_BackBlindAnime.RunTween();
			while( !is_end_blind ) { yield return null; }
			
			foreach( var panel in m_Panels)
			{
				panel.alpha = 0.0f;
			}
			m_Conveyor.PanelAlpha = 0.0f;
			
			if(_black_out_action != null) _black_out_action(false);

			// Unlike ShowWindowFast, the camera is enabled before waiting on the predicate, while
			// the screen is still black.
			m_3DCamera.enabled = true;
			if(_termination_condition != null) { while( !_termination_condition(false) ) { yield return null; } } // 待機

			IconManager.UnloadRequestTextureAll();
			IconManager.SetUIAtlasShader( m_default_shader );
			is_end_blind = false;
			// 黒塗りアニメ
			m_BackBlind.alpha = 1.0f;
			m_BackBlindAnime.BaseAlpha = 1.0f;
			m_BackBlindAnime.PlayListIndex = 1;
			m_BackBlindAnime.OnCompeteFunc = () =>
			{
				is_end_blind = true;
			};
			m_BackBlindAnime.RunTween();
			while( !is_end_blind ) { yield return null; }
		}

		// Destroys the rows left under the drag collider, keeping the collider object itself.
		Transform[] childlen = m_DragCollider.gameObject.GetComponentsInChildren<UnityEngine.Transform>();

		foreach( Transform child in childlen)
		{
			if(m_DragCollider.gameObject.name != child.gameObject.name)
			{
				Destroy( child.gameObject);
			}
		}
		if(is_ctrl)
		{
			GameManager.EnableUIControl();
		}

		gameObject.SetActive(false);
		m_show_type = ShowType.Nondisplay;
	}
	
	/// <summary>
	/// Finds the button, label and check sprite of a cloned row by child name and gives the button
	/// the clone's name.
	/// </summary>
	public class EventButton
	{
		public GameObject m_parent;
		public UILabelGradation m_button_label;
		public MenuCommonButton m_button;
		public UISprite m_button_check;

		public EventButton( GameObject _obj)
		{
			m_parent = _obj;
			m_button = Utility.FindComponentChildren<MenuCommonButton>( "event_button", _obj, false);
			m_button_label = Utility.FindComponentChildren<UILabelGradation>( "event_title", _obj, false);
			m_button_check = Utility.FindComponentChildren<UISprite>( "event_check", _obj, false);
			m_button.name = _obj.name;
		}
	}

	private bool m_close_clicked = false;
	private ShowType m_show_type = ShowType.Nondisplay;
	private bool m_is_user_black = false;
	/// <summary>
	/// Remembers the last list shown so that ResetScroll runs only when the list type changes.
	/// </summary>
	private ShowType m_pre_show_type = ShowType.Nondisplay;


	[SerializeField] private UIScrollBar m_bar;
	
	/// <summary>
	/// Cached action-card catalogue. It is filled only while empty, so later changes to ItemConfig
	/// are not picked up.
	/// </summary>
	private List<GDSItemConfig.BaseInfo> m_cardList = new List<GDSItemConfig.BaseInfo>();
	private List<UIPanel> m_conv_panel_list  = new List<UIPanel>();

}
