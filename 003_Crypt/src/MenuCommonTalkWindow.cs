/*
 * Builds and runs a speech-balloon window. Setup picks the window and arrow sprites from
 * WindowType and Direct, runs the text through tag replacement, sizes the window to the text,
 * places the arrow and the text, and leaves the root hidden in state Hide. Show opens the window
 * with an animation, first waiting for any iTween still on the animation object. It then either
 * starts typewriter progress (Speaking) or shows the full text at once (SpeakEnd or End). While
 * Speaking, LateUpdate copies the progress text into the label each frame. When the rate reaches
 * 1, the state moves to End, either directly or after a next icon finishes. Hide plays the close
 * animation and deactivates the object.
 */
using System;
using UnityEngine;
using Common;

public class MenuCommonTalkWindow : MonoBehaviour
{
	public enum WindowType
	{
		None,
		Normal,
		Player,
		Shout,
		StageDirections,
		Nothing,
	}
	
	/// <summary>
	/// Numeric values matter: Left is 0 and Right is 1, and TopLeft through BottomRight run from 2
	/// to 7. GetDirectTransIdx subtracts 1 from these values, and SetPivotDirectPoint tests whether
	/// a value is at least TopLeft.
	/// </summary>
	public enum Direct
	{
		Unknown	= -1,
		
		Left,
		Right,
		
		TopLeft,
		Top,
		TopRight,
		
		BottomLeft,
		Bottom,
		BottomRight,
	}

	/// <summary>
	/// The declaration order is relied on: IsSetupedText, IsShowWindow and IsSpeakEnd compare with
	/// &gt; and &gt;=, so inserting a value shifts what those checks mean.
	/// </summary>
	public enum State
	{
		None = 0,
		Hide,
		PlayAnim,
		Speaking,
		SpeakEnd,
		End,
	}

	public enum WinAnim
	{
		None,
		Shake,
	}

	#region serialize
	[SerializeField] private Layout m_Layout;
	[SerializeField] private Transform m_WindowRoot = null;
	[SerializeField] private UISprite m_Window = null;
	[SerializeField] private UISprite m_WindowDirect = null;
	[SerializeField] private UILabel m_Text = null;
	[SerializeField] private MenuCommonTalkMessage m_TextProgress = null;

	[SerializeField]
	private float m_ChatPosOfsY = -30f;
	#endregion
	
	#region member
	private MenuCommonAnimation m_cmn_anm;
	private WindowType m_type = WindowType.Normal;
	private Direct m_direct = Direct.Unknown;
	private WinAnim m_win_anim = WinAnim.None;
	private string m_text = null;
	private bool m_is_touch_wait = false;
	private Vector3 m_init_text_scale = Vector3.one;
	private Vector3 m_init_window_pos = Vector3.one;
	private Vector3 m_init_window_scl = Vector3.one;
	private System.Action m_on_speak_end = null;
	private State m_state = State.None;
	private bool m_is_setuped = false;
	private Coroutiner m_coroutiner = new Coroutiner();
	#endregion

	#region static member
	/// <summary>
	/// For Left and Right arrows, this becomes the arrow's local scale, and its x is added to the
	/// window position to make room for the arrow.
	/// </summary>
	private static readonly Vector3 HorizonDirectScale = new Vector3(27f, 20f, 0f);
	private static readonly Vector3 SlantingDirectWindowPosition = new Vector3(104f, 0f, 0f);
	private static readonly Vector3 SlantingDirectWindowScale = new Vector3(432f, 124f, 0f);

	/// <summary>
	/// Label scales applied by the &lt;TS01&gt; and &lt;TS02&gt; text tags.
	/// </summary>
	private static readonly Vector3 LergeTextScale01 = new Vector3(39f, 39f, 1f);
	private static readonly Vector3 LergeTextScale02 = new Vector3(34f, 34f, 1f);

