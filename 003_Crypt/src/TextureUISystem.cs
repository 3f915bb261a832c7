/*
 * Keeps a reference-counted cache of textures loaded asynchronously through loader objects, keyed
 * by CRC, and turns each finished texture into a one-sprite UIAtlas so NGUI UISprites can show it.
 * Load calls add an entry or reuse an existing one, and unload calls lower its count. At zero, a
 * Usable entry becomes Delete and stays cached, while any other entry is reset at once. Each
 * frame, Update polls loaders, builds at most one atlas, marks that entry Usable, and then
 * completes any queued sprite requests whose texture is ready. Sprites are created hidden and
 * enabled only once their atlas and sprite name are set.
 */
using UnityEngine;
using System.Collections.Generic;

/* 
	TextureUISystem : テクスチャをUIオブジェクトで表示するサポート
	
	＊適用事例＊
	アセットバンドル等、非同期でダウンロードする画像素材をNGUI(http://www.tasharen.com/?page_id=101))のUIで表示する場合
	
	＊特徴＊
	テクスチャをUISpriteで表示できるようにするモードに対応している
	・NGUIのAtlasを自動で作成して経由することができる
	・キャッシュ
	 -同テクスチャをUISpriteに利用している場合はUIのAtlasはUISpriteに引き渡して利用
	 -UISpriteに利用しなくなった場合はキャッシュクリアするまで所有
	 -キャッシュを溢れた場合は最も古いものを削除
	 -それ以上の描画物が必要ならUnloadRequestTexture
*/

public class TextureUISystem : MonoBehaviour
{
	/// <summary>
	/// Used when a caller passes no shader, and always used for the material of atlases built in
	/// Update.
	/// </summary>
	[HideInInspector]
	public const string DefaultShader = "lv5Common/Texture Color Alpha For NGUI"; //<デフォルト指定のシェーダ
	
	/// <summary>
	/// Delete entries still hold their atlas and count toward the cache limit, and a new load of
	/// the same CRC brings them back to Usable.
	/// </summary>
	public enum Status
	{
		Empty,   //<enum初期値
		Loading, //<ロード中
		Usable,  //<ロードが終わって使用可能
		Delete,  //<使用はされていないが未ロードはしていない状態
	};

	/// <summary>
	/// When set, a copy is shown at the sprite's position while its texture is loading, and it is
	/// destroyed when the request completes or is dropped.
	/// </summary>
	public GameObject m_LoadingSprite; //<ロード中の表示に使うGameObject

	/// <summary>
	/// Writable form of TexUICtx kept in m_texture_list; callers only ever receive it typed as
	/// TexUICtx.
	/// </summary>
	private class TexUICtxEdit : TexUICtx
	{
		/// <summary>
		/// Raised by each load of the same CRC and lowered by each unload; a forced unload sets it
		/// to 0.
		/// </summary>
		public int m_ref; //<参照カウンタ
		public TextureLoader_Base m_loader;
		public UIAtlas m_atlas; //AtlasSpriteに持たせるときはここにジェネったものを保持する
		
		//初期化
		public TexUICtxEdit()
		{
			Reset();
		}
		
		//ステータス変更
		public void SetStatus(Status _status)
		{
			m_status = _status;
		}
		
		//CRC変更
		public void SetCRC(uint _crc)
		{
			m_crc = _crc;
		}
		
		//name変更
		public void SetName(string _name)
		{
			m_name = _name;
		}
		
		//リセット
		public void Reset()
		{
			// Destroys the generated atlas material and component and deletes the loader. Status
			// becomes Empty and the CRC becomes 0, which makes Update drop queued sprite requests
			// that hold this entry.
			if(m_atlas != null)
			{
				Object.Destroy(m_atlas.spriteMaterial);
				Object.Destroy(m_atlas);
			}
			if(m_loader != null)
			{
				m_loader.Delete();
			}
			m_crc = 0;
			m_name = string.Empty;
			m_status = Status.Empty;
			m_ref = 0;
			m_loader = null;
			m_atlas = null;
		}
	};
	
	/// <summary>
	/// Pairs a texture CRC with a shader; several of these can exist for one CRC, and Update points
	/// all of them at the same UIAtlas.
	/// </summary>
	private class AtlasCtx
	{
		public uint m_atlas_crc;   //<作ってあるテクスチャに対するcrc値
		public UIAtlas m_atlas;    //<作ってあるテクスチャに対するUIAtlas
		public Shader m_shader;    //<作ってあるテクスチャに対するShader
		
