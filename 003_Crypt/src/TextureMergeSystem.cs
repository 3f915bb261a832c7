/*
 * Loads images that share one size, packs each into a cell of a shared atlas texture, and shows
 * them through NGUI sprites. A load request either adds a reference to the slot with the same
 * checksum or claims a free slot in m_merge_list. A slot's index fixes both its atlas and its
 * cell, so slots are reset and reused but never removed. Update polls loading slots, copies
 * finished pixels into cells and rebuilds sprite lists. Queued sprite requests wait until their
 * slot is usable, and are dropped if the slot is freed or reused first.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureMergeSystem : MonoBehaviour
{
	/// <summary>
	/// Gap after each cell on both axes. With 64-pixel images on a 512-pixel atlas the cell step is
	/// 68, so 512 / 68 = 7 cells fit per row.
	/// </summary>
	private const int MERGE_MARGIN_PIXEL = 4;
    [HideInInspector]
    public const string DefaultShader = "lv5Common/Texture Color Alpha For NGUI";

    /// <summary>
    /// Slot lifecycle: Empty is free, and Loading waits for a loader or a given texture. Usable has
    /// pixels in an atlas. Delete has no references left but keeps its pixels, so a new request
    /// with the same checksum can revive it.
    /// </summary>
    public enum Status
    {
        Empty = 0,
        Loading = 1,
        Usable = 2,
        Delete = 3,
    }

    public GameObject   m_LoadingSprite;

    /// <summary>
    /// Shader for atlases built later; if it is still null when the first atlas is built, Update
    /// fills it with DefaultShader.
    /// </summary>
    private Shader      m_request_atlas_shader = null;
    /// <summary>
    /// Set once every slot is Empty or Delete, so the next finished image may redefine the cell
    /// size and grid.
    /// </summary>
    private bool        m_texture_reinit       = false;

    /// <summary>
    /// Size of every shared atlas texture; the cell grid is derived from it only when the grid is
    /// (re)computed in Update.
    /// </summary>
    public int          m_TextureWidth  = 512;
    public int          m_TextureHeight = 512;

    public Texture2D[]  ForEditorViewTexture = new Texture2D[16];
    
    /// <summary>
    /// Writable slot that owns its loader until the loaded pixels are copied, then drops both the
    /// loader and the texture.
    /// </summary>
    private sealed class TexMergeCtxEdit : TexMergeCtx
    {
        public TextureLoader_Base m_loader  = null;
        public Texture2D          m_texture = null;

        public TexMergeCtxEdit()
        {
            Reset();
        }

        public void SetStatus(Status _status)
        {
            m_status = _status;
        }
        public void SetCRC(uint _crc)
        {
            m_crc = _crc;
        }
        public void SetName(string _name)
        {
            m_name = _name;
        }
        public void SetRect(Rect _rect)
        {
            m_rect = _rect;
        }

        /// <summary>
        /// Number of outstanding load requests for this slot's checksum; unloading counts it down.
        /// </summary>
        public int  EditRefCnt
        {
            get { return m_ref_cnt; }
            set { m_ref_cnt = value; }
        }

        public void Reset()
        {
            if (null != m_loader)
            {
                m_loader.Delete();
            }

            m_crc         = 0;
            m_name        = string.Empty;
            m_status      = Status.Empty;
            m_rect        = new Rect(0f, 0f, 0f, 0f);
            m_ref_cnt     = 0;
            m_loader      = null;
            m_texture     = null;
        }
    }

    /// <summary>
    /// The update flag marks a texture whose pixels changed this frame, so Update calls Apply once
    /// per atlas rather than once per image.
    /// </summary>
    private sealed class AtlasEdit
    {
        public Texture2D    texture = null;
        public UIAtlas      atlas   = null;
        public bool         update  = false;
    }

    /// <summary>
    /// crc is copied when the request is made, so Update can tell when the slot has since been
    /// reset or reused for another image.
    /// </summary>
    private sealed class NGUICreateRequest
    {
        public TexMergeCtx              ctx                   = null;
        public uint                     crc                   = 0;
        public UISprite                 sprite                = null;
        public GameObject               loading_obj           = null;
        public TexMergeLoadingCallback  loading_callback      = null;
		public UIAtlas                  indep_atlas           = null;
		public bool						enable_pixel_perfect  = true;    // ピクセル精度適用
    }

    /// <summary>
    /// The slot at index i lives in atlas i / m_max_texture_num at cell i % m_max_texture_num, so
    /// entries are only ever appended.
    /// </summary>
    private List<TexMergeCtxEdit> m_merge_list  = new List<TexMergeCtxEdit>();
    private List<AtlasEdit>       m_atlas_list  = new List<AtlasEdit>();
    /// <summary>
    /// These stay -1 until the first image finishes; a negative m_max_texture_num means the grid is
    /// not yet known.
    /// </summary>
    private int                   m_max_texture_num    = -1;
    private int                   m_texture_one_width  = -1;
    private int                   m_texture_one_height = -1;
    private int                   m_max_texture_width  = -1;
    private int                   m_max_texture_height = -1;

    private List<NGUICreateRequest> m_req_create_ngui  = new List<NGUICreateRequest>();



    /// <summary>
    /// Repeat requests whose loader gives the same checksum share one slot.
    /// </summary>
    public TexMergeCtx   LoadRequestTexture(string _path)
    {
        TextureLoader_AssetLoader asset_loader = new TextureLoader_AssetLoader();
        asset_loader.Initialize(_path);

        return __LoadRequestTexture(asset_loader, null);
    }
    public TexMergeCtx   DownloadCharaImageRequest(string _user_id)
    {
        TextureLoader_CharaImageDownload download_loader = new TextureLoader_CharaImageDownload();
        download_loader.Initialize(_user_id);

        return __LoadRequestTexture(download_loader, null);
    }
   
    /// <summary>
    /// Registers a texture already in memory under a name. The loader only supplies the checksum
    /// and name; it is never started and not kept. Update copies the pixels in on its next run.
    /// </summary>
    public TexMergeCtx   CombineRequestTexture(string _name, Texture2D _tex)
    {
        TextureLoader_AssetLoader asset_loader = new TextureLoader_AssetLoader();
        asset_loader.Initialize(_name);

        return __LoadRequestTexture(asset_loader, _tex);
    }

    /// <summary>
    /// Drops one reference from the slot whose checksum is the CRC32 of the path, so the path must
    /// hash to the value the loader produced.
    /// </summary>
    public void          UnloadRequestTexture(string _path)
    {
        __UnloadRequestTexture(_path, false);
    }
    public void          UnloadRequestTextureAll()
    {
        int load_max = m_merge_list.Count;
        for (int i = 0 ; i < load_max ; i++)
        {
            __UnloadRequestTexture(m_merge_list[i].crc, true);
        }
    }

    /// <summary>
    /// Frees every Delete slot for reuse; its pixels stay in the atlas until another image is
    /// copied into the same cell.
    /// </summary>
    public void          UnloadUnusable()
    {
        int max = m_merge_list.Count;
        for (int i = 0; i < max; i++)
        {
            if (Status.Delete == m_merge_list[i].status)
            {
                m_merge_list[i].Reset();
            }
        }
    }

    /// <summary>
    /// Changes the shader of every shared atlas now and of atlases built later. Independent atlases
    /// made for single sprites keep their own material.
    /// </summary>
    public void          SetUIAtlasShader(string _shader_name)
    {
        Shader shader = ShaderBank.Find(_shader_name, false);
        if (0 < m_atlas_list.Count)
        {
            for (int i = 0; i < m_atlas_list.Count; i++)
            {
                m_atlas_list[i].atlas.spriteMaterial.shader = shader;
            }
        }
        m_request_atlas_shader = shader;
    }
    public void          SetUIAtlasShader(Shader _shader)
    {
        if (0 < m_atlas_list.Count)
        {
            for (int i = 0; i < m_atlas_list.Count; i++)
            {
                m_atlas_list[i].atlas.spriteMaterial.shader = _shader;
            }
        }
        m_request_atlas_shader = _shader;
    }
    public Shader        GetUIAtlasShader()
    {
		if (null == m_request_atlas_shader)
		{
			if (0 < m_atlas_list.Count)
			{
				return m_atlas_list[0].atlas.spriteMaterial.shader;
			}
			return null;
		}
		else
		{
			return m_request_atlas_shader;
		}
    }

    /// <summary>
    /// Linear search: the first shared atlas whose sprite list holds the name wins, and null means
    /// none does.
    /// </summary>
    public UIAtlas       SearchUIAtlas(string _sprite_name)
    {
        int atlas_num = m_atlas_list.Count;
        if (0 < atlas_num)
        {
            for (int i = 0; i < atlas_num; i++)
            {
                if (null != m_atlas_list[i].atlas)
                {
                    List<UIAtlas.Sprite> sprite_list = m_atlas_list[i].atlas.spriteList;
                    if (null != sprite_list)
                    {
                        for (int j = 0; j < sprite_list.Count; j++)
                        {
                            if (_sprite_name == sprite_list[j].name)
                            {
                                return m_atlas_list[i].atlas;
                            }
                        }
                    }
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Looks the slot up by the CRC32 of the context's name, not by its stored checksum.
    /// </summary>
    public void         UnloadRequestTexture(TexMergeCtx _ctx)
    {
        __UnloadRequestTexture(_ctx.name, false);
    }
    public UISprite   CreateRequestNGUIObject(TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, TexMergeLoadingCallback _loading_cb, bool _enable_pixel_perfect = true)
    {
        return __CreateRequestNGUIObject(_ctx, _obj_name, _parent, _pos, _loading_cb, null, _enable_pixel_perfect, null);
    }
    public UISprite   CreateRequestNGUIObject(TexMergeCtx _ctx, GameObject _extern_out_obj, TexMergeLoadingCallback _loading_cb, bool _enable_pixel_perfect = true)
    {
        return __CreateRequestNGUIObject(_ctx, null, null, Vector3.zero, _loading_cb, null, _enable_pixel_perfect, _extern_out_obj);
    }
    /// <summary>
    /// Gives the sprite its own UIAtlas with a material of the given shader; it shares the atlas
    /// texture and sprite list once ready.
    /// </summary>
    public UISprite   CreateRequestNGUIObjectIndependence(Shader _shader, TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, TexMergeLoadingCallback _loading_cb, bool _enable_pixel_perfect = true)
    {
        return __CreateRequestNGUIObject(_ctx, _obj_name, _parent, _pos, _loading_cb, _shader, _enable_pixel_perfect, null);
    }
    public UISprite   CreateRequestNGUIObjectIndependence(string _shader_name, TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, TexMergeLoadingCallback _loading_cb, bool _enable_pixel_perfect = true)
    {
        Shader shader = ShaderBank.Find(_shader_name, false);
        return __CreateRequestNGUIObject(_ctx, _obj_name, _parent, _pos, _loading_cb, shader, _enable_pixel_perfect, null);
    }

    public TexMergeCtx[]    GetMergeCtxList(Status _status)
    {
        List<TexMergeCtx> targets = new List<TexMergeCtx>();
        for (int i = 0, imax = m_merge_list.Count; i < imax; i++)
        {
            if (_status == m_merge_list[i].status)
            {
                targets.Add(m_merge_list[i]);
            }
        }
        return (0 < targets.Count) ? targets.ToArray() : null;
    }



    /// <summary>
    /// Either reuses the slot with the loader's checksum, in which case this loader is never
    /// started, or claims a slot and starts loading.
    /// </summary>
    private TexMergeCtx __LoadRequestTexture(TextureLoader_Base _loader, Texture2D _tex)
    {
        uint crc = _loader.GetCRC();
        TexMergeCtxEdit merge_edit = __SearchContextWhereAll(crc);
		if (null != merge_edit)
        {
            // Delete slots still hold their pixels, so they return straight to Usable without
            // reloading.
            if (Status.Delete == merge_edit.status)
            {
                merge_edit.SetStatus(Status.Usable);
            }
            merge_edit.EditRefCnt++;
            return merge_edit;
        }

        TexMergeCtxEdit target = null;
        int load_max = m_merge_list.Count;
        for (int i = 0 ; i < load_max && null == target ; i++)
        {
            if (Status.Empty == m_merge_list[i].status)
            {
                target = m_merge_list[i];
            }
        }
        if (null == target && 0 < m_max_texture_num)
        {
            // Delete slots are reclaimed only when appending would need a new atlas. Example: 49
            // cells per atlas, one atlas and 49 slots gives 1 <= 49 / 49 = 1, so Delete slots are
            // freed and the search runs again.
            if (m_atlas_list.Count <= load_max / m_max_texture_num)
            {
                UnloadUnusable();
                for (int i = 0 ; i < load_max && null == target ; i++)
                {
                    if (Status.Empty == m_merge_list[i].status)
                    {
                        target = m_merge_list[i];
                    }
                }
            }
        }
        if (null == target)
        {
            target = new TexMergeCtxEdit();
            m_merge_list.Add(target);
        }

        target.SetCRC(crc);
        target.SetName(_loader.GetName());
        target.SetStatus(Status.Loading);
        target.EditRefCnt = 1;

		// With no texture, the loader is started and kept for Update to poll. A given texture is
		// kept instead and counts as finished on the next Update.
		if (null == _tex)
		{
			_loader.LoadRequest();
			target.m_loader  = _loader;
			target.m_texture = null;
		}
		else
		{
			target.m_loader  = null;
			target.m_texture = _tex;
		}

        return target;
    }
    private void        __UnloadRequestTexture(string _path, bool _force)
    {
        uint crc = CRC.CRC32(_path);
        __UnloadRequestTexture(crc, _force);
    }
    /// <summary>
    /// Counts a reference down, or sets it to zero when forced, and acts only when the count is no
    /// longer positive.
    /// </summary>
    private void        __UnloadRequestTexture(uint _crc, bool _force)
    {
        TexMergeCtxEdit result = __SearchContextWhereAll(_crc);
        if (null != result)
        {
            if (_force)
            {
                result.EditRefCnt = 0;
            }
            else
            {
                result.EditRefCnt--;
            }
            if (0 < result.EditRefCnt)
            {
                return;
            }

            // Usable slots are parked as Delete so a later request can revive their pixels.
            // Loading slots are reset, which deletes their loader, and their waiting sprite
            // requests are dropped by Update.
            if (Status.Usable == result.status)
            {
                result.SetStatus(Status.Delete);
            }
            else
            {
                result.Reset();
            }

            // When no slot is Loading or Usable, the next finished image may choose a new cell
            // size; a size change clears all atlases.
            bool reinit = true;
            int load_max = m_merge_list.Count;
            for (int i = 0 ; i < load_max ; i++)
            {
                if (Status.Empty != m_merge_list[i].status
                && Status.Delete != m_merge_list[i].status)
                {
                    reinit = false;
                    break;
                }
            }
            if (0 >= m_merge_list.Count || reinit)
            {
                Debug.Log("[Info] Texture Merge All Unload.");
                m_texture_reinit = true;
            }
        }
    }

    private TexMergeCtxEdit __SearchContextWhereAll(uint _crc)
    {
        int load_max = m_merge_list.Count;
        for (int i = 0 ; i < load_max ; i++)
        {
            if (_crc == m_merge_list[i].crc)
            {
                return m_merge_list[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Prepares the target object with a hidden UISprite and an optional loading placeholder, then
    /// queues a request that Update finishes once the slot is usable.
    /// </summary>
    private UISprite   __CreateRequestNGUIObject(TexMergeCtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, TexMergeLoadingCallback _loading_cb, Shader _indep_shader, bool _enable_pixel_perfect, GameObject _extern_out_obj)
    {
        NGUICreateRequest req = new NGUICreateRequest();

        req.ctx = _ctx;
        req.crc = _ctx.crc;
        GameObject target_obj = _extern_out_obj;
        Vector3    pos        = _pos;
        if(null == target_obj)
        {
            GameObject org_obj = new GameObject();
            target_obj = Object.Instantiate(org_obj) as GameObject;
			Destroy(org_obj);
            target_obj.name = _obj_name;
        }
        else
        {
            // An external object keeps its current local position, and _pos is ignored.
            pos = target_obj.transform.localPosition;
        }

        if (null != _parent)
        {
            target_obj.layer = _parent.layer;
            target_obj.transform.parent = _parent.transform;
        }
        target_obj.transform.localPosition = pos;

        UISprite sprite = target_obj.GetComponent<UISprite>();
        if (null == sprite)
        {
            sprite = target_obj.AddComponent<UISprite>();
        }
        // Hidden until an atlas and sprite name are assigned.
        sprite.enabled = false;

        req.sprite = sprite;
        req.enable_pixel_perfect = _enable_pixel_perfect;

		if (null != _indep_shader)
        {
            UIAtlas atlas = target_obj.AddComponent<UIAtlas>();
            atlas.spriteMaterial = new Material(_indep_shader);
            req.indep_atlas = atlas;
        }

        // The placeholder is made only while the slot is Loading, under the same parent and at the
        // same position. It is destroyed when the request completes or is dropped.
        if (null != m_LoadingSprite && Status.Loading == _ctx.status)
        {
            req.loading_obj = (GameObject.Instantiate(m_LoadingSprite)) as GameObject;
            req.loading_obj.transform.parent        = target_obj.transform.parent;
            req.loading_obj.transform.localPosition = pos;

            UIWidget widget = req.loading_obj.GetComponent<UIWidget>();
			if (null != widget && req.enable_pixel_perfect)
	        {
		        widget.MakePixelPerfect();
	        }
        }
        req.loading_callback = _loading_cb;

        // A request on a Delete slot stays queued until the slot is revived or freed.
        m_req_create_ngui.Add(req);

        // A usable slot completes at once through the request just added at the end of the queue,
        // so the returned sprite is already shown.
        if (Status.Usable == _ctx.status)
        {
            __UpdateCreateRequest(m_req_create_ngui.Count-1);
        }
        
        return sprite;
    }

    /// <summary>
    /// Destroys each shared atlas's texture, material and component; independent atlases on sprite
    /// objects are not touched here.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0, imax = m_atlas_list.Count; i < imax; i++)
        {
            Destroy(m_atlas_list[i].texture);
            Destroy(m_atlas_list[i].atlas.spriteMaterial);
            Destroy(m_atlas_list[i].atlas);
        }
        m_atlas_list.Clear();
    }
    /// <summary>
    /// Runs three passes each frame: merge finished images into atlases, upload changed atlas
    /// textures, then serve queued sprite requests.
    /// </summary>
    void Update()
    {
        int max_merge = m_merge_list.Count;
        for (int i = 0; i < max_merge; i++)
        {
            TexMergeCtxEdit merge_target = m_merge_list[i];
			if (merge_target.status != Status.Loading) {
				continue;
			}

			bool	is_completed = false;
			Texture2D loadtex	 = null;

			if(merge_target.m_loader != null && merge_target.m_loader.IsDone()) {
				loadtex = merge_target.m_loader.GetTexture();
				is_completed = true;
			}
			// A texture given directly takes precedence over a loader result.
			if(merge_target.m_texture != null) {
				loadtex = merge_target.m_texture;
				is_completed = true;
			}
			if (is_completed)
			{
				if(loadtex != null) {
					if (0 > m_max_texture_num || m_texture_reinit)
					{
						// A new cell size invalidates old cells, so every shared atlas is cleared
						// to transparent.
						if (m_texture_one_width != loadtex.width || m_texture_one_height != loadtex.height)
						{
							for(int j=0 , jmax = m_atlas_list.Count ; j<jmax ; j++)
							{
								UIAtlas atlas = m_atlas_list[j].atlas;
								if(atlas != null) {
									Texture2D tex = atlas.texture as Texture2D;
									if(tex != null) {
										for(int y=0 ; y<tex.height ; y++)
										{
											for(int x=0 ; x<tex.width ; x++)
											{
												tex.SetPixel(x, y, new Color(0.0f,0.0f,0.0f,0.0f));
											}
										}
									}
								}
							}
							// Slots kept as Delete lost their pixels and cells, so they are freed.
							for(int j=0 , jmax = m_merge_list.Count ; j<jmax ; j++)
							{
								if (Status.Delete == m_merge_list[j].status)
								{
									m_merge_list[j].Reset();
								}
							}
						}

						m_texture_one_width  = loadtex.width;
						m_texture_one_height = loadtex.height;
						// Cell counts include the margin: 60-pixel images on 512 give 512 / 64 = 8
						// each way, so 64 cells per atlas.
						m_max_texture_width  = m_TextureWidth  / (loadtex.width  + MERGE_MARGIN_PIXEL);
                        m_max_texture_height = m_TextureHeight / (loadtex.height + MERGE_MARGIN_PIXEL);
						m_max_texture_num    = m_max_texture_width * m_max_texture_height;
						m_texture_reinit     = false;
					}
					else if(m_texture_one_width != loadtex.width || m_texture_one_height != loadtex.height)
					{
						Debug.LogError("ERROR!!! TextureMerge Size is Different ->" + loadtex.name + ", m_texture_one_width = " + m_texture_one_width + ", m_texture_one_height = " + m_texture_one_height);
						merge_target.Reset();
						continue;
					}

					// With 64 cells per atlas, slot 70 goes to atlas 70 / 64 = 1. Any missing
					// atlases up to that index are created on this component and cleared to
					// transparent.
					int atlas_id = i / m_max_texture_num;
					while(m_atlas_list.Count <= atlas_id)
					{
						// テクスチャが足りてない場合足りてない枚数分追加
						Texture2D tex = new Texture2D(m_TextureWidth, m_TextureHeight, TextureFormat.ARGB32, false);
						tex.wrapMode = TextureWrapMode.Clamp;
						for(int y=0 ; y<tex.height ; y++)
						{
							for(int x=0 ; x<tex.width ; x++)
							{
                                tex.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f, 0.0f));
							}
						}
						UIAtlas atlas = gameObject.AddComponent<UIAtlas>();
						if(null == m_request_atlas_shader)
						{
							m_request_atlas_shader = ShaderBank.Find(DefaultShader, false);
						}

						atlas.spriteMaterial = new Material(m_request_atlas_shader);
						atlas.spriteMaterial.mainTexture = tex;

						AtlasEdit _atlas_edit = new AtlasEdit();
						_atlas_edit.texture = tex;
						_atlas_edit.atlas   = atlas;

						m_atlas_list.Add(_atlas_edit);
					}

					// アトラスの位置を決める
					int px = (i % m_max_texture_width) * (loadtex.width + MERGE_MARGIN_PIXEL);
                    // The modulo on rows maps a global slot index into its own atlas. With
                    // 64-pixel images at 7 per row, slot 10 lands at px 3 * 68 = 204 and py 1 * 68
                    // = 68.
                    int py = ((i / m_max_texture_width) % m_max_texture_height) * (loadtex.height + MERGE_MARGIN_PIXEL);
					Texture2D targettex = m_atlas_list[atlas_id].texture;
					for(int y=0 ; y<loadtex.height ; y++)
					{
						for(int x=0 ; x<loadtex.width ; x++)
						{
							targettex.SetPixel(x + px, y + py, loadtex.GetPixel(x, y));
						}
					}
					
					// アトラスのフレーム座標を決定
					merge_target.SetRect(new Rect(px, py, px + loadtex.width, py + loadtex.height));
					
					// アトラスのリストを更新
					List<UIAtlas.Sprite> atlases = new List<UIAtlas.Sprite>();
					// The atlas's whole sprite list is rebuilt from every slot mapped to it, using
					// each slot's current name whatever its status.
					int spr_index_min = atlas_id * m_max_texture_num;
					int spr_index_max = spr_index_min + m_max_texture_num;
					for(int j = spr_index_min; j < spr_index_max && j < m_merge_list.Count ; j++) {
						int i2 = j - spr_index_min;
						UIAtlas.Sprite sp = new UIAtlas.Sprite();
						sp.name = m_merge_list[j].name;
						
						int sp_px = (i2 % m_max_texture_width) * (m_texture_one_width + MERGE_MARGIN_PIXEL);
                        int sp_py = ((i2 / m_max_texture_width) % m_max_texture_height) * (m_texture_one_height + MERGE_MARGIN_PIXEL);
						// outer's y is mirrored against the atlas height; in the example above,
						// 512 - (68 + 64) = 380.
						sp.outer = new Rect(sp_px, m_TextureHeight - (sp_py + m_texture_one_height), m_texture_one_width, m_texture_one_height);

						sp.inner = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
						atlases.Add(sp);
					}
					m_atlas_list[atlas_id].atlas.spriteList = atlases;
					m_atlas_list[atlas_id].update = true;
					
					if (null != merge_target.m_loader)
					{
						merge_target.m_loader.Delete();
					}
					merge_target.SetStatus(Status.Usable);
					merge_target.m_loader = null;
					merge_target.m_texture = null;
				} else {
					// A finished load with no texture drops one reference per frame. With two
					// references, the slot stays Loading for one more frame, then is reset.
					__UnloadRequestTexture(merge_target.crc, false);
				}
			}
        }

        // SetPixel changes reach the GPU copy only after Apply, so each changed atlas is uploaded
        // once here.
        int amax = m_atlas_list.Count;
        for(int i=0 ; i<amax ; i++)
        {
            if(m_atlas_list[i].update)
            {
                m_atlas_list[i].texture.Apply();
                m_atlas_list[i].update = false;
            }
        }

		// Walks backward because requests are removed by index, both here and inside
		// __UpdateCreateRequest.
		for(int i = m_req_create_ngui.Count - 1; 0 <= i; i--)
		{
			NGUICreateRequest req = m_req_create_ngui[i];
            if (req.crc != req.ctx.crc || Status.Empty == req.ctx.status)
            {
                // The slot was reset or reused for another image, so the request is dropped.
                Object.Destroy(req.loading_obj);
                m_req_create_ngui.RemoveAt(i);
            }
            else if (Status.Usable == req.ctx.status)
            {
                __UpdateCreateRequest(i);
            }
            else if (Status.Loading == req.ctx.status)
            {
                // Runs every frame while the slot is loading. The callback gets the placeholder,
                // which is null without m_LoadingSprite.
                if (null != req.loading_callback)
                {
                    req.loading_callback(req.loading_obj);
                }
            }
        }
	}

    /// <summary>
    /// Finds the slot's index by reference to get its atlas, then points the sprite at that atlas
    /// or at its own independent one. It shows the sprite and removes the request; a slot that is
    /// not usable leaves the request queued.
    /// </summary>
    private void        __UpdateCreateRequest(int _req_index)
    {
        NGUICreateRequest req = m_req_create_ngui[_req_index];
        if (Status.Usable == req.ctx.status)
        {
            int atlas_id = -1;

            // A destroyed sprite fails Unity's null check, so the request is only removed.
            if (req.sprite)
            {
                for (int i = 0, imax = m_merge_list.Count; i < imax && 0 > atlas_id; i++)
                {
                    if (req.ctx == m_merge_list[i])
                    {
                        atlas_id = i / m_max_texture_num;
                    }
                }

                if (null != req.indep_atlas)
                {
                    req.indep_atlas.spriteMaterial.mainTexture = m_atlas_list[atlas_id].atlas.spriteMaterial.mainTexture;

                    req.indep_atlas.spriteList = m_atlas_list[atlas_id].atlas.spriteList;
                    req.sprite.atlas = req.indep_atlas;
                }
                else
                {
                    req.sprite.atlas = m_atlas_list[atlas_id].atlas;
                }

                req.sprite.spriteName = req.ctx.name;
                req.sprite.CreatePanel();
				if (req.enable_pixel_perfect)
	                req.sprite.MakePixelPerfect();
                req.sprite.enabled = true;

                Object.Destroy(req.loading_obj);
            }
            m_req_create_ngui.RemoveAt(_req_index);
        }
    }
}
