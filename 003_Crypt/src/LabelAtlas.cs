/*
 * Renders text strings into a texture atlas at run time and points UISprites at the results. Setup
 * builds a hierarchy on one layer: a UIRoot holding an atlas object and an orthographic camera,
 * with an anchor under the camera that holds a mesh drawn with the font material. AddObject lays
 * out each text-and-size pair once, as a Sprite inside three shared vertex, UV and color lists,
 * and records an Object that links it to a UISprite. Update then works over two frames. First it
 * packs all sprites into rows, rebuilds the mesh and aims the camera at a temporary RenderTexture.
 * On the next frame it copies that RenderTexture into a Texture2D, gives it to the atlas and
 * assigns each UISprite its sprite name.
 */
using UnityEngine;
using System.Collections.Generic;

public class LabelAtlas : MonoBehaviour {
	
	/// <summary>
	/// Effect settings applied when a Sprite is built; the defaults are no effect, black color and
	/// zero offset.
	/// </summary>
	public class Effect {
		private UILabel.Effect	m_mode = UILabel.Effect.None;
		private bool			m_encoding = false;
		private Vector2			m_dist = Vector2.zero;
		private Color			m_color = Color.black;
		
		
		//========================
		// メソッド
		//========================
		
		//------------------------
		// 取得
		//------------------------
		public UILabel.Effect	Mode { get { return m_mode; }}
		public Vector2			Dist { get { return m_dist; }}
		public Color			Color { get { return m_color; }}
		public bool				Encoding { get { return m_encoding; }}


		//========================
		// サブルーチン
		//========================
		public bool Setup(UILabel.Effect _mode,float _dist_x,float _dist_y,Color _color,bool _enc) {
			if (_mode == UILabel.Effect.None) {
				return false;
			}
			
			m_mode = _mode;
			m_dist.x = _dist_x;
			m_dist.y = _dist_y;
			m_color = _color;
			m_encoding = _enc;
			
			return true;
		}		
	}
	
	/// <summary>
	/// One laid-out string. Its vertices fill the range [ListStr, ListEnd) of the shared lists. XY
	/// is the corner of its padded rectangle and, after Setup, WH is that rectangle's size. Its
	/// identity is the CRC of the name text_size.
	/// </summary>
	public class Sprite {
		private int			m_size = 0;
		private string		m_text = null;
		private string		m_name = null;
		private int			m_crc = 0;		// 名前のCRCハッシュ値
		private int			m_list_str = 0;
		private int			m_list_end = 0;
		private Vector2		m_xy = Vector2.zero;
		private Vector2		m_wh = Vector2.zero;
		/// <summary>
		/// Total offset added by every Place call, measured from the position the font printed at.
		/// </summary>
		private Vector2		m_org = Vector2.zero;
		
		//========================
		// メソッド
		//========================
		
		//------------------------
		// 取得
		//------------------------
		public int				Size { get { return m_size; }}
		public string			Text { get { return m_text; }}
		public string			Name { get { return m_name; }}
		public Vector2			XY { get { return m_xy; }}
		public Vector2			WH { get { return m_wh; }}
		public Vector2			Origin { get { return m_org; }}
		public int				ListStr { get { return m_list_str; }}
		public int				ListEnd { get { return m_list_end; }}
		
		/// <summary>
		/// Identity check used by FindSprite; it compares only the stored CRC, not the text or
		/// size.
		/// </summary>
		public bool				IsSame(int _crc) { return m_crc == _crc; }


		//========================
		// サブルーチン
		//========================
		private static float s_pad = 1;
		
