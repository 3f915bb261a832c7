/*
 * Runs the door-opening sequence that plays before a battle. It is a battle task driven through
 * Begin, Loop and End. The constructor arms a DoorEvent object and adds a DoorCameraInterp to the
 * battle camera. Begin waits for enemy loading, detaches the camera from its parent, sets up
 * lights and characters, and starts the event. Loop shows target telops once and finishes when the
 * door event stops playing. End restores the camera parent and the UI, destroys the door object,
 * and hands the camera to the interpolator.
 */
using UnityEngine;

//@
 //@ メニュー
 //@

/// <summary>
/// メニュー : バトル進行 : 扉演出
/// </summary>
public class BattleTaskDoorEvent : BattleTask
{
	private MenuBattleMain m_BtlMain;					//!< バトルメニュー
	private Camera m_TmpBtlCamera;						//!< カメラパラメータ補間用一時 Camera
	private DoorEvent m_DoorEvent;						//!< 扉ｲﾍﾞﾝﾄ
	private DoorCameraInterp m_Interp;					//!< ｶﾒﾗ
	private GameObject m_DoorEventObj;					//!< ｲﾍﾞﾝﾄ扉
	private bool m_IsTouch;								//!< ﾀｯﾁされたか
	/// <summary>
	/// Seconds passed to StartInterp in End when the camera eases back rather than snapping.
	/// </summary>
	private float m_DurationSec = 1.5f;					//!< Interp終了時間
	private bool m_EnableIntpCamera = true;				//!< 補間するか

	/// <summary>
	/// Camera parent saved in the constructor, because Begin moves the camera up to its
	/// grandparent; End puts it back here.
	/// </summary>
	private Transform m_BtlCameraParent;
	/// <summary>
	/// Seconds counted by Loop until the target telops appear; it stops growing once m_bTelopOut is
	/// set.
	/// </summary>
	private float m_UpdateCnt;
	private bool m_bTelopOut;

	//=============================================================================
	/**
	 * コンストラクタ.
	 */
	public BattleTaskDoorEvent(
		MenuBattleMain _btlMain,
		GameObject _doorEvent,
		Camera _camera,
		bool _enableIntpCamera,
		string _bossName,
		int _enemyID = 0
	) : base(TYPE.EVENT)
	{
		// 演出用オブジェクト生成
		m_BtlMain = _btlMain;
		m_DoorEventObj = _doorEvent;
		m_DoorEvent = m_DoorEventObj.GetComponent<DoorEvent>();

		// カメラ補間
		m_TmpBtlCamera = _camera;
		m_EnableIntpCamera = _enableIntpCamera;
		m_BtlCameraParent = m_TmpBtlCamera.transform.parent;

		// The interpolator starts with the camera's pose at construction as its target; End later
		// records the start pose and runs it.
		m_Interp = m_TmpBtlCamera.gameObject.AddComponent<DoorCameraInterp>();
		if(m_Interp) {
			m_Interp.SetToParam(m_TmpBtlCamera.transform);
		}
		m_DoorEvent.SetAnotherCamera(m_TmpBtlCamera);
		m_DoorEventObj.SetActive(true);

		// テロップ設定
		m_DoorEvent.SetupTelopLabel(_bossName, BattleManager.IsLimitedBattle());
	}

	//=============================================================================
	/**
	 * 開始.
	 */
	protected override bool Begin()
	{
		// Runs first on every call, including calls that return early while enemies are still
		// loading.
		TrialReset.FadeOut(1e-06f);

		// Returns false, meaning not finished, until enemy loading is done, so nothing below runs
		// before then.
		if(!BattleManager.IsEndLoadEnemy)
		{
			return false;
		}

		// Moving the camera one level up lets the door event animate it apart from its usual
		// parent; End restores m_BtlCameraParent.
		m_TmpBtlCamera.transform.parent = m_TmpBtlCamera.transform.parent.parent;
		// カメラ
		m_DoorEvent.EventStart();

		// ライトを有効化
		MapManager.EnableLightAll();
		// 差し込まれた扉側のライト情報を更新
		if(m_DoorEvent.ResDoor != null)
		{
			// 扉配置後にライト情報を更新する
			LightData _doorLitData = m_DoorEvent.ResDoor.GetComponentInChildren<LightData>();
			// The door's own LightData object is switched off, and the course's default light data
			// re-renders with the door added instead.
			if(_doorLitData != null)
			{
				_doorLitData.gameObject.SetActive(false);
			}

			// コースのライト情報更新
			if(BattleManager.ObjBtlMap != null)
			{
				LightData _litData = MapManager.GetLightData(BattleManager.ObjBtlMap, LightData.LightDataType.Default);
				if(_litData != null)
				{
					_litData.UpdateRenderer(m_DoorEvent.ResDoor);
				}
			}
		}

		// 高さによってキャラの位置を調整する
		BattleChara _bt = BattleManager.GetBattleChara(BattleManager.GetCharaId(true, 0));
		// Characters taller than 7 are pushed back along z by twice the excess, so a height of 10
		// moves the character back by 6.
		if(_bt != null && _bt.charaHeight > 7f)
		{
			Vector3 _pos = _bt.transform.position;
			_pos.z -= (_bt.charaHeight - 7f) * 2f;
			_bt.transform.position = _pos;
		}

		// The current character stays hidden through the event; End reactivates inactive party
		// members only when the next task is not another event.
		BattleChara _btlChara = BattleManager.GetBattleChara(BattleManager.GetCurrentCharaID());
		_btlChara.gameObject.SetActive(false);

		// UIを消し、タイムラインを降ろす
		MenuBattleTimeline _btlTl = m_BtlMain.gameObject.GetComponent<MenuBattleTimeline>();
		_btlTl.ClosePanel(true);
		MenuFade.PlayFadeIn(false,MenuFade.FadeDepth.Top);
		NoticeBanner.SwitchActive(false, true, false);
		return true;
	}

