/*
 * Shows the result of moving from one status card to another: a window fades in, then a fixed
 * series of labels types out the coin spent, the new card name and the change in each limit, read
 * from the status card config and the player's bag extensions. Show is a coroutine, and
 * OnButtonClick steers it through three flags, first to skip the typing and then to close. After
 * the last label it waits for that close press, plays the fade-out, deactivates the object and, if
 * IsAutoDelete is set, destroys it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// ステータスカードのウィンドウを制御する.
/// </summary>
public class MenuStatusCardWindow : MonoBehaviour {

	public const string PREFAB_NAME = "MenuStatusCardWindow";
	[SerializeField]
	private GameObject		m_Win;
	[SerializeField]
	private GameObject		m_TextGroup;					// テキストグループ.

	/// <summary>
	/// m_is_skip, m_is_message_end and m_is_next_end are written by OnButtonClick and read by Show.
	/// Show resets all three at its start, so a reused window starts fresh.
	/// </summary>
	private bool			m_is_skip = false;				// スキップフラグ.
	private bool			m_is_message_end = false;		// メッセージ終了フラグ.
	private bool			m_is_next_end = false;			// 次へボタンを押した際のフラグ.

	//********************************************************************
	//* 汎用プロパティ
	//********************************************************************
	public bool				IsUseFadeIn { get; set; }		// フェードインの使用フラグ.
	public bool				IsUseFadeOut { get; set; }		// フェードアウトの使用フラグ.
	public bool             IsAutoDelete { get; set; }      // 自動削除するか.

	/// <summary>
	/// Static, so one instance is shared by every window of this class, and each active window's
	/// Update calls its MoveNext once per frame.
	/// </summary>
	private static Coroutiner m_coroutiner = new Coroutiner();

	//********************************************************************
	//* Unity関数.
	//********************************************************************
	// Use this for initialization
	void Awake () {
		// Defaults are both fades on and no auto-delete. Awake runs on the object's first
		// activation, so on an instance that has never been active, values set before Show are
		// overwritten when Show activates it.
		IsUseFadeIn = true;
		IsUseFadeOut = true;
		IsAutoDelete = false;
	}
	
	void Start () {
	}
	
	private void Update () {
		m_coroutiner.MoveNext ();
	}

	//! ボタンを押した時.
	void OnButtonClick() {
		// The first press only sets m_is_skip, which ends every remaining typing loop at once, so
		// all labels fill in within the same frame. A later press, or any press after all messages
		// are done, sets m_is_next_end and lets Show close the window.
		if (m_is_skip || m_is_message_end) {
			m_is_next_end = true;
		}
		m_is_skip = true;
	}

	//--------------------------------------------------------------------
	//* 表示.
	//--------------------------------------------------------------------
	public IEnumerator Show( int _prev_status_card, int _next_status_card ) {
	
		// UI control stays off through the fade-in and the MenuFade wait, and is turned back on
		// only before the text starts.
		GameManager.DisableUIControl ();
		gameObject.SetActive(true);
		m_is_skip = false;
		m_is_message_end = false;
		m_is_next_end = false;

		// フェードインのアニメーション.
		if ( IsUseFadeIn ) {
			bool is_end = false;
			// The fade-in plays list entry 0 and waits for the completion callback to set is_end;
			// if m_Win has no MenuCommonAnimation, the wait is skipped.
			MenuCommonAnimation canm = m_Win.GetComponent<MenuCommonAnimation>();
			if(canm) {
				canm.PlayListIndex = 0;
				canm.OnCompeteFunc = delegate() {
					is_end = true;
				};
				canm.RunTween();		// アニメーション開始.
				while(!is_end) {
					yield return null;
				}
			}
		}

		//ステータスカードウィンドウのエフェクトなどの読み出し待ち.
		while ( MenuFade.IsPlaying() || MenuFade.IsFadeOut() ) {
			yield return null;
		}
	
		GameManager.EnableUIControl ();


		int used_coin = 0;
		int next_used_coin = 0;

		// used_coin is the UsedCoin of the new card, shown as the cost just paid. next_used_coin
		// belongs to the card after it and only feeds the LabelNext text.
		used_coin = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.UsedCoin );
		next_used_coin = GameDataManager.StatusCardConfig.GetParam( _next_status_card+1, GDSStatusCardConfig.ParamType.UsedCoin );
		string next_status_name = string.Empty;
		string next_next_status_name = string.Empty;

		next_status_name = GameDataManager.SystemText.SearchTextString ("status_card_status", _next_status_card);
		next_next_status_name = GameDataManager.SystemText.SearchTextString ("status_card_status", _next_status_card+1);

		string key_name = string.Empty;
		
		key_name = GameDataManager.SystemText.SearchTextString( "status_card_key_item",  _next_status_card);		

		int prev_coin = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.Coin );
		int next_coin = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.Coin );

		// Piece limits are five times the Coin parameter; for example, Coin 500 to 1000 gives
		// pieces 2500 to 5000 and up_piece 2500.
		int prev_piece = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.Coin ) * 5;
		int next_piece = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.Coin ) * 5;

		int prev_cosume_have = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.ConsumeHave );
		int next_cosume_have = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.ConsumeHave );

		int prev_cosume_charge = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.ConsumeCharge );
		int next_cosume_charge = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.ConsumeCharge );

		int prev_equip_have = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.EquipHave );
		int next_equip_have = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.EquipHave );

		int prev_equip_charge = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.EquipCharge );
		int next_equip_charge = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.EquipCharge );

		int prev_friend = GameDataManager.StatusCardConfig.GetParam( _prev_status_card, GDSStatusCardConfig.ParamType.Friend );
		int next_friend = GameDataManager.StatusCardConfig.GetParam( _next_status_card, GDSStatusCardConfig.ParamType.Friend );

		// Bag extension index 0 adds to consume-have, 1 to equip-have, 2 to consume-charge and 3
		// to equip-charge. The same amount goes into prev and next, so it raises the shown totals
		// but leaves the up_* differences, which use config values alone, unchanged.
		int total_prev_cosume_have = prev_cosume_have + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 0 ];
		int total_next_cosume_have = next_cosume_have + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 0 ];

		int total_prev_cosume_charge = prev_cosume_charge + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 2 ];
		int total_next_cosume_charge = next_cosume_charge + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 2 ];

		int total_prev_equip_have = prev_equip_have + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 1 ];
		int total_next_equip_have = next_equip_have + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 1 ];

		int total_prev_equip_charge = prev_equip_charge + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 3 ];
		int total_next_equip_charge = next_equip_charge + ( int )PlayDataManager.PlayerData.BagExtendInfo.extend[ 3 ];

		int up_coin = next_coin - prev_coin;
		int up_piece = next_piece - prev_piece;

		int up_consume_have = next_cosume_have - prev_cosume_have;
		int up_consume_charge = next_cosume_charge - prev_cosume_charge;

		int up_equip_have = next_equip_have - prev_equip_have;
		int up_equip_charge = next_equip_charge - prev_equip_charge;

		int up_friend = next_friend - prev_friend;

		string complete_str = null;
		
		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_01"), used_coin );
		// Each label follows the same pattern: start the typing message, copy its CurText into the
		// UILabelGradation every frame until CurRate reaches 1 or m_is_skip is set, then write the
		// full string so that a skipped label still ends complete.
		m_TextGroup.transform.FindChild("LabelCoinConsume").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelCoinConsume").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelCoinConsume").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelCoinConsume").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelCoinConsume").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_06"), next_status_name );
		m_TextGroup.transform.FindChild("LabelLicense").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelLicense").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelLicense").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelLicense").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelLicense").GetComponent<UILabelGradation>().text = complete_str;

		string coin_format = "status_card_upgrade_02";
		string piece_format = "status_card_upgrade_10";

		// The format is chosen by digit count, in order: prev_coin over three digits picks _4_4,
		// else next_coin over three digits picks _3_4, else a zero change picks the _0 forms for
		// both coin and piece. For example, 800 to 1200 gives _3_4 with the default piece format,
		// and 1500 to 1500 gives _4_4 because the zero check is never reached.
		if( prev_coin.ToString().Length > 3 ) {
			coin_format = "status_card_upgrade_02_4_4";
		} else if( next_coin.ToString().Length > 3 ) {
			coin_format = "status_card_upgrade_02_3_4";
		} else if( up_coin == 0 ) {
			coin_format = "status_card_upgrade_02_0";
			piece_format = "status_card_upgrade_10_0";
		}

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString(coin_format), up_coin, next_coin );
		m_TextGroup.transform.FindChild("LabelCoinLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelCoinLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelCoinLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelCoinLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelCoinLimit").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString(piece_format), up_piece, next_piece );
		m_TextGroup.transform.FindChild("LabelPieceLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelPieceLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelPieceLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelPieceLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelPieceLimit").GetComponent<UILabelGradation>().text = complete_str;

		// LabelPorchLimit, LabelEquipLimit, LabelBankLimit and LabelBankEquipLimit show the config
		// change and the new total including bag extensions; the friend line below uses config
		// values only.
		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_08"), up_consume_have, total_next_cosume_have );
		m_TextGroup.transform.FindChild("LabelPorchLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelPorchLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelPorchLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelPorchLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelPorchLimit").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_03"), up_equip_have, total_next_equip_have );
		m_TextGroup.transform.FindChild("LabelEquipLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelEquipLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelEquipLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelEquipLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelEquipLimit").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_00"), up_consume_charge, total_next_cosume_charge );
		m_TextGroup.transform.FindChild("LabelBankLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelBankLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelBankLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelBankLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelBankLimit").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_09"), up_equip_charge, total_next_equip_charge );
		m_TextGroup.transform.FindChild("LabelBankEquipLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelBankEquipLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelBankEquipLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelBankEquipLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelBankEquipLimit").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_04"), up_friend, next_friend );
		m_TextGroup.transform.FindChild("LabelFriendLimit").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelFriendLimit").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelFriendLimit").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelFriendLimit").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelFriendLimit").GetComponent<UILabelGradation>().text = complete_str;

		complete_str = string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_05"), key_name );
		m_TextGroup.transform.FindChild("LabelKey").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelKey").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelKey").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelKey").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelKey").GetComponent<UILabelGradation>().text = complete_str;
	
		// When the new card is below 7, this line names the card after it and that card's cost;
		// from 7 on, the label plays an empty string.
		complete_str = _next_status_card < 7 ? string.Format(GameDataManager.SystemText.SearchTextString("status_card_upgrade_07"), next_next_status_name, next_used_coin ) : string.Empty;
		m_TextGroup.transform.FindChild("LabelNext").GetComponent<MenuCommonTalkMessage>().Play(complete_str, 0f);
		while(m_TextGroup.transform.FindChild("LabelNext").GetComponent<MenuCommonTalkMessage>().CurRate < 1f && !m_is_skip) {
			m_TextGroup.transform.FindChild("LabelNext").GetComponent<UILabelGradation>().text = m_TextGroup.transform.FindChild("LabelNext").GetComponent<MenuCommonTalkMessage>().CurText;
			yield return null;
		}
		m_TextGroup.transform.FindChild("LabelNext").GetComponent<UILabelGradation>().text = complete_str;


		// Set only after every label is written, so from here a single press goes straight to
		// closing.
		m_is_message_end = true;

		// Blocks until OnButtonClick sets m_is_next_end.
		while( !m_is_next_end ) {
			yield return null;
		}

		GameManager.DisableUIControl ();

		//! ウィンドウを非表示にするエフェクト.
		if (IsUseFadeOut) {
			bool is_end = false;
			MenuCommonAnimation canm = m_Win.GetComponent<MenuCommonAnimation>();
			if(canm) {
				// The fade-out plays list entry 1, with the same callback wait as the fade-in.
				canm.PlayListIndex = 1;
				canm.OnCompeteFunc = delegate() {
					is_end = true;
				};
				canm.RunTween();		// アニメーション開始
				while(!is_end) {
					yield return null;
				}
			}
		}

		GameManager.EnableUIControl ();

		// Deactivated before the optional Destroy, so a window that is kept is hidden and a later
		// Show call can display it again.
		this.gameObject.SetActive( false );

		if (IsAutoDelete) Destroy (gameObject);

	}
}