		/// <summary>
		/// For each vertex in [_start, _end), appends an unchanged copy to the end of the lists,
		/// then moves the original by (_x, _y) and recolors it. The originals become the effect
		/// layer, and the copies, which come later in the buffers, are drawn over them. The
		/// appended range is what the next pass works on.
		/// </summary>
		void ApplyShadow(BetterList<Vector3>		_list_verts,
		                 BetterList<Vector2>		_list_uvs,
		                 BetterList<Color>			_list_cols,
		                 int						_start,
		                 int						_end,
		                 float						_x,
		                 float						_y,
		                 Color						_color) {
			for (int i = _start; i < _end; ++i) {
				_list_verts.Add(_list_verts.buffer[i]);
				_list_uvs.Add(_list_uvs.buffer[i]);
				_list_cols.Add(_list_cols.buffer[i]);
				
				Vector3 v2 = _list_verts.buffer[i];
				v2.x += _x;
				v2.y += _y;
				
				_list_verts.buffer[i] = v2;
				_list_cols.buffer[i] = _color;
			}
		}
		
		/// <summary>
		/// Prints _text at the end of the shared lists, scales it and adds effect layers. It then
		/// measures the result and moves it so its padded rectangle starts at (0, 0). Returns false
		/// when the font produced no vertices.
		/// </summary>
		public bool Setup(
		        BetterList<Vector3>		_list_verts,
		        BetterList<Vector2>		_list_uvs,
		        BetterList<Color>		_list_cols,
		        UIFont					_font,
		        string					_text,
		        int						_size,
		        Color					_color,
		        Effect					_effect) {
			m_list_str = _list_verts.size;
			int start = _list_verts.size;
			
			// Print appends to the lists, so the new vertices start at m_list_str.
			_font.Print(_text, _color, _list_verts, _list_uvs, _list_cols,
			            _effect.Encoding, UIFont.SymbolStyle.Uncolored, UIFont.Alignment.Center, 0, false);
			
			// Only this sprite's new vertices are scaled by _size; earlier sprites in the lists
			// keep their values.
			for (int i = m_list_str; i < _list_verts.size; ++i) {
				_list_verts.buffer[i].x *= _size;
				_list_verts.buffer[i].y *= _size;
				_list_verts.buffer[i].z *= _size;
			}

			if (_effect != null) {
				Color col = _font.premultipliedAlpha ? NGUITools.ApplyPMA(_effect.Color) : _effect.Color;
				
				int end = _list_verts.size;
				// Pass offsets are scaled by _size / font.size. With _size 24, font.size 32 and
				// Dist (2, 2), each pass moves by 1.5.
				float pos_scale = (float)_size / _font.size;
				float x = pos_scale * _effect.Dist.x;
				float y = pos_scale * _effect.Dist.y;
				
				// First pass: the originals move to (x, -y) and take the effect color, forming the
				// single shadow layer.
				ApplyShadow(_list_verts, _list_uvs, _list_cols,
				            start, end, x, -y, col);
				
				// Outline adds three more passes, each on the copy the previous pass appended, at
				// (-x, y), (x, y) and (-x, -y). The result is four colored layers at the four
				// diagonal offsets, with the last appended copy left as the glyph.
				if (_effect.Mode == UILabel.Effect.Outline) {
					start = end;
					end = _list_verts.size;
					ApplyShadow(_list_verts, _list_uvs, _list_cols,
					            start, end, -x, y, col);
					
					start = end;
					end = _list_verts.size;
					ApplyShadow(_list_verts, _list_uvs, _list_cols,
					            start, end, x, y, col);
					
					start = end;
					end = _list_verts.size;
					ApplyShadow(_list_verts, _list_uvs, _list_cols,
					            start, end, -x, -y, col);
				}
			}
			
			//------------------------
			// 配置矩形を取得
			//------------------------
			m_list_end = _list_verts.size;
			
			// If the font emitted no vertices, there is nothing to measure.
			if (m_list_end <= m_list_str) {
				return false;
			}
			// Before the correction, m_xy holds the minimum corner and m_wh the maximum corner of
			// all vertices, effect layers included.
			m_xy = (Vector2)_list_verts[m_list_str];
			m_wh = (Vector2)_list_verts[m_list_str];
			
			for (int i = m_list_str + 1; i < m_list_end; ++i) {
				m_xy.x = Mathf.Min(m_xy.x, _list_verts[i].x);
				m_xy.y = Mathf.Min(m_xy.y, _list_verts[i].y);
				m_wh.x = Mathf.Max(m_wh.x, _list_verts[i].x);
				m_wh.y = Mathf.Max(m_wh.y, _list_verts[i].y);
			}
			
			//------------------------------------
			// その他情報
			//------------------------------------
			m_name = ToName(_text, _size);
			m_text = _text;
			m_size = _size;
			m_crc = ToCRC(Name);
			
			//------------------------
			// 配置矩形を補正
			//------------------------
			m_xy.x = Mathf.Floor(m_xy.x) - s_pad;
			m_xy.y = Mathf.Floor(m_xy.y) - s_pad;
			m_wh.x = Mathf.Ceil(m_wh.x) + s_pad - m_xy.x;
			m_wh.y = Mathf.Ceil(m_wh.y) + s_pad - m_xy.y;
			
			//------------------------
			// 初期配置位置を指定
			//------------------------
			Place(_list_verts, 0, 0);
			
			return true;
		}
		
