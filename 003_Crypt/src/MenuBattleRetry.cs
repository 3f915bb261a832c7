/*
 * Shows the game-over or time-over telop after a defeat and reports through ActionReturn whether
 * the player will retry. Show activates the object, sets the message, and runs Running inside a
 * CoroutineTask that deactivates the object when it completes. On time-over, Running plays the
 * message out and reports false. Otherwise it opens the back panel and starts RunFairyCoinMenu,
 * whose callback sets m_IsRetry and raises the two flags Running waits on before it reports
 * m_IsRetry.
 */
using UnityEngine;
using System.Collections;

public class MenuBattleRetry : MonoBehaviour {
	/// <summary>
	/// メッセージパネルアニメ
	/// </summary>
	[SerializeField]
	private MenuCommonAnimation m_MsgPanelAnime;

	/// <summary>
	/// 選択用BGパネル
	/// </summary>
	[SerializeField]
	private MenuCommonAnimation m_BackPanelAnime;
	
	/// <summary>
	/// 文章用ラベル
	/// </summary>
	[SerializeField]
	private UILabelGradation m_TelopMsg;

	/// <summary>
	/// 戻り値として使用するコールバック
	/// </summary>
	private System.Action<bool> m_ActionReturn;
	/// <summary>
	/// Receives true only when coins were used in the fairy menu; time-over and an already
	/// registered battle result both report false.
	/// </summary>
	public System.Action<bool> ActionReturn
	{
		get{
			return m_ActionReturn;
		}
		set{
			m_ActionReturn = value;
		}
	}

	/// <summary>
	/// クリックされた
	/// </summary>
	private bool m_IsOnClick= false;

	/// <summary>
	/// Yesかどうか
	/// </summary>
	private bool m_IsRetry = false;

	/// <summary>
	/// タイムオーバーかどうか
	/// </summary>
	private bool m_IsTimeOver = false;

	/// <summary>
	/// フェアリーメニュー出さないかどうか
	/// </summary>
	private bool m_IsNoFairyMenu = false;

	private bool m_IsBossBattle;

	private Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat.ItemUseInfo[] m_ItemUseInfo = null;

	public Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat.ItemUseInfo[] ItemUseInfo
	{
		set{
			m_ItemUseInfo = value;
		}
	}
	
	void Start(){
		gameObject.SetActive(false);
	}

	/// <summary>
	/// 表示する
	/// </summary>
	public void Show(bool _time_over, bool _no_show_fairy_menu){
		// Both panels start hidden so that Running can reveal them with their opening tweens.
		gameObject.SetActive(true);
		m_MsgPanelAnime.gameObject.SetActive(false);
		m_BackPanelAnime.gameObject.SetActive(false);
		m_IsOnClick = false;
		
		m_IsTimeOver = _time_over;
		m_IsNoFairyMenu = _no_show_fairy_menu;

		// True for BOSS and ZAKOBOSS enemy types.
		m_IsBossBattle = (BattleManager.GetEnemyType() == BattleManager.ENEMY_TYPE.BOSS || BattleManager.GetEnemyType() == BattleManager.ENEMY_TYPE.ZAKOBOSS);

		// When a MenuTextSetup component exists, the text is chosen by ID through it; otherwise
		// the string is looked up directly. For game over with MenuTextSetup, the ID it already
		// holds is left as is.
		if(m_IsTimeOver){
			MenuTextSetup l_Temp = m_TelopMsg.GetComponent<MenuTextSetup>();
			if (l_Temp != null) {
				l_Temp.TextId = "battle_telop_time_over";
			} else {
				m_TelopMsg.text = GameDataManager.SystemText.SearchTextString ("battle_telop_time_over");
			}
		}
		else{
			MenuTextSetup l_Temp = m_TelopMsg.GetComponent<MenuTextSetup>();
			if (l_Temp == null) {
				m_TelopMsg.text = GameDataManager.SystemText.SearchTextString ("battle_telop_game_over");
			}
		}

		// Whichever way Running ends, the completion callback deactivates the whole panel.
		CoroutineTask l_task = new CoroutineTask (Running()).OnComplete((CoroutineTask x)=>{
			gameObject.SetActive(false);
		});
		StartCoroutine (l_task);
	}

