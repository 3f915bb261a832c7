// Stand-in for the NGUI library: the widgets (UIWidget, UISprite, UIFilledSprite, UILabel, UITexture, UILines), which keep their state and fill geometry that nothing draws.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	/// <summary> Writes the widget's extra vertex channels (second UVs, normals, tangents) into the draw buffers. </summary>
	public delegate void WriteToBuffersDelegate (BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1,
		BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t);

	[HideInInspector][SerializeField] protected Material mMat;
	[HideInInspector][SerializeField] protected Texture mTex;
	[HideInInspector][SerializeField] Color mColor = Color.white;
	[HideInInspector][SerializeField] Pivot mPivot = Pivot.Center;
	[HideInInspector][SerializeField] int mDepth = 0;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected bool mChanged = true;

	public WriteToBuffersDelegate WriteToBuffersDelg;

	// The geometry made by the last OnFill, in the widget's own space.
	internal BetterList<Vector3> mVerts = new BetterList<Vector3>();
	internal BetterList<Vector2> mUvs = new BetterList<Vector2>();
	internal BetterList<Color> mCols = new BetterList<Color>();

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; mChanged = true; } }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; mChanged = true; } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; mChanged = true; } }
	}

	/// <summary> Where the pivot moves the widget's (0,0)-(1,-1) rectangle, in widget units. </summary>
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public virtual Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; mChanged = true; } }
	}

	public virtual Texture mainTexture
	{
		get { Material mat = material; return mat != null ? mat.mainTexture : mTex; }
		set { mTex = value; mChanged = true; }
	}

	/// <summary> The panel that draws this widget: the nearest one above it, made on the top object when there is none. </summary>
	public UIPanel panel
	{
		get { if (mPanel == null) CreatePanel(); return mPanel; }
		set { mPanel = value; }
	}

	/// <summary> The widget's size in its own units; the transform's scale turns it into pixels. </summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	public void CreatePanel ()
	{
		if (mPanel == null && enabled && gameObject.activeInHierarchy)
		{
			mPanel = UIPanel.Find(cachedTransform);
			if (mPanel != null) mPanel.AddWidget(this);
		}
	}

	/// <summary> The object was moved under another parent: find the panel again. </summary>
	public void ParentHasChanged ()
	{
		if (mPanel != null)
		{
			UIPanel p = UIPanel.Find(cachedTransform);
			if (p != mPanel)
			{
				mPanel.RemoveWidget(this);
				mPanel = null;
				CreatePanel();
			}
		}
	}

	/// <summary> Marks the widget for a new fill and tells its panel. </summary>
	public virtual void MarkAsChanged ()
	{
		mChanged = true;
		if (mPanel != null) mPanel.MarkAsChanged();
		else CreatePanel();
	}

	/// <summary> Marks the geometry for a new fill, without looking for a panel. </summary>
	public void MarkAsChangedLite ()
	{
		mChanged = true;
		if (mPanel != null) mPanel.MarkAsChanged();
	}

	/// <summary> Rounds the position and scale to whole pixels. </summary>
	public virtual void MakePixelPerfect ()
	{
		Vector3 scale = cachedTransform.localScale;
		scale.x = Mathf.RoundToInt(scale.x);
		scale.y = Mathf.RoundToInt(scale.y);
		scale.z = 1f;
		cachedTransform.localScale = scale;
		MakePositionPerfect();
	}

	public void MakePositionPerfect ()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		cachedTransform.localPosition = pos;
	}

	protected virtual void OnEnable ()
	{
		mChanged = true;
		if (mPanel != null) mPanel.AddWidget(this);
	}

	protected virtual void OnDisable ()
	{
		if (mPanel != null) { mPanel.RemoveWidget(this); mPanel = null; }
	}

	void Start ()
	{
		OnStart();
		CreatePanel();
	}

	protected virtual void OnStart () { }

	protected virtual void OnDestroy ()
	{
		if (mPanel != null) { mPanel.RemoveWidget(this); mPanel = null; }
	}

	/// <summary> Fills the geometry anew when the widget changed; true when it did. </summary>
	internal bool UpdateGeometry ()
	{
		if (!mChanged) return false;
		mChanged = false;
		mVerts.Clear();
		mUvs.Clear();
		mCols.Clear();
		OnFill(mVerts, mUvs, mCols);
		return true;
	}

	/// <summary> Appends the widget's geometry to the panel's buffers, then its extra channels. </summary>
	internal void WriteToBuffers (BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1,
		BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t)
	{
		Vector2 offset = pivotOffset;
		Vector2 size = relativeSize;
		for (int i = 0; i < mVerts.size; ++i)
		{
			Vector3 p = mVerts.buffer[i];
			p.x = (p.x + offset.x * size.x);
			p.y = (p.y + offset.y * size.y);
			v.Add(cachedTransform.TransformPoint(p));
			u.Add(i < mUvs.size ? mUvs.buffer[i] : Vector2.zero);
			c.Add(i < mCols.size ? mCols.buffer[i] : mColor);
		}
		(WriteToBuffersDelg ?? WriteToBuffers_TextureColorAlphaForNGUI)(v, u, u1, c, n, t);
	}

	/// <summary> The writer for the plain texture-colour-alpha shader, which takes no extra channel. </summary>
	protected void WriteToBuffers_TextureColorAlphaForNGUI (BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1,
		BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t)
	{
	}

	/// <summary> Fills the widget's quads; four vertices each, in (0,0)-(1,-1). </summary>
	public virtual void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) { }

	/// <summary> One quad over the whole widget with the given texture rectangle. </summary>
	protected void FillQuad (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols, Rect uv, float width, float height)
	{
		verts.Add(new Vector3(width, 0f));
		verts.Add(new Vector3(width, -height));
		verts.Add(new Vector3(0f, -height));
		verts.Add(new Vector3(0f, 0f));
		uvs.Add(new Vector2(uv.xMax, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMax));
		Color col = mColor;
		if (mPanel != null) col.a *= mPanel.alpha;
		for (int i = 0; i < 4; ++i) cols.Add(col);
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }
}

