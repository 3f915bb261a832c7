// Stand-in for the NGUI library: UIAtlas (named sprites on one texture) and UIFont (measures, wraps and prints text into quads).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public enum Coordinates { Pixels, TexCoords }

	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	[HideInInspector][SerializeField] Material material;
	[HideInInspector][SerializeField] List<Sprite> sprites = new List<Sprite>();
	[HideInInspector][SerializeField] Coordinates mCoordinates = Coordinates.Pixels;
	[HideInInspector][SerializeField] float mPixelSize = 1f;
	[HideInInspector][SerializeField] UIAtlas mReplacement;

	/// <summary> Another atlas that stands in for this one; everything is read from it while set. </summary>
	public UIAtlas replacement
	{
		get { return mReplacement; }
		set
		{
			UIAtlas rep = value;
			if (rep == this) rep = null;
			mReplacement = rep;
		}
	}

	public Material spriteMaterial
	{
		get { return mReplacement != null ? mReplacement.spriteMaterial : material; }
		set { if (mReplacement != null) mReplacement.spriteMaterial = value; else material = value; }
	}

	public Texture texture
	{
		get { Material mat = spriteMaterial; return mat != null ? mat.mainTexture : null; }
	}

	public List<Sprite> spriteList
	{
		get { return mReplacement != null ? mReplacement.spriteList : sprites; }
		set { if (mReplacement != null) mReplacement.spriteList = value; else sprites = value; }
	}

	public Coordinates coordinates
	{
		get { return mReplacement != null ? mReplacement.coordinates : mCoordinates; }
		set { if (mReplacement != null) mReplacement.coordinates = value; else mCoordinates = value; }
	}

	public float pixelSize
	{
		get { return mReplacement != null ? mReplacement.pixelSize : mPixelSize; }
		set { if (mReplacement != null) mReplacement.pixelSize = value; else mPixelSize = Mathf.Clamp(value, 0.25f, 4f); }
	}

	public bool premultipliedAlpha
	{
		get
		{
			Material mat = spriteMaterial;
			return mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied");
		}
	}

	/// <summary> The sprite of that name, or null when the atlas holds none. </summary>
	public Sprite GetSprite (string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in sprites)
			if (s != null && s.name == name) return s;
		return null;
	}
}

public class UIFont : MonoBehaviour
{
	public enum Alignment { Left, Center, Right }
	public enum SymbolStyle { None, Uncolored, Colored }

	public delegate void TextureRebuildCallback (Font font);

	/// <summary> Called with the dynamic font whose glyph texture was rebuilt, for the fonts set up by SetupTextureRebuildCallback. </summary>
	public static TextureRebuildCallback texture_rebuild_callback;

	[HideInInspector][SerializeField] Material mMat;
	[HideInInspector][SerializeField] UIAtlas mAtlas;
	[HideInInspector][SerializeField] UIFont mReplacement;
	[HideInInspector][SerializeField] Font mDynamicFont;
	[HideInInspector][SerializeField] int mDynamicFontSize = 16;
	[HideInInspector][SerializeField] int mSize = 16;
	[HideInInspector][SerializeField] int mSpacingX = 0;
	[HideInInspector][SerializeField] int mSpacingY = 0;

	/// <summary> Another font that stands in for this one; everything is read from it while set. </summary>
	public UIFont replacement
	{
		get { return mReplacement; }
		set
		{
			UIFont rep = value;
			if (rep == this) rep = null;
			mReplacement = rep;
		}
	}

	public UIAtlas atlas
	{
		get { return mReplacement != null ? mReplacement.atlas : mAtlas; }
		set { if (mReplacement != null) mReplacement.atlas = value; else mAtlas = value; }
	}

	public Material material
	{
		get
		{
			if (mReplacement != null) return mReplacement.material;
			if (mAtlas != null) return mAtlas.spriteMaterial;
			if (mDynamicFont != null && mMat == null) return mDynamicFont.material;
			return mMat;
		}
		set { if (mReplacement != null) mReplacement.material = value; else mMat = value; }
	}

	public Texture2D texture
	{
		get { Material mat = material; return mat != null ? mat.mainTexture as Texture2D : null; }
	}

	public bool premultipliedAlpha
	{
		get
		{
			Material mat = material;
			return mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied");
		}
	}

	public Font dynamicFont
	{
		get { return mReplacement != null ? mReplacement.dynamicFont : mDynamicFont; }
		set { if (mReplacement != null) mReplacement.dynamicFont = value; else mDynamicFont = value; }
	}

	public int dynamicFontSize
	{
		get { return mReplacement != null ? mReplacement.dynamicFontSize : mDynamicFontSize; }
		set { if (mReplacement != null) mReplacement.dynamicFontSize = value; else mDynamicFontSize = Mathf.Clamp(value, 4, 128); }
	}

	/// <summary> The line height in pixels that the font was made for. </summary>
	public int size
	{
		get
		{
			if (mReplacement != null) return mReplacement.size;
			return mDynamicFont != null ? mDynamicFontSize : mSize;
		}
		set { if (mReplacement != null) mReplacement.size = value; else mSize = value; }
	}

