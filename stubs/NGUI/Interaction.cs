// Stand-in for the NGUI library: the buttons (UIButtonColor, UIImageButton, UIButtonSound, UIButtonMessage), UIDraggablePanel, UIDragPanelContents, UIScrollBar, UISlider and UIPopupList; they answer the NGUI events sent to them.
using System.Collections.Generic;
using UnityEngine;

/// <summary> Tints the target widget on hover and press. </summary>
public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	public Color pressed = Color.grey;
	public float duration = 0.2f;

	protected Color mColor;
	protected bool mStarted = false;
	protected bool mHighlighted = false;

	/// <summary> The colour the target has when neither hovered nor pressed. </summary>
	public Color defaultColor
	{
		get { if (!mStarted) { mStarted = true; Init(); } return mColor; }
		set { mColor = value; }
	}

	void Start ()
	{
		if (!mStarted) { mStarted = true; Init(); }
	}

	protected virtual void OnEnable ()
	{
		if (mStarted && mHighlighted) OnHover(UICamera.hoveredObject == gameObject);
	}

	void OnDisable ()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null) { tc.color = mColor; tc.enabled = false; }
		}
	}

	protected void Init ()
	{
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		mColor = widget != null ? widget.color : Color.white;
	}

	public virtual void OnPress (bool isPressed)
	{
		if (!enabled) return;
		if (!mStarted) { mStarted = true; Init(); }
		TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : (UICamera.hoveredObject == gameObject ? hover : mColor));
	}

	public virtual void OnHover (bool isOver)
	{
		if (!enabled) return;
		if (!mStarted) { mStarted = true; Init(); }
		TweenColor.Begin(tweenTarget, duration, isOver ? hover : mColor);
		mHighlighted = isOver;
	}
}

/// <summary> Swaps the target sprite for the normal, hover, pressed and disabled states. </summary>
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	/// <summary> Enabled while the collider is; a button without a collider reads as disabled. </summary>
	public bool isEnabled
	{
		get { Collider col = GetComponent<Collider>(); return col != null && col.enabled; }
		set
		{
			Collider col = GetComponent<Collider>();
			if (col == null) return;
			if (col.enabled != value) { col.enabled = value; UpdateImage(); }
		}
	}

	void Awake () { if (target == null) target = GetComponentInChildren<UISprite>(); }

	void OnEnable () { UpdateImage(); }

	void UpdateImage ()
	{
		if (target == null) return;
		if (isEnabled) SetSprite(UICamera.hoveredObject == gameObject ? hoverSprite : normalSprite);
		else SetSprite(disabledSprite);
	}

	void SetSprite (string sprite)
	{
		target.spriteName = sprite;
		target.MakePixelPerfect();
	}

	void OnHover (bool isOver)
	{
		if (isEnabled && target != null) SetSprite(isOver ? hoverSprite : normalSprite);
	}

	void OnPress (bool isPressed)
	{
		if (isEnabled && target != null)
		{
			if (isPressed) SetSprite(pressedSprite);
			else UpdateImage();
		}
	}
}

/// <summary> Plays its clip on the chosen event; with no audio device, that plays nothing. </summary>
public class UIButtonSound : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease }

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	void OnHover (bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)))
			NGUITools.PlaySound(audioClip, volume, pitch);
	}

	void OnPress (bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)))
			NGUITools.PlaySound(audioClip, volume, pitch);
	}

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick) NGUITools.PlaySound(audioClip, volume, pitch);
	}
}

/// <summary> Sends functionName (with this object) to the target, or to itself, on the chosen event. </summary>
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnHover (bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
	}

	void OnPress (bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject receiver = target != null ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary> A clipped panel whose contents are dragged; keeps its scroll bars in step with the contents' bounds. </summary>
public class UIDraggablePanel : MonoBehaviour
{
	public enum DragEffect { None, Momentum, MomentumAndSpring }

	public delegate void OnSpringFinished ();

	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	/// <summary> The axes that dragging moves (1) or not (0). </summary>
	public Vector3 scale = Vector3.one;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;
	/// <summary> Called when the spring that brings the panel back to its contents ends. </summary>
	public OnSpringFinished onSpringFinished;

	Bounds mBounds;
	bool mCalculatedBounds = false;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	/// <summary> The bounds of the panel's widgets, in the panel's space. </summary>
	public Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
			}
			return mBounds;
		}
	}

	/// <summary> Sets the scroll bars' sizes and values from the part of the contents that the clip shows. </summary>
	public void UpdateScrollbars (bool recalculateBounds)
	{
		UIPanel p = panel;
		if (p == null) return;
		if (recalculateBounds) mCalculatedBounds = false;
		Bounds b = bounds;
		Vector4 clip = p.clipRange;
		Vector2 soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
		if (horizontalScrollBar != null)
			Set(horizontalScrollBar, b.min.x, b.max.x, clip.x - clip.z * 0.5f + soft.x, clip.x + clip.z * 0.5f - soft.x, false);
		if (verticalScrollBar != null)
			Set(verticalScrollBar, b.min.y, b.max.y, clip.y - clip.w * 0.5f + soft.y, clip.y + clip.w * 0.5f - soft.y, true);
	}

	// Vertical bars count from the top of the contents.
	static void Set (UIScrollBar sb, float contentMin, float contentMax, float viewMin, float viewMax, bool fromTop)
	{
		float content = contentMax - contentMin;
		float view = viewMax - viewMin;
		if (content <= view || content <= 0f)
		{
			sb.barSize = 1f;
			sb.scrollValue = 0f;
			return;
		}
		sb.barSize = Mathf.Clamp01(view / content);
		float passed = fromTop ? contentMax - viewMax : viewMin - contentMin;
		sb.scrollValue = Mathf.Clamp01(passed / (content - view));
	}
}