		public AtlasCtx(){}
	};
	
	/// <summary>
	/// Pending sprite setup that waits in m_req_create_ngui until its context becomes Usable.
	/// </summary>
	private class NGUICreateRequest
	{
		public TexUICtx ctx;
		public UISprite sprite;
		public GameObject loading_obj; //<ローディング中に表示するオブジェクト
		public AtlasCtx atlas_ctx;
		public bool enable_pixel_perfect = true;
	};
	
	/// <summary>
	/// Entries are appended in load order, so entries nearer the front are older; eviction depends
	/// on this.
	/// </summary>
	private List<TexUICtxEdit> m_texture_list = new List<TexUICtxEdit>();
	private List<AtlasCtx> m_atlas_list = new List<AtlasCtx>();
	
	/// <summary>
	/// Number of Delete entries allowed to stay; it starts at 0, so until SetCacheNum is called
	/// every unused entry is evicted right after unload.
	/// </summary>
	private int m_cache_num; //<キャッシュ上限数
	private List<NGUICreateRequest> m_req_create_ngui = new List<NGUICreateRequest>(); //<NGUIAtlas作成依頼一覧
	
	//テクスチャロードを開始する
	public TexUICtx LoadRequestTexture(string _path)
	{
		TextureLoader_AssetLoader loader = new TextureLoader_AssetLoader();
		loader.Initialize(_path);
		
		return __LoadRequestTexture(loader);
	}
	
	//キャラクタ画像をロードする(※キャラクタ画像ファイルを展開する用途)
	public TexUICtx DownloadCharaImageRequest(string _user_id)
	{
		TextureLoader_CharaImageDownload loader = new TextureLoader_CharaImageDownload();
		loader.Initialize(_user_id);
		
		return __LoadRequestTexture(loader);
	}

	//テクスチャのアンロード要求(同テクスチャをUISpriteで利用している場合は利用し続ける)
	public void UnloadRequestTexture(string _path)
	{
		__UnloadRequestTexture(_path, false);
	}
	
	//テクスチャを強制アンロード
	public void UnloadRequestTextureAll()
	{
		// The CRCs are copied first because each unload can remove entries from m_texture_list,
		// which would shift indices during a direct loop.
		List<uint> crc_list = new List<uint>();
		for(int i=0; i<m_texture_list.Count; i++)
		{
			crc_list.Add(m_texture_list[i].crc);
		}
		for(int i=0; i<crc_list.Count; i++)
		{
			__UnloadRequestTexture(crc_list[i], true);
		}
	}
	
	//テクスチャのアンロード要求(TexUICtxの方)
	public void UnloadRequestTexture(TexUICtx _ctx)
	{
		// Unloads by the context's name, which is hashed with CRC.CRC32 before lookup.
		__UnloadRequestTexture(_ctx.name, false);
	}
	
	//NGUI::AtlasSpriteの作成を要求 ※エラーの場合はnullが返る
	public UISprite CreateRequestNGUIObject(TexUICtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, Shader _shader=null, bool _enable_pixel_perfect = true)
	{
		return __CreateRequestNGUIObject(_ctx, _obj_name, _parent, _pos, null, _shader, _enable_pixel_perfect);
	}
	
	//外部オブジェクトへのNGUI::AtlasSpriteの作成を要求 ※エラーの場合はnullが返る
	public UISprite CreateRequestNGUIObject(TexUICtx _ctx, GameObject _extern_out_obj, Shader _shader = null, bool _enable_pixel_perfect = true)
	{
		return __CreateRequestNGUIObject(_ctx, null, null, Vector3.zero, _extern_out_obj, _shader, _enable_pixel_perfect);
	}
	
	//キャッシュ状況の設定
	public void SetCacheNum(int _cache_num)
	{
		m_cache_num = _cache_num;
		// Lowering the limit evicts surplus Delete entries immediately.
		__UnusedUnload();
	}
	
