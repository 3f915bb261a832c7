/*
 * Draws a weapon trail with a Liner mesh. SetupLocus must run first: it takes the weapon root and
 * an edge transform, creates the line and prepares the vanish task. LateUpdate then waits out
 * m_delay_time, and on each later frame SetPoint pushes the midpoint of the scaled blade and its
 * root-to-edge vector to the front of two lists. It trims the tail so the path length stays within
 * m_life_length and spline-interpolates both lists into the line. Once m_is_vanish is set and the
 * counter reaches m_life_time, the task runs the chosen vanish coroutine and DestroyThis.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;

public class LocusLine : MonoBehaviour {

    /// <summary>
    /// When passed to SetupLocus, these values replace the serialized width scale, life length and
    /// three edit colors.
    /// </summary>
    public class OverrideParameter
    {
        public float width_scale;
        public float life_length;

        public Color32 edit1;
        public Color32 edit2;
        public Color32 edit3;
    }

    //ラインオブジェクト
    private Liner m_line;

    //trアタッチオブジェクトの
    private Transform m_model_trans;
    private Transform m_model_trans_edge;//trcのtrアタッチ
		
    //ライフスパン
    [SerializeField]
    private float m_life_length;

    [SerializeField]
    private float m_delay_time;

    //フリーフラグ
    private bool m_is_vanish = false;
    private bool m_is_finish = false;
    //自分自身のオブジェクト
    private GameObject m_lineParent;

    //太さ(初期化時に、更新される。初期化まで1)
    private float m_width = 1.0f;

    //弛緩スピード
    [SerializeField]
    private float m_vanish_speed;

    //テクスチャ
    [SerializeField]
    private Texture2D TexLine;

    //表示調整
    [SerializeField]
    private float m_width_scale = 1.0f;// 表示更新のサイズ
    /// <summary>
    /// Subdivision count handed to Spline.Interpolate for both the position list and the width
    /// list.
    /// </summary>
    [SerializeField]
    private int m_interpolation = 15;//何分割して線を表示すんのか
    /// <summary>
    /// Root-to-edge vector measured once at setup; only its length is kept, as m_width.
    /// </summary>
    private Vector3 m_weapon_vec = Vector3.zero;//武器のベクトル
    //エディットカラー
    [SerializeField]
    private Color32 m_edit_color1;
    [SerializeField]
    private Color32 m_edit_color2;
    [SerializeField]
    private Color32 m_edit_color3;

    //ライン生存時間(ディレイを含む)
    private float m_life_time = 10.0f;

    //スリップと移動密度で計算するか
    private Vector3 m_transPos;

    //時間カウント
    private float m_time_cnt = 0f;

    //シェーダー
    [SerializeField]
    private Shader m_lineShader=null;

    //--ジェネレート
	private bool m_is_setup = false;//初期化が完了したか


    //ライフ
    [SerializeField]
    private VANISH_TYPE m_vanish_type;


    //削除コルーチン
    private CoroutineTask m_end_task;

    //終端
    private Vector3[] m_move_pos = { Vector3.zero, Vector3.zero };//移動量が知りたいだけなんで二つ

    /// <summary>
    /// Newest point first; this list and m_wide_vec_list are inserted into and removed from
    /// together, so index i in one matches index i in the other.
    /// </summary>
    private List<Vector3> m_pos_list;//ポジションリスト
    private List<Vector3> m_wide_vec_list;//太さベクトルリスト
    //現在の太さがライフの太さを超えたら消す
    private float m_now_effect_length = 0;//現在のエフェクトの太さ

    private void Awake()
    {
        if (m_transPos.x != 0)
        {
        }
    }

    void LateUpdate()
    {
		// Nothing runs until SetupLocus succeeds, and once finished only the SCALE_OUT branch
		// below still runs.
		if (m_is_setup && !m_is_finish) {
            //消えていて、寿命を超えているなら
            if (m_is_vanish && m_time_cnt >= m_life_time)
            {
                //弛緩はじめ
                Debug.Log("WeaponLucus Finish");
                // Starting the task runs the vanish coroutine up to its first yield at once, so
                // VanishScaleOut copies the current length before the next LateUpdate starts
                // shrinking it.
                StartCoroutine(m_end_task);
                m_is_finish = true;
                return;
            }

            //タイムカウントが処理遅延を超えてなかったら上の消す処理に入らないので、消える前に座標リストに
            //入れられるので、処理中にも生存できる
            if (m_time_cnt < m_delay_time)
            {
                // m_time_cnt counts the delay as well, so with a delay of 0.2 and a life of 1.0
                // the trail draws for about 0.8 s after the delay.
                m_time_cnt += Time.deltaTime;
                return;
            }

			SetPoint ();
			UpdateSlash (m_move_pos [0] - m_move_pos [1]);//ラインと一緒のモデル位置はモーション再生中に再生成しないといけないのでここで移動量受渡
			m_time_cnt += Time.deltaTime;
			// Set again on every drawn frame, so LiveRequest only holds off the finish check until
			// the next drawn frame.
			m_is_vanish = true;

		} else if(m_is_finish && m_vanish_type == VANISH_TYPE.SCALE_OUT){
			// The two steps multiply the length by m_vanish_speed each frame: at 0.9 a length of 1
			// becomes 0.9, then 0.81, and so on. It shrinks only when m_vanish_speed is below 1.
			m_life_length *= (100.0f * m_vanish_speed);
			m_life_length *= 0.01f;
			SetPoint();
		}
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    /// <returns>ラインクラスの参照を返す。</returns>
    public Liner SetupLocus(Transform _model_trans, float _life_time, Transform _parent = null, OverrideParameter _over_param = null)
    {
        if(_over_param != null)
        {
            //エディットしている数値をオーバーライド
            m_width_scale = _over_param.width_scale;
            m_life_length = _over_param.life_length;

            m_edit_color1 = _over_param.edit1;
            m_edit_color2 = _over_param.edit2;
            m_edit_color3 = _over_param.edit3;
        }

        //ドローライン
        m_pos_list = new List<Vector3>();
        m_wide_vec_list = new List<Vector3>();

        //持続時間
        m_life_time = _life_time;

        //モデル情報をコピー
        this.m_model_trans = _model_trans;
        // The edge is the child named trc01, or the model's parent when there is no such child.
        this.m_model_trans_edge = _model_trans.FindChild("trc01");
        if (m_model_trans_edge == null) m_model_trans_edge = _model_trans.parent;
        //trtアタッチオブジェクトの半分移動したベクトルをポジション
        var ltrailPoint = m_model_trans_edge.position;
        var ltrailPointRoot = m_model_trans.transform.position;
        m_weapon_vec = ltrailPoint - ltrailPointRoot;
        // m_width times m_width_scale is both the line width and the blade length used in
        // SetPoint.
        m_width = m_weapon_vec.magnitude;

        //ラインクリエイト
        m_lineParent = this.gameObject;
        Vector3[] v = new Vector3[2];

        for (int i = 0; i < v.Length; ++i)
		{
            // Both starting points sit at the root, so the line is degenerate until SetPoint adds
            // points.
            v[i] = ltrailPointRoot;
		}

		GameObject line_obj = Liner.CreateObject(v, TexLine, m_width * m_width_scale, m_lineShader, false);

		// On failure m_is_setup stays false, so LateUpdate never draws or finishes this object.
		if( line_obj == null ) {
			return null;
		}

		line_obj.transform.parent = m_lineParent.transform;
		line_obj.transform.localPosition = Vector3.zero;
		line_obj.transform.localRotation = Quaternion.identity;
		line_obj.transform.localScale = Vector3.one;
		line_obj.layer = m_lineParent.layer;
		m_line = line_obj.GetComponent<Liner>();

		var materials    = m_line.materials;
		// All three slots use TexLine, and the loop reads textures[i], so it relies on the Liner
		// having at most three materials.
		var textures = new Texture[]{TexLine, TexLine, TexLine};
        for(int i = 0; i < materials.Length; ++i)
        {
			materials[i].SetTexture("_ColorTex0", textures[i]);
			materials[i].SetColor("_Color",m_edit_color1);
			materials[i].SetColor("_Color1",m_edit_color2);
			materials[i].SetColor("_Color2",m_edit_color3);
        }

        Color32 m_applyBaseColor = new Color32(255, 255, 255, 255);

        m_line.CreateSharingColorBuffer();
		m_line.ChangeVertexColor(m_applyBaseColor, 0, 1, true);
        
        //delegate弛緩デリゲート
        VANISH_FUNC[] m_vanishDelegate =
            {
                new VANISH_FUNC(this.VanishImediate),
                new VANISH_FUNC(this.VanishFadeOut),
                new VANISH_FUNC(this.VanishScaleOut)
            };

        // The delegate array is indexed by the VANISH_TYPE value, so its order must match the
        // enum. Calling the method here only creates its iterator; the body runs once the task is
        // started.
        m_end_task = new CoroutineTask(m_vanishDelegate[(int)m_vanish_type]());

        //カスタムワーク  コルーチンはネストすると変数を入力できないので難しいが、この辺がいい構造？
        m_end_task = m_end_task.ContinuousTask(DestroyThis());

        //セットアップ完了
        m_is_setup = true;

        return m_line;
    }

    /// <summary>
    /// 消えない様にする
    /// </summary>
    public void LiveRequest()
    {
        m_is_vanish = false;
    }

    /// <summary>
    /// 今直ぐ消える
    /// </summary>
    /// <returns></returns>
    private IEnumerator VanishImediate()
    {
        Color32 color = m_edit_color1;
        color.a = 255;
        color.a = 0;

        // Alpha is 0, so the line disappears in one step, and SetPoint, which would reset Vcolor,
        // is no longer called once finished.
        m_line.Vcolor = color;
        yield break;
    }

    /// <summary>
    /// 消しゆく
    /// </summary>
    /// <returns></returns>
    private IEnumerator VanishFadeOut()
    {
        Color32 color = new Color32(255, 255, 255, 255);
        //255から減っていくアルファ値
        float late = 1f;
        // The fade lasts m_vanish_speed seconds: at 0.5, delta is 2 and alpha reaches 0 after 0.5
        // s. The loop ends after the frame that writes alpha 0.
        float delta = 1 / m_vanish_speed;

        //経過時間
        float spend_time = 0;

        while (color.a > 0)
        {
            late = 1f - delta * spend_time;
            Debug.Log(late);
            if (late <= 0)
            {
                late = 0;
            }
            color.a = (byte)(255 * late);

            m_line.Vcolor = color;
            //毎フレーム処理を切る

            //経過時間プラス
            spend_time += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// ずむあうと
    /// </summary>
    /// <returns></returns>
    private IEnumerator VanishScaleOut()
    {
        //エフェクトの長さを取り出す

        m_life_length = m_now_effect_length;

        // Ends once LateUpdate's SCALE_OUT branch has shrunk m_life_length below 0.01.
        while (m_life_length >= 0.01f)
        {
            yield return null;
        }
    }

    /// <summary>
    /// 消す処理
    /// </summary>
    /// <returns>The this.</returns>
    private IEnumerator DestroyThis()
    {
        DestroyImmediate(m_line.gameObject);
        DestroyImmediate(gameObject);
        yield break;
    }

    public void DestroyLineImmediate()
    {
        DestroyImmediate(m_line.gameObject);
    }


    /// <summary>
    /// 長さをカットする
    /// </summary>
    private void CutLength()
    {
        //エフェクトのあまりが残っているなら
        while (m_now_effect_length > m_life_length)
        {
            //まず、現最後尾から1へのベクトルを持って
            var pos_count = m_pos_list.Count;

            //どのくらい越しているか
            var over_value = m_now_effect_length - m_life_length;
            // The tail segment runs from the last point toward the one before it, and an overshoot
            // under 0.001 ends trimming. Example: with a 0.6 tail segment, life 1.2 and current
            // 1.6, the overshoot of 0.4 is shorter, so the tail point moves 0.4 inward. At a
            // current 2.0, the overshoot of 0.8 removes the tail point, leaving 1.4, and the loop
            // trims again.
            if (over_value <= 0.001f)
            {
                return;
            }

            //現在の長さまでの会社が出ている
            var sub_vec3 = m_pos_list[pos_count - 2] - m_pos_list[pos_count - 1];
            //そのベクトルで超えた分を割った量と、あたしたベクトルを比較して、少ない量を切り落とす
            if (over_value < sub_vec3.magnitude)
            {
                //そんなに長くないので、長さをへらす
                m_pos_list[pos_count - 1] += sub_vec3.normalized * over_value;
                // The moved tail point takes its neighbour's width vector.
                m_wide_vec_list[pos_count - 1] = m_wide_vec_list[pos_count-2];
                //さっきは負値を入れることでえんちょうしゅうりょう
                m_now_effect_length -= over_value;

            }
            else
            {
                //その長さのほうが長すぎるので、ベクトルを切る
                m_pos_list.RemoveAt(pos_count - 1);
                // The width list loses its tail together with the position list to stay aligned.
                m_wide_vec_list.RemoveAt(pos_count - 1);
                //または、その距離だけ減ったことにする
                m_now_effect_length -= sub_vec3.magnitude;
            }
        }
    }

    private void SetPoint()
    {
		// Without a model transform, SetupLocus has not run, so no point is added.
		if( m_model_trans == null ) {
			return;
		}

		Vector3 weapon_root = m_model_trans.position;
		Vector3 weapon_edge = m_model_trans_edge.position;
		Vector3 weapon_dir = weapon_edge - weapon_root;

		float weapon_len_scaled = m_width * m_width_scale;
		// Midpoint of the scaled blade: with m_width 2 and scale 1 it lies 1 unit from the root
		// toward the edge. The width vector pushed alongside it is the unscaled root-to-edge
		// vector.
		Vector3 middle_point = weapon_root + weapon_dir.normalized * weapon_len_scaled * 0.5f;


        Debug.DrawLine(weapon_root, weapon_edge, Color.red);

        // The previous tip moves to slot 1 and the new tip goes into slot 0, so their difference
        // is this frame's tip movement.
        m_move_pos[1] = m_move_pos[0];


		m_move_pos[0] = m_model_trans.position + weapon_dir.normalized * weapon_len_scaled;

        //ポジション挿入
        m_pos_list.Insert(0, middle_point);
        //太さベクトル挿入
        m_wide_vec_list.Insert(0, weapon_dir);

        //2未満の時は処理を行わない
        if (m_pos_list.Count >= 2)
        {
            //始めと終わりの中間地点を通るベクトル座標リストを作る
            var m2 = m_pos_list[1] - m_pos_list[0];
            // Only the new front segment's length is added; CutLength takes back anything beyond
            // m_life_length.
            m_now_effect_length += m2.magnitude;



            CutLength();

            //補間された位置リスト
            Vector3 [] pos_lst = Spline.Interpolate(m_pos_list.ToArray(), m_interpolation);

            //補間された幅リスト
            Vector3[] wid_lst = Spline.Interpolate(m_wide_vec_list.ToArray(), m_interpolation);

            //始まりは1フレーム持つ
            //updateに通知 長さをオーバーしていたらカットする可能性があるからポジションと別にする
            m_line.UpdateVerticesLocus(pos_lst, wid_lst, m_width * m_width_scale, false);
            // Vertex color is reset to m_edit_color1 on every drawn frame.
            m_line.CreateSharingColorBuffer();
            m_line.Vcolor = m_edit_color1;
        }
    }

    /// <summary>
    /// スラッシュエフェクトを作成
    /// </summary>
    /// <param name="_chara"></param>
    public void PlaySlashEffect(BattleChara _chara, Vector3 _slash_pos, string _slash_eff_id)
    {
        // Only stores the request; the next drawn LateUpdate spawns the slash through UpdateSlash.
        m_slash_chara = _chara;
        m_slash_point = _slash_pos;
        m_strEffSlash = _slash_eff_id;
    }

    private string m_strEffSlash = String.Empty;

    private BattleChara m_slash_chara;
    private Vector3 m_slash_point = Vector3.zero;

    /// <summary>
    /// スラッシュ生成
    /// </summary>
    /// <param name="_move_dir"></param>
    private void UpdateSlash(Vector3 _move_dir)
    {
        //無
        if (m_slash_chara != null)
        {
            //スラッシュから移動量を貰っているのでつくるかどうかの処理とスラッシュは別にするようにする
            var dir = _move_dir * (-1);

            // 回転計算
            Camera main_camera = Camera.main;
            // The Vector3 converts to a Vector4 with w 0, so only the view rotation applies. The
            // angle is taken in the view's x-y plane: motion toward screen right reverses to angle
            // 180, giving a Z rotation of -180.
            Vector3 mat_dir = main_camera.worldToCameraMatrix * dir;
            mat_dir.Normalize();
            float angle = Mathf.Atan2(mat_dir.y, mat_dir.x) * Mathf.Rad2Deg;

            // The request is cleared below whether or not the resource is found, so each request
            // spawns at most one slash.
            GameObject res = EffectManager.GetResource(m_strEffSlash);

            if (res != null)
            {
                Vector3 create_pos = m_slash_point;
                GameObject obj = Instantiate(res, create_pos, Quaternion.Euler(0f, 0f, -angle)) as GameObject;
                obj.transform.parent = this.transform.parent;
                obj.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
                BattleManager.AddHitEffect(obj);
            }

            m_slash_chara = null;

        }
    }

    /// <summary>
    /// Tip displacement between the last two SetPoint calls.
    /// </summary>
    public Vector3 GetMoveAverage()
    {
        return m_move_pos[0] - m_move_pos[1];
    }


    //デリゲート弛緩フェーズ
    private delegate IEnumerator VANISH_FUNC();

    // 弛緩タイプ
    private enum VANISH_TYPE
    {
        /// <summary>
        /// These values index the delegate array built in SetupLocus.
        /// </summary>
        IMEDIATE = 0,		// すぐになくします
        FADE_OUT,			// 徐々に透明になって消えます
        SCALE_OUT,			// 徐々に縮小して消えます
    };
}
