// Stand-in for the NGUI library: UIPanel (collects its widgets' geometry, clips and fades them), UIDrawCall, UIRoot, UIAnchor and UICamera (no input on this machine).
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	public delegate void OnChangeDelegate ();

	/// <summary> Called after a frame in which the panel's widgets or clipping changed. </summary>
	public OnChangeDelegate onChange;

	public bool widgetsAreStatic = false;
	/// <summary> An atlas and a font kept with the panel for the widgets that take theirs from it. </summary>
	public UIAtlas ExtraAtlas;
	public UIFont ExtraFont;

	[HideInInspector][SerializeField] float mAlpha = 1f;
	[HideInInspector][SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[HideInInspector][SerializeField] Vector4 mClipRange = Vector4.zero;
	[HideInInspector][SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

	List<UIWidget> mWidgets = new List<UIWidget>();
	bool mChanged = false;

	// The panel's geometry, rebuilt when a widget changes; nothing draws it.
	BetterList<Vector3> mVerts = new BetterList<Vector3>();
	BetterList<Vector2> mUvs = new BetterList<Vector2>();
	BetterList<Vector2> mUv2 = new BetterList<Vector2>();
	BetterList<Color> mCols = new BetterList<Color>();
	BetterList<Vector3> mNorms = new BetterList<Vector3>();
	BetterList<Vector4> mTans = new BetterList<Vector4>();

	/// <summary> Multiplies the alpha of every widget of the panel. </summary>
	public float alpha
	{
		get { return mAlpha; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mAlpha != val) { mAlpha = val; foreach (UIWidget w in mWidgets) w.MarkAsChangedLite(); mChanged = true; }
		}
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { if (mClipping != value) { mClipping = value; mChanged = true; } }
	}

	/// <summary> The clipped area: centre x, y and size z, w, in the panel's local space. </summary>
	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { if (mClipRange != value) { mClipRange = value; mChanged = true; } }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { if (mClipSoftness != value) { mClipSoftness = value; mChanged = true; } }
	}

	/// <summary> The nearest panel above the transform, made on the top object when there is none. </summary>
	public static UIPanel Find (Transform trans)
	{
		Transform top = trans;
		for (Transform t = trans; t != null; t = t.parent)
		{
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null) return p;
			top = t;
		}
		return top.gameObject.AddComponent<UIPanel>();
	}

	internal void AddWidget (UIWidget w)
	{
		if (!mWidgets.Contains(w)) { mWidgets.Add(w); mChanged = true; }
	}

	internal void RemoveWidget (UIWidget w)
	{
		if (mWidgets.Remove(w)) mChanged = true;
	}

	internal void MarkAsChanged () { mChanged = true; }

	/// <summary> Whether the world position lies inside the clipped area (always, without clipping). </summary>
	public bool IsVisible (Vector3 worldPos)
	{
		if (mClipping == UIDrawCall.Clipping.None) return true;
		Vector3 p = transform.InverseTransformPoint(worldPos);
		return Mathf.Abs(p.x - mClipRange.x) <= mClipRange.z * 0.5f && Mathf.Abs(p.y - mClipRange.y) <= mClipRange.w * 0.5f;
	}

	/// <summary> Marks the widgets that use the material for a new fill. </summary>
	public void MarkMaterialAsChanged (Material mat, bool sort)
	{
		foreach (UIWidget w in mWidgets)
			if (w.material == mat) w.MarkAsChangedLite();
	}

	/// <summary> Fills every widget anew now. </summary>
	public void Refresh ()
	{
		foreach (UIWidget w in mWidgets) w.MarkAsChangedLite();
		LateUpdate();
	}

	void LateUpdate ()
	{
		bool rebuilt = false;
		foreach (UIWidget w in mWidgets.ToArray())
			if (w != null && w.UpdateGeometry()) rebuilt = true;
		if (!rebuilt && !mChanged) return;
		mChanged = false;
		mVerts.Clear(); mUvs.Clear(); mUv2.Clear(); mCols.Clear(); mNorms.Clear(); mTans.Clear();
		List<UIWidget> sorted = new List<UIWidget>(mWidgets);
		sorted.Sort((a, b) => a.depth.CompareTo(b.depth));
		foreach (UIWidget w in sorted)
			if (w != null) w.WriteToBuffers(mVerts, mUvs, mUv2, mCols, mNorms, mTans);
		if (onChange != null) onChange();
	}

	void OnDisable ()
	{
		mChanged = true;
	}
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

	public Scaling scalingStyle = Scaling.FixedSize;
	/// <summary> Set: pixel-perfect scaling within minimumHeight and maximumHeight; clear: manualHeight. </summary>
	public bool automatic = false;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	bool PixelPerfect { get { return automatic || scalingStyle == Scaling.PixelPerfect; } }

	/// <summary> The screen height that the UI is laid out for. </summary>
	int activeHeight
	{
		get
		{
			if (!PixelPerfect) return Mathf.Max(2, manualHeight);
			return Mathf.Clamp(Screen.height, Mathf.Max(2, minimumHeight), Mathf.Max(minimumHeight, maximumHeight));
		}
	}

	/// <summary> UI pixels per screen pixel at that screen height. </summary>
	public float GetPixelSizeAdjustment (int height)
	{
		height = Mathf.Max(2, height);
		if (!PixelPerfect) return (float)manualHeight / height;
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	void Update ()
	{
		float size = 2f / activeHeight;
		Vector3 ls = transform.localScale;
		if (ls.x != size || ls.y != size || ls.z != size) transform.localScale = new Vector3(size, size, size);
	}
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera = null;
	public Side side = Side.Center;
	/// <summary> Offset from the side, as a part of the screen size. </summary>
	public Vector2 relativeOffset = Vector2.zero;

	/// <summary> Moves the object to its side of the camera's view. </summary>
	void Update ()
	{
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (uiCamera == null) return;
		Vector3 v = new Vector3(0.5f, 0.5f, 0f);
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) v.x = 0f;
		else if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) v.x = 1f;
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) v.y = 0f;
		else if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) v.y = 1f;
		v.x += relativeOffset.x;
		v.y += relativeOffset.y;
		v.z = uiCamera.WorldToViewportPoint(transform.position).z;
		Vector3 pos = uiCamera.ViewportToWorldPoint(v);
		if (transform.position != pos) transform.position = pos;
	}
}