		/// <summary>
		/// Moves the rectangle's corner to (_px, _py) and shifts this sprite's vertices by the same
		/// delta, adding the delta to Origin. Only the range [ListStr, ListEnd) is touched.
		/// </summary>
		public void Place(
		        BetterList<Vector3>		_list_verts,
		        float					_px,
		        float					_py) {
			float d_x = _px - m_xy.x;
			float d_y = _py - m_xy.y;
			
			m_xy.x = _px;
			m_xy.y = _py;
			m_org.x += d_x;
			m_org.y += d_y;
			
			for (int i = m_list_str; i < m_list_end; ++i) {
				_list_verts.buffer[i].x += d_x;
				_list_verts.buffer[i].y += d_y;
			}
		}
		
		public UIAtlas.Sprite CreateSprite(
		        int				_tw,
		        int				_th) {
			UIAtlas.Sprite sprite = new UIAtlas.Sprite();
			
			if (sprite == null) {
				return null;
			}
			
			sprite.name = Name;
			
			// Flips Y so the rect is measured from the top of a texture _th tall. With _th 64, y
			// 10 and height 20, the rect's y is 34.
			sprite.outer = new Rect(XY.x, _th - (XY.y + WH.y),
			                        WH.x, WH.y);
			
			sprite.inner = new Rect(0, 0, 0, 0);
			
			return sprite;
		}
	}
	
	/// <summary>
	/// Links one UISprite to a shared Sprite; several Objects share one Sprite when the same text
	/// and size are added again. The getters fall back to 0, null or zero when no Sprite is set.
	/// </summary>
	public class Object {
		private UISprite	m_obj = null;
		private Sprite		m_res = null;
		
		//========================
		// メソッド
		//========================
		
		//------------------------
		// 取得
		//------------------------
		public UISprite		Obj { get { return m_obj; }}
		public Sprite		Res { get { return m_res; }}
		
		public int			Size { get { return m_res == null ? 0 : m_res.Size; }}
		public string		Name { get { return m_res == null ? null : m_res.Name; }}
		public Vector2		WH { get { return m_res == null ? Vector2.zero : m_res.WH; }}
		
		public bool Setup(UISprite _object, Sprite _sprite) {
			m_obj = _object;
			m_res = _sprite;
			
			return true;
		}
	}

	private UIFont				m_font = null;
	private Color				m_color = Color.black;
	private Effect				m_effect = null;
	private List<Sprite>		m_spr_list = new List<Sprite>();
	private List<Object>		m_obj_list = new List<Object>();
	/// <summary>
	/// Row width limit used for packing, taken from Setup's _width.
	/// </summary>
	private int					m_max_width;
	private int					m_height;

