/*
 * Renders an isolated copy of a GameObject into an offscreen texture, can show that texture on an
 * NGUI UITexture, and separately grabs the whole screen. A request either runs at once or is
 * queued on the single persistent instance. That instance's Update waits for an optional loading
 * check and a one-frame delay, then calls __CaptureRequestExecute. It clones the object onto the
 * Capture layer, fits an orthographic camera to the clone's mesh bounds or copies a given camera,
 * renders, and passes to __AfterCapture, which reads the pixels back, restores alpha and destroys
 * the temporaries. The returned context is shared by caller, queue and NGUI requests, and its
 * status moves from Prepare to Usable or Failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------
// 簡易キャプチャ
//----------------------------------------------
public partial class EasyCapture : MonoBehaviour
{
	//---------------------------------------
	// 仕様
	//---------------------------------------
	public enum Status
	{
		Prepare, // 準備中
		Usable,  // 使用可能
		Failed,  // 失敗
	};

	/// <summary>
	/// Called with the object being captured; the returned names pick descendants of the clone, the
	/// first match per name, whose meshes alone set the framing bounds, and null means the whole
	/// clone is used.
	/// </summary>
	public delegate string[] FuncPosObjectName( GameObject _obj );

	//---------------------------------------
	// クラス
	//---------------------------------------

	protected class EasyCapCtxEdit : EasyCapCtx
	{
		/// <summary>
		/// The clone made for this capture; __AfterCapture destroys it once the render is done.
		/// </summary>
		public  GameObject		target_obj;		// 対象オブジェクト
		public	Camera			camera;			// キャプチャ用カメラ
		/// <summary>
		/// Exists only between the render and the readback in __AfterCapture, which destroys it.
		/// </summary>
		public	RenderTexture	render_tex;		// レンダーテクスチャ
		public	bool			is_compress;	// テクスチャを圧縮するか

		public EasyCapCtxEdit()
		{
			Reset();
		}
		public void SetStatus( Status _status ){ m_status = _status; }
		public void SetTexture( Texture2D _tex ){ m_texture = _tex; }
		public override void Destroy(){ Reset(); }
		/// <summary>
		/// Destroys the owned Texture2D before clearing the fields, so Destroy on a context frees
		/// its texture and returns it to Prepare.
		/// </summary>
		public void Reset()
		{
			// クラスの場合Destroyして終了
			if( m_texture != null ){ GameObject.Destroy( m_texture ); }

			m_status		= Status.Prepare;
			m_texture		= null;
			target_obj		= null;
			camera			= null;
			render_tex		= null;
			is_compress		= false;
		}
	};

	/// <summary>
	/// Holds a deferred request's arguments; unlike the immediate path, the name delegate is kept
	/// and only called when the request executes.
	/// </summary>
	protected class CaptureRequestCtx
	{
		public int						delay_count;
		public EasyCapCtxEdit			ctx;
		public int						w;
		public int						h;
		public bool						compress;
		public GameObject				obj;
		public float					vertical;
		public float					horizontal;
		public Vector3					offset;
		public float					zoom_scale;
		public FuncPosObjectName		func_pos_objs;
		public Camera					use_camera;

		public System.Action<GameObject> callbackSetupChara;
		public System.Func<GameObject, bool> funcIsEndLoading;

		public CaptureRequestCtx(	EasyCapCtxEdit	_ctx,
									int				_w,
									int				_h,
									bool			_compress,
									GameObject		_obj,
									float			_vertical,
									float			_horizontal,
									Vector3			_offset,
									float			_zoom_scale,
									FuncPosObjectName	_func_pos_obj,
									Camera			_use_camera,
								    System.Action<GameObject> _callbackSetupChara,
									System.Func<GameObject, bool> _funcIsEndLoading
								   )
		{
			// Update counts this down once before executing, so a queued capture runs no earlier
			// than the second frame in which its loading check passes.
			delay_count				= 1;
			ctx						= _ctx;
			w						= _w;
			h						= _h;
			compress				= _compress;
			obj						= _obj;
			vertical				= _vertical;
			horizontal				= _horizontal;
			offset					= _offset;
			zoom_scale				= _zoom_scale;
			func_pos_objs			= _func_pos_obj;
			use_camera				= _use_camera;
			callbackSetupChara		= _callbackSetupChara;
			funcIsEndLoading		= _funcIsEndLoading;

		}
	}

	/// <summary>
	/// Pairs a hidden UITexture with the context it waits on; Update attaches the texture when the
	/// context turns Usable, or drops the pair on Failed.
	/// </summary>
	protected class NGUICreateRequest
	{
		public UITexture	obj_tex;// NGUI用テクスチャ
		public EasyCapCtx	ctx;	// リクエスト中身アドレス


		public NGUICreateRequest( UITexture _obj, EasyCapCtx _ctx )
		{
			obj_tex			= _obj ;
			ctx				= _ctx ;
		}
	}

	//---------------------------------------
	// メンバ
	//---------------------------------------
	protected List<CaptureRequestCtx>	m_cap_ctx_list		= new List<CaptureRequestCtx>();
	protected List<NGUICreateRequest>	m_ngui_create_list	= new List<NGUICreateRequest>();
	/// <summary>
	/// Optional; when unset, CreateRequestNGUITexture looks the shader up through ShaderBank
	/// instead.
	/// </summary>
	[SerializeField]
	protected Shader					m_ngui_texture_shader;

	/// <summary>
	/// Reused across screen grabs while the screen size stays the same.
	/// </summary>
	private Texture2D					m_capScreenTex;
	/// <summary>
	/// Set for the whole life of a grab coroutine, so CaptureScreenRequest refuses to start a
	/// second one.
	/// </summary>
	private bool						m_isCapturingScreen = false;

	//---------------------------------------
	// 静的メンバ
	//---------------------------------------
	private static Color		BackGroundColor		= new Color(0.5f, 0.5f, 0.5f, 0.0f);
	/// <summary>
	/// Set by the first Awake. Without it, deferred captures and NGUI requests are not queued and
	/// screen grabs are refused.
	/// </summary>
	private static EasyCapture	m_inst				= null;

	//---------------------------------------
	// staticメソッド
	//---------------------------------------
	// リクエスト(プロジェクト固有の背景透過対応)
	public static EasyCapCtx CaptureRequest(	bool	_immediate,
												int		_w,
												int		_h,
												bool	_compress,			// テクスチャを圧縮して使うか
												GameObject	_obj,
												float	_vertical,
												float	_horizontal
									   )
	{
		// Bounds framing with no offset, zoom 1 and no name filter.
		return __CaptureRequest(_immediate, _w, _h, _compress, _obj, _vertical, _horizontal, Vector3.zero, 1.0f, null, null, null, null);
	}

	public static EasyCapCtx CaptureRequest(	bool	_immediate,
												int		_w,
												int		_h,
												bool	_compress,
												GameObject	_obj,
												float	_vertical,
												float	_horizontal,
												Vector3 _offset,
												float	_zoom_scale,
												FuncPosObjectName _pos_objs,
												System.Action<GameObject> _callbackSetupChara = null,
												System.Func<GameObject, bool> _funcIsEndLoading = null
											)
	{
		// Passes a null camera, so the clone is always framed from its bounds.
		return __CaptureRequest(_immediate, _w, _h, _compress, _obj, _vertical, _horizontal, _offset, _zoom_scale, _pos_objs, null, _callbackSetupChara, _funcIsEndLoading);
	}


	// リクエスト(プロジェクト固有の背景透過対応)
	public static EasyCapCtx CaptureRequest(
												bool		_immediate,
												int			_w,
												int			_h,
												bool		_compress,			// テクスチャを圧縮して使うか
												GameObject	_obj,
												Camera		_use_camera,
												System.Action<GameObject> _callbackSetupChara = null,
												System.Func<GameObject, bool> _funcIsEndLoading = null
									   )
	{
		// Angles, offset and zoom are zero and the name filter null, because execution reads them
		// only on the framing path taken without a camera.
		return __CaptureRequest(_immediate, _w, _h, _compress, _obj, 0.0f, 0.0f, Vector3.zero, 0.0f, null, _use_camera, _callbackSetupChara, _funcIsEndLoading);
	}

	// NGUIテクスチャリクエスト作成
	public static UITexture CreateRequestNGUITexture( string _obj_name, EasyCapCtx _ctx, GameObject _parent, Vector3 _pos )
	{
		// 失敗なら終了
		if( _ctx.status == Status.Failed )
		{
			MonoBehaviour.print( "CreateRequestNGUITexture() Failued CreateRequestNGUITexture" );
			return null;
		}

		// 空オブジェクト作成
		GameObject empty	= new GameObject();
		// The template object is destroyed as soon as it has been instantiated, leaving only its
		// copy.
		GameObject obj		= GameObject.Instantiate(empty) as GameObject;
		GameObject.Destroy(empty);

		// ノード付け
		if (_parent != null) {
			// Setting parent keeps the world pose, so _pos is applied afterwards as an offset
			// local to the parent.
			obj.transform.parent	= _parent.transform;
		}

		obj.transform.localPosition	= _pos;

		// テクスチャオブジェクト作成
		UITexture tex = obj.AddComponent<UITexture>();

		// 設定
		tex.name		= _obj_name;	// 名前
		tex.enabled		= false;		// NGUIとして動作させないようにする
		if( m_inst != null && m_inst.m_ngui_texture_shader != null ){ tex.shader = m_inst.m_ngui_texture_shader; }// 背景透過確認用
		else                                                        { tex.shader = ShaderBank.Find( "lv5Common/Texture Color Alpha Mask For NGUI", false ); }// 背景透過確認用

		// 使用可能なら
		if( _ctx.status == Status.Usable )
		{
			// すぐにテクスチャを描画
			__AttachTexture( tex, _ctx.texture );
		}
		else
		{
			// オブジェクト生成リクエスト作成
			if( m_inst != null )
			{
				// Queued only when an instance exists; otherwise the UITexture stays disabled and
				// without a texture.
				var ctx = new NGUICreateRequest( tex, _ctx );
				m_inst.m_ngui_create_list.Add( ctx );
			}
		}

		// Returned even while the capture is pending; Update fills it in later through the queued
		// request.
		return tex;
	}

	// 内部用
	protected static EasyCapCtx __CaptureRequest(
												bool	_immediate,
												int		_w,
												int		_h,
												bool	_compress,			// テクスチャを圧縮して使うか
												GameObject	_obj,
												float	_vertical,
												float	_horizontal,
												Vector3 _offset,
												float	_zoom_scale,
												FuncPosObjectName _func_pos_objs,
												Camera	_use_camera,
												System.Action<GameObject> _callbackSetupChara,
												System.Func<GameObject, bool> _funcIsEndLoading
									   )
	{
		// コンテキスト生成
		var ctx = new EasyCapCtxEdit();

		// その場でリクエスト実行
		if( _immediate )
		{
			// The immediate path calls the name delegate now, on the original object, and the
			// whole render and readback finish inside this call.
			string[] pos_objs = null;
			if( _func_pos_objs != null )
			{
				pos_objs = _func_pos_objs( _obj );
			}
			__CaptureRequestExecute( ctx, _w, _h, _compress, _obj, _vertical, _horizontal, _offset ,_zoom_scale, pos_objs, _use_camera, _callbackSetupChara );
		}
		else
		{
			// シーン遷移時のロード処理も取れるようにしておく
			if( m_inst != null ){
				// リクエスト作成
				var req = new CaptureRequestCtx( ctx, _w, _h, _compress, _obj, _vertical, _horizontal, _offset ,_zoom_scale, _func_pos_objs, _use_camera, _callbackSetupChara, _funcIsEndLoading );

				// Without an instance nothing is queued, and nothing in this code moves the
				// returned context out of Prepare.
				m_inst.m_cap_ctx_list.Add( req );
			 }
	    }

		return ctx;
	}

	// リクエスト実行
	protected static void __CaptureRequestExecute(
												EasyCapCtxEdit	_ctx,
												int				_w,
												int				_h,
												bool			_compress,			// テクスチャを圧縮して使うか
												GameObject		_obj,
												float			_vertical,
												float			_horizontal,
												Vector3			_offset,
												float			_zoom_scale,
												string[]		_pos_objs,
												Camera			_use_camera,
												System.Action<GameObject>	_callbackSetupChara
												)
	{
		if( _ctx == null ){ return; }

		// レイヤー確認
		int layer = LayerMask.NameToLayer("Capture");
		// NameToLayer returns -1 when no layer named Capture is defined. Failed is terminal:
		// Update drops waiting NGUI requests and CreateRequestNGUITexture refuses the context.
		if( layer < 0 )
		{
			_ctx.SetStatus( Status.Failed );
			return;
		}

		// オブジェクトを複製して、回転などを初期化する
		bool is_active = _obj.activeSelf;
		// Instantiate copies the active state, so the source is briefly activated to get an active
		// clone, then set back if it was inactive.
		_obj.SetActive( true );
		GameObject copy_obj	= GameObject.Instantiate(_obj) as GameObject;
		if( is_active == false ){ _obj.SetActive( false ); }


		// Only for bounds framing is the clone detached and reset to the origin, with identity
		// rotation and unit scale; with a camera it keeps the source's position and rotation, so
		// the copied camera sees it where the source was.
		if( _use_camera == null )
		{
			copy_obj.transform.parent				= null;
			copy_obj.transform.localPosition		= new Vector3( 0.0f, 0.0f, 0.0f );
			copy_obj.transform.localRotation		= Quaternion.identity;
			copy_obj.transform.localScale			= new Vector3( 1.0f, 1.0f, 1.0f );
		}

		// すべての子も対象
		Transform[] trans = copy_obj.GetComponentsInChildren<Transform>(true);
		for( int i = 0; i < trans.Length; ++i)
		{
			trans[i].gameObject.layer = layer;
		}

		if( _callbackSetupChara != null )
		{
			// Runs after the layer change and before bounds are measured, so whatever it changes
			// in the clone's meshes or transforms affects framing.
			_callbackSetupChara( copy_obj );
		}

		// The default Bounds is a zero-size box at the origin, and it stays that way when a camera
		// is supplied or no mesh is found.
		Bounds all_bounds = new Bounds();
		if( _use_camera == null )
		{
			List<GameObject>	ary_pos_objs	= null;

			// 特定のパーツのみ限定
			if( _pos_objs != null )
			{
				// 名前の確認
				ary_pos_objs = new List<GameObject>();
				// Names with no match are skipped, and a repeated name adds the same object twice,
				// which does not change the union.
				foreach( var str in _pos_objs )
				{
					foreach( Transform tran in trans )
					{
						if( tran.name == str )
						{
							ary_pos_objs.Add( tran.gameObject );
							break;
						}
					}
				}
			}
			else
			{
				ary_pos_objs	= new List<GameObject>();
				ary_pos_objs.Add( copy_obj );
			}

			// An empty list only logs, and the capture goes on with the default bounds.
			if( 0 >= ary_pos_objs.Count ){ Debug.LogError("*****[ERROR] EasyCapture Not Found Bound Object [" + copy_obj.name +"]" ); }

			bool is_first = true;
			for( int i = 0; i < ary_pos_objs.Count; ++i )
			{
				// メッシュを全て含めた矩形を生成
				MeshFilter[] meshs = ary_pos_objs[i].GetComponentsInChildren<MeshFilter>();

				if( meshs != null )
				{
					for( int j = 0; j < meshs.Length; ++j)
					{
						MeshFilter mesh = meshs[j];
						if( mesh.mesh == null ){ continue; }

						if( is_first == true )
						{
							// 初回設定
							all_bounds	= mesh.mesh.bounds;
							// Each mesh's local bounds are only shifted by its world position; the
							// part's rotation and scale are not applied.
							all_bounds.center	= all_bounds.center + mesh.gameObject.transform.position;
							is_first	= false;
						}
						else
						{
							// マージ
							__BoundsCombine( mesh.mesh.bounds, mesh.gameObject.transform.position, all_bounds, new Vector3(0,0,0), out all_bounds );
						}
					}
				}

				SkinnedMeshRenderer[] skins = ary_pos_objs[i].GetComponentsInChildren<SkinnedMeshRenderer>();

				if( skins != null )
				{
					for( int j = 0; j < skins.Length; ++j)
					{
						SkinnedMeshRenderer skin = skins[j];
						if( skin.sharedMesh == null ){ continue; }

						if( is_first == true )
						{
							// 初回設定
							all_bounds				= skin.sharedMesh.bounds;
							// Skinned meshes are measured from sharedMesh bounds and shifted the
							// same way as plain meshes.
							all_bounds.center		= all_bounds.center + skin.gameObject.transform.position;
							is_first				= false;
						}
						else
						{
							// マージ
							__BoundsCombine( skin.sharedMesh.bounds, skin.gameObject.transform.position, all_bounds, new Vector3(0.0f,0.0f,0.0f), out all_bounds );
						}
					}
				}
			}
		}

		// レンダーテクスチャ作成
		RenderTexture rtex	= new RenderTexture( _w, _h, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

		// カメラ
		GameObject emptyLight	= new GameObject();
		// The camera lives on its own new object, which __AfterCapture destroys.
		GameObject ligthObj		= GameObject.Instantiate(emptyLight) as GameObject;
		GameObject.Destroy(emptyLight);


 		Camera cam			= ligthObj.AddComponent<Camera>();

		// カメラを使用するカメラからコピー
		if( _use_camera != null )
		{
			// CopyFrom copies all camera settings, including culling mask and target, so the
			// overrides below must come after it.
			cam.CopyFrom(_use_camera);
		}

		// Only the Capture layer is rendered; for example, layer 8 gives mask 256.
		cam.cullingMask			= 1 << layer;
		cam.targetTexture		= rtex;
		// Gray with zero alpha; __AfterCapture compares pixels against this colour to decide what
		// counts as background.
		cam.backgroundColor		= BackGroundColor;

		if( _use_camera == null )
		{
			cam.orthographic		= true;

			cam.transform.localPosition	= Vector3.zero;
			// A fresh camera has world Y as up and world X as right, so this pitches by _vertical
			// degrees, then yaws by _horizontal; for example, 30 and 0 turn the view 30 degrees
			// about Y.
			cam.transform.localRotation =
				Quaternion.AngleAxis( _horizontal, cam.transform.up ) *
				Quaternion.AngleAxis( _vertical,   cam.transform.right );

			cam.transform.localPosition	= all_bounds.center;

			// 全体を含めた矩形の8点に対して処理を行ってカメラ再初期化
			Vector3	vmin = all_bounds.min;
			Vector3	vmax = all_bounds.max;

			// w is 1 so the 4x4 matrix also applies the translation to each of the eight corners.
			Vector4 vmin_min_min = new Vector4( vmin[0], vmin[1], vmin[2], 1.0f );
			Vector4 vmin_max_min = new Vector4( vmin[0], vmax[1], vmin[2], 1.0f );
			Vector4 vmin_min_max = new Vector4( vmin[0], vmin[1], vmax[2], 1.0f );
			Vector4 vmin_max_max = new Vector4( vmin[0], vmax[1], vmax[2], 1.0f );
			Vector4 vmax_min_min = new Vector4( vmax[0], vmin[1], vmin[2], 1.0f );
			Vector4 vmax_max_min = new Vector4( vmax[0], vmax[1], vmin[2], 1.0f );
			Vector4 vmax_min_max = new Vector4( vmax[0], vmin[1], vmax[2], 1.0f );
			Vector4 vmax_max_max = new Vector4( vmax[0], vmax[1], vmax[2], 1.0f );

			// カメラ空間に住所をセット
			cam.ResetWorldToCameraMatrix();
			vmin_min_min	= cam.worldToCameraMatrix * vmin_min_min;
			vmin_max_min	= cam.worldToCameraMatrix * vmin_max_min;
			vmin_min_max	= cam.worldToCameraMatrix * vmin_min_max;
			vmin_max_max	= cam.worldToCameraMatrix * vmin_max_max;
			vmax_min_min	= cam.worldToCameraMatrix * vmax_min_min;
			vmax_max_min	= cam.worldToCameraMatrix * vmax_max_min;
			vmax_min_max	= cam.worldToCameraMatrix * vmax_min_max;
			vmax_max_max	= cam.worldToCameraMatrix * vmax_max_max;

			// カメラ位置調整
			float prev_x	= Mathf.Abs(vmin_min_min[0]);
			float prev_y	= Mathf.Abs(vmin_min_min[1]);
			float prev_z	= Mathf.Abs(vmin_min_min[2]);

			prev_x	= (prev_x < Mathf.Abs(vmin_max_min[0])) ? Mathf.Abs(vmin_max_min[0]) : prev_x;
			prev_x	= (prev_x < Mathf.Abs(vmin_min_max[0])) ? Mathf.Abs(vmin_min_max[0]) : prev_x;
			prev_x	= (prev_x < Mathf.Abs(vmin_max_max[0])) ? Mathf.Abs(vmin_max_max[0]) : prev_x;
			prev_x	= (prev_x < Mathf.Abs(vmax_min_min[0])) ? Mathf.Abs(vmax_min_min[0]) : prev_x;
			prev_x	= (prev_x < Mathf.Abs(vmax_max_min[0])) ? Mathf.Abs(vmax_max_min[0]) : prev_x;
			prev_x	= (prev_x < Mathf.Abs(vmax_min_max[0])) ? Mathf.Abs(vmax_min_max[0]) : prev_x;
			prev_x	= (prev_x < Mathf.Abs(vmax_max_max[0])) ? Mathf.Abs(vmax_max_max[0]) : prev_x;

			prev_y	= (prev_y < Mathf.Abs(vmin_max_min[1])) ? Mathf.Abs(vmin_max_min[1]) : prev_y;
			prev_y	= (prev_y < Mathf.Abs(vmin_min_max[1])) ? Mathf.Abs(vmin_min_max[1]) : prev_y;
			prev_y	= (prev_y < Mathf.Abs(vmin_max_max[1])) ? Mathf.Abs(vmin_max_max[1]) : prev_y;
			prev_y	= (prev_y < Mathf.Abs(vmax_min_min[1])) ? Mathf.Abs(vmax_min_min[1]) : prev_y;
			prev_y	= (prev_y < Mathf.Abs(vmax_max_min[1])) ? Mathf.Abs(vmax_max_min[1]) : prev_y;
			prev_y	= (prev_y < Mathf.Abs(vmax_min_max[1])) ? Mathf.Abs(vmax_min_max[1]) : prev_y;
			prev_y	= (prev_y < Mathf.Abs(vmax_max_max[1])) ? Mathf.Abs(vmax_max_max[1]) : prev_y;

			prev_z	= (prev_z < Mathf.Abs(vmin_max_min[2])) ? Mathf.Abs(vmin_max_min[2]) : prev_z;
			prev_z	= (prev_z < Mathf.Abs(vmin_min_max[2])) ? Mathf.Abs(vmin_min_max[2]) : prev_z;
			prev_z	= (prev_z < Mathf.Abs(vmin_max_max[2])) ? Mathf.Abs(vmin_max_max[2]) : prev_z;
			prev_z	= (prev_z < Mathf.Abs(vmax_min_min[2])) ? Mathf.Abs(vmax_min_min[2]) : prev_z;
			prev_z	= (prev_z < Mathf.Abs(vmax_max_min[2])) ? Mathf.Abs(vmax_max_min[2]) : prev_z;
			prev_z	= (prev_z < Mathf.Abs(vmax_min_max[2])) ? Mathf.Abs(vmax_min_max[2]) : prev_z;
			prev_z	= (prev_z < Mathf.Abs(vmax_max_max[2])) ? Mathf.Abs(vmax_max_max[2]) : prev_z;

			// Backs off along the view axis by the deepest extent plus twice the near plane, so
			// the nearest corner lies in front of the near clip; with z 1 and near 0.3 the camera
			// moves back 1.6.
			cam.transform.localPosition	-= cam.transform.forward * ( prev_z + (cam.nearClipPlane * 2.0f) );
			// orthographicSize is half the view height. Here it is the larger half-extent divided
			// by zoom, so y 2 with zoom 1 gives 2, and zoom 2 gives 1, which crops to the middle
			// half.
			cam.orthographicSize	= ((prev_x > prev_y) ? prev_x : prev_y) / _zoom_scale;

			// 位置調整
			Vector3 pos_temp		= cam.transform.localPosition;
			// The offset is added in the camera's right, up and forward axes after fitting, so it
			// shifts the framed view rather than the object.
			pos_temp				= pos_temp + cam.transform.right * _offset[0];
			pos_temp				= pos_temp + cam.transform.up * _offset[1];
			pos_temp				= pos_temp + cam.transform.forward * _offset[2];
			cam.transform.localPosition	= pos_temp;
		}
		
		// 使用可能なテクスチャ作成
		_ctx.SetStatus( Status.Usable );

		Texture2D texture	= new Texture2D(rtex.width, rtex.height, TextureFormat.ARGB32 , false );
		_ctx.SetTexture( texture );
		_ctx.target_obj		= copy_obj;
		_ctx.camera			= cam;
		_ctx.render_tex		= rtex;
		_ctx.is_compress	= _compress;

		// Renders once, straight into rtex, within this call.
		cam.Render();
		__AfterCapture( _ctx );
	}

	// 二つの矩形をそれぞれの位置へずらして、両方を含む矩形を作る
	protected static void __BoundsCombine( Bounds _a, Vector3 _a_pos, Bounds _b, Vector3 _b_pos, out Bounds _out )
	{
		// Shifts each box by its own offset and takes component-wise min and max. For example, x
		// ranges [0,1] at offset 0 and [0,1] at offset 2 give [0,3].
		_out = new Bounds();
		_out.SetMinMax( Vector3.Min( _a.min + _a_pos, _b.min + _b_pos ), Vector3.Max( _a.max + _a_pos, _b.max + _b_pos ) );
	}

	// 後処理
	protected static void __AfterCapture(EasyCapture.EasyCapCtxEdit _ctx)
	{
		// Destroy takes effect at the end of the frame, so deactivating first hides the clone at
		// once.
		_ctx.target_obj.SetActive(false);
		GameObject.Destroy(_ctx.target_obj);
		GameObject.Destroy(_ctx.camera.gameObject);

		// テクスチャに取り込む
		RenderTexture active	= RenderTexture.active;
		// ReadPixels reads from RenderTexture.active; the previous target is saved and restored
		// below.
		RenderTexture.active	= _ctx.render_tex;
		_ctx.texture.ReadPixels(new Rect(0, 0, _ctx.render_tex.width, _ctx.render_tex.height), 0, 0);
		_ctx.texture.Apply();

		// 単色すぎるピクセルを透過
		var w_	= _ctx.texture.width;
		var h	= _ctx.texture.height;
		var colorss	= _ctx.texture.GetPixels();
		for( int i = 0; i < w_; ++i)
		{
			for( int j = 0; j < h; ++j)
			{
				// Row-major index matching the order of GetPixels, which starts at the bottom row.
				int ii = ( j * w_) + i;
				if( colorss[ii].a < 0.75f )
				{
					var total_color = Mathf.Abs(BackGroundColor.r - colorss[ii].r) + Mathf.Abs(BackGroundColor.g - colorss[ii].g) + Mathf.Abs(BackGroundColor.b - colorss[ii].b);
					if( 0.01f < total_color )
					{
						colorss[ii].a	= 1.0f;
					}
				}
				
			}
		}
		_ctx.texture.SetPixels(colorss);
		_ctx.texture.Apply();
		RenderTexture.active	= active;

		// テクスチャ圧縮
		if( _ctx.is_compress )
		{
			// Done only after the final pixels are applied, because compressed textures cannot be
			// edited with SetPixels.
			_ctx.texture.Compress(false);
		}

		GameObject.Destroy(_ctx.render_tex);
	}

	// テクスチャ貼り付け
	protected static void __AttachTexture( UITexture _obj, Texture2D _tex )
	{
		// Assigns the texture, makes sure a panel exists, sizes the widget to the texture's pixel
		// dimensions, and only then enables drawing.
		_obj.mainTexture = _tex;
		_obj.CreatePanel();
		_obj.MakePixelPerfect();
		_obj.enabled	= true;	// 描画可能に
	}

	//-------------------------------------------
	// 仕様
	//-------------------------------------------
	
	// 待ちリクエスト数
	public static int WaitCaptureNum
	{
		// Pending deferred captures; 0 when no instance exists.
		get{ return (m_inst != null) ? m_inst.m_cap_ctx_list.Count : 0; }
	}
	
	//-------------------------------------------
	// Unity
	//-------------------------------------------
	// 初期化
	private void Awake()
	{
		// A later instance removes only its own component and leaves its GameObject in place; the
		// first instance survives scene loads.
		if( m_inst != null )
		{
			Destroy(this);
			return;
		}
		m_inst				= this;
		DontDestroyOnLoad(gameObject);
	}

	// 更新
	private void Update()
	{
		// キャプチャーリクエスト
		// _ctxに対して依存しているオブジェクトが生きているかチェック
		// キャプチャ撮影中のオブジェクト立ち消えがあるかもしれないので。
		var cap_req_num = m_cap_ctx_list.Count;
		// Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
		for( int i = cap_req_num - 1 ; i >= 0 ; --i )
		{
			var data = m_cap_ctx_list[i];
			// Unity's null check also catches destroyed objects. The request is dropped with its
			// context still Prepare, so any NGUI request waiting on that context stays queued.
			if( data.obj == null )
			{
				Debug.LogError("*****[ERROR] EasyCapture Destroy Capture Object!!");
				m_cap_ctx_list.RemoveAt( i );
			}
			else
			{
				// シーン遷移などでの処理ロードを取るための措置
				if (data.funcIsEndLoading != null) {
					// While loading is unfinished the request is skipped without counting down its
					// delay.
					if (!data.funcIsEndLoading(data.obj)) {
						continue;
					}
				}

				// 1フレーム待ってから生成(出現時点だと向きがおかしい場合があるため)
				if( data.delay_count == 0 )
				{
					string[] pos_objs = null; 
					if( data.func_pos_objs != null )
					{
						pos_objs = data.func_pos_objs( data.obj );
					}
					__CaptureRequestExecute( data.ctx, data.w, data.h, data.compress, data.obj, data.vertical, data.horizontal, data.offset ,data.zoom_scale, pos_objs, data.use_camera, data.callbackSetupChara );
					// Safe to remove right after execution, because execution finishes within the
					// call.
					m_cap_ctx_list.RemoveAt(i);
				}
				else
				{
					--data.delay_count;
				}
			}
		}

		// NGUI生成リクエスト
		var ngui_req_num	= m_ngui_create_list.Count;
		// Runs after the capture loop, so a capture executed this frame gets its UITexture filled
		// in the same Update.
		for( int i = ngui_req_num - 1 ; i >= 0 ; --i )
		{
			var data = m_ngui_create_list[i];
			if( data.ctx.status == Status.Usable )
			{
				// 使用可能ならテクスチャ生成
				__AttachTexture( data.obj_tex, data.ctx.texture );
				m_ngui_create_list.RemoveAt(i);
			}	
			else
			if( data.ctx.status == Status.Failed )
			{
				m_ngui_create_list.RemoveAt(i);
			}	
		}
	}


	//
	// 画面キャプチャ周り
	//

	// 画面キャプチャリクエスト
	public static bool CaptureScreenRequest()
	{
		// Returns false without an instance or while a grab is running; true only means the
		// coroutine has started.
		if (m_inst == null) { return false; }
		if (m_inst.m_isCapturingScreen) { return false; }
		m_inst.StartCoroutine(m_inst.CorotineCaptureScreen());

		return true;
	}


	// Unity による画面キャプチャ
	IEnumerator CorotineCaptureScreen()
	{
		m_isCapturingScreen = true;
		// Waits until the frame has finished rendering, so ReadPixels copies the completed screen.
		yield return new WaitForEndOfFrame();

		int width = Screen.width;
		int height = Screen.height;

		// Builds a new texture only when none exists or the screen size has changed; a destroyed
		// texture compares equal to null, so it is rebuilt too.
		if (m_capScreenTex == null || m_capScreenTex.width != width || m_capScreenTex.height != height) {
			ReleaseCaptureTexture();
			m_capScreenTex = new Texture2D(width, height, TextureFormat.RGB24, false);	// アルファが必要ならば、TextureFormat.RGBA32
		}

		m_capScreenTex.ReadPixels(new Rect(0.0f, 0.0f, width, height), 0, 0);
		m_capScreenTex.Apply();

		m_isCapturingScreen = false;
	}


	// スクリーンキャプチャ中かどうかを返す
	public static bool IsCapturingScreen()
	{
		// Uses Unity's object-to-bool conversion, so a destroyed instance counts as not capturing.
		return m_inst && m_inst.m_isCapturingScreen;
	}

	// 取得したスクリーンキャプチャを返す
	public static Texture2D GetCaptureScreenTexture()
	{
		// The last grabbed screen; null before any grab has completed.
		return m_inst.m_capScreenTex;
	}

	// スクリーンキャプチャを開放
	public static void ReleaseCaptureTexture()
	{
		if (m_inst == null) { return; }
		// Destroys the shared texture; the next grab rebuilds it because the destroyed object then
		// compares equal to null.
		if (m_inst.m_capScreenTex != null) {
			GameObject.Destroy(m_inst.m_capScreenTex);
		}
	}
}
