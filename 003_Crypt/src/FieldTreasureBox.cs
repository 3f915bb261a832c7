/*
 * Runs a treasure-box sequence in a separate view. Initialize instantiates the Prize prefab under
 * the box root, hides the main map, loads a sound set and aims the camera's depth-of-field at the
 * prize. Play then drives __Play through the Coroutiner that Update advances each frame. __Play
 * moves the camera onto the prize, starts PlayTreasure with the SetupParam values, and waits for
 * it to end. Initialize must come before Play, because __Play uses m_prize_inst and m_setup_param
 * without checks. ReleaseResource destroys the instance, and the Fade helpers tween the alpha of a
 * black overlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class FieldTreasureBox : MonoBehaviour
{
	[SerializeField]
    private GameObject m_TresureBoxRoot = null;	

	[SerializeField]
    private Camera m_camera = null;
	
	[SerializeField]
    private Transform m_TransCameraInit = null;
	
    [SerializeField]
    private Prize m_Prize = null;

	[SerializeField]
	private UITexture m_FadeTexture = null;

	[SerializeField]
	public Texture m_ItemCion = null;

	private bool m_is_playing = false;	
	private bool m_is_fading = false;
	/// <summary>
	/// Instance created by Initialize and destroyed by ReleaseResource. Result, IsMimicEncount and
	/// SetFailureEvent read it or fall back when it is absent.
	/// </summary>
	private Prize m_prize_inst = null;
	private GameObject m_map = null;

	private Coroutiner m_coroutiner = new Coroutiner();
	private SetupParam m_setup_param = null;
	private TrapRoulette.RequestParam m_request_param = new TrapRoulette.RequestParam();
	private SoundSet m_soundSet = null;

	/// <summary>
	/// Values handed to Initialize and used later by __Play. A bare Initialize() uses these field
	/// defaults.
	/// </summary>
	public class SetupParam
	{
		public Prize.TBOX_TYPE box_type;
		public uint item_id = 30100031;
		public uint item_num = 1;
		public float trap_rate = 1.0f;
		public float win_rate = 0.3f;
		public float up_rate = 0.1f;
		public bool is_mimic = false;
		public uint location_id = 0;
		public Action<Net.BattleEncounterStoredAction.ResponseParam_battle_info> on_response = null;
	}

	//! @property TresureBoxRoot
	//!  宝箱の認識するルートオブジェクト
	public GameObject TresureBoxRoot
	{
		get{ return m_TresureBoxRoot; }
	}

	/// <summary>
	/// 宝箱表示用カメラプロパティ．
	/// </summary>
	public Camera TreasureCamera
	{
		get{ return m_camera; }
	}

	/// <summary>
	/// 宝箱処理が有効かプロパティ．
	/// </summary>
	public bool IsPlaying
	{
		get { return m_is_playing; }
	}
	
	/// <summary>
	/// フェードが有効かプロパティ．
	/// </summary>
	public bool IsFading
	{
		get { return m_is_fading; }
	}

	/// <summary>
    /// 追加したPrizeの結果を取得するプロパティ
    /// </summary>
    public Prize.RESULT Result
    {
	    // With no instance (for example after ReleaseResource), this reports NONE instead of
	    // throwing.
	    get{ return m_prize_inst ? m_prize_inst.Result : Prize.RESULT.NONE; }
    }

	public bool IsMimicEncount
	{
		get
		{ 
			if (m_prize_inst == null) return false;
			// Both conditions must hold, so a Mimic failure event with a non-FAILURE result does
			// not count.
			return (m_prize_inst.Failure == Prize.FailureEvent.Mimic && m_prize_inst.Result == Prize.RESULT.FAILURE);
		}
	}

	public Action OnPlayEnd { get; set; }

	#region Unityコールバック

	void OnDestroy()
	{
		// Unloads the sound set loaded in Initialize.
		if (m_soundSet != null) {
		
			 SoundManager.UnloadSoundSet(m_soundSet);
             m_soundSet = null;
		}
	}

	void Awake()
	{
		if (m_FadeTexture) {

			// A 1x1 white pixel tinted black through color gives a solid black overlay. Alpha 0
			// keeps it invisible until Fade changes it.
			var tex = new Texture2D(1, 1);
			tex.SetPixel(0, 0, Color.white);
			tex.Apply();

			m_FadeTexture.mainTexture = tex;
			m_FadeTexture.color = Color.black;
			m_FadeTexture.alpha = 0.0f;
		}
	}

	void Update()
	{
		// __Play advances only here, so it stalls while this component is disabled.
		m_coroutiner.MoveNext();
	}

	#endregion

	/// <summary>
	/// 初期化．
	/// </summary>
	public void Initialize()
	{
		SetupParam _param = new SetupParam();
		Initialize(_param);
	}

	public void Initialize(SetupParam _param)
	{
		// A null param or a missing prefab returns early and leaves all earlier state as it was.
		if(_param == null) return;
		if (!m_Prize) return;

		/*
		 * 初期化.
		 */ 
		{
			// Destroys any previous prize instance first, so a repeated Initialize does not leave
			// two boxes.
			ReleaseResource();

			// Any callback must be assigned after Initialize, because it is cleared here.
			OnPlayEnd = null;

			m_setup_param = _param;

			m_soundSet = SoundManager.LoadSoundSet("SE_TRESURE");

			m_map = MapManager.GetMainMap();
			if (m_map)
			{
				// The map transform is reset only when a box root exists. The map stays hidden
				// until __Play reactivates it.
				if (m_TresureBoxRoot)
				{
					m_map.transform.localPosition = Vector3.zero;
					m_map.transform.localRotation = Quaternion.identity;
					m_map.transform.localScale	  = Vector3.one;
				}
				m_map.SetActive(false);
			}

			m_prize_inst = Instantiate(m_Prize) as Prize;

			if (m_prize_inst)
			{
				m_prize_inst.LocationID = _param.location_id;
				m_prize_inst.OnSetResponse = _param.on_response;

				if (m_TresureBoxRoot)
				{
					m_prize_inst.transform.parent		= m_TresureBoxRoot.transform;
					m_prize_inst.transform.localPosition	= Vector3.zero;
					m_prize_inst.transform.localRotation	= Quaternion.identity;
					m_prize_inst.transform.localScale      	= Vector3.one; 
				}

				// Focuses depth-of-field on the prize's own transform.
				var post_effect = m_camera.GetComponent<WFPostEffect>();
				if (post_effect)
				{
					post_effect.DoFParam.focalTransform = m_prize_inst.PrizeTrans;
				}
			}

			var aspectCam = m_camera.GetComponent<AspectCamera>();
			if (aspectCam) {
			
				// The scene renderer stays on while a box exists; ReleaseResource switches it back
				// off.
				aspectCam.ActiveSceneRenderer = true;
			}
		}
	}

	public void ReleaseResource()
	{
		if (m_prize_inst)
		{
			Destroy(m_prize_inst.gameObject);
			m_prize_inst = null;
		}

		var aspectCam = m_camera.GetComponent<AspectCamera>();
		if (aspectCam) {
			
			aspectCam.ActiveSceneRenderer = false;
		}
	}

	/// <summary>
	/// 宝箱の演出再生.
	/// </summary>
	/// <param name="_sec_camera_move">宝箱表示用カメラ移動時間.</param>
	public IEnumerator Play(float _sec_camera_move, TrapRoulette.RequestParam _req_param)
	{
		m_is_playing = true;
		m_request_param = _req_param;

		m_TresureBoxRoot.SetActive(true);

		// Play itself must be driven by the caller, for example through StartCoroutine. It polls
		// the Coroutiner id and calls OnPlayEnd only after __Play has finished.
		int id = m_coroutiner.Start(__Play(_sec_camera_move));
		while (m_coroutiner.IsExist(id))
		{
			yield return null;
		}

		if (this.OnPlayEnd != null) {
			this.OnPlayEnd();
		}
	}

	public IEnumerator __Play(float _sec_camera_move)
	{
		{
			if (m_map) m_map.SetActive(true);

			m_prize_inst.LoadTreasureBox(m_setup_param.box_type);
            float time = 0;
            // The loop yields before it computes rat. With _sec_camera_move 0.5 and 0.2 s frames,
            // rat goes 0.4, then 0.8, then 1.2. The loop runs while time <= duration, so the last
            // rat usually exceeds 1.
            while (time <= _sec_camera_move)
            {
                time += Time.deltaTime;
                yield return null;

                float rat = time / _sec_camera_move;

                m_camera.transform.position = Common.Math.LerpDec(m_TransCameraInit.position, m_prize_inst.GetCameraTrans.position, rat);
                m_camera.transform.rotation = Common.Math.SLerpInc(m_TransCameraInit.rotation, m_prize_inst.GetCameraTrans.rotation, rat);
            }

			// The screen fades in and UI input is restored before the treasure interaction starts.
			MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
			GameManager.EnableUIControl();

			// The request parameter from Play must reach the prize before PlayTreasure reads it.
			m_prize_inst.RequestParam = m_request_param;

			m_prize_inst.PlayTreasure(
				m_setup_param.box_type,
				m_setup_param.item_id,
				(int)m_setup_param.item_num,
				m_setup_param.trap_rate,
				m_setup_param.win_rate,
				m_setup_param.up_rate,
				m_setup_param.is_mimic,
				true
			);

			while (!m_prize_inst.IsEnd)
			{
				yield return null;
			}

			bool fadeFlag = true;
			// On a mimic encounter the fade-out and UI disabling are skipped, and m_is_playing is
			// cleared immediately.
			if (IsMimicEncount) {
				fadeFlag = false;
			}

			if (fadeFlag) {

				// Locks input and runs the blur fade and fade-out, then waits until MenuFade
				// reports nothing playing.
				GameManager.DisableUIControl();
				MenuFade.PlayBlurFadeIn(false, MenuFade.FadeDepth.Bottom);
				MenuFade.PlayFadeOut(false, 1, MenuFade.FadeDepth.Bottom, true);
				while (MenuFade.IsPlaying()) {
					yield return null;
				}
			}

			m_is_playing = false;
		}
	}
	
	/// <summary>
	/// フェードインの開始．
	/// </summary>
	/// <param name="_sec">Sec.</param>
	public void FadeIn(float _sec)
	{
		// Target alpha 0 turns the black overlay transparent. This uses Unity's StartCoroutine,
		// not the Coroutiner.
		StartCoroutine(Fade(_sec, 0));
	}

	/// <summary>
	/// フェードアウトの開始．
	/// </summary>
	/// <param name="_sec">Sec.</param>
	public void FadeOut(float _sec)
	{
		// Target alpha 1 makes the overlay fully black.
		StartCoroutine(Fade(_sec, 1));
	}

	public void SetFailureEvent(Prize.FailureEvent _event)
	{
		if (m_prize_inst)
		{
			// Has no effect unless Initialize has already created the instance.
			m_prize_inst.Failure = _event;
		}
	}

	/// <summary>
	/// フェードイン・フェードアウト共通処理．
	/// </summary>
	/// <param name="_sec">時間．</param>
	/// <param name="_alpha">アルファ値.</param>
	private IEnumerator Fade(float _sec, float _alpha)
	{
		// Without an overlay the coroutine ends at once and IsFading never becomes true.
		if (!m_FadeTexture) yield break;

		m_TresureBoxRoot.SetActive(true);

		// Waits until the tween disables itself on completion. The tween component is removed
		// afterwards, so the next Fade starts a new one.
		TweenAlpha tween_alpha = TweenAlpha.Begin( m_FadeTexture.gameObject, _sec, _alpha );
		m_is_fading = true;
		while (tween_alpha.enabled)
		{
			yield return null;
		}
		m_is_fading = false;
		Destroy(tween_alpha);
	}
}
