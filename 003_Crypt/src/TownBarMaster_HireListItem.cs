/*
 * Fills one row of a hire list from a hire-character record and keeps the row's friend-request
 * widgets in step with that record. Setup stores the parameters and writes name, level, fee and
 * experience to the labels. It picks both job sprites through TownBarMaster.GetJobSpriteNameS,
 * shows the friend icon, request button or pending label according to friend status, and requests
 * the character image through the bar master's TexMergeSys. A friend-button click goes to the bar
 * master with OnSendFriendRequest as the callback. A reported send then switches the row to the
 * pending label and marks the record as Request.
 */
using System;
using UnityEngine;

/// <summary>
/// 雇用一覧のアイテム設定クラス
/// </summary>
public class TownBarMaster_HireListItem : MonoBehaviour {
	/// <summary>
	/// 設定パラメータ
	/// </summary>
	public class SetupParam {

		public TownBarMaster m_BarMaster;
		public TownBarMaster.NetReceive.HireInfo.HireCharaInfo m_hire_info;
	}
	/// <summary>
	/// Stays null until Setup receives a complete parameter set. While it is null, BarMaster and
	/// HireCharaInfo return null, which the click handler checks.
	/// </summary>
	SetupParam m_setup_param;

	/// <summary>
	/// オブジェクト参照管理クラス
	/// </summary>
	[Serializable]
	class ObjectSet {

		public UILabel m_NameLabel = null;	// 名前
		public UILabel m_LvLabel = null;		// レベル
		public UILabel m_MoneyLabel = null;	// 依頼料
		public UILabel m_ExpLabel = null;	// 取得経験値
		public UISprite m_ExpJobIcon = null;	// ジョブスプライト
		public UISprite m_OwnJobIcon = null;	// ジョブスプライト
		public UISprite m_CharaIcon = null;	// キャラアイコン
		public GameObject m_FriendIcon = null;	// フレンドアイコン
		public GameObject m_FriendButtonObj = null;	// 友達リクエストボタン
		public GameObject m_FriendLabelObj = null;	// 友達リクエスト中ラベル
	}

	/// <summary>
	/// オブジェクトセット
	/// </summary>
	[SerializeField]
	ObjectSet m_ObjectSet = new ObjectSet();
	ObjectSet Obj
	{
		get{
			return m_ObjectSet;
		}
	}

	// 酒場マスタ参照　
	TownBarMaster BarMaster {
		get { return (m_setup_param == null)? null : m_setup_param.m_BarMaster; }
	}
	// ハイヤーキャラ参照　
	public TownBarMaster.NetReceive.HireInfo.HireCharaInfo HireCharaInfo {
		get { return (m_setup_param == null)?null:m_setup_param.m_hire_info; }
	}

	/// <summary>
	/// 設定
	/// </summary>
	/// <param name="_setup">設定</param>
	public void Setup( SetupParam _setup)
	{
		// If any piece is missing, the row is left unchanged and the previous parameter set is
		// kept, so the row never holds a partial set.
		if (_setup == null || (_setup.m_BarMaster == null) || (_setup.m_hire_info == null)) {
			return;
		}
		m_setup_param = _setup;
		Obj.m_NameLabel.text = HireCharaInfo.name;
		Obj.m_LvLabel.text = HireCharaInfo.lv.ToString ();
		Obj.m_MoneyLabel.text = HireCharaInfo.money.ToString ();
		Obj.m_ExpLabel.text = HireCharaInfo.jobset.exp.ToString ();
		Obj.m_ExpJobIcon.spriteName = TownBarMaster.GetJobSpriteNameS( HireCharaInfo.jobset.job );
		Obj.m_OwnJobIcon.spriteName = TownBarMaster.GetJobSpriteNameS( HireCharaInfo.job );
		// Each friend widget is shown only for its own status; any status other than Friend, None
		// or Request hides all three.
		Obj.m_FriendIcon.SetActive (HireCharaInfo.friend == TownBarMaster.NetReceive.FriendStatus.Friend);
		Obj.m_FriendButtonObj.SetActive (HireCharaInfo.friend == TownBarMaster.NetReceive.FriendStatus.None);
		Obj.m_FriendLabelObj.SetActive (HireCharaInfo.friend == TownBarMaster.NetReceive.FriendStatus.Request);

		// The image request is keyed by player_id, and the returned context is bound to the
		// character icon object before the icon is switched on.
		TexMergeCtx tmc = m_setup_param.m_BarMaster.TexMergeSys.DownloadCharaImageRequest( HireCharaInfo.player_id );
		m_setup_param.m_BarMaster.TexMergeSys.CreateRequestNGUIObject (tmc, Obj.m_CharaIcon.gameObject, null);
		Obj.m_CharaIcon.gameObject.SetActive (true);

		//フレンドボタンにカメラ紐づけ用コンポーネント追加
		MenuCommonButton FriendButton = Obj.m_FriendButtonObj.GetComponentInChildren<MenuCommonButton>();
		// The conveyor component is added only when a MenuCommonButton exists under the
		// friend-request button.
		if (FriendButton)
		{
			FriendButton.gameObject.AddComponent<MenuCommonConveyorContents>();
		}
	}

	/// <summary>
	/// 友達申請ボタンクリック	
	/// </summary>
	void OnFriendButtonClick(GameObject _obj) {
		if (BarMaster == null || HireCharaInfo == null) {
			return;
		}
		// The outcome arrives later through OnSendFriendRequest, which updates this row.
		BarMaster.OnFriendButtonClick (HireCharaInfo.player_id, HireCharaInfo.name, OnSendFriendRequest);
	}

	/// <summary>
	/// フレンド申請を送信
	/// </summary>
	/// <param name="_is_send">送信しました</param>
	public void OnSendFriendRequest( bool _is_send ) {
		if (!_is_send) {
			return;
		}
		// The button is hidden just below, so a second success callback for the same row finds it
		// inactive and returns; the status change happens once.
		if (!Obj.m_FriendButtonObj.activeSelf) {
			// ボタンが無効ならクイックタップ対策とみなす
			return;
		}
		Obj.m_FriendButtonObj.SetActive (false);
		Obj.m_FriendLabelObj.SetActive (true);
		// Writes onto the record object held in the setup parameters, so a later Setup with the
		// same record shows the pending label.
		HireCharaInfo.friend = TownBarMaster.NetReceive.FriendStatus.Request;
	}
}