public class UICamera : MonoBehaviour
{
	/// <summary> A pointer: the mouse or one touch. </summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public GameObject pressed;
	}

	/// <summary> The pointer of the event being handled, or of the last frame. </summary>
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static Vector2 lastTouchPosition = Vector2.zero;
	/// <summary> The object under the pointer; nothing can be hit without input. </summary>
	public static GameObject hoveredObject;
	/// <summary> Whether a text input has the keyboard. </summary>
	public static bool inputHasFocus = false;

	static List<UICamera> mList = new List<UICamera>();

	public LayerMask eventReceiverMask = -1;

	/// <summary> Orders the UI cameras, the one that draws last first. </summary>
	public static void SortUICameras ()
	{
		mList.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
	}

	Camera cachedCamera { get { return GetComponent<Camera>(); } }

	void Awake () { mList.Add(this); SortUICameras(); }

	void OnDestroy () { mList.Remove(this); }

	/// <summary> Follows the mouse; with no input on this machine nothing is ever hovered or pressed. </summary>
	void Update ()
	{
		if (mList.Count == 0 || mList[0] != this) return;
		Vector2 pos = Input.mousePosition;
		currentTouch.delta = pos - currentTouch.pos;
		currentTouch.pos = pos;
		lastTouchPosition = pos;
		if (Input.touchCount == 0 && !Input.GetMouseButton(0)) currentTouch.pressed = null;
	}
}
