/*
 * Plays named material animations on this object's renderer. Play looks up a motion in the
 * assigned resource and replaces any running controller with a new one. LateUpdate then advances
 * that controller every frame. While a motion is playing, the U0/V0 offsets are added to the
 * material's _UV0_ST translation. When an update returns false, the translation is set to exactly
 * those offsets and the awake motion, if one is named, is played again.
 */
using UnityEngine;


//========================================
// 
//   マテリアルアニメーションプレイヤー
//   
//========================================

	//=====================================
	// メインコンポーネント
	//=====================================
public class MaterialAnimePlayer : MonoBehaviour
{
	//セットアップ
	[SerializeField] private PlayerType m_PlayerType;
	[SerializeField] private MaterialAnimeResource m_Resource;
	[SerializeField] private string m_PlayMotionOnAwake;
	//その他設定
	[SerializeField] private float m_OffsetU0;
	[SerializeField] private float m_OffsetV0;

	//レンダラー
	private Renderer	m_renderer;
	private MaterialAnimeController m_player;  //アニメ再生クラス

	private MaterialCopyUtility m_mtr_copy;

	public enum PlayerType
	{
		None = 0,
		Eye,
		Eyebrow,
		Mouth,
		All,
	}

	/// <summary>
	/// Names must match exactly, including case; any other string, "All" included, yields None.
	/// </summary>
	public static PlayerType ConvertPlayerTypeFromString (string _type_name)
	{
		if (_type_name == "Eye") {
			return PlayerType.Eye;
		} else if (_type_name == "Eyebrow") {
			return PlayerType.Eyebrow;
		} else if (_type_name == "Mouth") {
			return PlayerType.Mouth;
		} else {
			return PlayerType.None;
		}
	}


	//=============================================
	//プロパティ
	//=============================================
	public string PlayMotionOnAwake {
		get
		{
			return m_PlayMotionOnAwake;
		}
		set {
			m_PlayMotionOnAwake = value;
		}
	}

	public PlayerType player_type {
		get
		{
			return m_PlayerType;
		}
		set {
			m_PlayerType = value;
		}
	}

	public float OffsetU0
	{
		get {
			return m_OffsetU0;
		}
		set {
			m_OffsetU0 = value;
		}
	}

	public float OffsetV0
	{
		get {
			return m_OffsetV0;
		}
		set {
			m_OffsetV0 = value;
		}
	}


	//リソースをセットする
	public void SetResource (MaterialAnimeResource _resource)
	{
		// Stopping first drops any controller built from the old resource, so nothing from it
		// keeps updating.
		Stop();
		m_Resource = _resource;
	}

	//モーション再生
	public void Play (string _motion_name)
	{
		// An unknown name gives null, which leaves any running motion untouched.
		MaterialAnimeResource.PLAY_INFO play_info = m_Resource.SearchPlayInfo (_motion_name);

		if (play_info != null) {
			Stop();
			m_player = new MaterialAnimeController (this.gameObject, play_info.material_anime);
			if (m_player != null && m_player.IsEnable) {
				m_player.IsRepeat = play_info.loop;
				m_player.Play(-1);  //0以下のスタートパスは先頭から
			}
		}
	}

	//強制ストップ
	public void Stop()
	{
		if (m_player != null) {
			m_player.Stop();
			m_player = null;
		}
	}
	
	//セットリセット（次の再生時にリセット状態から開始する準備）
	public void Reset()
	{
		if (m_player != null) {
			m_player.Reset ();	 
		}
	}
	
	//============================================
	//MonoBehaviourから派生
	//============================================

	//----------------------------------------
	//初期化
	//----------------------------------------
	void Awake () {
		m_mtr_copy = new MaterialCopyUtility (this.gameObject);
	}
	
	void OnDestroy()
	{
		if (m_mtr_copy != null) {
			m_mtr_copy.OnDestroy()	;  //作成した一時マテリアルを消去
		}
	}

	//フレーム処理前初期処理
	void Start()
	{
		//アニメ再生
		if (string.IsNullOrEmpty (m_PlayMotionOnAwake) == false) {
			// The awake motion is started before the renderer lookup below; LateUpdate runs only
			// after Start, so offset writes already see the renderer.
			Play (m_PlayMotionOnAwake);
		}
		
		//レンダラー取得
		Renderer r = gameObject.GetComponent<Renderer> ();
		if (r != null) {
			m_renderer = r;
			r.castShadows = false;
		}
	}
	
	//フレーム更新明け
	void LateUpdate()
	{
		//アニメーション再生 : モーション再生中の場合には、通常処理に移行
		if (m_player != null) {
			bool motion_state_prev = m_player.IsPlaying;
			// Time advances in 30-per-second frame units: at 60 fps, deltaTime is about 0.0167,
			// giving 0.5 frames per call.
			if (m_player.UpdateFrame(30.0f*Time.deltaTime) == false) {
				if (m_renderer != null && m_renderer.sharedMaterial != null) {
					Vector4 uv_st = m_renderer.sharedMaterial.GetVector("_UV0_ST");
					// The offsets are assigned rather than added, so the translation rests at the
					// configured offsets before the next motion begins.
					uv_st.z = m_OffsetU0;
					uv_st.w = m_OffsetV0;
					m_renderer.sharedMaterial.SetVector ("_UV0_ST", uv_st);
				}

				if (string.IsNullOrEmpty (m_PlayMotionOnAwake) == false) {
					// Whatever motion has just ended, the awake motion is started next, if one is
					// named.
					Play (m_PlayMotionOnAwake);
				}
			} else {
				// Offsets are added only if the controller was playing before this update, which
				// stacks them on the current translation.
				if (motion_state_prev && m_renderer != null && m_renderer.sharedMaterial != null) {
					Vector4 uv_st = m_renderer.sharedMaterial.GetVector("_UV0_ST");
					uv_st.z += m_OffsetU0;
					uv_st.w += m_OffsetV0;
					m_renderer.sharedMaterial.SetVector ("_UV0_ST", uv_st);
				}
			}
		}
	}
	
}