public class UISprite : UIBasicSprite
{
	[HideInInspector][SerializeField] UIAtlas mAtlas;
	[HideInInspector][SerializeField] string mSpriteName;
	[HideInInspector][SerializeField] protected Type mType = Type.Simple;
	[HideInInspector][SerializeField] bool mFillCenter = true;
	[HideInInspector][SerializeField] float mFillAmount = 1f;
	[HideInInspector][SerializeField] bool mInvert = false;

	protected UIAtlas.Sprite mSprite;
	// The sprite's rectangles in pixels (or as the atlas gives them), and the same in texture coordinates.
	protected Rect mInner, mOuter, mInnerUV, mOuterUV;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas != value)
			{
				mAtlas = value;
				mSprite = null;
				if (string.IsNullOrEmpty(mSpriteName) && mAtlas != null && mAtlas.spriteList.Count > 0)
					mSpriteName = mAtlas.spriteList[0].name;
				UpdateUVs();
				MarkAsChanged();
			}
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName != value)
			{
				mSpriteName = value;
				mSprite = null;
				UpdateUVs();
				MarkAsChanged();
			}
		}
	}

	public virtual Type type
	{
		get { return mType; }
		set { if (mType != value) { mType = value; MarkAsChanged(); } }
	}

	public bool fillCenter
	{
		get { return mFillCenter; }
		set { if (mFillCenter != value) { mFillCenter = value; MarkAsChanged(); } }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } }
	}

	public bool invert
	{
		get { return mInvert; }
		set { if (mInvert != value) { mInvert = value; MarkAsChanged(); } }
	}

	public override Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : mMat; }
		set { base.material = value; }
	}

	/// <summary> The sprite's border (left, bottom, right, top) in pixels. </summary>
	public Vector4 border
	{
		get
		{
			UIAtlas.Sprite sp = GetAtlasSprite();
			if (sp == null) return Vector4.zero;
			Rect outer = sp.outer, inner = sp.inner;
			Texture tex = mainTexture;
			if (mAtlas.coordinates == UIAtlas.Coordinates.TexCoords && tex != null)
			{
				outer = NGUIMath.ConvertToPixels(outer, tex.width, tex.height, true);
				inner = NGUIMath.ConvertToPixels(inner, tex.width, tex.height, true);
			}
			return new Vector4(inner.xMin - outer.xMin, inner.yMin - outer.yMin, outer.xMax - inner.xMax, outer.yMax - inner.yMax) * mAtlas.pixelSize;
		}
	}

	/// <summary> The atlas entry of the sprite name, or null when the atlas has none of that name. </summary>
	public UIAtlas.Sprite GetAtlasSprite ()
	{
		if (mSprite == null && mAtlas != null && !string.IsNullOrEmpty(mSpriteName))
			mSprite = mAtlas.GetSprite(mSpriteName);
		return mSprite;
	}

	/// <summary> Reads the sprite's rectangles and turns them into texture coordinates. </summary>
	public void UpdateUVs ()
	{
		UIAtlas.Sprite sp = GetAtlasSprite();
		if (sp == null) return;
		mOuter = sp.outer;
		mInner = sp.inner;
		Texture tex = mainTexture;
		if (mAtlas.coordinates == UIAtlas.Coordinates.Pixels && tex != null)
		{
			mOuterUV = NGUIMath.ConvertToTexCoords(mOuter, tex.width, tex.height);
			mInnerUV = NGUIMath.ConvertToTexCoords(mInner, tex.width, tex.height);
		}
		else
		{
			mOuterUV = mOuter;
			mInnerUV = mInner;
		}
	}

	/// <summary> Scales Simple and Filled sprites to the sprite's size in pixels; the other types are only rounded. </summary>
	public override void MakePixelPerfect ()
	{
		UIAtlas.Sprite sp = GetAtlasSprite();
		if (sp != null && (mType == Type.Simple || mType == Type.Filled))
		{
			Rect outer = sp.outer;
			Texture tex = mainTexture;
			if (mAtlas.coordinates == UIAtlas.Coordinates.TexCoords && tex != null)
				outer = NGUIMath.ConvertToPixels(outer, tex.width, tex.height, true);
			Vector3 scale = cachedTransform.localScale;
			scale.x = Mathf.RoundToInt(outer.width * mAtlas.pixelSize);
			scale.y = Mathf.RoundToInt(outer.height * mAtlas.pixelSize);
			scale.z = 1f;
			cachedTransform.localScale = scale;
			MakePositionPerfect();
		}
		else base.MakePixelPerfect();
	}

	protected override void OnStart ()
	{
		UpdateUVs();
	}

	/// <summary> One quad with the sprite's outer rectangle; Filled sprites cut it to the fill amount, left to right. </summary>
	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		Rect uv = mOuterUV;
		float width = 1f;
		if (mType == Type.Filled)
		{
			width = mFillAmount;
			if (mInvert) uv.xMin = uv.xMax - uv.width * mFillAmount;
			else uv.xMax = uv.xMin + uv.width * mFillAmount;
		}
		FillQuad(verts, uvs, cols, uv, width, 1f);
	}
}