	//テクスチャをロードする
	// 既にロード済みのCRCがあれば参照カウンタを増やして使い回し、なければ新規にロードを開始する。
	// NGUI::AtlasSpriteは今積んであるCRCに対応したAtlationSpriteを作る
	// 注意
	//  UnloadRequestでUnloadした場合はリストからは削除されない。
	//  キャッシュオーバーした場合は古い画像から抹消される。
	private TexUICtx __LoadRequestTexture(TextureLoader_Base _loader)
	{
		// A second request with the same CRC returns the same context with m_ref 2 and starts no
		// new load.
		uint crc = _loader.GetCRC();
		TexUICtxEdit ctx = __SearchContext(crc);
		if(ctx != null)
		{
			if(ctx.status == Status.Delete)
			{
				ctx.SetStatus(Status.Usable);
			}
			ctx.m_ref ++;
			return ctx;
		}
		
		ctx = new TexUICtxEdit();
		m_texture_list.Add(ctx);
		ctx.SetCRC(crc);
		ctx.SetName(_loader.GetName());
		ctx.SetStatus(Status.Loading);
		ctx.m_ref = 1;
		// The loader is kept until Update sees IsDone and takes its texture.
		_loader.LoadRequest();
		ctx.m_loader = _loader;
		
		return ctx;
	}
	
	//テクスチャのアンロード要求(path)
	private void __UnloadRequestTexture(string _path, bool _force)
	{
		uint crc = CRC.CRC32(_path);
		__UnloadRequestTexture(crc, _force);
	}
	
	//テクスチャのアンロード要求
	private void __UnloadRequestTexture(uint _crc, bool _force)
	{
		TexUICtxEdit ctx = __SearchContext(_crc);
		if(ctx != null)
		{
			if(_force)
			{
				// A forced unload ignores the remaining references.
				ctx.m_ref = 0;
			} else {
				--ctx.m_ref;
			}
			// 完全に参照カウンタが0になるまで使い続ける
			if(0 < ctx.m_ref)
			{
				return;
			}
			
			// A Usable texture is kept as cache; a Loading entry is reset, which deletes its
			// loader but leaves the entry in the list as Empty.
			if(ctx.status == Status.Usable)
			{
				ctx.SetStatus(Status.Delete);
			} else {
				ctx.Reset();
			}

			__UnusedUnload();
		}
	}
	
	//未使用画像の削除
	private void __UnusedUnload()
	{
		//削除されるまで待ってる枚数を取る
		int die_num = 0;
		for(int i=0; i<m_texture_list.Count; i++)
		{
			if(m_texture_list[i].status == Status.Delete)
			{
				die_num ++;
			}
		}
		//キャッシュ限界数以下なら何もしないで終了
		if(die_num <= m_cache_num)
		{
			return;
		}

		//--------------------------
		// アンロード予定枚数だけループ
		// ＊リストの先頭(古いもの)からアンロード
		//--------------------------
		for(int i=(die_num-m_cache_num), ix=0; ix<i; ix++)
		{
			// Each pass removes the first Delete entry, which is the oldest. With 5 Delete entries
			// and m_cache_num 3, two passes remove the two oldest.
			bool erase_finish = false;
			// ＊アンロードされてない、ステータスがdeleteのものが対象
			for(int j=0; !erase_finish && j<m_texture_list.Count; j++)
			{
				if(m_texture_list[j].status == Status.Delete)
				{
					// テクスチャに対するアトラスを削除する
					for(int k=m_atlas_list.Count-1; 0<=k; k--)
					{
						// 該当テクスチャが使用しているUIAtlasはここで捨てている
						if(m_atlas_list[k].m_atlas_crc == m_texture_list[j].crc)
						{
							// This only drops bookkeeping; the UIAtlas itself is destroyed by
							// ctx.Reset just below.
							m_atlas_list.RemoveAt(k);
						}
					}
				
					TexUICtxEdit ctx = m_texture_list[j];
					ctx.Reset();
					// The inner loop stops here because removal shifts the later indices.
					m_texture_list.RemoveAt(j);
					erase_finish = true;
				}
			}
		}
	}
	
	//CRCの一致したTexAtlasContextを取得する
	private TexUICtxEdit __SearchContext(uint _crc)
	{
		// Linear scan that returns the first match.
		for(int i=m_texture_list.Count, j=0; j<i; j++)
		{
			if(m_texture_list[j].crc == _crc)
			{
				return m_texture_list[j];
			}
		}
		return null;
	}
	
