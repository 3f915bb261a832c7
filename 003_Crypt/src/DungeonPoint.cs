/*
 * Drives one point on the dungeon map. Other code sets its state flags (released, checked, clear,
 * treasure shown, last point), and UpdatePoint turns those flags into alpha factors, collider
 * states, idle text and a spawned treasure model. LateUpdate multiplies the floor, parts, mask and
 * question-mark factors by OffsetAlpha every frame and writes the products to the sprites, so
 * callers change factors rather than sprite alphas. The treasure reveal is an IEnumerator that
 * Update steps by hand, one step per frame. SetTween and ResetTween attach and remove a cloned
 * position tween that the question-mark sprite follows through SyncTransform.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ダンジョン中のポイント
/// </summary>
public class DungeonPoint : MonoBehaviour{

	static private readonly int SE_DISCOVER_POPUP = 20090;
	static private readonly int SE_SMOKE_EFF = 20220;

	/// <summary>
	/// ルート上かどうか
	/// </summary>
	public bool IsRoute{
		// A point counts as on the route only when both the button and its collider are assigned;
		// if either is null, the point is off-route.
		get{ return PartsButton != null && PartsCollider != null; }
	}

	/// <summary>
	/// ポイントが解放できるかどうか
	/// </summary>
	public bool IsReleased{
		get;
		set;
	}

	/// <summary>
	/// 選択済みかどうか
	/// </summary>
	public bool IsChecked{
		get;
		set;
	}

	/// <summary>
	/// 宝箱を表示するかどうか
	/// </summary>
	public bool IsPopupMine{
		get;
		set;
	}

	/// <summary>
	/// 宝箱を取得したかどうか
	/// </summary>
	public bool IsGetMine{
		get;
		set;
	}

	/// <summary>
	/// 最終ポイント
	/// </summary>
	public bool IsLastPoint{
		get;
		set;
	}

	/// <summary>
	/// クリア済みかどうか
	/// </summary>
	public bool IsClear{
		get;
		set;
	}

	/// <summary>
	/// Animation付加アルファ係数
	/// </summary>
	public float OffsetAlpha{
		get;
		set;
	}


	/// <summary>
	/// ルート上のParts画像
	/// </summary>
	public UISprite PartsSprite{
		get;
		set;
	}

	/// <summary>
	/// ルート上のParts画像の当たり判定
	/// </summary>
	public BoxCollider PartsCollider{
		get;
		set;
	}

	/// <summary>
	/// ルート上のParts画像のボタンイベント
	/// </summary>
	public MenuCommonButton PartsButton{
		get;
		set;
	}

	/// <summary>
	/// ルート上のMask画像
	/// </summary>
	public UISprite MaskSprite{
		get;
		set;
	}

	/// <summary>
	/// ルート上のチェック画像
	/// </summary>
	public UISprite CheckSprite{
		get;
		set;
	}

	/// <summary>
	/// ルート上の？表示
	/// </summary>
	public UISprite QuesSprite{
		get;
		set;
	}

	static public readonly float QUES_MASK_ALPHA = 1f;
	static public readonly float QUES_ALPHA = 1f;

	/// <summary>
	/// 共通Atlas
	/// </summary>
	public UIAtlas DungeonCommonAtlas{
		get;
		set;
	}

	/// <summary>
	/// ルート上のModelのRoot
	/// </summary>
	public GameObject ModelRoot{
		get;
		set;
	}


	/// <summary>
	/// 宝箱本体の表示物
	/// </summary>
	public UISprite MineSprite{
		get;
		set;
	}

	/// <summary>
	/// 宝箱本体の当たり判定
	/// </summary>
	public BoxCollider MineCollider{
		get;
		set;
	}

	/// <summary>
	/// 宝箱本体にくっつくModel
	/// </summary>
	public GameObject MineModel{
		get;
		set;
	}

	/// <summary>
	/// 宝箱のポップアップScale
	/// </summary>
	public TweenScale MinePopupScale{
		get;
		set;
	}

	/// <summary>
	/// 宝箱のポップアップPosition
	/// </summary>
	public TweenPosition MinePopupPos{
		get;
		set;
	}

	/// <summary>
	/// 宝箱のポップアップエフェクト
	/// </summary>
	public GameObject MinePopupEffect{
		get;
		set;
	}

	/// <summary>
	/// Follow target for the treasure model and the treasure collider's parent while the treasure
	/// idles; see SetMineIdle and UpdatePoint.
	/// </summary>
	public TweenPosition MineIdlePos {
		get;
		set;
	}
	public MenuIdleText IdleText {
		get;
		set;
	}

	/// <summary>
	/// Clone made on the first SetTween call and owned by this point; ResetTween destroys it and
	/// sets it back to null.
	/// </summary>
	private TweenPosition m_tween;
	/// <summary>
	/// Instance of MineModel created by UpdatePoint while IsPopupMine is set; null whenever no
	/// treasure model exists.
	/// </summary>
	private GameObject m_mine_model;


	private PickingManager.PickingType m_picking_type = PickingManager.PickingType.None;
	private DungeonEncountType m_encount_type = DungeonEncountType.BattleEncount;

	public PickingManager.PickingType PickingType {
		get {
			return m_picking_type;
		}
		set {
			m_picking_type = value;

		}
	}

	public DungeonEncountType Encount {
		get {
			return m_encount_type;
		}
		set {
			m_encount_type = value;

		}
	}


	/// <summary>
	/// OffsetAlpha is an auto-property that would otherwise start at 0, which would zero every
	/// product in LateUpdate and hide all sprites.
	/// </summary>
	void Awake() {
		m_parts_alpha = 1;

		OffsetAlpha = 1f;
	}

	/// <summary>
	/// Passing true makes the collider's parent and the treasure model follow MineIdlePos through
	/// their SyncTransform. Passing false assigns null as their target. If MineCollider is set, it
	/// must have a parent transform.
	/// </summary>
	public void SetMineIdle(bool _is_idle) {
		Transform target = null;
		if(_is_idle) {
			// MineIdlePos must be assigned whenever true is passed, or this line throws.
			target = MineIdlePos.transform;
		}
		if(MineCollider != null) {
			SyncTransform sync = MineCollider.transform.parent.GetComponent<SyncTransform>();
			if(sync != null) {
				sync.SyncPosition = target;
			}
		}
		if(m_mine_model != null) {
			SyncTransform sync = m_mine_model.GetComponent<SyncTransform>();
			if(sync != null) {
				sync.SyncPosition = target;
			}
		}
	}

	#region Alpha
	/// <summary>
	/// フロア全体のアルファ係数
	/// </summary>
	private float m_floor_alpha = 0.25f;
	/// <summary>
	/// Defaults to 0.25 and scales both the parts and mask sprites in LateUpdate; the question-mark
	/// sprite ignores it.
	/// </summary>
	public float FloorAlpha{
		get{ return m_floor_alpha; }
		set{
			m_floor_alpha = value;
		}
	}

	/// <summary>
	/// 進行Partsのアルファ係数
	/// </summary>
	private float m_parts_alpha = 1f;
	public float PartsAlpha{
		get{ return m_parts_alpha; }
		set{
			m_parts_alpha = value;
		}
	}

	/// <summary>
	/// 霧の係数
	/// </summary>
	private float m_mask_alpha = 1f;
	public float MaskAlpha{
		get{ return m_mask_alpha; }
		set{
			m_mask_alpha = value;
		}
	}
	/// <summary>
	/// テキストの係数
	/// </summary>
	public float TextAlpha {
		// Without an IdleText, this reads as 0 and writes are ignored.
		get {
			return IdleText != null ? IdleText.Alpha : 0.0f;
		}
		set {
			if(IdleText == null) {
				return;
			}

			IdleText.Alpha = value;

			// Any value above zero starts the idle text if it is not already playing. Zero or
			// below stops it.
			if(value > 0.0f) {
				if(!IdleText.IsPlaying) {
					IdleText.Play();
				}
			}else{
				IdleText.Stop();
			}


		}
	}

	/// <summary>
	/// 済みの係数
	/// </summary>
	public float CheckAlpha{
		// Unlike the parts, mask and question-mark factors, this reads and writes the sprite's
		// alpha directly, with no LateUpdate pass.
		get{
			if(CheckSprite == null){ return 0f; }
			return CheckSprite.alpha;
		}
		set{
			if(CheckSprite == null){ return; }
			CheckSprite.alpha = value;
		}
	}

	/// <summary>
	/// ？の係数
	/// </summary>
	private float m_ques_alpha = 1f;
	public float QuesAlpha{
		get{ return m_ques_alpha; }
		set{
			m_ques_alpha = value;
		}
	}

	/// <summary>
	/// Reads 0 when there is no treasure sprite.
	/// </summary>
	public float MineAlpha{
		get{
			if(MineSprite == null){ return 0; }
			return MineSprite.alpha;
		}
		set{
			if(MineSprite == null){ return; }
			// Both the sprite and the collider must exist, or the write is dropped entirely.
			if(MineCollider == null){ return; }

			// The collider and model are active only while the value is above zero, so a hidden
			// treasure gets no collider hits.
			MineCollider.enabled = value > 0;//臨時対応

			MineSprite.alpha = value;//臨時対応

			if(m_mine_model != null) {
				Common.Utility.SetActive(m_mine_model, value > 0);
			}
		}
	}
	#endregion

	#region Effect
	/// <summary>
	/// 進行Tween
	/// </summary>
	/// <param name="_tween">元になるTween</param>
	public void SetTween(TweenPosition _tween, Vector3 _tweenRate, float _delay = 0.0f){
		// The first call clones the given tween under this point and makes the question sprite
		// follow it. Later calls only rescale the target. The delay is applied on the first call
		// only.
		if(QuesSprite == null){ return; }

		if(m_tween == null){
			//PositionTweenをコピー
			m_tween = Instantiate(_tween) as TweenPosition;
			m_tween.delay = _delay;
			// Parented with an identity local transform, so the clone's motion is relative to this
			// point.
			m_tween.transform.parent = gameObject.transform;
			m_tween.transform.localPosition = Vector3.zero;
			m_tween.transform.localRotation = Quaternion.identity;
			m_tween.transform.localScale = Vector3.one;

			//初期値を同期する
			SyncTransform syncTransform = QuesSprite.gameObject.AddComponent<SyncTransform>();
			syncTransform.SyncPosition = m_tween.transform;
		}

		//揺らす大きさを反映
		m_tween.to.x = _tween.to.x * _tweenRate.x;
		m_tween.to.y = _tween.to.y * _tweenRate.y;
		m_tween.to.z = _tween.to.z * _tweenRate.z;
	}

	/// <summary>
	/// 進行Tweenを元に戻す
	/// </summary>
	public void ResetTween(){
		// Removes the follower and snaps the sprite back to local zero before destroying the
		// clone, so the next SetTween starts from a clean state.
		if(QuesSprite == null){ return; }
		SyncTransform syncTransform = QuesSprite.gameObject.GetComponent<SyncTransform>();
		if(syncTransform != null){
			Destroy(syncTransform);
			QuesSprite.gameObject.transform.localPosition = Vector3.zero;
		}
		if(m_tween != null){
			Destroy(m_tween.gameObject);
			m_tween = null;
		}
	}
	#endregion
	/// <summary>
	/// モデルの消去
	/// </summary>
	public void ResetModel() {
		if(m_mine_model != null) {
			Destroy(m_mine_model);
			m_mine_model = null;
		}
	}

	/// <summary>
	/// ポイント情報を反映させる
	/// </summary>
	public void UpdatePoint(){
		// Call after changing the flags; each branch overwrites its value, so repeated calls give
		// the same result. The idle text shows only at the last point.
		if(IsLastPoint) {
			TextAlpha = 1.0f;
		}else {
			TextAlpha = 0.0f;
		}

		if(IsChecked) {
			CheckAlpha= 0.0f;
		}else{
			CheckAlpha= 0.0f;
		}

		// A released point clears both the fog mask and the question mark; an unreleased one shows
		// them at full strength.
		if(IsReleased){
			MaskAlpha = 0f;
			QuesAlpha = 0f;
		}else{
			MaskAlpha = QUES_MASK_ALPHA;
			QuesAlpha = 1f;
		}

		if(IsPopupMine){
			MineAlpha = 1f;
		}else{
			MineAlpha = 0f;
		}
		// Cleared points get their parts collider disabled; others get it re-enabled.
		if(IsClear) {
			if(PartsCollider != null){
				PartsCollider.enabled = false;
			}
		}else {
			if(PartsCollider != null){
				PartsCollider.enabled = true;
			}
		}
		// The model is created once and kept while the flag stays set, then destroyed when it
		// clears. This needs MineModel, ModelRoot and MineIdlePos to be assigned.
		if(IsPopupMine) {
			if(m_mine_model == null) {
				m_mine_model = Instantiate(MineModel) as GameObject;
				m_mine_model.transform.parent = ModelRoot.transform;

				// Placed at this point's local position plus (0,30,-30), turned 180 degrees about
				// Y, and scaled by 240.
				m_mine_model.transform.localPosition = gameObject.transform.localPosition + new Vector3(0.0f, 30.0f, -30.0f);
				m_mine_model.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
				m_mine_model.transform.localScale = new Vector3(240.0f, 240.0f, 240.0f);
				SyncTransform sync = m_mine_model.AddComponent<SyncTransform>();
				sync.SyncPosition = MineIdlePos.transform;

				// GetComponentsInChildren includes the root, so the whole model hierarchy moves
				// onto ModelRoot's layer.
				Transform[] childs = m_mine_model.GetComponentsInChildren<Transform>();
				foreach(Transform target in childs) {
					target.gameObject.layer = ModelRoot.layer;
				}
			}
		}else {
			if(m_mine_model != null) {
				Destroy(m_mine_model);
				m_mine_model = null;
			}
		}
	}

	/// <summary>
	/// Advanced manually in Update instead of through StartCoroutine. Each yield return null costs
	/// one frame, and the field is cleared once MoveNext returns false.
	/// </summary>
	private IEnumerator m_mine_popup_coroutine;
	private void Update() {
		if(m_mine_popup_coroutine != null) {
			if(!m_mine_popup_coroutine.MoveNext()) {
				m_mine_popup_coroutine = null;
			}
		}
	}

	/// <summary>
	/// Example: floor 0.25, parts 1 and offset 1 give a parts alpha of 0.25. A released point's
	/// mask factor of 0 hides the fog. The question mark skips the floor factor.
	/// </summary>
	private void LateUpdate() {
		if(PartsSprite != null){
			PartsSprite.alpha = m_floor_alpha * m_parts_alpha * OffsetAlpha;
		}
		if(MaskSprite != null){
			MaskSprite.alpha = m_floor_alpha * m_mask_alpha * OffsetAlpha;
		}
		if(QuesSprite != null){
			QuesSprite.alpha = m_ques_alpha * OffsetAlpha;
		}
	}

	/// <summary>
	/// 有効になったら処理・コルーチン適用中
	/// </summary>
	void OnEnable() {
		// A reveal still pending when the object is enabled is handed to
		// Common.Enumerator.RunEnumerator and cleared, so Update won't step it again.
		if(m_mine_popup_coroutine != null) {
			Common.Enumerator.RunEnumerator(m_mine_popup_coroutine);
			m_mine_popup_coroutine = null;
		}
	}

	/// <summary>
	/// 宝箱の出現アニメーション
	/// </summary>
	public void PlayMinePopup() {
		// Only stores the iterator; nothing runs until the next Update call while the object is
		// active.
		m_mine_popup_coroutine = MinePopup();
	}

	/// <summary>
	/// Timeline: smoke effect and sound, a 0.5s wait, treasure scale-in, another 0.5s, a "discover"
	/// popup with sound, a 2s hold, a 0.25s fade, and then cleanup. Requires MinePopupScale,
	/// MineCollider, MineSprite, MinePopupEffect, ModelRoot, MinePopupPos and DungeonCommonAtlas.
	/// </summary>
	private IEnumerator MinePopup() {
		TweenScale mine_tween = Instantiate(MinePopupScale) as TweenScale;
		mine_tween.transform.parent = MineCollider.transform;
		mine_tween.transform.localPosition = Vector3.zero;
		mine_tween.transform.localRotation = Quaternion.identity;
		mine_tween.transform.localScale = Vector3.one;
		// The treasure sprite copies the clone's scale until this SyncTransform is destroyed at
		// the end.
		SyncTransform sync = MineSprite.gameObject.AddComponent<SyncTransform>();
		sync.SyncScale = mine_tween.transform;
		SoundManager.Play(SND_TYP.SE, SE_SMOKE_EFF);

		GameObject effect = Instantiate(MinePopupEffect) as GameObject;
		effect.transform.parent = ModelRoot.transform;
		effect.transform.localPosition = gameObject.transform.localPosition + new Vector3(0.0f, 0.0f, -30.0f);
		effect.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
		effect.transform.localScale = new Vector3(240.0f, 240.0f, 240.0f);

		Transform[] childs = effect.GetComponentsInChildren<Transform>();
		foreach(Transform trans in childs) {
			trans.gameObject.layer = ModelRoot.layer;
		}

		// DontRequireReceiver means the message raises no error when no component handles it.
		effect.SendMessage("AutoDelete",  SendMessageOptions.DontRequireReceiver);

		float wait_time = 0.5f;
		// Counts down frame time; each iteration yields one frame.
		while(wait_time > 0.0f) {
			wait_time -= Time.deltaTime;
			yield return null;
		}

		// The clone is snapped to the tween's start scale before the treasure becomes visible, so
		// it grows in rather than popping at full size.
		mine_tween.transform.localScale = mine_tween.from;
		MineAlpha = 1f;
		mine_tween.Play(true);

		wait_time = 0.5f;
		while(wait_time > 0.0f) {
			wait_time -= Time.deltaTime;
			yield return null;
		}

		TweenPosition popup_tween_pos = Instantiate(MinePopupPos) as TweenPosition;
		// The popup prefab must carry a TweenScale beside its TweenPosition, or later lines throw.
		TweenScale popup_tween_scl = popup_tween_pos.gameObject.GetComponent<TweenScale>();
		GameObject popup = popup_tween_pos.gameObject;
		popup.transform.parent = transform;
		popup.transform.localPosition = popup_tween_pos.from;
		popup.transform.localRotation = Quaternion.identity;
		popup.transform.localScale = popup_tween_scl.from;
		popup.gameObject.layer = gameObject.layer;
		GameObject popup_obj = MenuLayoutParts.CreateChild("Popup", popup, popup.layer);
		UISprite popup_spr = MenuLayoutParts.CreateSprite(popup_obj, DungeonCommonAtlas, UIWidget.Pivot.Center, "discover", 2);
		popup_obj.transform.localPosition = new Vector3(0.0f, 105, -1f);

		SoundManager.Play(SND_TYP.SE, SE_DISCOVER_POPUP);

		popup_tween_pos.Play(true);
		popup_tween_scl.Play(true);

		wait_time = 2.0f;
		while(wait_time > 0.0f) {
			wait_time -= Time.deltaTime;
			yield return null;
		}

		float fade_time = 0.0f;
		while(fade_time < 0.25f) {
			// rate goes from 0 to 1 over 0.25s. For example, a fade_time of 0.125 gives alpha 0.5.
			float rate = fade_time / 0.25f;
			popup_spr.alpha = Mathf.Lerp(1f, 0f, rate);
			fade_time += Time.deltaTime;
			yield return null;
		}
		// Removes the popup, the scale clone and the follower; the treasure sprite keeps its last
		// synced scale.
		Destroy(popup);
		Destroy(mine_tween.gameObject);
		Destroy(sync);
		yield break;
	}
}