	/// <summary>
	/// Indexed by GetDirectTransIdx: index 0 serves both Left and Right, and TopLeft through
	/// BottomRight map to 1..6. Entries 1-3 turn the arrow -180 degrees about z for the top edge,
	/// entries 4-6 keep it unrotated, and a -1 x scale mirrors it. Example: Top (3) gives index 2,
	/// so the arrow sits at (318, -3).
	/// </summary>
	private static readonly DirectTransInfo[] DirectTransArray = new DirectTransInfo[]
	{
		new DirectTransInfo(new Vector3(107f, -41f, 0f), Vector3.zero, new Vector3(1f, 1f, 1f)),
		new DirectTransInfo(new Vector3(158f, -3f, 0f), new Vector3(0f, 0f, -180f), new Vector3(-1f, 1f, 1f)),
		new DirectTransInfo(new Vector3(318f, -3f, 0f), new Vector3(0f, 0f, -180f), new Vector3(1f, 1f, 1f)),
		new DirectTransInfo(new Vector3(454f, -3f, 0f), new Vector3(0f, 0f, -180f), new Vector3(1f, 1f, 1f)),
		new DirectTransInfo(new Vector3(158f, -121f, 0f), Vector3.zero, new Vector3(1f, 1f, 1f)),
		new DirectTransInfo(new Vector3(318f, -121f, 0f), Vector3.zero, new Vector3(1f, 1f, 1f)),
		new DirectTransInfo(new Vector3(454f, -121f, 0f), Vector3.zero, new Vector3(-1f, 1f, 1f)),
	};
	#endregion

	#region menu name
	public static readonly string MENU_NAME_NEXT_ICON = "NextIcon";
	#endregion

	#region proeprty
	public UILabel WinText
	{
		get { return m_Text; }
	}

	public WindowType WinType
	{
		get { return m_type; }
	}

	public Direct ArrowDirect
	{
		get { return m_direct; }
	}

	public int TextLines
	{
		get { return m_Text ? MenuUtil.GetLineNum(m_Text.text) : 0; }
	}

	/// <summary>
	/// Adds the arrow's extent to the window scale: in x for Left and Right, in y for the other
	/// known directions, and nothing for Unknown. SetPivot uses the negated result.
	/// </summary>
	public Vector3 WindowSize
	{
		get
		{
			Vector3 result = m_Window.transform.localScale;
			if(m_direct == Direct.Left || m_direct == Direct.Right)
			{
				result.x += m_WindowDirect.transform.localScale.x;
			}
			else if(m_direct != Direct.Unknown)
			{
				result.y += m_WindowDirect.transform.localScale.y;
			}
			return result;
		}
	}

	public Vector2 DirectHightOffset
	{
		get; set;
	}

	public bool IsWaitTouch
	{
		get { return m_is_touch_wait; }
		set { m_is_touch_wait = value; }
	}

	public bool IsSetupedText
	{
		get { return m_state > State.None; }
	}
	public bool IsShowWindow { get { return m_state >= State.PlayAnim; } }
	public bool IsPlayingAnime { get { return m_state == State.PlayAnim; } }
	public bool IsSpeaking { get { return m_state == State.Speaking; } }
	public bool IsSpeakEnd { get { return m_state >= State.SpeakEnd; } }
	public bool IsTalkEnd { get { return m_state == State.End; } }
	public bool IsStopTalk { get { return m_TextProgress.IsStop; } set{ m_TextProgress.IsStop = value; } }
	public System.Action OnEnd { get; set; }
	public System.Action OnTextEnd { get { return m_TextProgress.OnTextEnd; } set { m_TextProgress.OnTextEnd = value; } }
	/// <summary>
	/// OnEnd fires on every assignment of End, including an assignment when the state is already
	/// End.
	/// </summary>
	public State CurState
	{
		get { return m_state; }
		set
		{
			m_state = value;
			if (value == State.End && OnEnd != null)
			{
				OnEnd();
			}
		}
	}
	#endregion

	#region accessor
	/// <summary>
	/// A Right window is drawn mirrored, because SetPosition gives the root an x scale of -1.
	/// CalcTouchIconPos therefore flips its margin.
	/// </summary>
	private bool IsReverseWindow
	{
		get { return m_direct == Direct.Right;}
	}
	#endregion

	#region public
	public System.Action<UILabelReplaceTag> OnPreReplaceTag;
	#endregion
	
	#region Unity
	/// <summary>
	/// Captures the prefab's text and window transforms, which Reset restores before every Setup.
	/// </summary>
	private void Awake()
	{
		m_cmn_anm = GetComponent<MenuCommonAnimation>();
		m_init_text_scale = m_Text.transform.localScale;
		m_init_window_pos = m_Window.transform.localPosition;
		m_init_window_scl = m_Window.transform.localScale;
	}