	public int horizontalSpacing
	{
		get { return mReplacement != null ? mReplacement.horizontalSpacing : mSpacingX; }
		set { if (mReplacement != null) mReplacement.horizontalSpacing = value; else mSpacingX = value; }
	}

	public int verticalSpacing
	{
		get { return mReplacement != null ? mReplacement.verticalSpacing : mSpacingY; }
		set { if (mReplacement != null) mReplacement.verticalSpacing = value; else mSpacingY = value; }
	}

	/// <summary>
	/// Would pass the dynamic font's texture rebuilds on to texture_rebuild_callback; the engine
	/// stand-in's fonts draw nothing and never rebuild a glyph texture, so there is nothing to hook.
	/// </summary>
	public void SetupTextureRebuildCallback ()
	{
	}

	// The stand-in has no glyph tables: half-width characters advance half the font size, the others the full size.
	float Advance (char ch)
	{
		bool half = ch < 0x2000 || (ch >= 0xFF61 && ch <= 0xFF9F);
		return (half ? size * 0.5f : size) + horizontalSpacing;
	}

	/// <summary> Length of a colour code ([RRGGBB] or [-]) at i, or 0. </summary>
	static int ColorCode (string text, int i)
	{
		if (text[i] != '[') return 0;
		if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') return 3;
		if (i + 7 < text.Length && text[i + 7] == ']')
		{
			for (int k = 1; k < 7; ++k)
				if (!System.Uri.IsHexDigit(text[i + k])) return 0;
			return 8;
		}
		return 0;
	}

	/// <summary> Width and height in pixels of the printed text. </summary>
	public Vector2 CalculatePrintedSize (string text, bool encoding, SymbolStyle symbolStyle)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		float width = 0f, line = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; ++i)
		{
			char ch = text[i];
			if (ch == '\n') { width = Mathf.Max(width, line); line = 0f; ++lines; continue; }
			int code = encoding ? ColorCode(text, i) : 0;
			if (code > 0) { i += code - 1; continue; }
			line += Advance(ch);
		}
		width = Mathf.Max(width, line);
		return new Vector2(width, lines * size + (lines - 1) * verticalSpacing);
	}

	/// <summary> Breaks the text into lines no wider than lineWidth pixels, at most maxLineCount lines (0 for any). </summary>
	public string WrapText (string text, float lineWidth, int maxLineCount, bool encoding, SymbolStyle symbolStyle)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = new StringBuilder();
		float line = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; ++i)
		{
			char ch = text[i];
			if (ch == '\n')
			{
				if (maxLineCount > 0 && lines == maxLineCount) break;
				sb.Append(ch); line = 0f; ++lines; continue;
			}
			int code = encoding ? ColorCode(text, i) : 0;
			if (code > 0) { sb.Append(text, i, code); i += code - 1; continue; }
			float adv = Advance(ch);
			if (line > 0f && line + adv > lineWidth)
			{
				if (maxLineCount > 0 && lines == maxLineCount) break;
				sb.Append('\n'); line = 0f; ++lines;
			}
			sb.Append(ch);
			line += adv;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Prints the text as one quad per character, in units of the font size with y going down; the
	/// first two vertices of a quad are its bottom, the last two its top. Lines are aligned within
	/// lineWidth pixels.
	/// </summary>
	public void Print (string text, Color color, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols,
		bool encoding, SymbolStyle symbolStyle, Alignment alignment, int lineWidth, bool premultiply, UIPanel panel = null)
	{
		if (string.IsNullOrEmpty(text) || size <= 0) return;
		float inv = 1f / size;
		Color col = color;
		string[] lines = text.Split('\n');
		for (int l = 0; l < lines.Length; ++l)
		{
			string s = lines[l];
			float x = 0f;
			float width = CalculatePrintedSize(s, encoding, symbolStyle).x;
			if (alignment == Alignment.Right) x = lineWidth - width;
			else if (alignment == Alignment.Center) x = (lineWidth - width) * 0.5f;
			float top = -l * (size + verticalSpacing);
			float bottom = top - size;
			for (int i = 0; i < s.Length; ++i)
			{
				int code = encoding ? ColorCode(s, i) : 0;
				if (code == 3) { col = color; i += 2; continue; }
				if (code == 8)
				{
					int rgb = System.Convert.ToInt32(s.Substring(i + 1, 6), 16);
					col = new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, color.a);
					i += 7;
					continue;
				}
				float adv = Advance(s[i]);
				if (s[i] != ' ')
				{
					verts.Add(new Vector3(x * inv, bottom * inv));
					verts.Add(new Vector3((x + adv) * inv, bottom * inv));
					verts.Add(new Vector3((x + adv) * inv, top * inv));
					verts.Add(new Vector3(x * inv, top * inv));
					for (int k = 0; k < 4; ++k) uvs.Add(Vector2.zero);
					Color c = premultiply ? NGUITools.ApplyPMA(col) : col;
					for (int k = 0; k < 4; ++k) cols.Add(c);
				}
				x += adv;
			}
		}
	}
}