	private RenderTexture		m_render_texture = null;
	private Texture2D			m_texture_2d = null;
	private GameObject			m_go_root = null;
	private UIRoot				m_root = null;
	private GameObject			m_go_atlas = null;
	private UIAtlas				m_atlas = null;
	private GameObject			m_go_camera = null;
	private Camera				m_camera = null;
	private GameObject			m_go_anchor = null;
	private UIAnchor			m_anchor = null;
	private GameObject			m_go_mesh = null;
	private Mesh				m_mesh = null;
	private MeshRenderer		m_mesh_renderer = null;
	private MeshFilter			m_mesh_filter = null;
	/// <summary>
	/// Shared geometry of all sprites. Each Sprite owns one contiguous range, and the mesh is
	/// rebuilt from the whole lists.
	/// </summary>
	private BetterList<Vector3>	m_list_verts = new BetterList<Vector3>();
	private BetterList<Vector2>	m_list_uvs = new BetterList<Vector2>();
	private BetterList<Color>	m_list_cols = new BetterList<Color>();
	/// <summary>
	/// m_need_update asks Update to repack and re-render. m_need_draw marks that the camera has
	/// been aimed at the RenderTexture and the copy to a Texture2D is due.
	/// </summary>
	private bool				m_need_update = false;
	private bool				m_need_draw = false;


	#region CRC関連.

	/// <summary>
	/// Sprite identity key: the CRC-32 of the name, cast to int.
	/// </summary>
	public static int ToCRC(string _text) {
		return (int)CRC.CRC32(_text);
	}
	
	/// <summary>
	/// The size is padded to at least two digits: ("OK", 8) gives "OK_08" and ("OK", 124) gives
	/// "OK_124".
	/// </summary>
	public static string ToName(string _text, int _size) {
		return _text + "_" + _size.ToString("d02");
	}
	
	public static int ToNameCRC(string _text, int _size) {
		return ToCRC(ToName(_text, _size));
	}

	#endregion
	
	//========================
	// メソッド
	//========================
	
	//------------------------
	// 取得
	//------------------------
	public UIFont		Font { get { return m_font; }}
	public Texture		Texture { get { return m_texture_2d; }}
	public UIAtlas		Atlas { get { return m_atlas; }}
	public Material		Material { get { return m_atlas == null ? null : m_atlas.spriteMaterial; }}

	
	
	//========================
	// 通常メッセージ
	//========================
	
	/// <summary>
	/// デフォルト開始時通知.
	/// </summary>
	void Start()
	{
		return;
	}