	private void Start()
	{
		// nop
	}
	
	private void OnDisable()
	{
		// nop
	}

	private void OnDestroy()
	{
		// nop
	}

	#endregion

	#region method
	/// <summary>
	/// Restores the base layout so that repeated Setup calls do not build on a previous size or
	/// scale. It also clears TextSizeIdx, which &lt;TS01&gt; may have raised, and drops any pending
	/// shake-stop callback.
	/// </summary>
	private void Reset()
	{
		Common.Utility.ResetTransform(m_WindowRoot, null);
		m_Text.transform.localScale = m_init_text_scale;
		m_Window.transform.localPosition = m_init_window_pos;
		m_Window.transform.localScale = m_init_window_scl;
		
		m_Layout.TextSizeIdx = 0;
		m_Layout.TextSizeIdx = 0;
		
		m_on_speak_end = null;
	}

	/// <summary>
	/// The order of steps is required. SetText must run before SetPosition, which assigns the
	/// stored text to the label and measures it. SetPosition must run before SetPivotDirectPoint,
	/// which reads the arrow transform it places. m_is_setuped stays false throughout, so a shake
	/// started by a tag during SetText waits until the window is built.
	/// </summary>
	public void Setup(WindowType _type, Direct _dir, string _text, UIFont _font, bool _centering = false, MenuCommonTalkNPC.Type _talk_type = MenuCommonTalkNPC.Type.Normal)
	{
		m_is_setuped = false;
		m_type = _type;
		m_direct = _dir;
		
		Reset();
		
		SetSprite(_type, _dir);
		SetText(_text, _font);
		SetPosition(_type, _dir, _centering, _talk_type);
		SetPivotDirectPoint();

		// The root stays inactive until Show.
		m_WindowRoot.gameObject.SetActive(false);
		CurState = State.Hide;

		m_is_setuped = true;
	}
	
	/// <summary>
	/// WindowType.Nothing hides both sprites and leaves the window sprite name null. Direct.Unknown
	/// hides only the arrow.
	/// </summary>
	private void SetSprite(WindowType _type, Direct _dir)
	{
		string win_spr_name = null;
		UISprite.Type win_spr_type = UISprite.Type.Sliced;
		m_Window.gameObject.SetActive(true);
		m_WindowDirect.gameObject.SetActive(true);
		
		switch(_type)
		{
		case WindowType.Normal:
			win_spr_name = "win_talk";
			break;
		case WindowType.Player:
			win_spr_name = "win_talk_player";
			break;
		case WindowType.Shout:
			win_spr_name = "win_talk_loud";
			break;
		case WindowType.StageDirections:
			win_spr_name = "win_talk_stage";
			win_spr_type = UISprite.Type.Simple;
			break;
		case WindowType.Nothing:
			m_WindowDirect.gameObject.SetActive(false);
			m_Window.gameObject.SetActive(false);
			break;
		}
		
		m_Window.spriteName = win_spr_name;
		m_Window.type = win_spr_type;
		
		string win_direct_name = null;
		
		switch(_dir)
		{
		case Direct.Left:
		case Direct.Right:
			if(_type == WindowType.Player)
			{
				win_direct_name = "win_talk_player_direct";
			}
			else
			{
				win_direct_name = "win_talk_direct";
			}
			break;
			
		case Direct.TopLeft:
		case Direct.Top:
		case Direct.TopRight:
		case Direct.BottomLeft:
		case Direct.Bottom:
		case Direct.BottomRight:
			win_direct_name = "win_talk_direct_d";
			break;
			
		default:
			m_WindowDirect.gameObject.SetActive(false);
			break;
		}

		m_WindowDirect.spriteName = win_direct_name;
		m_WindowDirect.MakePixelPerfect();
		
		m_type = _type;
		m_direct = _dir;
	}
	
	/// <summary>
	/// The replace-tag component is added at most once. The built-in tags are registered first,
	/// then OnPreReplaceTag lets the caller add its own before the text is replaced. Only the
	/// replaced text is stored; the label receives it later, in SetPosition.
	/// </summary>
	private void SetText(string _text, UIFont _font)
	{
		string replace_text = _text;
		UILabelReplaceTag rele_tag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(m_Text.gameObject);
		if(rele_tag != null)
		{
			AddReplaceTag(rele_tag);
			if(OnPreReplaceTag != null)
			{
				OnPreReplaceTag(rele_tag);
			}
			
			m_Text.SetCallbackReplaceTag(rele_tag.CallbackReplaceTag);
			replace_text = m_Text.ReplaceTag(_text);
		}
		
		m_Text.font = _font;
		m_text = replace_text;
	}
	
