/*
 * Maps each menu-button display type to a handler that applies a MenuStateCtrl.MenuState to a
 * button's GameObject. A private singleton fills a dictionary from EventType to EventFuncParam
 * when it is created, and callers fetch a handler set through GetEventParam. Each handler finds
 * the MenuCommonButton on the object and then enables or disables, and recolours, its image
 * sprite, shadow, collider and the UIWidgets under its EventParam object. The HalfAlpha variants
 * all route through HalfAlphaCtrlBase, passing in the colours that set how transparent a disabled
 * button looks.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuStatusEvent {

    /// <summary>
    /// Handlers receive the target state and the button object; every handler shown returns early
    /// when the object has no MenuCommonButton.
    /// </summary>
    public delegate void EventFunc(MenuStateCtrl.MenuState _state,GameObject _obj );

	  // 指定可能.
    public enum EventType : int {
        /// <summary>
        /// Setup registers no handler for None or Lock, so GetEventParam returns null for these two
        /// values.
        /// </summary>
        None , 
        ShowCtrl , 
        Ctrl , 
        HalfAlphaCtrl , 		// 通常αが半透明になるタイプ
        Lock , 					// ロック.
        HalfAlphaCtrlItemOver , 
		HalfAlphaCtrlBug ,
		HalfAlphaCtrlSearch ,	// 検索データが無い時表示.
    } ;

    #region インスタンス
    /// <summary>
    /// Built during static initialisation; because the constructor runs Setup, the table is already
    /// filled before any call to GetEventParam.
    /// </summary>
    private static MenuStatusEvent sm_this = new MenuStatusEvent();
    #endregion

    /// <summary>
    /// Keyed by EventType with one EventFuncParam per entry; Dictionary.Add in Setup throws on a
    /// duplicate key, so each type is registered once.
    /// </summary>
    private Dictionary<EventType, EventFuncParam> m_event_list = new Dictionary<EventType, EventFuncParam>();
    private MenuStatusEvent() {
        Setup();
    }

    // ααないタイプ用色 
    private readonly static Color HIDE_COLOR = new Color32(128, 128, 128, 255);
    /// <summary>
    /// As Color, 128/255 gives an alpha of about 0.502; multiplied by a white blend, the result is
    /// (1,1,1,0.502), and DISABLE_COLOR times any blend has alpha 0, so the widget is fully
    /// transparent.
    /// </summary>
    private readonly static Color HALF_COLOR = new Color32(255, 255, 255, 128);
    // αα透明タイプ 
    private readonly static Color DISABLE_COLOR = new Color32(255, 255, 255,0);

    /// <summary>
    /// Checks ContainsKey before indexing, so an unregistered type yields null instead of a
    /// KeyNotFoundException; callers must handle null.
    /// </summary>
    public static EventFuncParam GetEventParam( EventType _type ) {
        if (sm_this.m_event_list.ContainsKey(_type)) {
            return sm_this.m_event_list[_type];
        }

        return null;
    }

    public void Setup() {
        // Clearing first lets Setup be called again on the live instance without Add throwing on
        // keys that already exist.
        m_event_list.Clear();
        m_event_list.Add(EventType.ShowCtrl, new EventFuncParam(ShowControl));
        m_event_list.Add(EventType.Ctrl, new EventFuncParam(ColliderControl));
        m_event_list.Add(EventType.HalfAlphaCtrl , new EventFuncParam( HalfAlphaCtrl ) );
        m_event_list.Add(EventType.HalfAlphaCtrlItemOver , new EventFuncParam( ItemOver ) );
		m_event_list.Add(EventType.HalfAlphaCtrlBug , new EventFuncParam( HalfAlphaCtrlBug ) );
		m_event_list.Add(EventType.HalfAlphaCtrlSearch , new EventFuncParam( HalfAlphaCtrlSearch ) );
    }

    /// <summary>
    /// Holds five handler slots; the five-argument constructor names them show, show-disable, hide,
    /// lock and lock-disable, in that order.
    /// </summary>
    public class EventFuncParam {
        public EventFunc[] m_event_func;

        /// <summary>
        /// Places the same handler in all five slots, so whichever slot a caller picks, one
        /// function handles every state; Setup builds each entry this way.
        /// </summary>
        public EventFuncParam( EventFunc _func ) {
            m_event_func           = new EventFunc[5];
            m_event_func[0]        = _func;
            m_event_func[1]        = _func;
            m_event_func[2]        = _func;
            m_event_func[3]        = _func;
            m_event_func[4]        = _func;
        }

        /// <summary>
        /// Lets each of the five slots hold a different handler; Setup does not use this
        /// constructor.
        /// </summary>
        public EventFuncParam( EventFunc _show_func, EventFunc _show_disable_func , EventFunc _hide_func , EventFunc _lock_func , EventFunc _lock_disable_func ) {
            m_event_func           = new EventFunc[5];
            m_event_func[0]        = _show_func;
            m_event_func[1]        = _show_disable_func;
            m_event_func[2]        = _hide_func;
            m_event_func[3]        = _lock_func;
            m_event_func[4]        = _lock_disable_func;
        }
    }

    #region イベント関数

    /// <summary>
    /// 表示と表示状態を切り替え.
    /// </summary>
    public static void ShowControl( MenuStateCtrl.MenuState _state , GameObject _obj ) {
        // The Show, ShowButDisable and Hide branches below each change state; any other state,
        // such as Lock or LockAndDisable, falls through and changes nothing.
        MenuCommonButton button = _obj.GetComponent<MenuCommonButton>();
        if (button == null) {
            return;
        }

        UISprite sprite = button.ImageSprite;
        // Uses ShadowBase here, while HalfAlphaCtrlBase reads button.Shadow.
        UISprite shadow = button.ShadowBase;
        BoxCollider box_collider = button.ButtonCollider;
        // Stays null unless EventParam is a GameObject; when it is, every UIWidget on it and its
        // children is collected, and these widgets follow the button's state.
        UIWidget[] event_param_sprite = null;
        if (button.EventParam != null) {
            var tmp = button.EventParam as GameObject;
            if (  tmp!= null ){
                event_param_sprite = tmp.GetComponentsInChildren<UIWidget>();
            }
        }

        // Show makes the sprite, shadow and extra widgets visible and pure white and turns the
        // collider on so the button can be pressed; each property is written only when it differs
        // from the target value.
        if (_state == MenuStateCtrl.MenuState.Show) {
            if (sprite != null) {
                if (!sprite.enabled) {
                    sprite.enabled = true;
                }

                if (sprite.color != Color.white) {
                   sprite.color = Color.white;
                }
            }

            if (shadow != null) {
                if (!shadow.enabled) {
                    shadow.enabled = true;
                }
                
                if (shadow.color != Color.white) {
                    shadow.color = Color.white;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (!esp.enabled) {
                        esp.enabled = true;
                    }

                    if (esp.color != Color.white) {
                        esp.color = Color.white;
                    }
                }
            }

            if (box_collider != null) {
                if (!box_collider.enabled) {
                    box_collider.enabled = true;
                }
            }
        }
        else if (_state == MenuStateCtrl.MenuState.ShowButDisable) {
            // Opaque grey, (0.502,0.502,0.502,1) as Color; the button stays visible but darkened,
            // and its collider is switched off so it cannot be pressed.
            Color disable_color = new Color32(128, 128, 128, 255);

            if (sprite != null) {
                if (!sprite.enabled) {
                    sprite.enabled = true;
                }

                if (sprite.color != disable_color) {
                    sprite.color = disable_color;
                }
            }

            if (shadow != null) {
                if (!shadow.enabled) {
                    shadow.enabled = true;
                }

                if (shadow.color != disable_color) {
                    shadow.color = disable_color;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (!esp.enabled) {
                        esp.enabled = true;
                    }

                    if (esp.color != disable_color) {
                        esp.color = disable_color;
                    }
                }
            }


            if (box_collider != null) {
                if (box_collider.enabled) {
                    box_collider.enabled = false;
                }
            }
        }
        else if (_state == MenuStateCtrl.MenuState.Hide) {
            // Hide only turns renderers and the collider off; colours are left unchanged, so the
            // next Show or ShowButDisable resets them.
            if (sprite != null) {
                if (sprite.enabled) {
                    sprite.enabled = false;
                }
            }

            if (shadow != null) {
                if (shadow.enabled) {
                    shadow.enabled = false;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (esp.enabled) {
                        esp.enabled = false;
                    }
                }
            }


            if (box_collider != null) {
                if (box_collider.enabled) {
                    box_collider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// コライダーの有効状態を切り替え.
    /// </summary>
    public static void ColliderControl( MenuStateCtrl.MenuState _state , GameObject _obj ) {
        // Touches only the collider: Show enables it, ShowButDisable and Hide disable it, and
        // every other state leaves it unchanged; visuals are not altered.
        MenuCommonButton button = _obj.GetComponent<MenuCommonButton>();
        if (button == null) {
            return;
        }

        BoxCollider box_collider = button.ButtonCollider;

        if (_state == MenuStateCtrl.MenuState.Show) {
            if (box_collider != null) {
                if (!box_collider.enabled) {
                    box_collider.enabled = true;
                }
            }
        }
        else if (_state == MenuStateCtrl.MenuState.ShowButDisable || _state == MenuStateCtrl.MenuState.Hide ) {
            if (box_collider != null) {
                if (box_collider.enabled) {
                    box_collider.enabled = false;
                }
            }
        }
    }


    // 通常αが半透明になるタイプ
    public static void HalfAlphaCtrl(MenuStateCtrl.MenuState _state , GameObject _obj) {
        // Disabled images go half transparent and disabled labels vanish, with no tint in the Show
        // state.
        HalfAlphaCtrlBase(_state, _obj, HALF_COLOR, DISABLE_COLOR, Color.white);
    }

    public static void ItemOver(MenuStateCtrl.MenuState _state , GameObject _obj) {
        // When MenuUtil.IsItemOver() is true, the blend is red; in Show the sprite becomes
        // (1,0,0,1), and in ShowButDisable a non-label sprite becomes HALF_COLOR * red =
        // (1,0,0,0.502).
        Color base_blend = Color.white;
        if (MenuUtil.IsItemOver()) {
            base_blend = Color.red;
        }

        HalfAlphaCtrlBase(_state, _obj, HALF_COLOR, DISABLE_COLOR, base_blend );
    }
    
    // 不具合履歴ボタンのロック用.
    public static void HalfAlphaCtrlBug(MenuStateCtrl.MenuState _state , GameObject _obj) {
        // Runs the shared handling first; the Lock branch of HalfAlphaCtrlBase leaves the collider
        // untouched, so the extra step below turns it back on so a locked button can still be
        // pressed.
        HalfAlphaCtrlBase(_state, _obj, HALF_COLOR, DISABLE_COLOR, Color.white);
        if (_state == MenuStateCtrl.MenuState.Lock) {
            MenuCommonButton button = _obj.GetComponent<MenuCommonButton>();
            if (button == null) {
                return;
            }

            // Assumes ButtonCollider is assigned whenever the button component exists.
            button.ButtonCollider.enabled = true;

            // ロックマーク設定.
            Transform null_obj = _obj.transform.parent.FindChild( "Null" );
            if (null_obj) {
                Transform lock_obj = null_obj.FindChild("lock");
                if (lock_obj) {
                    UISprite lock_spr = lock_obj.GetComponent<UISprite>();
                    if (lock_spr) {
						// Only the Lock state sets this; other states do not reset the mark's
						// colour here.
						lock_spr.color = UnityEngine.Color.white;
                    }
                }
            }
        }
    }

	// 検索データが無い時用.
	public static void HalfAlphaCtrlSearch(MenuStateCtrl.MenuState _state , GameObject _obj) {
		// Same colours as HalfAlphaCtrl; it has its own EventType so that search-result buttons
		// can be registered under a separate type.
		HalfAlphaCtrlBase(_state, _obj, HALF_COLOR, DISABLE_COLOR, Color.white);
	}

    /// <summary>
    /// _hide_color applies to non-label widgets and _disable_color to UILabel widgets when
    /// disabled, and _base_blend tints the main sprite; Lock and LockAndDisable are handled here,
    /// unlike in ShowControl.
    /// </summary>
    public static void HalfAlphaCtrlBase(MenuStateCtrl.MenuState _state, GameObject _obj, Color _hide_color , Color _disable_color , Color _base_blend ) {
        MenuCommonButton button = _obj.GetComponent<MenuCommonButton>();
        if (button == null) {
            return;
        }

        UISprite sprite = button.ImageSprite;
        UISprite shadow = button.Shadow;
        BoxCollider box_collider = button.ButtonCollider;
        UIWidget[] event_param_sprite = null;
        if (button.EventParam != null) {
            var tmp = button.EventParam as GameObject;
            if (tmp != null) {
                event_param_sprite = tmp.GetComponentsInChildren<UIWidget>();
            }
        }

        // The main sprite takes the blend colour, but extra widgets always reset to white; the
        // shadow is only enabled, and its colour is never changed by this method.
        if (_state == MenuStateCtrl.MenuState.Show) {
            if (sprite != null) {
                if (!sprite.enabled) {
                    sprite.enabled = true;
                }

                if (sprite.color != _base_blend) {
                    sprite.color = _base_blend;
                }
            }

            if (shadow != null) {
                if (!shadow.enabled) {
                    shadow.enabled = true;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (!esp.enabled) {
                        esp.enabled = true;
                    }

                    if (esp.color != Color.white) {
                        esp.color = Color.white;
                    }
                }
            }

            if (box_collider != null) {
                if (!box_collider.enabled) {
                    box_collider.enabled = true;
                }
            }
        }
        else if (_state == MenuStateCtrl.MenuState.ShowButDisable) {
            if (sprite != null) {
                if (!sprite.enabled) {
                    sprite.enabled = true;
                }

				// Both colours are multiplied component-wise by the blend; with HalfAlphaCtrl, a
				// label sprite gets alpha 0 and is hidden, while an image sprite gets alpha about
				// 0.502.
				UILabel lbl = sprite.GetComponent<UILabel>();
				if ( lbl != null ) {
					if (sprite.color != _disable_color * _base_blend ) {
						sprite.color = _disable_color * _base_blend;
					}

				}
				else {
					if (sprite.color != _hide_color * _base_blend ) {
						sprite.color = _hide_color * _base_blend;
					}
				}
            }

            if (shadow != null) {
                if (!shadow.enabled) {
                    shadow.enabled = true;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (!esp.enabled) {
                        esp.enabled = true;
                    }

					// Extra widgets ignore _base_blend, so an ItemOver red tint applies to the
					// main sprite only.
					UILabel lbl = esp.GetComponent<UILabel>();
					if ( lbl != null ) {
						if (esp.color != _disable_color ) {
							esp.color = _disable_color;
						}
					}
					else {
						if ( esp.color != _hide_color ) {
							esp.color = _hide_color;
						}
					}
                }
            }


            if (box_collider != null) {
                if (box_collider.enabled) {
                    box_collider.enabled = false;
                }
            }
        }
        else if( _state == MenuStateCtrl.MenuState.Lock ) {
            // Lock keeps the button visible with the MenuStateCtrl.BasicColorDisable colour,
            // written without a comparison; the collider is not changed here.
            if (sprite != null) {
                if (!sprite.enabled) {
                    sprite.enabled = true;
                }
            }

            if (shadow != null) {
                if (!shadow.enabled) {
                    shadow.enabled = true;
                }
            }

            if (sprite != null) {
                sprite.color = MenuStateCtrl.BasicColorDisable;
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {

                    // Labels among the extra widgets are hidden while every other widget is shown;
                    // their colours are left as they were.
                    UILabel lbl = esp.GetComponent<UILabel>();
                    if (lbl != null) {
                        if (esp.enabled) {
                            esp.enabled = false;
                        }
                    }
                    else {
                        if (!esp.enabled) {
                            esp.enabled = true;
                        }
                    }
                }
            }
        }
        else if (_state == MenuStateCtrl.MenuState.LockAndDisable) {
            // Gives the same visuals as ShowButDisable and also turns the collider off; which
            // state is passed is the caller's choice.
            if (sprite != null) {
                if (!sprite.enabled) {
                    sprite.enabled = true;
                }

                UILabel lbl = sprite.GetComponent<UILabel>();
                if (lbl != null) {
                    if (sprite.color != _disable_color * _base_blend ) {
                        sprite.color = _disable_color * _base_blend;
                    }
                }
                else {
                    if (sprite.color != _hide_color  * _base_blend) {
                        sprite.color = _hide_color * _base_blend;
                    }
                }
            }

            if (shadow != null) {
                if (!shadow.enabled) {
                    shadow.enabled = true;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (!esp.enabled) {
                        esp.enabled = true;
                    }

                    UILabel lbl = esp.GetComponent<UILabel>();
                    if (lbl != null) {
                        if (esp.color != _disable_color ) {
                            esp.color = _disable_color;
                        }
                    }
                    else {
                        if (esp.color != _hide_color ) {
                            esp.color = _hide_color;
                        }
                    }
                }
            }


            if (box_collider != null) {
                if (box_collider.enabled) {
                    box_collider.enabled = false;
                }
            }
        }
        else if (_state == MenuStateCtrl.MenuState.Hide) {
            // Hides every part and disables input; colours are kept, so the next visible state
            // reapplies them.
            if (sprite != null) {
                if (sprite.enabled) {
                    sprite.enabled = false;
                }
            }

            if (shadow != null) {
                if (shadow.enabled) {
                    shadow.enabled = false;
                }
            }

            if (event_param_sprite != null) {
                foreach (var esp in event_param_sprite) {
                    if (esp.enabled) {
                        esp.enabled = false;
                    }
                }
            }

            if (box_collider != null) {
                if (box_collider.enabled) {
                    box_collider.enabled = false;
                }
            }
        }
    }
    #endregion
}