	/// <summary>
	/// デフォルト消滅時通知.
	/// </summary>
	void OnDestroy()
	{
		// Destroys components before their GameObjects, then the generated texture. The temporary
		// RenderTexture goes back with ReleaseTemporary, not Destroy.
		if(this.m_mesh_filter) {
			Destroy(this.m_mesh_filter);
			this.m_mesh_filter = null;
		}
		
		if(this.m_mesh_renderer) {
			Destroy(this.m_mesh_renderer);
			this.m_mesh_renderer = null;
		}
		
		if(this.m_mesh) {
			Destroy(this.m_mesh);
			this.m_mesh = null;
		}
		
		if(this.m_camera != null) {
			Destroy(this.m_camera);
			this.m_camera = null;
		}
		
		if(this.m_atlas != null) {
			Destroy(this.m_atlas);
			this.m_atlas = null;
		}
		
		if(this.m_root != null) {
			Destroy(this.m_root);
			this.m_root = null;
		}
		
		if(this.m_go_anchor != null) {
			Destroy(this.m_go_anchor);
			this.m_go_anchor = null;
		}

		if(this.m_go_mesh != null) {
			Destroy(this.m_go_mesh);
			this.m_go_mesh = null;
		}

		if(this.m_go_camera != null) {
			Destroy(this.m_go_camera);
			this.m_go_camera = null;
		}

		if(this.m_go_atlas != null) {
			Destroy(this.m_go_atlas);
			this.m_go_atlas = null;
		}

		if(this.m_go_root != null) {
			Destroy(this.m_go_root);
			this.m_go_root = null;
		}
		
		if(this.m_texture_2d != null) {
			Destroy(this.m_texture_2d);
			this.m_texture_2d = null;
		}
		
		if(this.m_render_texture != null) {
			RenderTexture.ReleaseTemporary(this.m_render_texture);
			this.m_render_texture = null;
		}
		
		this.m_list_cols.Clear();
		this.m_list_uvs.Clear();
		this.m_list_verts.Clear();
		this.m_obj_list.Clear();
		this.m_spr_list.Clear();
	}
	
	
	/// <summary>
	/// デフォルト更新処理.
	/// </summary>
	void Update() {
		// The draw phase runs before the update phase in the same call, so it only acts on a flag
		// set in an earlier frame. By then the camera has rendered into the RenderTexture.
		if (this.m_need_draw) {
			this.m_need_draw = false;
			
			if (this.m_render_texture != null) {
				this.m_texture_2d = new Texture2D(
					this.m_render_texture.width, this.m_render_texture.height, TextureFormat.ARGB32, false);
				
				this.m_texture_2d.name = this.m_go_atlas.name;
				this.m_texture_2d.wrapMode = TextureWrapMode.Clamp;
				this.m_texture_2d.filterMode = FilterMode.Bilinear;
				
				// ReadPixels reads from RenderTexture.active, so the RenderTexture is made active
				// for the copy and the previous active one is restored afterward.
				RenderTexture activeRenderTexture = RenderTexture.active;
				RenderTexture.active = this.m_render_texture;
				
				this.m_texture_2d.ReadPixels(
					new Rect(0, 0,
				         this.m_texture_2d.width,
				         this.m_texture_2d.height), 0, 0);
				
				// Apply uploads the read pixels before the atlas material uses the texture.
				this.m_texture_2d.Apply();
				
				RenderTexture.active = activeRenderTexture;
				
				this.m_atlas.spriteMaterial.mainTexture = this.m_texture_2d;
				
				// Each UISprite now takes the atlas and the name of its shared sprite.
				foreach (var obj in this.m_obj_list) {
					obj.Obj.atlas = this.m_atlas;
					obj.Obj.spriteName = obj.Name;
				}
				
				// The camera is detached before the temporary texture is released.
				this.m_camera.targetTexture = null;
				
				RenderTexture.ReleaseTemporary(this.m_render_texture);
				this.m_render_texture = null;
			}
			
			// Deactivating the root also stops its camera; this is skipped when another update is
			// already pending.
			if (this.m_need_update == false) {
				this.m_go_root.SetActive(false);
			}
		}
		
		//------------------------
		// 表示クリア
		//------------------------
		if (this.m_need_update) {
			this.m_need_update = false;
			
			// Skipped when there are no sprites or the root is inactive; Setup and AddObject
			// reactivate the root.
			if (0 < this.m_spr_list.Count && this.m_go_root.activeSelf) {
				int width = 0;
				int height = 0;
				
				List<Sprite> spr_list = new List<Sprite>();
				
				for (int i = 0; i < this.m_spr_list.Count; ++i) {
					spr_list.Add(this.m_spr_list[i]);
				}
				
				int px = 0;
				int py = 0;
				
				// Greedy row packing. Each step places the widest remaining sprite that still fits
				// the rest of the current row (an empty row takes the widest sprite even if it is
				// wider); when none fits, a new row starts below the tallest sprite of this row.
				while (0 < spr_list.Count) {
					// Example with width 100 and sprites 60, 50 and 30 wide. Row one takes 60,
					// then 30, because 50 no longer fits in 40. The next search finds nothing
					// fitting in 10, so row two takes 50. The width ends at 90.
					int sprite_index = -1;
					float sprite_vol = 0;
					float adjust_vol = this.m_max_width - px;
					
					for (int i = 0; i < spr_list.Count; ++i) {
						if (sprite_vol < spr_list[i].WH.x && (spr_list[i].WH.x <= adjust_vol || px == 0)) {
							sprite_index = i;
							sprite_vol = spr_list[i].WH.x;
						}
					}
					
					// Nothing fits, so a new row starts below the tallest sprite of the finished
					// row.
					if (sprite_index < 0) {
						px = 0;
						py += height;
						height = 0;
					}
					else {
						spr_list[sprite_index].Place(this.m_list_verts, px, py);
						px += (int)spr_list[sprite_index].WH.x;
						
						// After Place, XY.x equals px, so width tracks the right edge of the
						// widest row.
						width = (int)Mathf.Max(width, (spr_list[sprite_index].XY.x +
						                               spr_list[sprite_index].WH.x));
						
						height = (int)Mathf.Max(height, spr_list[sprite_index].WH.y);
						spr_list.RemoveAt(sprite_index);
					}
				}
				
				// height held only the last row's height; adding py gives the total.
				height += py;
				
				spr_list = null;
				
				//------------------------
				// メッシュを設定
				//------------------------
				if (this.m_mesh) {
					// Six indices per four vertices, so 8 vertices give 12 indices. Each quad
					// splits into (i, i+1, i+2) and (i+2, i+3, i), which relies on the lists
					// holding whole quads.
					int[] buffer = new int[(3 * this.m_list_verts.size) >> 1];
					
					for (int i = 0; i < this.m_list_verts.size; i += 4) {
						int idx = i >> 2;
						buffer[6 * idx + 0] = i;
						buffer[6 * idx + 1] = i + 1;
						buffer[6 * idx + 2] = i + 2;
						buffer[6 * idx + 3] = i + 2;
						buffer[6 * idx + 4] = i + 3;
						buffer[6 * idx + 5] = i;
					}
					
					this.m_mesh.vertices = this.m_list_verts.ToArray();
					this.m_mesh.uv = this.m_list_uvs.ToArray();
					this.m_mesh.colors = this.m_list_cols.ToArray();
					this.m_mesh.triangles = buffer;
					this.m_mesh.RecalculateBounds();
				}
				
				// The UISprites and the material let go of the old texture before it is destroyed;
				// they receive the new one in the draw phase.
				foreach (var obj in this.m_obj_list) {
					obj.Obj.atlas = null;
					obj.Obj.spriteName = null;
				}
				
				this.m_atlas.spriteMaterial.mainTexture = null;
				
				if (this.m_texture_2d != null) {
					Destroy(this.m_texture_2d);
					this.m_texture_2d = null;
				}
				
				// A temporary texture of the packed width and height, with no depth buffer, is
				// requested only when none is currently held.
				if (this.m_render_texture == null) {
					this.m_render_texture = RenderTexture.GetTemporary(
						width,
				        height,
				        0,
				        RenderTextureFormat.ARGB32,
				        RenderTextureReadWrite.Default);
				}
				
				if (this.m_render_texture != null) {
					// The atlas sprite list is rebuilt from every Sprite at its packed position.
					this.m_atlas.spriteList.Clear();
					
					foreach (var spr in this.m_spr_list) {
						this.m_atlas.spriteList.Add(
							spr.CreateSprite(this.m_render_texture.width, this.m_render_texture.height));
					}
					
					this.m_need_draw = true;
					
					this.m_root.manualHeight = 
						this.m_render_texture.height;
					this.m_root.minimumHeight = 
						this.m_render_texture.height;
					this.m_root.maximumHeight = 
						this.m_render_texture.height;
					
					// The camera renders into the texture with a viewport covering all of it. The
					// copy happens in a later frame, when m_need_draw is seen.
					this.m_camera.targetTexture = this.m_render_texture;
					
					this.m_camera.aspect = 
						this.m_render_texture.width / (float)this.m_render_texture.height;
					
					this.m_camera.pixelRect = 
						new Rect(0, 0,
					         this.m_render_texture.width,
					         this.m_render_texture.height);
				}
			}
		}
	}

	
	