	private void SetPosition(WindowType _type, Direct _dir, bool _centering, MenuCommonTalkNPC.Type _talk_type)
	{
		bool is_slant_direct = (_dir == Direct.Left || _dir == Direct.Right);
		Vector2 text_ofs = m_Layout.GetTextOffset(_type);
		Vector3 win_direct_scale = Vector3.one;

		m_Text.text = m_text;
		// Measures the label with the new text, padded by the absolute text offset on each axis.
		Vector3 next_win_size = MenuUtil.CalcWindowSize(m_Text, new Vector2(Mathf.Abs(text_ofs.x), Mathf.Abs(text_ofs.y)));

		Vector3 win_pos = m_Window.transform.localPosition;
		Vector3 add_horizon_scale_pos = is_slant_direct ? HorizonDirectScale : Vector3.zero;

		UIAtlas.Sprite win_sprite = m_Window.GetAtlasSprite();
		if(win_sprite != null)
		{
			// Outer minus inner is the sprite's border size. A window smaller than its border is
			// enlarged to the border size, and the text offset moves by half the shortfall to stay
			// centred. Example: border width 40 and measured width 30 give text_ofs.x += 5 and a
			// width of 40.
			Vector2 window_dif_size = new Vector2
			(
				win_sprite.outer.width - win_sprite.inner.width,
				win_sprite.outer.height - win_sprite.inner.height
			);
			
			if(next_win_size.x < window_dif_size.x)
			{
				text_ofs.x += 0.5f * (window_dif_size.x - next_win_size.x);
				next_win_size.x = window_dif_size.x;
			}
			
			if(next_win_size.y < window_dif_size.y)
			{
				text_ofs.y += -0.5f * (window_dif_size.y - next_win_size.y);
				next_win_size.y = window_dif_size.y;
			}
		}
		
		if(_type == WindowType.Shout)
		{
			win_pos += (Vector3)m_Layout.WindowOffsetShout;
		}

		if(is_slant_direct)
		{
			// Shifts the window right by 27 so a side arrow fits to its left.
			win_pos.x += add_horizon_scale_pos.x;
			
			if(_dir == Direct.Right)
			{
				// Right reuses Left's layout: the whole root is mirrored through this x scale,
				// which is applied further down.
				win_direct_scale.x = -1;
			}
		}
		
		// 方向用スプライトの位置更新
		if(_dir != Direct.Unknown)
		{
			int dir_trans_idx = GetDirectTransIdx(_dir);
			if(dir_trans_idx >= 0 && dir_trans_idx < DirectTransArray.Length)
			{
				DirectTransArray[dir_trans_idx].SetTransDirect(m_WindowDirect.transform);
				if(is_slant_direct)
				{
					// Side arrows get a fixed scale; the other directions keep the sprite's native
					// size.
					m_WindowDirect.transform.localScale = add_horizon_scale_pos;
				}
				else
				{
					m_WindowDirect.MakePixelPerfect();
				}
			}
		}
		
		// 方向用スプライトと、窓の更新
		m_WindowRoot.transform.localScale = win_direct_scale;
		m_Window.transform.localPosition = win_pos;
		if(_dir != Direct.Unknown)
		{
			// Right is treated as Left because the root is already mirrored. For chat talk types
			// the side arrow becomes TopLeft, so the resize is anchored at the window's top-left.
			Direct dir = (_dir == Direct.Right) ? Direct.Left : _dir;
			if (_talk_type == MenuCommonTalkNPC.Type.ChatL || _talk_type == MenuCommonTalkNPC.Type.ChatR)
			{
				if (dir == Direct.Right)
				{
					dir = Direct.TopRight;
				}

				if (dir == Direct.Left)
				{
					dir = Direct.TopLeft;
				}
			}

			// The resize is done with the pivot matching the arrow side, then the window's
			// original pivot is put back.
			UIWidget.Pivot windowPivot = m_Window.pivot;
			m_Window.pivot = ConvertDirectToPivot (dir);
			m_Window.transform.localScale = next_win_size;
			m_Window.pivot = windowPivot;

			if (_talk_type == MenuCommonTalkNPC.Type.ChatL || _talk_type == MenuCommonTalkNPC.Type.ChatR)
			{
				// Chat windows move vertically by m_ChatPosOfsY.
				m_Window.transform.localPosition = m_Window.transform.localPosition + new Vector3(0,m_ChatPosOfsY,0);
			}
		}
		else
		{
			// A stage-direction window with no arrow takes the sprite's full outer width and keeps
			// only the measured height.
			if(_type == WindowType.StageDirections)
			{
				UIAtlas.Sprite stage_win_sprite = m_Window.GetAtlasSprite();
				if(stage_win_sprite != null)
				{
					next_win_size.x = stage_win_sprite.outer.width;
				}
			}
			m_Window.transform.localScale = next_win_size;
		}
		
		// テキスト位置を補正
		Vector3 next_text_pos = new Vector3(0f, 0f, m_Text.transform.localPosition.z);
		Vector3 next_text_scl = m_Text.transform.localScale;

		// In the mirrored root, the text starts from the window's far edge and its x scale is
		// negated. The two flips cancel, so the text reads normally.
		if(_dir == Direct.Right)
		{
			m_Text.pivot = UIWidget.Pivot.TopLeft;
			next_text_pos += m_Window.transform.localPosition + new Vector3(m_Window.transform.localScale.x - text_ofs.x, text_ofs.y, 0f);
			next_text_scl.x *= -1;
		}
		else
		{
			next_text_pos += m_Window.transform.localPosition + new Vector3(text_ofs.x, text_ofs.y, 0f);
		}
		if (_centering == true)
		{
			// Centres the text horizontally under a Top pivot. Example: window width 300 and
			// offset 20 give x = window x + 20 + 150 - 20 = window x + 150.
			next_text_pos.x += 0.5f * m_Window.transform.localScale.x - text_ofs.x;
			m_Text.pivot = UIWidget.Pivot.Top;
		}
		
		m_Text.transform.localPosition = next_text_pos; 
		m_Text.transform.localScale = next_text_scl;
	}
	
