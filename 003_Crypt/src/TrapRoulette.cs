/*
 * Runs a trap roulette for a treasure box: the player either passes, or challenges and spins a
 * wheel that unlocks or explodes the box. PlayRoulette hands callbacks to the CommonRoulette on
 * the same object. Each callback runs as a coroutine on a private Coroutiner that Update steps
 * once per frame, then calls the Action it was given. The challenge button sends a trap-release
 * request whose drop fills the item fields and sets the wheel's win chance, while the pass button
 * sends the result request and closes. The pre-start callback sends the result request and sets
 * TargetType to 1 for success or 2 for failure; start and stop then play the matching effect and
 * caption. In mimic mode no trap request is sent; encounter info for the Field or Dungeon scene
 * goes to OnSetResponse instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class TrapRoulette : MonoBehaviour
{
	/// <summary>
	/// Shake settings given to MenuShake.PlayRandom in Explosion: the S set for the shake as the
	/// effect appears, the L set for the one after m_shake_delay.
	/// </summary>
	[Serializable]
	private class ShakeParam {
		public float	wave_num = 3f;
		public float	shake_time = 0.3f;
		public float	wave_value = 10f;
	}

	private const string RES_ITEM_STATUS = "MainMenuItemStatus";

	private bool	m_is_mimic;		// 擬態の場合true

	// 擬態用のレスポンズ値を保存.
	private Net.BattleEncounterStoredAction.ResponseParam_battle_info MimicResponse { get; set; }

	// 擬態時のレスポンス受け取り.
	public Action<Net.BattleEncounterStoredAction.ResponseParam_battle_info> OnSetResponse { get; set; }

	// RequestParamの置き場.
	public RequestParam RequestParameter { get; set; }
	/// <summary>
	/// Copied field by field into both the trap-release and the result requests, so
	/// RequestParameter must be set before either button is pressed.
	/// </summary>
	public class RequestParam
	{
		public int dungeon_id;
		public int location_id;
		public int object_id;
		public int rank;
	}

	// 対象の戦闘地点の情報を入れておく.
	public uint LocationID { get; set; }

	/// <summary>
	/// RequestTrapRelease and _DelegetePreStart overwrite this from server drops, and RunItemStatus
	/// looks it up.
	/// </summary>
	public uint ItemID {
		get { return m_item_id; }
		set { m_item_id = value; }
	}

	public uint ItemNum {
		get { return m_item_num; }
		set { m_item_num = value; }
	}

	// ロードしたモデル
	[SerializeField]
	private GameObject	m_Roulette;
	// 以下該当レイアウトのモデルを自取りで
	[SerializeField]
	private GameObject	m_StartWindow;
	[SerializeField]
	private GameObject	m_ChallengeBtm;
	[SerializeField]
	private GameObject	m_PassBtm;
	/// <summary>
	/// Switched off on the first challenge click so the button cannot send a second request;
	/// nothing in this class turns them back on.
	/// </summary>
	[SerializeField]
	private Collider[]	m_BtnCols;
	[SerializeField]
	private UILabel		m_startLabel;
	[SerializeField]
	private UISprite	m_BlackBack;

	[SerializeField]
	private GameObject	m_RouletteCenter;
	[SerializeField]
	private GameObject	m_RouletteArrow;
	[SerializeField]
	private GameObject	m_ArrowModel;
	[SerializeField]
	private GameObject	m_LockLeft;
	[SerializeField]
	private GameObject	m_LockRight;
	[SerializeField]
	private GameObject	m_Main;
	[SerializeField]
	private GameObject	m_Target;
	[SerializeField]
	private GameObject  m_Board;

	[SerializeField]
	private ShakeParam	m_shake_param_S = null;
	[SerializeField]
	private ShakeParam	m_shake_param_L = null;
	/// <summary>
	/// Seconds Explosion waits after calling its callback before the large shake, so that shake
	/// runs while later steps go on.
	/// </summary>
	[SerializeField]
	private float		m_shake_delay;

	[SerializeField]
	private GameObject RouletteFairyEffectMsg;

	/// <summary>
	/// Loaded in _DelegeteStart; UnLockEffect and Explosion poll EffectManager until the chosen one
	/// is loaded.
	/// </summary>
	[SerializeField]
	private string	m_ExplosionEffectName;

	[SerializeField]
	private string	m_UnLockEffectName;

	[SerializeField]
	private UILabel m_SuccesLabel;

	[SerializeField]
	private string m_fiary_msg_id = "roulette_yes_no_win_desc";

	// エフェクト名
	private string m_effect_name;

	// アイテムデータ
	private uint					m_item_id;
	private uint					m_item_num;

	// お宝情報
	private MainMenuItemStatus			m_item_status;
	/// <summary>
	/// Set by the start button and cleared when the roulette is shown or played; while true, item
	/// clicks are ignored.
	/// </summary>
	private bool						m_is_ban_item_status;

	// お宝からドロップしたアイテム結果
	private Net.EncounterTreasureboxStoredAction.DropItem m_drop_item;
	/// <summary>
	/// Drops from trap release; _DelegetePreStart checks both for equipment.
	/// </summary>
	private Net.EncounterTreasureboxStoredAction.DropItem m_drop_item_sub;
	/// <summary>
	/// Drop from the final result request; it replaces the trap-release drop in the item id and
	/// count.
	/// </summary>
	private Net.EncounterTreasureboxStoredAction.DropItem m_get_item;
	private Net.EncounterTreasureboxStoredAction.DropItem m_waste_item;

	/// コルーチンスケジューラ.
	private Coroutiner m_coroutine = null;

	/// <summary>
	/// Sibling component that runs the wheel; found in Awake and given this class's callbacks in
	/// PlayRoulette.
	/// </summary>
	private CommonRoulette m_CommonRoulette;

	/// <summary>
	/// Win chance per trap pattern, indexed by trap_pattern minus one; pattern 1 gives 15/100f,
	/// which RequestTrapRelease turns into (int)(0.15 * 100) = 15 for the winning slot.
	/// </summary>
	private static readonly float[] WIN_PERCENT = { 15/100f, 30/100f, 45/100f };
	private static readonly int[] COIN_USE_NUM = { 0, 3, 5 };

	// Use this for initialization
	void Awake ()
	{
		// Must exist before the first Update, which advances it every frame; coroutines started
		// through it progress only while this component updates.
		m_coroutine = new Coroutiner();

		m_CommonRoulette = GetComponent<CommonRoulette>();
	}

	// Update is called once per frame
	void Update ()
	{
		m_coroutine.MoveNext ();
	}

	/// <summary>
	/// Only wires callbacks and resets state; the wheel is started later by OnChallengeBtnClick
	/// through Play. _dlg becomes the result callback that CommonRoulette invokes.
	/// </summary>
	public void PlayRoulette (Action<int,bool> _dlg = null, uint _item_id = 0, bool _is_mimic = false)
	{
		m_CommonRoulette.m_roulette_result_dlg		= _dlg;
		m_CommonRoulette.m_roulette_show_dlg		= DelegeteShow;
		m_CommonRoulette.m_roulette_pre_start_dlg	= DelegetePreStart;
		m_CommonRoulette.m_roulette_start_dlg		= DelegeteStart;
		m_CommonRoulette.m_roulette_stop_dlg		= DelegeteStop;
		m_CommonRoulette.m_roulette_hide_dlg		= DelegeteHide;
		m_CommonRoulette.m_roulette_aborted_dlg		= DelegeteAborted;

		m_item_id					= _item_id;

		m_is_mimic					= _is_mimic;
		m_is_ban_item_status	    = false;
	}

	/// <summary>
	/// Releases the effect resource chosen in _DelegeteStart and destroys the item status window,
	/// nulling it so a later RunItemStatus loads it again.
	/// </summary>
	private void Finalize ()
	{
		EffectManager.RemoveResource (m_effect_name);
		if (m_item_status != null) {
			UnityEngine.Object.Destroy(m_item_status.gameObject);
			m_item_status = null;
		}
	}

	void DelegeteShow(Action _dlg)
	{
		m_coroutine.Start (_DelegeteShow (_dlg));
	}

	/// <summary>
	/// Opens the roulette instruction message and swaps the start layout for the roulette; the
	/// callback runs before the first yield.
	/// </summary>
	IEnumerator _DelegeteShow(Action _dlg)
	{
		ControlMessage.Setup("control_message_roulete", ControlMessage.DepthLevel.TrapRoulette, ControlMessage.ApperPos.Top);
		ControlMessage.Open();

		m_StartWindow.SetActive (false);
		m_ChallengeBtm.SetActive (false);

		if (m_startLabel) {
			m_startLabel.gameObject.SetActive(false);
		}

		if (m_BlackBack) {
			m_BlackBack.gameObject.SetActive(false);
		}

		m_PassBtm.SetActive	(false);

		m_Roulette.SetActive (true);

		
		// Re-allows item clicks after the start button banned them.
		m_is_ban_item_status = false;

		_dlg();

		yield return null;
	}
	
	void DelegetePreStart(Action _end_dlg)
	{
		Debug.Log("!!! DelegetePreStart ::start");
		m_coroutine.Start (_DelegetePreStart(_end_dlg));
		Debug.Log("!!! DelegetePreStart ::end");
	}

	IEnumerator _DelegetePreStart(Action _end_dlg)
	{
		Debug.Log("!!! _DelegetePreStart ::start");

		// Same request as RequestTrapResult, but here the game data to sync is also listed.
		Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result req = new Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result();
		req.location_id = RequestParameter.location_id;
		req.dungeon_id = RequestParameter.dungeon_id;
		req.object_id = RequestParameter.object_id;
		req.rank =  RequestParameter.rank;
		req.fairy_coin_pattern = GnUtil.ToTrapRouletteFairyCoinPattern(m_CommonRoulette.FairyCoinType);

		Debug.Log("!!! _DelegetePreStart :: NetTask.Regist");

        // 取得報酬がポーチ装備の場合の特殊処理.

        bool is_sync_pouch_eq			= false;

        List<NetTask.GameDataType> game_data_list = new List<NetTask.GameDataType>();
        game_data_list.Add(NetTask.GameDataType.CardStatus);
        // m_drop_item and m_drop_item_sub come from RequestTrapRelease, so this callback relies on
        // that request having succeeded. When either is equipment, pouch equipment is synced with
        // the response instead of adding the item locally below.
        if (m_drop_item.master_name == Net.EncounterTreasureboxStoredAction.ItemMasterType.Equipment || m_drop_item_sub.master_name == Net.EncounterTreasureboxStoredAction.ItemMasterType.Equipment)
        {
            game_data_list.Add(NetTask.GameDataType.PouchEquipment);
            is_sync_pouch_eq = true;
        }
        
        var task_id = NetTask.Regist(
			Net.ActionApi.EncounterTreasureboxStored_encounter_treasurebox_result(req), game_data_list.ToArray());

		// Polls once per Coroutiner step; the task is unregistered right after its result is read.
		while (!NetTask.IsDone(task_id)) {
			yield return null;
		}

		var res = Net.ActionApi.EncounterTreasureboxStored_encounter_treasurebox_resultResponse(NetTask.GetResult(task_id));
		NetTask.Unregist (task_id);
		Debug.Log("!!! _DelegetePreStart :: 確認ログ[0]");
		if (res.is_ok) {

			Debug.Log("Trap Roulette Result: " + (res.result? "Success" : "Failed"));

			m_get_item	= res.drop;
			m_waste_item	= res.waste;

			Debug.Log("!!! _DelegetePreStart :: 確認ログ[1]");

			// Overwrites the trap-release drop, so the item status window shows what was finally
			// received.
			m_item_id	= (uint)m_get_item.id;
			m_item_num	= (uint)m_get_item.num;

			if (!is_sync_pouch_eq)
			{
				// ロックを開錠アニメの前に加算する.
				PlayDataManager.InventoryStatus.AddItem (m_item_id, m_item_num);
			}

			// 1 is success and 2 failure, the same ids as the two slots built in
			// RequestTrapRelease and the value 1 tested in _DelegeteStart and _DelegeteStop.
			m_CommonRoulette.TargetType = res.result ? 1 : 2;

			Debug.Log("!!! _DelegetePreStart :: 確認ログ[2]");

			Debug.Log("!!! _DelegetePreStart :: _end_dlg :: start");
			_end_dlg ();
			Debug.Log("!!! _DelegetePreStart :: _end_dlg :: end");
		} else {
			Debug.Log("!!! _DelegetePreStart :: 通信Error");
			// On failure _end_dlg is never called; the roulette ends at once with result 0.
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
			m_CommonRoulette.ResultDelegateForce (0, true);
		}


		Debug.Log("!!! _DelegetePreStart ::end");
	}

	void DelegeteStart(Action _dlg)
	{
		Debug.Log("!!! DelegeteStart::start");
		m_coroutine.Start (_DelegeteStart (_dlg));
		Debug.Log("!!! DelegeteStart::end");
	}

	IEnumerator _DelegeteStart(Action _dlg)
	{
		Debug.Log("!!! _DelegeteStart::start");

		// 成功失敗のリソース読み込み.
		m_effect_name = (m_CommonRoulette.Result == 1) ? m_UnLockEffectName : m_ExplosionEffectName;
		Debug.Log("!!! 成功/失敗エフェクト読み込み[0]::end");

		// Result 1 picks the unlock effect, anything else the explosion; the load is only
		// requested here, and the effect coroutines wait for it to finish.
		EffectManager.LoadResourceRequest (m_effect_name, EffectManager.GROUP_ID.NONE, null);
		print("成功/失敗エフェクト読み込み : " + m_effect_name);

		// The callback runs before the single yield, so the wheel is not held up by the load.
		_dlg();
		yield return null;
		Debug.Log("!!! _DelegeteStart::end");
	}

	void DelegeteStop(Action _dlg, int _result)
	{
		m_coroutine.Start (_DelegeteStop (_dlg, _result));
	}

	/// <summary>
	/// Each effect coroutine is started on its own and signals completion by clearing wait_flg;
	/// polling the flag keeps the unlock, unlock effect and explosion from overlapping, and holds
	/// the caption until they end.
	/// </summary>
	IEnumerator _DelegeteStop(Action _dlg, int _result)
	{
		bool	wait_flg;
		// 錠が開くアニメ
		if (_result == 1) {
			wait_flg = true;
			m_coroutine.Start (UnLock (delegate() {
				wait_flg = false;
			}));
			while (wait_flg) {
				yield return null;
			}
			wait_flg = true; m_coroutine.Start (
			UnLockEffect (delegate() {
				wait_flg = false;
			}));
			while (wait_flg) {
				yield return null;
			}
		} else {
			// The arrow is hidden first, yet Explosion still reads its local height for placement.
			m_ArrowModel.SetActive (false);
			wait_flg = true;
			m_coroutine.Start (Explosion (delegate() {
				wait_flg = false;
			}));
			while (wait_flg) {
				yield return null;
			}
		}

		var msg = RouletteFairyEffectMsg.GetComponent<FairyRouletteResultMsg>();
		if (_result == 1) {
			// Channels are given on a 0–255 scale and divided by 255f to fit Color's 0–1 range,
			// e.g. 254 becomes about 0.996.
			msg.LabelTitleColorTop = new Color( 254, 101, 191, 255 ) / 255f;
			msg.LabelTitleColorBottom = new Color( 214, 0, 103, 255 ) / 255f;
			msg.SetTitle("成功!!");
		} else {
			msg.LabelTitleColorTop = new Color( 127, 179, 214, 255 ) / 255f;
			msg.LabelTitleColorBottom = new Color( 5, 51, 79, 255 ) / 255f;
			msg.SetTitle("失敗...");
		}
		
		ShowResuleTelop();
		// Leaves the caption one second, after its 0.2 second fade-in has started, before the stop
		// callback returns.
		yield return m_coroutine.StartWaitForSeconds( 1f );		// テロップの待ち時間.

		_dlg ();
	}

	void DelegeteHide(Action _dlg)
	{
		m_coroutine.Start (_DelegeteHide (_dlg));
	}

	IEnumerator _DelegeteHide(Action _dlg)
	{
		// HideRoulette only starts the fade, so Finalize runs while the roulette is still fading,
		// and _dlg is called later from the tween's onFinished.
		HideRoulette (_dlg);
		Finalize();
		yield return null;
	}


	void DelegeteAborted()
	{
		// Unlike the hide callback, the panel turns invisible at once and its tweens stop before
		// the usual fade and cleanup run.
		var panel = GetComponent<UIPanel> ();
		if (panel) {
			panel.alpha = 0f;
		}

		var pos = GetComponent<TweenPosition> ();
		if (pos) {
			pos.enabled	= false;
		}
		var alpha = GetComponent<TweenAlpha> ();
		// The TweenAlpha is checked the same way as the panel and TweenPosition.
		if (alpha) {
			alpha.enabled	= false;
		}

		this.HideRoulette (null);
		this.Finalize ();
	}

	IEnumerator UnLock(Action _dlg = null)
	{
		// Lowers the arrow 20 units per frame, clamped at 0: from y = 50 it goes to 30, 10, then 0
		// over three frames, then pauses 0.25 seconds. A start height of 0 or less skips the loop.
		float pos = m_ArrowModel.transform.localPosition.y;
		while (0 < pos) {
			pos-=20f;
			if(pos<0f) { pos=0f; }

			m_ArrowModel.transform.localPosition= new Vector3 (0f, pos, 0f);
			yield return null;
		}

		yield return m_coroutine.StartWaitForSeconds (0.25f);
		if (_dlg != null) {
			_dlg();
		}
	}

	IEnumerator UnLockEffect(Action _dlg = null)
	{
		while (!EffectManager.IsLoadedResource (m_UnLockEffectName)) {
			yield return null;
		}
		
		GameObject obj = EffectManager.CreateGameObject (m_UnLockEffectName, new UnityEngine.Vector3(), new UnityEngine.Quaternion(), new UnityEngine.Vector3());
		obj.transform.parent = m_RouletteCenter.transform;
		obj.transform.localRotation = Quaternion.Euler (0f, 180f, 0f);
		obj.transform.position = m_ArrowModel.transform.position;
		obj.transform.localScale = new Vector3 (240.0f, 240.0f, 240.0f);

		// Every child gets the roulette's layer so the effect renders with the roulette.
		foreach (Transform trans in obj.GetComponentsInChildren<Transform>()) {
			if (trans) {
				trans.gameObject.layer = m_Roulette.gameObject.layer;
			}
		}
		
		// AutoDelete is sent without requiring a receiver; the later while (obj) loop waits until
		// the object is destroyed, which Unity's bool test reports as false.
		obj.SendMessage ("AutoDelete",SendMessageOptions.DontRequireReceiver);
		yield return m_coroutine.StartWaitForSeconds( 0.06666f );

		// The locks and arrow vanish shortly after the effect starts, and the main and target
		// models 0.8 seconds later.
		m_LockLeft.SetActive( false );
		m_LockRight.SetActive (false);

		m_ArrowModel.SetActive( false );

		yield return m_coroutine.StartWaitForSeconds( 0.8f );

		// モデルをここで消す
		if (m_Main) {
			m_Main.SetActive( false );
		}

		if(m_Target) {
			m_Target.SetActive( false );
		}

		while (obj) {
			yield return null;
		}
		
		yield return m_coroutine.StartWaitForSeconds( 0.25f );

		if (_dlg != null) {
			_dlg();
		}
	}

	IEnumerator Explosion(Action _dlg = null)
	{
		while (!EffectManager.IsLoadedResource (m_ExplosionEffectName)) {
			yield return null;
		}

		GameObject obj = EffectManager.CreateGameObject (m_ExplosionEffectName, new UnityEngine.Vector3(), new UnityEngine.Quaternion(), new UnityEngine.Vector3());
		obj.transform.parent = m_RouletteArrow.transform;
		obj.transform.localRotation = Quaternion.Euler (0f, 180f, 0f);
		// Unlike the unlock effect, this one is parented to the arrow pivot at the arrow's local
		// height, 50 units toward negative z.
		obj.transform.localPosition = new Vector3 (0f, m_ArrowModel.transform.localPosition.y, -50f);
		obj.transform.localScale = new Vector3 (240.0f, 240.0f, 240.0f);

		foreach (Transform trans in obj.GetComponentsInChildren<Transform>()) {
			if (trans) {
				trans.gameObject.layer = m_Roulette.gameObject.layer;
			}
		}
		
		obj.SendMessage ("AutoDelete",SendMessageOptions.DontRequireReceiver);

		// MenuShake is taken from m_Board without adding a second copy, and the same instance
		// plays both the small and the large shake.
		var shake = GameManager.AddComponentNoDuplication<MenuShake>( m_Board );
		shake.PlayRandom(shake.transform.localPosition, false, m_shake_param_S.wave_num, m_shake_param_S.shake_time, m_shake_param_S.wave_value );

		yield return m_coroutine.StartWaitForSeconds (0.1f);

		// SEも少し遅らせる.
		SoundManager.Play(SND_TYP.SE, 20250, 1f, 0, 0);
		
		while (obj) {
			yield return null;
		}

		yield return m_coroutine.StartWaitForSeconds (0.25f);

		if (_dlg != null) {
			_dlg();
		}

		// The caller is released before the large shake, so the result caption appears while
		// m_shake_delay counts down.
		yield return m_coroutine.StartWaitForSeconds (m_shake_delay);

		shake.PlayRandom(shake.transform.localPosition, false, m_shake_param_L.wave_num, m_shake_param_L.shake_time, m_shake_param_L.wave_value );
	}

	/// <summary>
	/// 挑戦ボタンが押された.
	/// </summary>
	void OnChallengeBtnClick()
	{
		// Colliders are disabled first so a second click cannot send another request.
		if (m_BtnCols != null) {
			foreach (var col in m_BtnCols) {
				if (col) {
					col.enabled = false;
				}
			}
		}

		// Normal mode: the wheel starts only after trap release succeeds; otherwise the roulette
		// ends with result 0.
		if (!m_is_mimic) {
			// 擬態ではない<通常>.
			m_coroutine.Start(
			RequestTrapRelease((x) => {
				if (x) {
					m_CommonRoulette.Play ();
				}
				else {
					// 開けれませんでした.
					m_CommonRoulette.ResultDelegateForce(0, true);
				}
			}));
		}
		else if(m_is_mimic && SceneManager.Instance.NowSceneState!=null) {
			// 擬態の時は、リクエストせずに次のステートを参照に生成する.
			switch( SceneManager.Instance.NowSceneState.SceneName() ) {
			// Only Field and Dungeon are handled; any other scene name, or a null scene state,
			// sends nothing. Field asks by LocationID alone.
			case "Field" :
				// 擬態
				MimicResponse = null;
				GameManager.DisableUIControl ();
				
				// フィールドエンカ.
				StartCoroutine (
					MenuGameDataUtil.RequestEncountInfo (
						(int)LocationID,
                        Net.ApiCommonData.EncountEventType.TreasureBox,
                        x => {
							// The response goes only to OnSetResponse; with no subscriber it is
							// dropped.
							if (OnSetResponse != null) {
								OnSetResponse( x );
							}
						},
						(b, error) => {
							if (b) {
								// A successful request ends the roulette with result 2; the
								// failure path shows a retry message without ending it.
								m_CommonRoulette.ResultDelegateForce (2, true );
							} else {
								NetTask.ShowMessageEx (false, NetTask.MessType.Retry);
							}
						}));
				break;
			
			case "Dungeon":
				// 擬態
				MimicResponse = null;
				GameManager.DisableUIControl ();
				
				// ダンジョンorハウントエンカ.
				var d = PlayDataManager.DungeonStatus.CurrentDungeonState;
				// Haunt requests use the haunt area and rank 0, plain dungeons the current map and
				// rank level; both send the place index of the current point.
				if( PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable ) {
					// ハウント.
					StartCoroutine (MenuGameDataUtil.RequestEncountInfo(
						(int)PlayDataManager.DungeonStatus.DungeonHaunt.AreaId,
						d.CurrentCourse.GetPlaceIndex(d.CurrentPointId),
						0,
                        Net.ApiCommonData.EncountEventType.TreasureBox,
                        x => {
							if (OnSetResponse != null) {
								OnSetResponse(x);
							}
						},
						(b, error) => {
							if (b) {
								m_CommonRoulette.ResultDelegateForce (2, true);
							} else {
								NetTask.ShowMessageEx (false, NetTask.MessType.Retry);
							}
					},
					false));
				} else {
					// ダンジョン.
					StartCoroutine (MenuGameDataUtil.RequestEncountInfo(
						(int)PlayDataManager.PlayerData.CurMapID,
						d.CurrentCourse.GetPlaceIndex(d.CurrentPointId),
						(int)d.CurrentRank.Lv,
                        Net.ApiCommonData.EncountEventType.TreasureBox,
                        x => {
							if (OnSetResponse != null) {
								OnSetResponse(x);
							}
						},
						(b, error) => {
							if (b) {
								m_CommonRoulette.ResultDelegateForce (2, true);
							} else {
								NetTask.ShowMessageEx (false, NetTask.MessType.Retry);
							}
					},
					false));
				}
				break;
			}
		}
	}

	// 開けるリクエスト.
	IEnumerator RequestTrapRelease( Action<bool> _on_end )
	{
        int pattern = 0;

		// Sends no game data to sync, unlike the pre-start result request.
		var task_id = NetTask.Regist (Net.ActionApi.EncounterTreasureboxStored_trap_release( 
				new Net.EncounterTreasureboxStoredAction.RequestParam_trap_release() {
					location_id = RequestParameter.location_id,
					dungeon_id = RequestParameter.dungeon_id,
					object_id = RequestParameter.object_id,
					rank = RequestParameter.rank
				}),
				null);

		while (!NetTask.IsDone (task_id)) {
			yield return null;
		}

		var res = Net.ActionApi.EncounterTreasureboxStored_trap_releaseResponse(NetTask.GetResult (task_id));
		NetTask.Unregist (task_id);

        // trap_pattern is 1-based; pattern indexes WIN_PERCENT, which has entries for patterns 1
        // to 3.
        pattern = res.trap_pattern - 1;

		if (res.is_ok) {
			// These drops feed the equipment check in _DelegetePreStart and the item name in the
			// success label.
			m_drop_item = res.drop;
			m_drop_item_sub = res.drop_sub;
			m_item_id = (uint)m_drop_item.id;
			m_item_num = (uint)m_drop_item.num;
		} else {
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry );
			_on_end (false);
			// エラー画像を出して終了.
			yield break;
		}

		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll( m_item_id );

		string item_name = item_info != null ? MenuUtil.GetCategoryIconTagText(item_info) + " " + MenuUtil.GetMenuItemName( item_info, 0, false ) : string.Empty;
		// Counts of 2 or more append a <NUM> tag and the count, e.g. 3 gives the name followed by
		// <NUM>3; an item missing from the config leaves only that suffix or an empty name.
		if( m_item_num >= 2 ) {
			item_name += "<NUM>" + m_item_num;
		}

		// The <ITEM_NAME> tag in the success label is replaced with this name and the result
		// written back to the label.
		UILabelReplaceTag rep = m_SuccesLabel.GetComponent<UILabelReplaceTag>();
		rep.AddReplace( "<ITEM_NAME>", item_name );
		print("置換設定:<ITEM_NAME> -> " + item_name );
		m_SuccesLabel.text = m_SuccesLabel.ReplaceTag( m_SuccesLabel.text );

		// 要素参照
		var rult_component =new CommonRoulette.RouletteComponent[] {
				new CommonRoulette.RouletteComponent(2, 100, false, true, 0 /* SE */, CommonRoulette.TargetColor.Blue, false),
				new CommonRoulette.RouletteComponent(1, (int)(TrapRoulette.WIN_PERCENT[pattern] * 100), true, false, 0 /* SE */, CommonRoulette.TargetColor.Yellow, false),
		};

		// ルーレットセットアップ.
		m_CommonRoulette.Setup (rult_component, -1, m_fiary_msg_id);
		// Slot 2 (blue) gets 100 and slot 1 (yellow) the pattern's percentage times 100, e.g. 100
		// and 15 for pattern 1. Success is reported only after Setup, so Play runs on a configured
		// wheel.
		_on_end (true);
	}

	/// <summary>
	/// 諦めるボタンが押された.
	/// </summary>
	void OnPassBtnClick()
	{
		m_coroutine.Start (RequestTrapResult ());
	}

	IEnumerator RequestTrapResult ()
	{
		// Input stays off until the response arrives; only an ok response closes the roulette with
		// result 0, otherwise input returns and the buttons work again.
		GameManager.DisableUIControl ();

		bool result	= false;
		// 開けないとき
		var task_id = NetTask.Regist (Net.ActionApi.EncounterTreasureboxStored_encounter_treasurebox_result (
			new Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result () {
				location_id = RequestParameter.location_id,
				dungeon_id = RequestParameter.dungeon_id,
				object_id = RequestParameter.object_id,
				rank = RequestParameter.rank,
						fairy_coin_pattern = GnUtil.ToTrapRouletteFairyCoinPattern(m_CommonRoulette.FairyCoinType),
			}),
				null);
		
		while (!NetTask.IsDone (task_id)) {
			yield return null;
		}
		
		var res = Net.ActionApi.EncounterTreasureboxStored_encounter_treasurebox_resultResponse(NetTask.GetResult (task_id));
		NetTask.Unregist (task_id);

		result = res.is_ok;

		GameManager.EnableUIControl();
		if (result) {
			// 閉じる
			m_CommonRoulette.ResultDelegateForce (0, true);
		}
	}
	

	/// <summary>
	/// 開始ボタンが押された.
	/// </summary>
	private void OnStartButtonClick()
	{
		// Blocks item clicks from here on, then forwards the click to CommonRoulette's
		// OnButtonClick by message.
		m_is_ban_item_status = true;

		m_CommonRoulette.SendMessage( "OnButtonClick" );
	}

	/// <summary>
	/// 背景がクリックされた.
	/// </summary>
	/// <param name="_go">Go.</param>
	void OnBgClick(GameObject _go)
	{
		// Clicks act only while the control message is showing; the background collider is then
		// disabled so it stops taking clicks.
		if (ControlMessage.IsShowing) {

			// メッセージ表示を終了.
			ControlMessage.CloseAlpha();
			// 背景のコライダー無効化.

			var col = _go.GetComponent<Collider>();
			if (col) {
				col.enabled = false;
			}
		}
	}

	/// <summary>
	/// ルーレットを消す.
	/// </summary>
	private void HideRoulette( Action _dlg = null  )
	{
		// With no roulette object neither the fade nor _dlg runs.
		if(m_Roulette==null)
		{
			return;
		}

		// Activated first so the tween can run even if the roulette was hidden; Reset before
		// enabling restarts the fade from alpha 1 over 0.2 seconds.
		m_Roulette.SetActive (true);

		TweenAlpha alpha = m_Roulette.GetComponent<TweenAlpha> ();
		alpha.enabled = false;
		alpha.method = UITweener.Method.Linear;
		alpha.duration = 0.2f;
		alpha.from = 1;
		alpha.to = 0;
		alpha.Reset ();
		alpha.enabled = true;
		// Deactivation and _dlg wait for the fade to finish; when DebugParam.IsTrial is set, the
		// camera depth is restored too.
		alpha.onFinished = (x) => {
			m_Roulette.SetActive (false);

			// モデルビューワーのためのカメラのデプスを切り戻す
			if (DebugParam.IsTrial) {
				TrialReset.CameraDepth(TrialReset.Depth.Normal);
			}
			if(_dlg!=null) {
				_dlg();
			}
		};
	}


	/// <summary>
	/// 成功/失敗のテロップを表示する.
	/// </summary>
	private void ShowResuleTelop()
	{
		// Fades the caption and its children from 0 to 1 over 0.2 seconds, clearing onFinished so
		// no earlier handler deactivates it at the end.
		RouletteFairyEffectMsg.SetActive (true);
		TweenAlphaChild alpha = GameManager.AddComponentNoDuplication<TweenAlphaChild>( RouletteFairyEffectMsg );
		alpha.enabled = false;
		alpha.from = 0;
		alpha.to = 1;
		alpha.duration = 0.2f;
		alpha.Reset();
		alpha.enabled = true;
		alpha.onFinished = null;
	}

	/// <summary>
	/// 成功/失敗のテロップを非表示にする.
	/// </summary>
	private void HideResuleTelop()
	{
		RouletteFairyEffectMsg.SetActive (true);
		TweenAlphaChild alpha = GameManager.AddComponentNoDuplication<TweenAlphaChild>( RouletteFairyEffectMsg );
		alpha.enabled = false;
		alpha.from = 1;
		alpha.to = 0;
		alpha.duration = 0.2f;
		alpha.Reset();
		alpha.enabled = true;
		alpha.onFinished = (x) => {
			RouletteFairyEffectMsg.SetActive(false);
		};
	}

	// コールバック関数


	/// <summary>
	/// アイテムがクリックされた.
	/// </summary>
	public void OnItemClick(GameObject _obj)
	{
		// Ignored after the start button is pressed, until the roulette is shown again.
		if(m_is_ban_item_status) {
			return;
		}
		
		SoundManager.Play(SND_TYP.SE, 20010, 1f, 0, 0);
		StartCoroutine( RunItemStatus() );
	}

	/// <summary>
	/// ステータス画面動作.
	/// </summary>
	private IEnumerator RunItemStatus()
	{
		// The status window is loaded and created once, then kept until Finalize; the resource is
		// released right after instantiating, and input is off during the load.
		if( m_item_status == null ) {
			GameManager.DisableUIControl ();

			MenuResourceManager.LoadResource( RES_ITEM_STATUS, 0 );
			
			while (!MenuResourceManager.IsLoadedResource( RES_ITEM_STATUS ))
			{
				yield return null;
			}

			m_item_status = MenuResourceManager.CreateGameObject<MainMenuItemStatus>( RES_ITEM_STATUS );
			MenuResourceManager.RemoveResource( RES_ITEM_STATUS );
			GameManager.EnableUIControl ();

			// カメラのデプス切り替え
			Camera uicamera = m_item_status.GetComponentInChildren<Camera>();
			if(uicamera!=null) {

				Debug.LogError("デプスの切り替えを行います");

				uicamera.depth = 60f;
			}
		}

		if( m_item_status == null ) {
			yield break;
		}

		// An item id missing from the config shows nothing.
		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(m_item_id);
		if( item_info == null ) {
			yield break;
		}

		// Stock is read from the inventory, which _DelegetePreStart has already increased for
		// non-equipment drops.
		MainMenuItemStatus.ItemParam	param = new MainMenuItemStatus.ItemParam ();
		param.m_item_info	= item_info;
		// 所持数を格納.
		param.m_stock_num	 = (int)PlayDataManager.InventoryStatus.GetItemNum(item_info.item_id);
		param.SetupGDSEquipItemInfo(item_info, true);

		// ステータス画面を開く.
		m_item_status.OnWindowOutFunc = delegate() {
			// Runs when the window is closed: input stays off until the hide finishes, and the
			// window object is kept for the next click.
			GameManager.DisableUIControl();
			StartCoroutine( m_item_status.Hide( delegate() {
				GameManager.EnableUIControl();
			} ) );
		};

		m_item_status.SetupNormal( param );

		GameManager.DisableUIControl();
		StartCoroutine( m_item_status.Show(delegate() {
			GameManager.EnableUIControl();
		} ) );
	}
}