/// <summary> Passes drags on its object to the draggable panel. </summary>
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start ()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}
}

public class UIScrollBar : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }

	public delegate void OnScrollBarChange (UIScrollBar sb);

	[HideInInspector][SerializeField] UISprite mBG;
	[HideInInspector][SerializeField] UISprite mFG;
	[HideInInspector][SerializeField] Direction mDir = Direction.Horizontal;
	[HideInInspector][SerializeField] float mScroll = 0f;
	[HideInInspector][SerializeField] float mSize = 1f;

	public OnScrollBarChange onChange;

	public UISprite background { get { return mBG; } set { mBG = value; ForceUpdate(); } }
	public UISprite foreground { get { return mFG; } set { mFG = value; ForceUpdate(); } }

	/// <summary> Where the bar is, 0 (start) to 1 (end). </summary>
	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mScroll != val)
			{
				mScroll = val;
				ForceUpdate();
				if (onChange != null) onChange(this);
			}
		}
	}

	/// <summary> The part of the background the bar covers, 0 to 1. </summary>
	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize != val) { mSize = val; ForceUpdate(); if (onChange != null) onChange(this); }
		}
	}

	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			return mBG != null ? mBG.alpha : 0f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
		}
	}

	/// <summary> Sizes the bar to barSize of the background and moves it along by scrollValue. </summary>
	public void ForceUpdate ()
	{
		if (mBG == null || mFG == null) return;
		Transform bg = mBG.cachedTransform, fg = mFG.cachedTransform;
		Vector3 bgScale = bg.localScale, fgScale = fg.localScale, pos = bg.localPosition;
		pos.z = fg.localPosition.z;
		if (mDir == Direction.Horizontal)
		{
			fgScale.x = bgScale.x * mSize;
			pos.x += (bgScale.x - fgScale.x) * mScroll;
		}
		else
		{
			fgScale.y = bgScale.y * mSize;
			pos.y -= (bgScale.y - fgScale.y) * mScroll;
		}
		fg.localScale = fgScale;
		fg.localPosition = pos;
	}
}

public class UISlider : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }

	public delegate void OnValueChange (float val);

	/// <summary> The object scaled to show the value. </summary>
	public Transform foreground;
	public Direction direction = Direction.Horizontal;
	/// <summary> 0 for a smooth slider, else the count of values it snaps to. </summary>
	public int numberOfSteps = 0;
	public OnValueChange onValueChange;

	[HideInInspector][SerializeField] float rawValue = 1f;
	Vector3 mFullScale = Vector3.zero;

	/// <summary> The value, 0 to 1, snapped to the steps. </summary>
	public float sliderValue
	{
		get
		{
			float val = rawValue;
			if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return val;
		}
		set
		{
			float before = sliderValue;
			rawValue = Mathf.Clamp01(value);
			float after = sliderValue;
			if (before != after)
			{
				UpdateForeground(after);
				if (onValueChange != null) onValueChange(after);
			}
		}
	}

	void Awake ()
	{
		if (foreground != null) mFullScale = foreground.localScale;
	}

	void UpdateForeground (float val)
	{
		if (foreground == null) return;
		if (mFullScale == Vector3.zero) mFullScale = foreground.localScale;
		Vector3 s = mFullScale;
		if (direction == Direction.Horizontal) s.x *= val;
		else s.y *= val;
		foreground.localScale = s;
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	/// <summary> Sent functionName (with the new selection) when the selection changes. </summary>
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	[HideInInspector][SerializeField] string mSelectedItem;

	public string selection
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem != value)
			{
				mSelectedItem = value;
				if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
					eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