	private int CountMaxWidth(string _text)
	{
		string[] len = _text.Split('\n');
		int length = len.Length;
		int result = 0;
		
		for(int i=0; i<length; i++)
		{
			result = Mathf.Max(result, len[i].Length);
		}
		return result;
	}
	
	/// <summary>
	/// Temporarily sets the arrow's pivot to BottomLeft for TopLeft and later directions, or to
	/// Left otherwise. It then moves the root to the arrow's position, negates the root's local
	/// position, and restores the arrow's pivot.
	/// </summary>
	public void SetPivotDirectPoint()
	{
		UIWidget.Pivot prev_pivot = m_WindowDirect.pivot;
		
		m_WindowDirect.pivot = (int)m_direct >= (int)Direct.TopLeft ? UIWidget.Pivot.BottomLeft : UIWidget.Pivot.Left;
		m_WindowRoot.transform.position = m_WindowDirect.transform.position;
		m_WindowRoot.transform.localPosition = -m_WindowRoot.transform.localPosition;
		
		m_WindowDirect.pivot = prev_pivot;
	}
	
	public void SetPivot(Direct _dir)
	{
		SetPivot(ConvertDirectToPivot(_dir));
	}
	
	/// <summary>
	/// When the window points Right and is mirrored, right-side pivots are swapped for their
	/// left-side counterparts. The root is then placed at the chosen pivot point of a box sized
	/// -WindowSize.
	/// </summary>
	public void SetPivot(UIWidget.Pivot _pivot)
	{
		if(ConvertDirectToPivot(m_direct) == UIWidget.Pivot.Right)
		{
			if(_pivot == UIWidget.Pivot.Right)
			{
				_pivot = UIWidget.Pivot.Left;
			}
			if(_pivot == UIWidget.Pivot.TopRight)
			{
				_pivot = UIWidget.Pivot.TopLeft;
			}
			if(_pivot == UIWidget.Pivot.BottomRight)
			{
				_pivot = UIWidget.Pivot.BottomLeft;
			}
		}
		
		m_WindowRoot.transform.localPosition = Common.UI.CalcPivotPos(_pivot, Vector2.zero, -WindowSize);
	}
	