	/// <summary>
	/// 主処理
	/// </summary>
	private IEnumerator Running(){ 

		m_MsgPanelAnime.gameObject.SetActive (true);
		m_MsgPanelAnime.PlayListIndex = 0;
		m_MsgPanelAnime.RunTween();
		m_MsgPanelAnime.OnCompeteFunc = null;

		// The message stays on screen for a fixed 3 seconds before either branch continues.
		yield return new WaitForSeconds(3.0f);

		// 時間切れなら
		if( m_IsTimeOver ){
			// If the battle result was already registered, the panel closes at once and reports
			// false without playing the exit tween.
			if (BattleManager.IsRegistBattleResultTask ()) {
				m_MsgPanelAnime.gameObject.SetActive (false);
				if (ActionReturn != null) {
					ActionReturn (false);
				}
				yield break;
			}

			m_MsgPanelAnime.PlayListIndex = 1;
			m_MsgPanelAnime.RunTween();

			m_MsgPanelAnime.OnCompeteFunc = ()=>{
				m_MsgPanelAnime.gameObject.SetActive(false);
			};

			// Waits for the exit tween, whose completion callback deactivates the panel, and
			// checks each frame whether the result was registered.
			while(m_MsgPanelAnime.gameObject.activeSelf){
				if (BattleManager.IsRegistBattleResultTask ()) {
					m_MsgPanelAnime.gameObject.SetActive (false);
					if (ActionReturn != null) {
						ActionReturn (false);
					}
					yield break;
				}
				yield return null;
			}

			if(ActionReturn != null){
				ActionReturn(false);
			}
			yield break;
		}
		
		// BG選択パネルＯＮ
		m_BackPanelAnime.gameObject.SetActive (true);
		m_BackPanelAnime.PlayListIndex = 0;
		m_BackPanelAnime.RunTween();
		m_BackPanelAnime.OnCompeteFunc = null;

		bool is_end_menu = false;

		//フェアリーコインメニュー
		StartCoroutine(RunFairyCoinMenu());

		// Both flags are set together in the fairy menu callback, so this waits for that callback.
		while(m_IsOnClick == false || m_is_end_fairy_anime == false){
			yield return null;
		}

		m_BackPanelAnime.PlayListIndex = 1;
		m_BackPanelAnime.RunTween();
		is_end_menu = false;
		// Plays the closing tween on play list 1 and waits for its completion callback before
		// reporting.
		m_BackPanelAnime.OnCompeteFunc = ()=>{
			is_end_menu = true;
			m_BackPanelAnime.gameObject.SetActive(false);
		};
		while(is_end_menu==false){
			yield return null;
		}

		if(ActionReturn != null){
			ActionReturn(m_IsRetry);
		}
	}
	
	private bool m_is_end_fairy_anime = false;

	private IEnumerator RunFairyCoinMenu(){
		// Requests the prefab, waits until it has loaded, instantiates it, then releases the
		// resource from the manager.
		MenuResourceManager.LoadResource("FairyAid",0);
		while(MenuResourceManager.IsLoadedResource("FairyAid") == false){
			yield return null;
		}

		GameObject obj_fairy = MenuResourceManager.CreateGameObject("FairyAid");
		MenuResourceManager.RemoveResource("FairyAid");
		if(obj_fairy){
			obj_fairy.transform.parent = this.transform;
			obj_fairy.transform.localPosition = Vector3.zero;
			obj_fairy.transform.localScale = Vector3.one;
			
			MenuFairyAid aid = obj_fairy.GetComponent<MenuFairyAid>();
			if(aid){
				aid.Notice = GameDataManager.SystemText.SearchTextString("fairy_aid_notice_battle");
				// Offers the retry for 5 coins and disables cancelling.
				aid.CoinNum = 5;
				aid.IsCencelEnable = false;

				// In grand boss battles, coin use is disabled and a window text ID from
				// BattleManager is shown.
				if(BattleManager.IsGrandBossBattle()){
					aid.SetDisableUseCoin(BattleManager.GrandBossBattleFairyCoinWindowTextId());
				}
				
				// When the menu finishes, it is destroyed, m_IsRetry records whether coins were
				// used, and both flags that Running waits on are raised.
				aid.Play((bool _is_use,bool _is_end)=>{
					Object.Destroy(obj_fairy);
					if(_is_use){
						m_IsRetry = true;
					}
					else{
						m_IsRetry = false;
					}
					m_is_end_fairy_anime = true;
					m_IsOnClick = true;
				}, false);
			}
		}
	}
}