	//指定CRC/指定Shaderの一致するアトラスを探す
	private AtlasCtx __SearchAtlas(uint _crc, Shader _shader)
	{
		// A match needs the same CRC and the same Shader reference.
		for(int i=m_atlas_list.Count, j=0; j<i; j++)
		{
			AtlasCtx atlas = m_atlas_list[j];
			if(atlas.m_atlas_crc == _crc && atlas.m_shader == _shader)
			{
				return atlas;
			}
		}
		return null;
	}
	

	// NGUI::UISpriteの作成を要求
	// 要求をスタックして後々の反映待ち
	// ここでは、AtlasSpriteに渡すテクスチャ情報を作っている
	// _extern_out_obj
	//  外部の呼び出し元がUISpriteを持っている場合の情報を持ったUIオブジェクトを指定できる
	// enable_pixel_perfect
	//  MakePixelPerfect()を利用するか
	//  利用しない場合はUIスケールをかけている場合にサイズがずれるので注意
	private UISprite __CreateRequestNGUIObject(TexUICtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, GameObject _extern_out_obj, Shader _shader, bool _enable_pixel_perfect)
	{
		TexUICtxEdit edit_ctx = __SearchContext(_ctx.crc);
		// Loading entries are accepted and queued; missing or Delete entries give null.
		if(edit_ctx == null || edit_ctx.status == Status.Delete)
		{
			return null;
		}
		
		// 事前判定
		Shader shader = _shader;
		if(shader == null)
		{
			shader = ShaderBank.Find(DefaultShader);
		}
		
		// 要求
		NGUICreateRequest req = new NGUICreateRequest();
		req.ctx = _ctx;
		
		// 指定オブジェクトがない場合は自動生成
		GameObject out_obj = _extern_out_obj;
		Vector3 pos = _pos;
		if(out_obj == null)
		{
			GameObject base_obj = new GameObject();
			// A fresh GameObject is cloned and the temporary original destroyed; the clone then
			// gets the requested name.
			out_obj = (GameObject)Object.Instantiate(base_obj);
			Object.Destroy(base_obj);
			out_obj.name = _obj_name;
		} else {
			// An external object keeps its own local position, and _pos is ignored.
			pos = out_obj.transform.localPosition;
		}
		//親をつける
		if(_parent != null)
		{
			// The external-object overload passes no parent, so that object stays where it is.
			out_obj.layer = _parent.layer;
			out_obj.transform.parent = _parent.transform;
		}
		out_obj.transform.localPosition = pos;
		
		// コンポーネント生成
		UISprite sprite = out_obj.GetComponent<UISprite>();
		if(sprite == null)
		{
			sprite = out_obj.AddComponent<UISprite>();
		}
		
		// アトラス引き当て
		AtlasCtx atlas = __SearchAtlas(_ctx.crc, shader);
		if(atlas == null)
		{
			AtlasCtx create_atlas = new AtlasCtx();
			create_atlas.m_atlas_crc = _ctx.crc;
			// This is still null while the texture loads; Update fills it in for every AtlasCtx
			// with this CRC.
			create_atlas.m_atlas = edit_ctx.m_atlas;
			create_atlas.m_shader = shader;
			m_atlas_list.Add(create_atlas);
			atlas = create_atlas;
		}
		
		// コンポーネントの初期設定
		sprite.enabled = false;
		req.sprite = sprite;
		req.enable_pixel_perfect = _enable_pixel_perfect;
		req.atlas_ctx = atlas;
		
		//--------------------------
		// ローディングオブジェクト作成
		//--------------------------
		if(m_LoadingSprite != null && _ctx.status == Status.Loading)
		{
			// Placed under the sprite's parent at the same position, so it shows in the sprite's
			// place.
			req.loading_obj = (GameObject)Object.Instantiate(m_LoadingSprite);
			req.loading_obj.transform.parent = out_obj.transform.parent;
			req.loading_obj.transform.localPosition = pos;
			UIWidget widget = req.loading_obj.GetComponent<UIWidget>();
			if(widget != null && req.enable_pixel_perfect)
			{
				widget.MakePixelPerfect();
			}
		}
		
		m_req_create_ngui.Add(req);
		
		//材料が揃ってる場合は即時反映
		if(_ctx.status == Status.Usable)
		{
			// The request just added is last in the list, so a ready texture is applied before
			// returning.
			__UpdateCreateRequest(m_req_create_ngui.Count-1);
		}
		
		return sprite;
	}
	