	/// <summary>
	/// Example: TopLeft (2) gives 1 and BottomRight (7) gives 6. Unknown gives -2, which the range
	/// check in SetPosition rejects.
	/// </summary>
	private int GetDirectTransIdx(Direct _dir)
	{
		if(_dir == Direct.Left || _dir == Direct.Right)
		{
			return 0;
		}
		return (int)_dir-1;
	}
	
	/// <summary>
	/// Unknown and any other unmatched value give Center.
	/// </summary>
	public static UIWidget.Pivot ConvertDirectToPivot(Direct _dir)
	{
		UIWidget.Pivot result = UIWidget.Pivot.Center;
		switch(_dir)
		{
		case Direct.TopLeft:
			result = UIWidget.Pivot.TopLeft;
			break;
		case Direct.Top:
			result = UIWidget.Pivot.Top;
			break;
		case Direct.TopRight:
			result = UIWidget.Pivot.TopRight;
			break;
		case Direct.Left:
			result = UIWidget.Pivot.Left;
			break;
		case Direct.Right:
			result = UIWidget.Pivot.Right;
			break;
		case Direct.BottomLeft:
			result = UIWidget.Pivot.BottomLeft;
			break;
		case Direct.Bottom:
			result = UIWidget.Pivot.Bottom;
			break;
		case Direct.BottomRight:
			result = UIWidget.Pivot.BottomRight;
			break;
		default:
			break;
		}
		return result;
	}
	
	/// <summary>
	/// Unknown is returned unchanged.
	/// </summary>
	public static Direct InvertDirect(Direct _dir)
	{
		switch(_dir)
		{
		case Direct.TopLeft:	return Direct.BottomRight;
		case Direct.Top:		return Direct.Bottom;
		case Direct.TopRight:	return Direct.BottomLeft;
		case Direct.Left:		return Direct.Right;
		case Direct.Right:		return Direct.Left;
		case Direct.BottomLeft:	return Direct.TopRight;
		case Direct.Bottom:		return Direct.Top;
		case Direct.BottomRight:return Direct.TopLeft;
		default:
			break;
		}
		return _dir;
	}
	
	/// <summary>
	/// Adds to the arrow position that SetPosition assigned. A later Setup overwrites it, so call
	/// this after Setup.
	/// </summary>
	public void SetDirectOffset(Vector2 _offset)
	{
		m_WindowDirect.transform.localPosition += (Vector3)_offset;
	}
	
	/// <summary>
	/// Each handler replaces its tag with an empty string and applies its effect to the label or
	/// window. &lt;TS01&gt; also sets TextSizeIdx to 1, so GetTextOffset switches to the large
	/// offsets.
	/// </summary>
	public void AddReplaceTag(UILabelReplaceTag _tag)
	{
		if(_tag == null)
		{
			return;
		}
		
		// テキストサイズ変更
		_tag.AddReplace("<TS01>", (x) => 
		{
			x.label.transform.localScale = LergeTextScale01;
			m_Layout.TextSizeIdx = 1;
			return string.Empty;
		});
		_tag.AddReplace("<TS02>", (x) => 
		{
			x.label.transform.localScale = LergeTextScale02;
			return string.Empty;
		});
		
		// テキストエフェクトのON
		_tag.AddReplace("<S01>", (x) => 
		{
			x.label.effectStyle = UILabel.Effect.Shadow;
			x.label.effectColor = Color.black;
			x.label.effectDistance = new Vector2(3f, 3f);
			return string.Empty;
		});

		// Switches typing to the slow speed from the game's outside parameters.
		_tag.AddReplace("<SPD01>", (x) => 
		{
		    m_TextProgress.Speed = GameDataManager.OutSideParam.Param.text_speed_slow;
		    return string.Empty;
		});
		
		_tag.AddReplace("<AW01>", (x) => 
		{
			PlayWindowAnim(WinAnim.Shake);
			return string.Empty;
		});
	}
	
	// 会話ウィンドウ表示
	public void Show(bool _is_speak = false, bool _touch_wait = false, bool _win_anim = true)
	{
		__Show(_is_speak, _touch_wait, _win_anim);
	}

