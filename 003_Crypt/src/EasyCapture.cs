/*
 * Renders a copy of a GameObject into a Texture2D and can show the result in NGUI UITextures. A
 * request returns an EasyCapCtx right away. Immediate requests render synchronously. Other
 * requests are queued on the single component instance, and Update runs each one once the object's
 * CharaLoader has nothing loading and a one-frame delay has passed. A capture clones the object
 * onto the "Capture" layer. It then either copies a given camera or builds an orthographic camera
 * that frames the clone's mesh bounds. It renders into a RenderTexture, reads the pixels back,
 * makes non-background pixels opaque and can compress the result. UITextures created before their
 * capture is Usable stay hidden and are attached in Update when it becomes Usable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EasyCapture : MonoBehaviour
{
    /// <summary>
    /// Prepare until the capture runs; Usable once rendered and read back; Failed only when the
    /// capture layer is missing.
    /// </summary>
    public enum Status
    {
        Prepare,
        Usable,
        Failed,
    }

    /// <summary>
    /// Shader for UITextures made by CreateRequestNGUITexture; when unset, a shader is looked up by
    /// name instead.
    /// </summary>
    [SerializeField] protected Shader m_ngui_texture_shader = null;

    protected class CaptureRequestCtx
    {
        /// <summary>
        /// Extra Update calls to wait after the object's loading has finished before the capture
        /// runs; Update counts it down.
        /// </summary>
        public int                     delay_count = 1;
        public EasyCapCtxEdit          ctx;
        public int                     w;
        public int                     h;
        public bool                    compress;
        public GameObject              obj;
        public float                   vertical;
        public float                   horizontal;
        public Vector3                 offset;
        public float                   zoom_scale;
        public EasyCapture.FuncPosObjectName func_pos_objs;
        public Camera                  use_camera;
        public Action<GameObject>      callbackSetupChara;

        public CaptureRequestCtx(EasyCapCtxEdit _ctx, int _w, int _h, bool _compress, GameObject _obj, float _vertical, float _horizontal, Vector3 _offset, float _zoom_scale, EasyCapture.FuncPosObjectName _func_pos_obj, Camera _use_camera, Action<GameObject> _callbackSetupChara)
        {
            ctx           = _ctx;
            w             = _w;
            h             = _h;
            compress      = _compress;
            obj           = _obj;
            vertical      = _vertical;
            horizontal    = _horizontal;
            offset        = _offset;
            zoom_scale    = _zoom_scale;
            func_pos_objs = _func_pos_obj;
            use_camera    = _use_camera;
            callbackSetupChara = _callbackSetupChara;
        }
    }

    /// <summary>
    /// Pairs a hidden UITexture with the capture whose texture it will show once that capture is
    /// Usable.
    /// </summary>
    protected class NGUICreateRequest
    {
        public UITexture   obj_tex;
        public EasyCapCtx  ctx;

        public NGUICreateRequest(UITexture _obj, EasyCapCtx _ctx)
        {
            obj_tex = _obj;
            ctx     = _ctx;
        }
    }

    /// <summary>
    /// Returns names of descendants whose meshes define the framing bounds; used only when no
    /// camera is given.
    /// </summary>
    public delegate string[] FuncPosObjectName(GameObject _obj);

    /// <summary>
    /// Writable context kept by this class; between rendering and readback it also carries the
    /// clone, the camera and the render texture.
    /// </summary>
    protected class EasyCapCtxEdit : EasyCapCtx
    {
        public GameObject    target_obj;
        public Camera        camera;
        public RenderTexture render_tex;
        public bool          is_compress;

        public EasyCapCtxEdit()
        {
            Reset();
        }

        public void SetStatus(Status _status)
        {
            m_status = _status;
        }

        public void SetTexture(Texture2D _tex)
        {
            m_texture = _tex;
        }

        public override void Destroy()
        {
            Reset();
        }

        //
        //
        public void Reset()
        {
            // Only the Texture2D is destroyed here; target_obj, camera and render_tex are merely
            // dropped as references, and __AfterCapture is what destroys those.
            if(m_texture != null)
            {
                UnityEngine.Object.Destroy(m_texture);
            }
            m_status     = Status.Prepare;
            m_texture    = null;
            target_obj   = null;
            camera       = null;
            render_tex   = null;
            is_compress  = false;
        }
    }

    /// <summary>
    /// Mid grey with zero alpha; the render camera gets it as its background colour, and
    /// __AfterCapture compares pixels against it.
    /// </summary>
    static Color       BackGroundColor = new Color(0.5f, 0.5f, 0.5f, 0);
    protected List<CaptureRequestCtx> m_cap_ctx_list = new List<CaptureRequestCtx>();
    protected List<NGUICreateRequest> m_ngui_create_list = new List<NGUICreateRequest>();

    /// <summary>
    /// Set by the first Awake; deferred captures and deferred UITexture attachments are queued only
    /// when it exists.
    /// </summary>
    private static EasyCapture m_inst = null;

    //
    //
    public static EasyCapCtx CaptureRequest(bool _immediate, int _w, int _h, bool _compress, GameObject _obj, float _vertical, float _horizontal)
    {
        // No offset, zoom 1, no name callback and no camera, so the whole clone is framed.
        return __CaptureRequest(_immediate, _w, _h, _compress, _obj, _vertical, _horizontal, Vector3.zero, 1.0f, null, null, null);
    }

    //
    //
    public static EasyCapCtx CaptureRequest(bool _immediate, int _w, int _h, bool _compress, GameObject _obj, float _vertical, float _horizontal, Vector3 _offset, float _zoom_scale, EasyCapture.FuncPosObjectName _pos_objs, Action<GameObject> _callbackSetupChara = null)
    {
        return __CaptureRequest(_immediate, _w, _h, _compress, _obj, _vertical, _horizontal, _offset, _zoom_scale, _pos_objs, null, _callbackSetupChara);
    }

    // ターゲットカメラを指定して撮影を行う指示を出す.
    public static EasyCapCtx CaptureRequest(bool _immediate, int _w, int _h, bool _compress, GameObject _obj, Camera _use_camera, Action<GameObject> _callbackSetupChara = null)
    {
        // Zoom 0 and zero angles are passed here, but they are only read when no camera is given,
        // so no division by zero occurs.
        return __CaptureRequest(_immediate, _w, _h, _compress, _obj, 0.0f, 0.0f, Vector3.zero, 0.0f, null, _use_camera, _callbackSetupChara);
    }

    //
    //
    public static UITexture CreateRequestNGUITexture(string _obj_name, EasyCapCtx _ctx, GameObject _parent, Vector3 _pos)
    {
        // A Failed context produces no widget and the caller gets null.
        if (_ctx.status == EasyCapture.Status.Failed)
        {
            print("CreateRequestNGUITexture() Failued CreateRequestNGUITexture");
            return null;
        }

        GameObject dm = new GameObject();  // なんのひっかかりもないGameObject作成.
        GameObject target_obj = Instantiate(dm) as GameObject;
        Destroy(dm);
        
        // Without a parent the object stays at the scene root, where _pos is its world position.
        if (_parent != null)
        {
            target_obj.transform.parent = _parent.transform;
        }
        target_obj.transform.localPosition = _pos;

        UITexture ui_tex = target_obj.AddComponent<UITexture>();
        ui_tex.name = _obj_name;
        // Hidden until __AttachTexture assigns a texture and enables it.
        ui_tex.enabled = false;

        if (m_inst != null && m_inst.m_ngui_texture_shader != null)
        {
            ui_tex.shader     = m_inst.m_ngui_texture_shader;
        }
        else
        {
            // ソースが取れないので既存シェーダを再利用.
            ui_tex.shader = ShaderBank.Find("lv5Common/Texture Color Alpha Mask For NGUI", false);
        }

        // A finished capture is attached at once; a pending one is queued for Update, and with no
        // instance nothing will attach it, so the widget stays hidden.
        if (_ctx.status == EasyCapture.Status.Usable)
        {
            __AttachTexture(ui_tex, _ctx.texture);
        }
        else
        {
            if (m_inst != null)
            {
                NGUICreateRequest req = new NGUICreateRequest(ui_tex, _ctx);
                m_inst.m_ngui_create_list.Add(req);
            }
        }

        return ui_tex;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////////
    // 内部処理.
    //////////////////////////////////////////////////////////////////////////////////////////////////
    protected static EasyCapCtx __CaptureRequest(bool _immediate, int _w, int _h, bool _compress, GameObject _obj, float _vertical, float _horizontal, Vector3 _offset, float _zoom_scale, EasyCapture.FuncPosObjectName _func_pos_objs, Camera _use_camera, Action<GameObject> _callbackSetupChara)
    {
        // The context is returned at once and callers poll its status, which stays Prepare until
        // the capture runs.
        EasyCapCtxEdit ret = new EasyCapCtxEdit();
        if (_immediate)
        {
            // Immediate requests resolve the bounds names now and render synchronously, so the
            // returned context is already Usable or Failed.
            string[] pos_objs = null;
            if(_func_pos_objs != null)
            {
                pos_objs = _func_pos_objs(_obj);
            }
            __CaptureRequestExecute(ret, _w, _h, _compress, _obj, _vertical, _horizontal, _offset, _zoom_scale, pos_objs, _use_camera, _callbackSetupChara);
        }
        else
        {
            // Without an instance the request is not queued and the context never leaves Prepare.
            if(m_inst != null)
            {
                CaptureRequestCtx req = new CaptureRequestCtx(ret, _w, _h, _compress, _obj, _vertical, _horizontal, _offset, _zoom_scale, _func_pos_objs, _use_camera, _callbackSetupChara);
                m_inst.m_cap_ctx_list.Add(req);
            }
        }
        return ret;
    }

    protected static void __CaptureRequestExecute(EasyCapCtxEdit _ctx, int _w, int _h, bool _compress, GameObject _obj, float _vertical, float _horizontal, Vector3 _offset, float _zoom_scale, string[] _pos_objs, Camera _use_camera, Action<GameObject> _callbackSetupChara)
    {
        if (_ctx == null)
        {
            return;
        }

        // NameToLayer returns -1 when no layer named Capture is defined, which is the only Failed
        // outcome here.
        int layer_no = LayerMask.NameToLayer("Capture");
        if(layer_no < 0)
        {
            _ctx.SetStatus(Status.Failed);   // 失敗;
            return;
        }

        // リソースを複製して使う.
        bool is_temporary_a = _obj.activeSelf;
        _obj.SetActive(true);
        GameObject repopy_obj = Instantiate(_obj) as GameObject;
        if (is_temporary_a == false)
        {
            _obj.SetActive(false);
        }

        // カメラが指定されていない場合は複製したオブジェクトを隔離します.
        if(_use_camera == null)
        {
            // 隔離.
            repopy_obj.transform.parent        = null;
            // With no camera the clone sits at the world origin with identity rotation and unit
            // scale, and bounds and the generated camera are computed around it there; with a
            // camera the clone keeps its Instantiate placement for the copied view.
            repopy_obj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            repopy_obj.transform.localRotation = Quaternion.identity;
            repopy_obj.transform.localScale    = new Vector3(1.0f, 1.0f, 1.0f);
        }

        // Every descendant of the clone moves to the capture layer, matching the culling mask set
        // on the render camera below.
        Transform[] transforms = repopy_obj.GetComponentsInChildren<Transform>();
        for (int idx = 0; idx < transforms.Length; idx++)
        {
            transforms[idx].gameObject.layer = layer_no;
        }

        if(_callbackSetupChara != null)
        {
            // The callback receives the clone, not the source, after its layers are already set.
            _callbackSetupChara(repopy_obj);
        }

        Bounds result;
        // The default Bounds (zero size at the origin) stay the result when no mesh is found, and
        // when a camera is given and no bounds are computed.
        result = new Bounds();
        if(_use_camera == null)
        {
            List<GameObject> list_pos_objs = null; 
            if(_pos_objs != null)
            {
                // Each name maps to the first descendant with that name in hierarchy order; names
                // with no match are skipped.
                Transform[] transforms_clone = repopy_obj.GetComponentsInChildren<Transform>();
                list_pos_objs = new List<GameObject>();
                foreach(string pos_name in _pos_objs)
                {
                    foreach (Transform trans in transforms_clone)
                    {
                        if (trans.name == pos_name)
                        {
                            list_pos_objs.Add(trans.gameObject);
                            break;
                        }
                    }
                }
            }
            else
            {
                list_pos_objs = new List<GameObject>(); 
                list_pos_objs.Add(repopy_obj);
            }

            // The first mesh found seeds the bounds so the default origin box is not merged in;
            // later meshes are folded in through __BoundsCombine.
            bool is_first = true;
            for (int obj_idx = 0; obj_idx < list_pos_objs.Count; obj_idx++)
            {
                MeshFilter[] mesh_filters = list_pos_objs[obj_idx].GetComponentsInChildren<MeshFilter>();
                if (mesh_filters != null)
                {
                    for (int idx = 0; idx < mesh_filters.Length; idx++)
                    {
                        // Boundsの計算.
                        MeshFilter mesh_object = mesh_filters[idx];
                        if (mesh_object.mesh != null)
                        {
                            if (is_first)
                            {
                                // Only the object's world position is added to the mesh's local
                                // bounds center; rotation and scale are not applied.
                                result        = mesh_object.mesh.bounds;
                                result.center = result.center + mesh_object.gameObject.transform.position;
                                is_first = false;
                            }
                            else
                            {
                                __BoundsCombine(mesh_object.mesh.bounds, mesh_object.gameObject.transform.position, result, new Vector3(0.0f, 0.0f, 0.0f), out result);
                            }
                        }
                    }
                }

                // Skinned meshes use their shared mesh bounds and join the same running result as
                // plain meshes.
                SkinnedMeshRenderer[] skinned_meshes = list_pos_objs[obj_idx].GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skinned_meshes != null)
                {
                    for (int idx = 0; idx < skinned_meshes.Length; idx++)
                    {
                        // Boundsの計算.
                        SkinnedMeshRenderer skinned_mesh = skinned_meshes[idx];
                        if (skinned_mesh.sharedMesh != null)
                        {
                            if (is_first)
                            {
                                result        = skinned_mesh.sharedMesh.bounds;
                                result.center = result.center + skinned_mesh.gameObject.transform.position;
                                is_first = false;
                            }
                            else
                            {
                                __BoundsCombine(skinned_mesh.sharedMesh.bounds, skinned_mesh.gameObject.transform.position, result, new Vector3(0.0f, 0.0f, 0.0f), out result);
                            }
                        }
                    }
                }
            }
        }

        // RenderTexture 作成.
        RenderTexture _render_tex = new RenderTexture(_w, _h, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);   // テクスチャのサイズ.

        // 描画Camera作成.
        GameObject dm = new GameObject();  // なんのひっかかりもないGameObject作成.
        GameObject target_render_obj = Instantiate(dm) as GameObject;
        Destroy(dm);
        // The camera also lives on a clone of an empty object, like the UITexture holder.
        Camera target_render_cam = target_render_obj.AddComponent<Camera>();
        if(_use_camera != null)
        {
            // カメラが指定されている場合は、カメラからパラメーターをコピーしてきます.
            // なおimmediateの指定でその後すぐに撮影に入るため挙動はインタラクト高めになります.
            target_render_cam.CopyFrom(_use_camera);
        }
        
        // Set after CopyFrom so they override copied values: only the capture layer is drawn, into
        // the render texture; e.g. layer 8 gives cullingMask 1 << 8 = 256.
        target_render_cam.cullingMask   = 1 << layer_no;
        target_render_cam.targetTexture = _render_tex;
        target_render_cam.backgroundColor = BackGroundColor;
        
        if(_use_camera == null)
        {
            // The generated camera is orthographic; its size is derived below from the bounds.
            target_render_cam.orthographic  = true;

            target_render_cam.transform.localPosition = Vector3.zero;
            // The fresh camera has identity rotation, so transform.up and right are world axes:
            // the point is pitched by the vertical angle about world X, then yawed by the
            // horizontal angle about world Y, both in degrees.
            target_render_cam.transform.localRotation = Quaternion.AngleAxis(_horizontal, target_render_cam.transform.up) * Quaternion.AngleAxis(_vertical, target_render_cam.transform.right);

            // 視点をBoundsの中心に合わせる.
            target_render_cam.transform.localPosition = result.center;

            
            // 決められたPose角度では取りきれない場合もあるため.
            // 該当キャラの四隅と中心の距離をスクリーン上投影して遠近を判定する.
            Vector3 vec_obb_min = result.min;
            Vector3 vec_obb_max = result.max;
                                                                          
            //                                                || Vector3 vec_obb_min || Vector3 vec_obb_max || ||は省略記述
            Vector4 target_vec0_obb_min = new Vector4(vec_obb_min[0], vec_obb_min[1], vec_obb_min[2], 1.0f); // |X| Min |Y| Min |Z| Min
            Vector4 target_vec1_obb_min = new Vector4(vec_obb_min[0], vec_obb_max[1], vec_obb_min[2], 1.0f); // |X| Min |Y| Max |Z| Min               
            Vector4 target_vec2_obb_min = new Vector4(vec_obb_min[0], vec_obb_min[1], vec_obb_max[2], 1.0f); // |X| Min |Y| Min |Z| Max 
            Vector4 target_vec3_obb_min = new Vector4(vec_obb_min[0], vec_obb_max[1], vec_obb_max[2], 1.0f); // |X| Min |Y| Max |Z| Max                     
            Vector4 target_vec4_obb_min = new Vector4(vec_obb_max[0], vec_obb_min[1], vec_obb_min[2], 1.0f); // |X| Max |Y| Min |Z| Min
            Vector4 target_vec5_obb_min = new Vector4(vec_obb_max[0], vec_obb_max[1], vec_obb_min[2], 1.0f); // |X| Max |Y| Max |Z| Min   
            Vector4 target_vec6_obb_min = new Vector4(vec_obb_max[0], vec_obb_min[1], vec_obb_max[2], 1.0f); // |X| Max |Y| Min |Z| Max 
            Vector4 target_vec7_obb_min = new Vector4(vec_obb_max[0], vec_obb_max[1], vec_obb_max[2], 1.0f); // |X| Max |Y| Max |Z| Max                     
            
            // 遠近を斜め方向でも正確に判定するため、カメラの姿勢情報を元に行列計算を実行する.
            target_render_cam.ResetWorldToCameraMatrix();
            // The matrix is reset to follow the transform just set; with the camera at the bounds
            // center, each corner's camera-space x, y and z are its offsets from that center along
            // the camera's right, up and view axes.
            target_vec0_obb_min = target_render_cam.worldToCameraMatrix * target_vec0_obb_min;
            target_vec1_obb_min = target_render_cam.worldToCameraMatrix * target_vec1_obb_min;
            target_vec2_obb_min = target_render_cam.worldToCameraMatrix * target_vec2_obb_min;
            target_vec3_obb_min = target_render_cam.worldToCameraMatrix * target_vec3_obb_min;
            target_vec4_obb_min = target_render_cam.worldToCameraMatrix * target_vec4_obb_min;
            target_vec5_obb_min = target_render_cam.worldToCameraMatrix * target_vec5_obb_min;
            target_vec6_obb_min = target_render_cam.worldToCameraMatrix * target_vec6_obb_min;
            target_vec7_obb_min = target_render_cam.worldToCameraMatrix * target_vec7_obb_min;
            // vw, vh and vf become the largest absolute camera-space x, y and z over the eight
            // corners.
            float vw = 0.0f;
            float vh = 0.0f;
            float vf = 0.0f;
            {
                //
                vw = Mathf.Abs(target_vec0_obb_min[0]);
                vw = vw < Mathf.Abs(target_vec1_obb_min[0]) ? Mathf.Abs(target_vec1_obb_min[0]) : vw;
                vw = vw < Mathf.Abs(target_vec2_obb_min[0]) ? Mathf.Abs(target_vec2_obb_min[0]) : vw;
                vw = vw < Mathf.Abs(target_vec3_obb_min[0]) ? Mathf.Abs(target_vec3_obb_min[0]) : vw;
                vw = vw < Mathf.Abs(target_vec4_obb_min[0]) ? Mathf.Abs(target_vec4_obb_min[0]) : vw;
                vw = vw < Mathf.Abs(target_vec5_obb_min[0]) ? Mathf.Abs(target_vec5_obb_min[0]) : vw;
                vw = vw < Mathf.Abs(target_vec6_obb_min[0]) ? Mathf.Abs(target_vec6_obb_min[0]) : vw;
                vw = vw < Mathf.Abs(target_vec7_obb_min[0]) ? Mathf.Abs(target_vec7_obb_min[0]) : vw;
                //
                vh = Mathf.Abs(target_vec0_obb_min[1]);
                vh = vh < Mathf.Abs(target_vec1_obb_min[1]) ? Mathf.Abs(target_vec1_obb_min[1]) : vh;
                vh = vh < Mathf.Abs(target_vec2_obb_min[1]) ? Mathf.Abs(target_vec2_obb_min[1]) : vh;
                vh = vh < Mathf.Abs(target_vec3_obb_min[1]) ? Mathf.Abs(target_vec3_obb_min[1]) : vh;
                vh = vh < Mathf.Abs(target_vec4_obb_min[1]) ? Mathf.Abs(target_vec4_obb_min[1]) : vh;
                vh = vh < Mathf.Abs(target_vec5_obb_min[1]) ? Mathf.Abs(target_vec5_obb_min[1]) : vh;
                vh = vh < Mathf.Abs(target_vec6_obb_min[1]) ? Mathf.Abs(target_vec6_obb_min[1]) : vh;
                vh = vh < Mathf.Abs(target_vec7_obb_min[1]) ? Mathf.Abs(target_vec7_obb_min[1]) : vh;
                //
                vf = Mathf.Abs(target_vec0_obb_min[2]);
                vf = vf < Mathf.Abs(target_vec1_obb_min[2]) ? Mathf.Abs(target_vec1_obb_min[2]) : vf;
                vf = vf < Mathf.Abs(target_vec2_obb_min[2]) ? Mathf.Abs(target_vec2_obb_min[2]) : vf;
                vf = vf < Mathf.Abs(target_vec3_obb_min[2]) ? Mathf.Abs(target_vec3_obb_min[2]) : vf;
                vf = vf < Mathf.Abs(target_vec4_obb_min[2]) ? Mathf.Abs(target_vec4_obb_min[2]) : vf;
                vf = vf < Mathf.Abs(target_vec5_obb_min[2]) ? Mathf.Abs(target_vec5_obb_min[2]) : vf;
                vf = vf < Mathf.Abs(target_vec6_obb_min[2]) ? Mathf.Abs(target_vec6_obb_min[2]) : vf;
                vf = vf < Mathf.Abs(target_vec7_obb_min[2]) ? Mathf.Abs(target_vec7_obb_min[2]) : vf;
            }
            // Backing off by the depth extent plus two near-plane distances keeps the whole box
            // beyond the near plane; e.g. vf 1.5 and near 0.3 move the camera 2.1 back.
            target_render_cam.transform.localPosition -= target_render_cam.transform.forward * (vf + target_render_cam.nearClipPlane * 2);                    

            // orthographicSize is half the view height, filled by the larger extent; e.g. vw 0.8,
            // vh 1.2 and zoom 2 give 0.6, so a larger zoom shows the object bigger.
            target_render_cam.orthographicSize = (vw > vh ? vw : vh) / _zoom_scale;

            // 調整オフセット加算.
            Vector3 offset_pos = target_render_cam.transform.localPosition;
            // The offset is in the camera's own axes: x right, y up, z forward.
            offset_pos += target_render_cam.transform.right   * _offset[0];
            offset_pos += target_render_cam.transform.up      * _offset[1];
            offset_pos += target_render_cam.transform.forward * _offset[2];
            target_render_cam.transform.localPosition = offset_pos;
        }

        // Usable is set before rendering, but everything runs synchronously, so callers only see
        // it after readback has finished.
        _ctx.SetStatus(Status.Usable);   // 撮影には成功

        // Texture作成. 参考:RenderTargetSetup.cs
        Texture2D _work_tex = new Texture2D(_render_tex.width, _render_tex.height, TextureFormat.ARGB32, false);
        // The Texture2D matches the render texture size, has no mipmaps, and belongs to the
        // context, whose Reset destroys it.
        _ctx.SetTexture(_work_tex);

        // These references carry the clone, camera and render texture to __AfterCapture, which
        // destroys them.
        _ctx.target_obj  = repopy_obj;
        _ctx.camera      = target_render_cam;
        _ctx.render_tex  = _render_tex;
        _ctx.is_compress = _compress;

        // 描画実行.
        target_render_cam.Render();

        // Rendering and readback happen in this same call, so an immediate request's texture is
        // ready on return.
        __AfterCapture(_ctx);

        return;
    }

    //
    //
    protected static void __AfterCapture(EasyCapCtxEdit _ctx)
    {
        // Deactivating hides the clone at once, while Destroy takes effect later in the frame.
        _ctx.target_obj.SetActive(false);
        Destroy(_ctx.target_obj);
        Destroy(_ctx.camera.gameObject);

        // Texture取得.
        RenderTexture currentActiveRT = RenderTexture.active;
        // ReadPixels copies from the active render texture, so this one is swapped in and the
        // previous one restored afterwards.
        RenderTexture.active = _ctx.render_tex;
        _ctx.texture.ReadPixels(new Rect(0, 0, _ctx.render_tex.width, _ctx.render_tex.height), 0, 0);
        _ctx.texture.Apply();

        // 背景以外の透過ピクセルを不透明にする.
        int tex_w = _ctx.texture.width;
        int tex_h = _ctx.texture.height;
        // Pixels are indexed as y * width + x; e.g. x 3, y 2 on a width of 64 gives 131.
        Color[] pixels = _ctx.texture.GetPixels();
        for (int column_idx = 0; column_idx < tex_w; column_idx++)
        {
            for(int place_idx = 0; place_idx < tex_h; place_idx++)
            {
                int c_pixel = (place_idx * tex_w) + column_idx;
                // Pixels under 0.75 alpha whose RGB differs from the grey background by more than
                // 0.01 in summed absolute difference become opaque; e.g. (0.1, 0.1, 0.1, 0.2)
                // differs by 1.2 and gets alpha 1, while (0.5, 0.5, 0.5, 0) stays transparent.
                if(pixels[c_pixel].a < 0.75f)
                {
                    // backgroundColorによる完全背景ではあるが.
                    // メッシュの黒潰れで影響がある場合は修正を試みます.
                    // 乗算は行っていません.
                    float value = Mathf.Abs(BackGroundColor.r - pixels[c_pixel].r) + Mathf.Abs(BackGroundColor.g - pixels[c_pixel].g) + Mathf.Abs(BackGroundColor.b - pixels[c_pixel].b);
                    if(0.01f < value)
                    {
                        pixels[c_pixel].a = 1.0f;
                    }
                }
            }
        }

        _ctx.texture.SetPixels(pixels);
        _ctx.texture.Apply();
        RenderTexture.active = currentActiveRT;

        // Compression runs after the alpha edits are applied, so the compressed texture keeps
        // them.
        if (_ctx.is_compress)
        {
            _ctx.texture.Compress(false);
        }

        // The pixels now live in the Texture2D, so the render texture is released.
        Destroy(_ctx.render_tex);
    }

    //
    //
    protected static void __AttachTexture(UITexture _obj, Texture2D _tex)
    {
        // Assigns the texture, then enables the widget that CreateRequestNGUITexture created
        // disabled.
        _obj.mainTexture = _tex;
        _obj.CreatePanel();
        _obj.MakePixelPerfect();
        _obj.enabled     = true;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////////
    // Unity Events.
    //////////////////////////////////////////////////////////////////////////////////////////////////
    //
    //
    void Awake()
    {
        // Any later EasyCapture destroys only its own component, not its GameObject; the first
        // instance is kept across scene loads.
        if(m_inst != null)
        {
            // 一つに保つ.
            Destroy(this);
            return;
        }

        m_inst = this;
        DontDestroyOnLoad(gameObject);
    }
    
    //
    //
    void Update()
    {
        // リストから指定されたキャラクターをロード完了したものから順次セットする.
        int ctx_count = m_cap_ctx_list.Count;
        // Iterates backwards so RemoveAt does not shift entries not yet visited.
        for (int idx = ctx_count - 1; 0 <= idx; idx--) {
            CaptureRequestCtx req = m_cap_ctx_list[idx];
            // A destroyed source object drops the request, and its context stays Prepare.
            if (req.obj == null) {
                Debug.LogError("*****[ERROR] EasyCapture Destroy Capture Object!!");
                m_cap_ctx_list.RemoveAt(idx);
            } else {
                CharaLoader get_load = CharaLoader.GetLoader(req.obj);
                // A capture waits while a CharaLoader for the object still has loads pending, and
                // the delay counts down only after that; with delay_count 1 the capture runs on
                // the second Update that finds loading finished.
                if (get_load == null || get_load.LoadingCount <= 0) {
                    if (req.delay_count == 0) {
                        string[] pos_objs = null;
                        if(req.func_pos_objs != null)
                        {
                            // Bounds names are resolved at execution time, after loading, not when
                            // the request was made.
                            pos_objs = req.func_pos_objs(req.obj);
                        }
                        __CaptureRequestExecute(req.ctx, req.w, req.h, req.compress, req.obj, req.vertical, req.horizontal, req.offset, req.zoom_scale, pos_objs, req.use_camera, req.callbackSetupChara);
                        m_cap_ctx_list.RemoveAt(idx);
                    } else {
                        req.delay_count--;
                    }
                }
            }
        }

        // 画像生成結果待ちをNGUIの表示に反映する.
        int ngui_create_count = m_ngui_create_list.Count;
        for (int idx = ngui_create_count - 1; 0 <= idx; idx--)
        {
            NGUICreateRequest req = m_ngui_create_list[idx];
            // Pending widgets are attached once their capture is Usable and dropped on Failed;
            // those still in Prepare wait.
            if (req.ctx.status == Status.Usable)
            {
                __AttachTexture(req.obj_tex, req.ctx.texture);
                m_ngui_create_list.RemoveAt(idx);
            }
            else if (req.ctx.status == Status.Failed)
            {
                m_ngui_create_list.RemoveAt(idx);
            }
        }
    }
}