	//========================
	// サブルーチン
	//========================
	
	private Sprite FindSprite(string _text, int _size) {
		// Returns the first Sprite whose CRC matches text_size, or null for null text or no match.
		if (_text != null) {
			int crc = ToNameCRC(_text, _size);
			
			for (int i = 0; i < this.m_spr_list.Count; ++i) {
				if (this.m_spr_list[i].IsSame(crc)) {
					return this.m_spr_list[i];
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Builds the render hierarchy once and stores the font, color, effect and width. Returns false
	/// when already built, when _font is null, when _width is not positive, or when any creation
	/// step fails. Objects made before a failing step stay in place, and OnDestroy removes them.
	/// </summary>
	public bool Setup(GameObject	_parent,
	                  string		_name,
	                  int			_width,
	                  UIFont		_font,
	                  Color			_color,
	                  UILabel.Effect	_eff_mode,
	                  float			_eff_x,
	                  float			_eff_y,
	                  Color			_eff_col,
	                  bool			_eff_enc) {
		//------------------------
		// すでに作られているか？
		//------------------------
		if (this.m_go_mesh != null) {
			return false;
		}
		
		//------------------------
		// パラメーター検査
		//------------------------
		if (_font == null || _width <= 0) {
			return false;
		}
		
		//------------------------
		// ルートを作成
		//------------------------
		this.m_go_root = new GameObject(_name);
		
		if (this.m_go_root == null) {
			return false;
		}
		
		this.m_root = this.m_go_root.AddComponent<UIRoot>();
		
		if (this.m_root == null) {
			return false;
		}
		
		//------------------------
		// イメージアトラス作成
		//------------------------
		this.m_go_atlas = new GameObject("AtlasImage_" + _name);
		
		if (this.m_go_atlas == null) {
			return false;
		}
		
		this.m_atlas = this.m_go_atlas.AddComponent<UIAtlas>();
		
		if (this.m_atlas == null) {
			return false;
		}
		
		//------------------------
		// カメラを作成
		//------------------------
		this.m_go_camera = new GameObject("Camera");
		
		if (this.m_go_camera == null) {
			return false;
		}
		
		this.m_camera = this.m_go_camera.AddComponent<Camera>();
		
		if (this.m_camera == null) {
			return false;
		}
		
		//------------------------
		// アンカーを作成
		//------------------------
		this.m_go_anchor = new GameObject("Anchor");
		
		if (this.m_go_anchor == null) {
			return false;
		}
		
		this.m_anchor = this.m_go_anchor.AddComponent<UIAnchor>();
		
		if (this.m_anchor == null) {
			return false;
		}
		
		//------------------------
		// メッシュを作成
		//------------------------
		this.m_go_mesh = new GameObject("Mesh");
		
		if (this.m_go_mesh == null) {
			return false;
		}
		
		this.m_mesh = new Mesh();
		
		if (this.m_mesh == null) {
			return false;
		}
		
		this.m_mesh_renderer = this.m_go_mesh.AddComponent<MeshRenderer>();
		
		if (this.m_mesh_renderer == null) {
			return false;
		}
		
		this.m_mesh_filter = this.m_go_mesh.AddComponent<MeshFilter>();
		
		if (this.m_mesh_filter == null) {
			return false;
		}
		
		//------------------------
		// メッシュ名を設定
		//------------------------
		this.m_mesh.name = "LabelAtlas";
		
		//------------------------
		// レイヤー
		//------------------------
		int layer = LayerMask.NameToLayer("Water");
		
		//------------------------
		// オブジェクト作成
		//------------------------
		this.m_go_root.transform.parent = _parent == null ? null : _parent.transform;
		this.m_go_root.transform.localPosition = Vector3.zero;
		this.m_go_root.transform.localRotation = Quaternion.identity;
		this.m_go_root.transform.localScale = Vector3.one;
		this.m_go_root.layer = layer;
		
		this.m_go_atlas.transform.parent = this.m_go_root.transform;
		this.m_go_atlas.layer = layer;
		
		this.m_go_camera.transform.parent = this.m_go_root.transform;
		this.m_go_camera.layer = layer;
		
		// The anchor sits under the camera and is set to BottomLeft below, so the mesh, where
		// packing starts at (0, 0), follows the bottom-left of the camera view.
		this.m_go_anchor.transform.parent = this.m_go_camera.transform;
		this.m_go_anchor.layer = layer;
		
		this.m_go_mesh.transform.parent = this.m_go_anchor.transform;
		this.m_go_mesh.layer = layer;
		
		//------------------------
		// ルートのデフォルト入力
		//------------------------
		this.m_root.scalingStyle = UIRoot.Scaling.PixelPerfect;

		// The atlas material starts without a texture; the draw phase fills it in.
		Material material= new Material(ShaderBank.Find("lv5Common/Texture Color Alpha", false));
		material.mainTexture = null;

		this.m_atlas.spriteMaterial = material;

		this.m_atlas.spriteList = new List<UIAtlas.Sprite>();
		
		//------------------------
		// アトラスのデフォルト入力
		//------------------------
		this.m_atlas.name = this.m_go_atlas.name;
		
		//------------------------
		// カメラのデフォルト入力
		//------------------------
		this.m_camera.clearFlags = CameraClearFlags.SolidColor;
		// The clear color takes the effect color's RGB with zero alpha, so transparent texels
		// around the glyphs carry that RGB into bilinear sampling.
		this.m_camera.backgroundColor = new Color(_eff_col.r, _eff_col.g, _eff_col.b, 0);
		this.m_camera.orthographic = true;
		this.m_camera.orthographicSize = 1;
		this.m_camera.nearClipPlane = -1;
		this.m_camera.farClipPlane = 1;
		this.m_camera.rect = new Rect(0, 0, 1, 1);
		// Every created object is on this layer, and the camera culls to it alone, ignoring
		// objects on other layers.
		this.m_camera.cullingMask = 1 << layer;
		
		//------------------------
		// アンカーのデフォルト入力
		//------------------------
		this.m_anchor.side = UIAnchor.Side.BottomLeft;
		
		//------------------------
		// メンバー初期化
		//------------------------
		this.m_font = _font;
		this.m_color = _color;
		this.m_effect = new Effect();
		
		// The result is ignored: for Effect.None the Effect keeps its defaults but is still passed
		// to every Sprite.
		this.m_effect.Setup(_eff_mode, _eff_x, _eff_y, _eff_col, _eff_enc);
		
		this.m_max_width = _width;
		
		//------------------------
		// オブジェクト情報を設定
		//------------------------
		this.m_mesh_renderer.material = this.m_font.material;
		this.m_mesh_filter.mesh = this.m_mesh;
		
		//----
		// 後片付け
		//----
		this.m_need_update = true;
		this.m_go_root.SetActive(true);
		
		return true;
	}
	
	public bool Setup(GameObject	_parent,
	                  string		_name,
	                  int			_width,
	                  UIFont		_font,
	                  Color			_color) {
		// No-effect form. The label color also serves as the effect color, so it sets the camera's
		// clear RGB.
		return Setup(_parent, _name, _width, _font, _color,
		             UILabel.Effect.None, 0, 0, _color, false);
	}
	/// <summary>
	/// Requires a completed Setup and non-null text. An existing Sprite with the same text and size
	/// is reused; otherwise a new one is appended to the shared lists. Every call adds a new Object
	/// and queues a repack.
	/// </summary>
	public Object AddObject(UISprite _sprite, string _text, int _size) {
		//------------------------
		// オブジェクトを作成済みか？
		//------------------------
		if (this.m_go_mesh == null) {
			return null;
		}
		
		//------------------------
		// 表示しようとしているか？
		//------------------------
		if (_text == null) {
			return null;
		}
		
		//------------------------
		// 重複表示でないか？
		//------------------------
		Sprite sprite = FindSprite(_text, _size);
		
		//------------------------
		// 作成
		//------------------------
		if (sprite == null) {
			sprite = new Sprite();
			
			if (sprite.Setup(this.m_list_verts, this.m_list_uvs, this.m_list_cols,
			                 this.m_font, _text, _size, this.m_color, this.m_effect) == false) {
				return null;
			}
			
			
			this.m_spr_list.Add(sprite);
		}
		
		//------------------------
		// オブジェクトを作成
		//------------------------
		Object obj = new Object();
		
		obj.Setup(_sprite, sprite);
		this.m_obj_list.Add(obj);
		
		// The UISprite gets its atlas and name only in the draw phase that follows.
		this.m_need_update = true;
		this.m_go_root.SetActive(true);
		
		return obj;
	}
	
	public Object AddObject(UISprite _sprite, string _text) {
		// Uses the font's own size.
		return AddObject(_sprite, _text, Font.size);
	}
}