	/// <summary>
	/// The text is hidden while the window animates and revealed in on_end_win_anm. Without speech,
	/// progress is played at rate 1, so the whole text is shown and the state becomes SpeakEnd or
	/// End at once. A deferred start is polled through m_coroutiner, which Update advances.
	/// </summary>
	private void __Show(bool _is_speak, bool _touch_wait, bool _win_anim)
	{
		gameObject.SetActive(true);
		CurState = State.PlayAnim;
		m_WindowRoot.gameObject.SetActive(true);

		System.Action on_end_win_anm = () =>
		{
			m_Text.gameObject.SetActive(true);
			if (_is_speak)
			{
				m_TextProgress.Play(m_text, 0f);
				CurState = State.Speaking;
			}
			else
			{
				m_TextProgress.Play(m_text, 1f);
				m_Text.text = m_TextProgress.CurText;
				CurState = _touch_wait ? State.SpeakEnd : State.End;
			}
		};

		if (_win_anim)
		{
			if (m_cmn_anm.GetComponent<iTween> () != null)
			{
				m_coroutiner.Start (Common.Enumerator.WaitExecute (() => {
					return m_cmn_anm.GetComponent<iTween>() == null;
				}, () => {
					StartShowWindowAnime (on_end_win_anm);
				}));
			}
			else
			{
				StartShowWindowAnime (on_end_win_anm);
			}
    	}
    	else
    	{
    		on_end_win_anm ();
    	}

		// With animation, the callback turns the text on later. Without animation, the callback
		// has already run and this also leaves the text on.
		m_Text.gameObject.SetActive(!_win_anim);
		m_is_touch_wait = _touch_wait;
	}

	private void StartShowWindowAnime(System.Action _on_end)
	{
		// The completion callback is assigned before the open animation, list index 0, is started.
		m_cmn_anm.OnCompeteFunc = _on_end;
		m_cmn_anm.PlayListIndex = 0;
		m_cmn_anm.RefreshTween();
	}

	// 会話ウィンドウ消去
	public void Hide(System.Action _on_end = null)
	{
		m_cmn_anm.PlayListIndex = 1;
		m_cmn_anm.RefreshTween();
		m_cmn_anm.OnCompeteFunc = () =>
		{
			CurState = State.Hide;
			if (_on_end != null) {_on_end ();}
			gameObject.SetActive(false);
		};
	}

	/// <summary>
	/// Returns the window's bottom-right corner relative to its anchor, mirrored horizontally when
	/// the window points Right.
	/// </summary>
	public Vector3 CalcTouchIconPos()
	{
		Vector2 local_pos = -NGUIUtilPos.GetLocalPosOnWidgetFromAnchor(m_Window.gameObject);

		UIAnchor anch = NGUIUtilPos.GetUIAnchor(m_Window.gameObject);
		if(anch != null)
		{
			local_pos -= (Vector2)anch.transform.localPosition;
		}
		
		UIWidget.Pivot pivot = UIWidget.Pivot.BottomRight;
		Vector2 margin = Common.UI.CalcPivotPos(pivot, Vector2.zero, m_Window.transform.localScale);

		if(IsReverseWindow)
		{
			margin.x = -margin.x;
		}
		return local_pos + margin;
	}

	private void Update()
	{
		m_coroutiner.MoveNext();
	}

	private void LateUpdate()
	{
		UpdateText();
	}
	
	/// <summary>
	/// When progress reaches 1, m_on_speak_end runs first (it stops a running shake). With touch
	/// wait, the state becomes SpeakEnd and a next icon is spawned, and End is set when the icon
	/// finishes; if the icon cannot be created, the state goes straight to End. The label is
	/// refreshed on every Speaking frame, including the last one.
	/// </summary>
	private void UpdateText()
	{
		if(CurState == State.Speaking)
		{
			if(m_TextProgress.CurRate >= 1f)
			{
				if(m_on_speak_end != null)
				{
					m_on_speak_end();
				}
				
				if(m_is_touch_wait)
				{
					CurState = State.SpeakEnd;
					
					MenuNextIcon touch_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>(MENU_NAME_NEXT_ICON);
					if(touch_icon == null)
					{
						CurState = State.End;
						return;
					}
					
					touch_icon.PositionWithoutOffset = CalcTouchIconPos();
					touch_icon.PlaySelf(() =>
					{
						CurState = State.End;
					});
				}
				else
				{
					CurState = State.End;
				}
			}
			m_Text.text = m_TextProgress.CurText;
		}
	}

	/// <summary>テキストを強制的に完了させる</summary>
	public void ForceSkipSpeaking()
    {
		m_TextProgress.SkipText();
	}
	#endregion
	