	//削除時の処理
	private void OnDestroy()
	{
		// Forces every cached entry's count to 0 so everything is unloaded.
		UnloadRequestTextureAll();
	}
	
	// 更新処理
	// フレームごとにロードが完了した画像を1枚ずつUIAtlas化していく
	private void Update()
	{
		// ロードが完了したものをUIAtlas化する
		bool atlas_create = false;
		for(int i=m_texture_list.Count, j=0; j<i; j++)
		{
			TexUICtxEdit ctx = m_texture_list[j];
			if(ctx.status != Status.Loading) {continue;}
			if(ctx.m_loader == null) {continue;}
			
			// A finished loader with a null texture releases one reference; if that was the last,
			// the entry resets to Empty and its pending requests are dropped.
			if(ctx.m_loader.IsDone())
			{
				Texture2D texture = ctx.m_loader.GetTexture();
				if(texture != null)
				{
					//1フレームに作成するアトラスは1つまで
					if(atlas_create == false)
					{
						//新規作成と作成済みの生成したアトラスの差し替え
						UIAtlas atlas = gameObject.AddComponent<UIAtlas>();
						atlas.spriteMaterial = new Material(ShaderBank.Find(DefaultShader));
						atlas.spriteMaterial.mainTexture = texture;
						List<UIAtlas.Sprite> sprlist = new List<UIAtlas.Sprite>();
						UIAtlas.Sprite spr = new UIAtlas.Sprite();
						spr.name = texture.name;
						// The single sprite covers the whole texture and has no inner border.
						spr.outer = new Rect(0 , 0 , texture.width, texture.height);
						spr.inner = new Rect(0, 0, 0, 0);
						sprlist.Add(spr);
						atlas.spriteList = sprlist;
						//同期した使用中のatlasをここで張り替える
						for(int k=m_atlas_list.Count, n=0; n<k; n++)
						{
							if(m_atlas_list[n].m_atlas_crc == ctx.crc)
							{
								m_atlas_list[n].m_atlas = atlas;
							}
						}
						ctx.m_atlas = atlas;
						
						// The loader is deleted once its texture is taken and then cleared, so a
						// later Reset does not delete it again.
						ctx.m_loader.Delete();
						
						ctx.SetStatus(Status.Usable);
						ctx.m_loader = null;
						atlas_create = true;
					}
				} else {
					//_crcから探索
					__UnloadRequestTexture(ctx.crc, false);
				}
			}
		}
		
		//--------------------------
		// UI表示物作成要求
		//＊描画材料が揃った段階で更新する形で対応
		//--------------------------
		for(int i=m_req_create_ngui.Count-1; 0<=i; i--)
		{
			NGUICreateRequest req = m_req_create_ngui[i];
			if(req.ctx.status == Status.Empty)
			{
				// The texture was unloaded or failed to load, so the request is dropped.
				Destroy(req.loading_obj);
				m_req_create_ngui.RemoveAt(i);
				continue;
			}
			if(req.ctx.status != Status.Usable) {continue;}
			
			__UpdateCreateRequest(i);
		}
	}

	//--------------------------
	// UISpriteへの値のセット
	//--------------------------
	private void __UpdateCreateRequest(int _req_index)
	{
		NGUICreateRequest req = m_req_create_ngui[_req_index];
		if(req.ctx.status == Status.Usable)
		{
			// Unity object truthiness: false once the sprite has been destroyed.
			if(req.sprite)
			{
				// UIAtlas
				if(req.atlas_ctx != null && req.atlas_ctx.m_atlas != null)
				{
					req.sprite.atlas = req.atlas_ctx.m_atlas;
					
					req.sprite.atlas.spriteMaterial.shader = req.atlas_ctx.m_shader;
					req.sprite.atlas.spriteMaterial.name = req.atlas_ctx.m_shader.name;
					
					Texture texture = req.sprite.atlas.texture;
					if(texture != null)
					{
						// Matches the one sprite that Update named after the texture.
						req.sprite.spriteName = texture.name;
						req.sprite.CreatePanel();
						if(req.enable_pixel_perfect)
						{
							req.sprite.MakePixelPerfect();
						}
						req.sprite.enabled = true;
					}
				}
				// The loading object is removed and the request dropped even when no atlas was
				// available.
				Destroy(req.loading_obj);
			}
			
			m_req_create_ngui.RemoveAt(_req_index);
		}
	}
}
