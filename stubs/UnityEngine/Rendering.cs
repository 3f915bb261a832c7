// Stand-in for the Unity engine (not Unity): textures, materials, shaders, meshes, renderers, cameras and lights that keep their state and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }

	public class Texture : Object
	{
		protected int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int GetNativeTextureID() { return GetInstanceID(); }
	}

	public class Texture2D : Texture
	{
		private Color32[] m_Pixels;
		private byte[] m_Encoded;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width; m_Height = height; this.format = format;
			m_Pixels = new Color32[Math.Max(0, width * height)];
		}

		public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = new Color32[width * height]; return true; }
		/// <summary>
		/// Out-of-range coordinates are always clamped here, whatever wrapMode says, while Unity
		/// clamps or repeats them by the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
		public Color[] GetPixels() { Color[] r = new Color[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
		public Color[] GetPixels(int x, int y, int w, int h)
		{
			Color[] r = new Color[w * h];
			for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j);
			return r;
		}
		public void SetPixels(Color[] colors) { for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++) m_Pixels[i] = colors[i]; }
		public void SetPixels(int x, int y, int w, int h, Color[] colors) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]); }
		/// <summary>
		/// Apply, ReadPixels and Compress do nothing in this stub, so ReadPixels leaves the pixels
		/// as they were; Unity uploads the pixels, copies from the active render target, and
		/// compresses.
		/// </summary>
		public void Apply() { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Compress(bool highQuality) { }

		// Packs the textures in rows (tallest first) into this texture, at most maxSize wide, and returns each one's rect in 0..1.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			int n = textures.Length;
			int[] order = new int[n];
			for (int i = 0; i < n; i++) order[i] = i;
			Array.Sort(order, (a, b) => textures[b].height.CompareTo(textures[a].height));
			int total = 0;
			foreach (Texture2D t in textures) total += (t.width + padding) * (t.height + padding);
			int w = Mathf.Min(maximumAtlasSize, Mathf.NextPowerOfTwo(Mathf.CeilToInt(Mathf.Sqrt(total))));
			foreach (Texture2D t in textures) w = Mathf.Max(w, Mathf.Min(maximumAtlasSize, Mathf.NextPowerOfTwo(t.width)));
			int[] xs = new int[n], ys = new int[n];
			int x = 0, y = 0, row = 0;
			foreach (int i in order)
			{
				if (x > 0 && x + textures[i].width > w) { x = 0; y += row + padding; row = 0; }
				xs[i] = x; ys[i] = y;
				x += textures[i].width + padding;
				row = Mathf.Max(row, textures[i].height);
			}
			int h = Mathf.NextPowerOfTwo(Mathf.Max(1, y + row));
			Resize(w, h);
			Rect[] rects = new Rect[n];
			for (int i = 0; i < n; i++)
			{
				Texture2D t = textures[i];
				SetPixels(xs[i], ys[i], Mathf.Min(t.width, w - xs[i]), t.height, t.GetPixels(0, 0, Mathf.Min(t.width, w - xs[i]), t.height));
				rects[i] = new Rect(xs[i] / (float)w, ys[i] / (float)h, t.width / (float)w, t.height / (float)h);
			}
			return rects;
		}
		public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048); }

		// Reads the size from a PNG or JPEG header and keeps the encoded bytes; pixels are not decoded.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) return false;
			// Resize leaves every pixel zero, so reading pixels after a load gives transparent
			// black, unlike Unity, which fills in the decoded pixels.
			Resize(w, h);
			m_Encoded = (byte[])data.Clone();
			return true;
		}
		/// <summary>
		/// The bytes are always RGBA, four per pixel, whatever format the texture was made with;
		/// Unity returns the data in the texture's own format.
		/// </summary>
		public byte[] GetRawTextureData() { byte[] b = new byte[m_Pixels.Length * 4]; for (int i = 0; i < m_Pixels.Length; i++) { b[i * 4] = m_Pixels[i].r; b[i * 4 + 1] = m_Pixels[i].g; b[i * 4 + 2] = m_Pixels[i].b; b[i * 4 + 3] = m_Pixels[i].a; } return b; }
		/// <summary>
		/// After LoadImage the loaded bytes come back unchanged, so later SetPixel calls do not
		/// show in the PNG; Unity encodes the current pixels.
		/// </summary>
		public byte[] EncodeToPNG() { return m_Encoded != null ? (byte[])m_Encoded.Clone() : PngWriter.Encode(m_Width, m_Height, GetRawTextureData()); }

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) return false;
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3) { h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8]; return w > 0 && h > 0; }
					i += 2 + len;
				}
			}
			return false;
		}
	}

	// Writes an RGBA image as an uncompressed-deflate PNG (stored blocks), for EncodeToPNG.
	internal static class PngWriter
	{
		internal static byte[] Encode(int w, int h, byte[] rgba)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--) { raw.WriteByte(0); raw.Write(rgba, y * w * 4, w * 4); }
			byte[] data = raw.ToArray();
			MemoryStream z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x01);
			int pos = 0;
			do
			{
				int n = Math.Min(65535, data.Length - pos);
				z.WriteByte((byte)(pos + n >= data.Length ? 1 : 0));
				z.WriteByte((byte)n); z.WriteByte((byte)(n >> 8)); z.WriteByte((byte)~n); z.WriteByte((byte)(~n >> 8));
				z.Write(data, pos, n);
				pos += n;
			} while (pos < data.Length);
			uint a = 1, b = 0;
			foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
			WriteBE(z, (b << 16) | a);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			MemoryStream ihdr = new MemoryStream();
			WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
			ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(png, "IHDR", ihdr.ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		private static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		private static void Chunk(Stream s, string type, byte[] data)
		{
			WriteBE(s, (uint)data.Length);
			byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(t, 0, 4); s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte[] part in new[] { t, data })
				foreach (byte x in part)
				{
					crc ^= x;
					for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			WriteBE(s, ~crc);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public static RenderTexture active { get; set; }
		/// <summary>
		/// Each call makes a new texture, ReleaseTemporary does nothing and the readWrite argument
		/// is dropped; Unity hands out and takes back textures from a reused pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depth) { return new RenderTexture(width, height, depth); }
		public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) { return new RenderTexture(width, height, depth, format); }
		public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depth, format); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		private Dictionary<string, object> m_Props = new Dictionary<string, object>();
		private Shader m_Shader;
		private int m_RenderQueue = -1;
		public Material(Shader shader) { m_Shader = shader; }
		public Material(Material source) { m_Shader = source.m_Shader; m_Props = new Dictionary<string, object>(source.m_Props); m_RenderQueue = source.m_RenderQueue; name = source.name; }
		internal override Object CopyAsset() { return new Material(this); }

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		/// <summary>
		/// True only for names already set on this material, whatever the shader; Unity asks the
		/// shader for its properties.
		/// </summary>
		public bool HasProperty(string name) { return m_Props.ContainsKey(name); }
		private T Get<T>(string name, T def) { object v; return m_Props.TryGetValue(name, out v) && v is T ? (T)v : def; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public void SetColor(string name, Color c) { m_Props[name] = c; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float v) { m_Props[name] = v; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetVector(string name, Vector4 v) { m_Props[name] = v; }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public void SetTexture(string name, Texture t) { m_Props[name] = t; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetMatrix(string name, Matrix4x4 m) { m_Props[name] = m; }
		public void SetTextureOffset(string name, Vector2 v) { m_Props[name + "_ST.offset"] = v; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 v) { m_Props[name + "_ST.scale"] = v; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
		public bool isReadable { get { return true; } }
		/// <summary>
		/// Only vertices, normals, uv, bone weights and triangles are combined, and colors, uv2,
		/// tangents and each instance's subMeshIndex are left out; all triangles stay in one list
		/// even when subMeshCount ends above one, unlike Unity.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> v = new List<Vector3>(); List<Vector3> n = new List<Vector3>(); List<Vector2> uvs = new List<Vector2>();
			List<int> tris = new List<int>(); List<BoneWeight> bw = new List<BoneWeight>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null) continue;
				int baseIndex = v.Count;
				foreach (Vector3 p in ci.mesh.vertices) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
				foreach (Vector3 p in ci.mesh.normals) n.Add(useMatrices ? ci.transform.MultiplyVector(p).normalized : p);
				uvs.AddRange(ci.mesh.uv);
				bw.AddRange(ci.mesh.boneWeights);
				foreach (int t in ci.mesh.triangles) tris.Add(t + baseIndex);
			}
			vertices = v.ToArray(); normals = n.ToArray(); uv = uvs.ToArray(); triangles = tris.ToArray(); boneWeights = bw.ToArray();
			subMeshCount = mergeSubMeshes ? 1 : combine.Length;
			RecalculateBounds();
		}
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// RecalculateNormals and Optimize do nothing here, so normals keep their old values, while
		/// Unity computes them from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
		/// <summary>
		/// The submesh index is ignored and the whole triangle list is replaced; Unity sets only
		/// that submesh.
		/// </summary>
		public void SetTriangles(int[] t, int submesh) { triangles = t; }
		public void Optimize() { }
	}

	public class MeshFilter : Component
	{
		/// <summary>
		/// mesh and sharedMesh are the same object here; in Unity, reading mesh gives the filter
		/// its own copy.
		/// </summary>
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Renderer : Component
	{
		private Material[] m_Materials = new Material[0];
		private bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		[NonSerialized] private readonly List<Material> m_Own = new List<Material>();
		// The first read of material(s) gives this renderer its own copies, as the engine does.
		private Material Own(int i)
		{
			Material m = m_Materials[i];
			if (m_Own.Contains(m)) return m;
			// An empty slot gets an instance of the stand-in's default shader, as the engine fills it.
			m = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material(Shader.Find("Default")) { name = "Default (Instance)" };
			m_Own.Add(m);
			return m_Materials[i] = m;
		}
		public Material material
		{
			get { return m_Materials.Length > 0 ? Own(0) : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
		public Material[] materials
		{
			get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; } }
		/// <summary>
		/// A zero-size box at the transform's position, not the world bounds of what is drawn, as
		/// in Unity.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public Bounds localBounds { get; set; }
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		private static readonly List<Camera> s_Cameras = new List<Camera>();
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
		public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		/// <summary>
		/// The setter is ignored, so aspect always follows pixelWidth over pixelHeight; in Unity,
		/// setting it overrides that ratio.
		/// </summary>
		public float aspect { get { return pixelWidth / (float)pixelHeight; } set { } }
		public DepthTextureMode depthTextureMode { get; set; }
		public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); } }
		public int pixelWidth { get { return Mathf.Max(1, (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width))); } }
		public int pixelHeight { get { return Mathf.Max(1, (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height))); } }

		public Camera() { s_Cameras.Add(this); }
		public static Camera main { get { foreach (Camera c in s_Cameras) if (c && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c; return null; } }
		public static Camera current { get { return main; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (orthographic) { float h = orthographicSize, w = h * aspect; return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane); }
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			// Values set on projectionMatrix and worldToCameraMatrix are dropped; both are always
			// rebuilt from the camera's fields and transform.
			set { }
		}
		public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; } set { } }

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint(p);
			Vector3 c = projectionMatrix.MultiplyPoint(v);
			return new Vector3((c.x + 1f) * 0.5f, (c.y + 1f) * 0.5f, -v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			float ndcZ;
			if (orthographic) ndcZ = projectionMatrix.MultiplyPoint(new Vector3(0f, 0f, -p.z)).z;
			else ndcZ = projectionMatrix.MultiplyPoint(new Vector3(0f, 0f, -p.z)).z;
			return inv.MultiplyPoint(new Vector3(p.x * 2f - 1f, p.y * 2f - 1f, ndcZ));
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
		public Ray ViewportPointToRay(Vector3 p)
		{
			Vector3 a = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			Vector3 b = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
		public void Render() { }
		public void ResetAspect() { }
		public void ResetProjectionMatrix() { }
		public void ResetWorldToCameraMatrix() { }
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; orthographic = other.orthographic;
			orthographicSize = other.orthographicSize; depth = other.depth; cullingMask = other.cullingMask; backgroundColor = other.backgroundColor;
			clearFlags = other.clearFlags; rect = other.rect; targetTexture = other.targetTexture;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}
	}

	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color ambientLight { get; set; }
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class QualitySettings
	{
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static float shadowDistance { get; set; }
		public static int GetQualityLevel() { return s_Level; }
		private static int s_Level;
		public static void SetQualityLevel(int index) { s_Level = index; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Device model, memory size and shadow support are fixed values here; Unity reports those
		/// of the running device.
		/// </summary>
		public static string deviceModel { get { return "stand-in"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 2048; } }
		public static bool supportsShadows { get { return false; } }
	}
}