	#region winanim
	
	/// <summary>
	/// Only Shake is handled; other values return without being recorded.
	/// </summary>
	public void PlayWindowAnim(WinAnim _anm)
	{
		switch(_anm)
		{
		case WinAnim.Shake:	AnimShake();	break;
		default:	return;
		}
		
		m_win_anim = _anm;
	}
	
	/// <summary>
	/// Waits until Setup has finished, because a tag can request the shake while SetText is still
	/// running. It saves the root position, restores it when the shake completes, and links
	/// stopping the loop to the end of speaking.
	/// </summary>
	private void AnimShake()
	{
		m_coroutiner.StartImmediate(Common.Enumerator.WaitExecute
		(()=>
		{
			return m_is_setuped;
		},
		()=>{
			Vector3 prev_pos = m_WindowRoot.transform.localPosition;
		    MenuShake shake = GameManager.AddComponentNoDuplication<MenuShake>(m_WindowRoot.gameObject);
			shake.OnComplete = ()=>
			{
				m_WindowRoot.transform.localPosition = prev_pos;
			};
			
		    shake.PlayLoop(prev_pos, false, 3.0f, 0.3f, 25f, true);
		
		    m_on_speak_end = () =>
		    {
		    	// 振動を止める
				shake.StopLoop();
		    };
		}), null);
	}
	#endregion
	
	#region struct
	[System.Serializable]
	public class Layout
	{
		public int TextSizeIdx
		{
			get; set;
		}

		public Vector2 WindowOffsetShout = new Vector2(-14f, 15f);
		public Vector2 TextOffsetNormal = new Vector2(20f, -20f);
		public Vector2 TextOffsetShout = new Vector2(30f, -30f);
		public Vector2 TextOffsetStageDirections = new Vector2(20f, -20f);
		public Vector2 TextOffsetNothing = new Vector2(10f, -10f);
		
		public Vector2 [] LergeTextOffsets = new Vector2[]
		{
			new Vector2(33f, -60f),
			new Vector2(33f, -60f),
		};
		
		/// <summary>
		/// Large offsets take priority when TextSizeIdx is from 1 to Length-1; with two entries
		/// only index 1 qualifies. WindowType.None and other unmatched types give zero.
		/// </summary>
		public Vector2 GetTextOffset(WindowType _win_type)
		{
			Vector2 result = Vector2.zero;
			
			if(TextSizeIdx > 0 && TextSizeIdx < LergeTextOffsets.Length)
			{
				result = LergeTextOffsets[TextSizeIdx];
			}
			else if(_win_type == WindowType.Normal || _win_type == WindowType.Player)
			{
				result = TextOffsetNormal;
			}
			else if(_win_type == WindowType.Shout)
			{
				result = TextOffsetShout;
			}
			else if(_win_type == WindowType.StageDirections)
			{
				result = TextOffsetStageDirections;
			}
			else if(_win_type == WindowType.Nothing)
			{
				result = TextOffsetNothing;
			}
			return result;
		}
	}
	
	[System.Serializable]
	public class DirectTransInfo
	{
		Vector3 position = Vector3.zero;
		Vector3 rotation = Vector3.zero;
		Vector3 scale = Vector3.one;
		
		Quaternion quat_rotate = Quaternion.identity;
		
		public DirectTransInfo(Vector3 _pos, Vector3 _rot, Vector3 _scl)
		{
			position = _pos;
			rotation = _rot;
			quat_rotate = Quaternion.Euler(_rot);
			scale = _scl;
		}
		
		/// <summary>
		/// Takes the absolute value of the current scale and then multiplies by the stored signs,
		/// so repeated calls never stack flips. Example: x = -27 with entry -1 becomes 27, then
		/// -27.
		/// </summary>
		public void SetTransDirect(Transform _direct_trans)
		{
			_direct_trans.localPosition = position;
			_direct_trans.localRotation = quat_rotate;
			_direct_trans.localScale = new Vector3
			(
				Mathf.Abs(_direct_trans.localScale.x),
				Mathf.Abs(_direct_trans.localScale.y),
				Mathf.Abs(_direct_trans.localScale.z)
			);
			_direct_trans.localScale = Vector3.Scale(_direct_trans.localScale, scale);
		}
	}
	#endregion
}