public class UIFilledSprite : UISprite
{
	public override Type type { get { return Type.Filled; } set { } }
}

public class UILines : UIWidget
{
}

public class UITexture : UIWidget
{
	[HideInInspector][SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[HideInInspector][SerializeField] Shader mShader;

	/// <summary> The texture rectangle to draw, in texture coordinates. </summary>
	public Rect uvRect
	{
		get { return mRect; }
		set { if (mRect != value) { mRect = value; MarkAsChanged(); } }
	}

	public override Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; if (mMat != null && mTex != null) mMat.mainTexture = mTex; MarkAsChanged(); } }
	}

	/// <summary> Setting a shader gives the texture its own material with that shader. </summary>
	public Shader shader
	{
		get { return mMat != null ? mMat.shader : mShader; }
		set
		{
			mShader = value;
			if (value == null) return;
			if (mMat == null) { mMat = new Material(value); if (mTex != null) mMat.mainTexture = mTex; }
			else mMat.shader = value;
			MarkAsChanged();
		}
	}

	public override Texture mainTexture
	{
		get { return mTex != null ? mTex : (mMat != null ? mMat.mainTexture : null); }
		set
		{
			mTex = value;
			if (mMat != null) mMat.mainTexture = value;
			MarkAsChanged();
		}
	}

	/// <summary> Scales the widget to the texture's size in pixels. </summary>
	public override void MakePixelPerfect ()
	{
		Texture tex = mainTexture;
		if (tex != null)
		{
			Vector3 scale = cachedTransform.localScale;
			scale.x = Mathf.RoundToInt(tex.width * mRect.width);
			scale.y = Mathf.RoundToInt(tex.height * mRect.height);
			scale.z = 1f;
			cachedTransform.localScale = scale;
		}
		base.MakePixelPerfect();
	}

	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		FillQuad(verts, uvs, cols, mRect, 1f, 1f);
	}
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline }

	/// <summary>
	/// A tag found in the text, for the replace callbacks: the text being replaced, where the tag
	/// starts in it, and the label with its line width. A callback may lengthen tag to replace more
	/// of the text from offset on.
	/// </summary>
	public class ReplaceTagData
	{
		public string tag;
		public string text;
		public int offset;
		public UILabel label;
		public int width;
	}

	[HideInInspector][SerializeField] UIFont mFont;
	[HideInInspector][SerializeField] string mText = "";
	[HideInInspector][SerializeField] int mMaxLineWidth = 0;
	[HideInInspector][SerializeField] int mMaxLineCount = 0;
	[HideInInspector][SerializeField] bool mEncoding = true;
	[HideInInspector][SerializeField] bool mPassword = false;
	[HideInInspector][SerializeField] bool mShrinkToFit = false;
	[HideInInspector][SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;
	[HideInInspector][SerializeField] Effect mEffectStyle = Effect.None;
	[HideInInspector][SerializeField] Color mEffectColor = Color.black;
	[HideInInspector][SerializeField] Vector2 mEffectDistance = Vector2.one;

	static Func<ReplaceTagData, string> sCommonReplaceTag;
	Func<ReplaceTagData, string> mReplaceTag;
	string mProcessedText;
	Vector2 mSize = Vector2.zero;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText != value) { mText = value; mProcessedText = null; MarkAsChanged(); }
		}
	}

	public UIFont font
	{
		get { return mFont; }
		set { if (mFont != value) { mFont = value; mProcessedText = null; MarkAsChanged(); } }
	}

	public override Material material
	{
		get { return mFont != null ? mFont.material : mMat; }
		set { base.material = value; }
	}

	/// <summary> Width in pixels at which the text wraps; 0 for no wrapping. </summary>
	public int lineWidth
	{
		get { return mMaxLineWidth; }
		set { if (mMaxLineWidth != value) { mMaxLineWidth = value; mProcessedText = null; MarkAsChanged(); } }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { if (mMaxLineCount != value) { mMaxLineCount = value; mProcessedText = null; MarkAsChanged(); } }
	}

	public bool supportEncoding
	{
		get { return mEncoding; }
		set { if (mEncoding != value) { mEncoding = value; mProcessedText = null; MarkAsChanged(); } }
	}

	public bool password
	{
		get { return mPassword; }
		set { if (mPassword != value) { mPassword = value; mProcessedText = null; MarkAsChanged(); } }
	}

	public bool shrinkToFit
	{
		get { return mShrinkToFit; }
		set { if (mShrinkToFit != value) { mShrinkToFit = value; mProcessedText = null; MarkAsChanged(); } }
	}

	public UIFont.SymbolStyle symbolStyle
	{
		get { return mSymbols; }
		set { if (mSymbols != value) { mSymbols = value; MarkAsChanged(); } }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; MarkAsChanged(); } }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { if (mEffectColor != value) { mEffectColor = value; if (mEffectStyle != Effect.None) MarkAsChanged(); } }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { if (mEffectDistance != value) { mEffectDistance = value; MarkAsChanged(); } }
	}

	/// <summary> The text as printed: tags replaced, hidden when a password, wrapped to the line width. </summary>
	public string processedText
	{
		get { if (mProcessedText == null) ProcessText(); return mProcessedText; }
	}

	/// <summary> The printed size in units of the font size (the transform's scale is the font size). </summary>
	public override Vector2 relativeSize
	{
		get
		{
			if (mFont == null) return Vector2.one;
			if (mProcessedText == null) ProcessText();
			return mSize;
		}
	}

	public override void MarkAsChanged ()
	{
		mProcessedText = null;
		base.MarkAsChanged();
	}

	void ProcessText ()
	{
		string s = ReplaceTag(mText);
		if (mPassword) s = new string('*', s.Length);
		if (mFont != null)
		{
			float scale = cachedTransform.localScale.x;
			if (mMaxLineWidth > 0 && scale > 0f)
				s = mFont.WrapText(s, mMaxLineWidth / scale * mFont.size, mMaxLineCount, mEncoding, mSymbols);
			else if (mMaxLineCount > 0)
				s = string.Join("\n", s.Split('\n'), 0, Mathf.Min(mMaxLineCount, s.Split('\n').Length));
			mSize = mFont.CalculatePrintedSize(s, mEncoding, mSymbols);
			if (mFont.size > 0) mSize /= mFont.size;
		}
		mProcessedText = s;
	}

	/// <summary> Sets the callback that gives this label's replacement for a tag (null to keep the tag). </summary>
	public void SetCallbackReplaceTag (Func<ReplaceTagData, string> callback)
	{
		mReplaceTag = callback;
		MarkAsChanged();
	}

	/// <summary> Sets the callback asked for tags that the label's own callback leaves. </summary>
	public static void SetCallbackReplaceCommonTag (Func<ReplaceTagData, string> callback)
	{
		sCommonReplaceTag = callback;
	}

	/// <summary> Replaces each &lt;TAG&gt; in the text by what the label's callback, then the common one, gives for it. </summary>
	public string ReplaceTag (string text)
	{
		if (string.IsNullOrEmpty(text) || (mReplaceTag == null && sCommonReplaceTag == null)) return text;
		int i = 0;
		while (i < text.Length)
		{
			int open = text.IndexOf('<', i);
			int close = open < 0 ? -1 : text.IndexOf('>', open + 1);
			if (open < 0 || close < 0) break;
			ReplaceTagData data = new ReplaceTagData { tag = text.Substring(open, close - open + 1), text = text, offset = open, label = this, width = mMaxLineWidth };
			string rep = mReplaceTag != null ? mReplaceTag(data) : null;
			if (rep == null && sCommonReplaceTag != null) rep = sCommonReplaceTag(data);
			if (rep == null || data.tag == null || open + data.tag.Length > text.Length) { i = close + 1; continue; }
			text = text.Substring(0, open) + rep + text.Substring(open + data.tag.Length);
			i = open + rep.Length;
		}
		return text;
	}

	/// <summary> Hides the label until its geometry is filled again with the rebuilt font texture. </summary>
	public void InvisibleOnFontTextureRebuild ()
	{
		mVerts.Clear();
		mUvs.Clear();
		mCols.Clear();
		MarkAsChangedLite();
	}

	/// <summary> Scales the label to the font size and rounds its position. </summary>
	public override void MakePixelPerfect ()
	{
		if (mFont != null)
		{
			float pixelSize = mFont.atlas != null ? mFont.atlas.pixelSize : 1f;
			Vector3 scale = cachedTransform.localScale;
			scale.x = mFont.size * pixelSize;
			scale.y = scale.x;
			scale.z = 1f;
			cachedTransform.localScale = scale;
			mProcessedText = null;
			MakePositionPerfect();
		}
		else base.MakePixelPerfect();
	}

	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		if (mFont == null) return;
		UIFont.Alignment align = UIFont.Alignment.Left;
		if (pivot == Pivot.Right || pivot == Pivot.TopRight || pivot == Pivot.BottomRight) align = UIFont.Alignment.Right;
		else if (pivot == Pivot.Top || pivot == Pivot.Center || pivot == Pivot.Bottom) align = UIFont.Alignment.Center;
		Color col = color;
		if (mPanel != null) col.a *= mPanel.alpha;
		mFont.Print(processedText, col, verts, uvs, cols, mEncoding, mSymbols, align,
			align == UIFont.Alignment.Left ? 0 : Mathf.RoundToInt(relativeSize.x * mFont.size), mFont.premultipliedAlpha, mPanel);
	}
}