	//=============================================================================
	/**
	 * 進行.
	 */
	protected override bool Loop()
	{
		// Once 2.25 seconds have built up, telops are set up a single time for every active hunt
		// target or lucky monster, and the counter then stops.
		if(m_bTelopOut == false
		   && m_UpdateCnt >= 2.25f){
			BattleChara[] _btArr = BattleManager.GetActiveBattleCharaAll(true);
			for(int i=0; i<_btArr.Length; i++){
			BattleChara _bt = _btArr[i];
				if(_bt == null)
				{
					continue;
				}
				BattleCharaData _btData = BattleManager.GetBattleData(_bt.charaId);
				if(_btData.isHuntTarget || _btData.isLuckyMonter){
					m_BtlMain.SetupStartTargetTelop(_bt.charaId,_btData.isHuntTarget,_btData.isLuckyMonter,0);
				}
			}
			m_bTelopOut = true;
		}else if(m_bTelopOut == false){
			m_UpdateCnt += Time.deltaTime;
		}
		
		// The task is finished only when the door event reports it is no longer playing; the telop
		// timer keeps no hold on completion.
		bool isPlaying = m_DoorEvent.IsPlaying;
		
		if(isPlaying) { return false; }
		return true;
	}

	//=============================================================================
	/**
	 * 終了.
	 */
	protected override bool End()
	{
		// Waits for any running menu fade to finish before tearing anything down.
		if(MenuFade.IsPlaying()) { return false; }


		BattleChara[] _btArr = BattleManager.GetActiveBattleCharaAll(true);
		for(int i=0; i<_btArr.Length; i++){
			BattleChara _bt = _btArr[i];
			if(_bt == null)
			{
				continue;
			}
			BattleCharaData _btData = BattleManager.GetBattleData(_bt.charaId);
			if(_btData.isHuntTarget || _btData.isLuckyMonter){
				m_BtlMain.EndShowStartTargetTelop();
			}
		}


		// カメラ親をもとに戻す	
		m_TmpBtlCamera.transform.parent = m_BtlCameraParent;
		// When another event task follows, party members stay hidden so that it can take over the
		// scene.
		if (this.taskNext == null || this.taskNext.type != TYPE.EVENT)
		{
			//サブキャラ有効
			for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; i++)
			{
				BattleChara _btlChara = BattleManager.GetBattleChara(BattleManager.GetCharaId(false, (uint)i));

				if (_btlChara != null && !_btlChara.gameObject.activeInHierarchy)
				{
					_btlChara.gameObject.SetActive(true);
					_btlChara.PlayNormalAction(0f);
				}
			}
		}
		// UIを上げ、タイムラインを上げる
		MenuBattleTimeline _btlTl = m_BtlMain.gameObject.GetComponent<MenuBattleTimeline>();
		_btlTl.OpenPanel(false);
		if(m_DoorEventObj)
		{
			// The CameraAnime component is destroyed before the door object, so no door animation
			// is left on the kept camera.
			Object.Destroy(m_TmpBtlCamera.GetComponentInChildren<CameraAnime>());
			m_DoorEvent.Clear();
			m_DoorEventObj.SetActive(false);
			Object.Destroy(m_DoorEventObj);
			
			m_DoorEvent = null;
			m_DoorEventObj = null;
		}
		// Interp
		if(m_Interp) {
			// The interpolation starts from wherever the door event left the camera. If m_IsTouch
			// is set, the camera jumps straight to the target pose and the interpolator is marked
			// ended.
			m_Interp.SetFromParam(m_TmpBtlCamera.transform);
			if(m_IsTouch){
				m_TmpBtlCamera.transform.localPosition = m_Interp.ToPos;
				m_TmpBtlCamera.transform.localRotation = m_Interp.ToRot;
				m_TmpBtlCamera.transform.localScale    = m_Interp.ToScl;
				m_Interp.IsEnd = true;
			}else{
				// With camera interpolation turned off, the component is still started but then
				// disabled; BattleTaskQuestEvent.End can enable it again.
				m_Interp.StartInterp(m_DurationSec, true);
				if(!m_EnableIntpCamera) {
					m_Interp.enabled = false;
				}
			}
		}
		// Depth of field is turned off, and the post-effect update flag is set so that the change
		// is applied.
		LightData _litData = LightData.GetLightData();
		if(_litData != null) {
			_litData.EnabledDOF = false;
			_litData.SetUpdateFlagPostEff();
		}

		// フェードイン
		if(MenuFade.IsFadeOut())
		{
			MenuFade.PlayFadeIn(false,MenuFade.FadeDepth.Top);
		}

		NoticeBanner.SwitchActiveLastState();

		// Reverses the near-instant fade-out from Begin, over half a second.
		TrialReset.FadeIn(0.5f);
		
		AssetLoader.UnloadUnUsedAssetsNoLoading();
		return true;
	}
	
}
