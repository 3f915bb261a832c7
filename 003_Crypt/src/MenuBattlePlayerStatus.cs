/*
 * Drives one party member's status panel in battle: name, level, HP and MP labels and bars, face
 * icon, a warning and damage overlay, status-effect icons, and a double tap that makes this member
 * the attacker. Start uses the serialized index to build the face texture and name, taking the
 * name from BattleManager's party when a battle instance exists and from saved party data
 * otherwise. Update later sets PlayerIndex to -1 once the face texture is scaled, so OnClick reads
 * the copy kept in m_PlayerIndex. UpdateStatus and FlashRed share the TabDead overlay, and
 * m_isDamage stops UpdateStatus from hiding it while a flash runs.
 */
using UnityEngine;
using System.Collections;

public class MenuBattlePlayerStatus : MonoBehaviour {
	/// <summary>
	/// 要素数 
	/// </summary>
	[SerializeField]
	private int PlayerIndex = -1;

	/// <summary>
	/// タブステイトenum 
	/// </summary>
	public enum ActiveState{
		Deactive,
		Active,
	}

	/// <summary>
	/// HP
	/// </summary>
	[SerializeField]
	private UILabel	LabelHP;

	/// <summary>
	/// 最大HP
	/// </summary>
	[SerializeField]
	private UILabel	LabelMaxHP;

	/// <summary>
	/// レベル
	/// </summary>
	[SerializeField]
	private UILabel	LabelLv;

	/// <summary>
	/// HPバー
	/// </summary>
	[SerializeField]
	private MenuCommonBar	BarHP;

	/// <summary>
	/// MPバー
	/// </summary>
	[SerializeField]
	private MenuCommonBar	BarMP;

	/// <summary>
	/// 名前
	/// </summary>
	[SerializeField]
	private UILabel	LabelName;

	/// <summary>
	/// プレイヤー君
	/// 赤い君とかそういう類
	/// </summary>
	[SerializeField]
	private UISprite TabPlayer;

	/// <summary>
	/// プレイヤー君(死んでいる)
	/// </summary>
	[SerializeField]
	private MenuCommonAnimation TabDead;

	/// <summary>
	/// HP注意タブ
	/// </summary>
	[SerializeField]
	private MenuCommonAnimation TabAttention;

	/// <summary>
	/// プレイヤー君(戦闘メンバーじゃない)
	/// </summary>
	[SerializeField]
	private UISprite TabPlayerNone;

	/// <summary>
	/// ダメージ中フラグ
	/// </summary>
	private bool m_isDamage = false;

	[SerializeField]
	private MenuBattleSteffIconToggle SteffIconGood = null;

	[SerializeField]
	private MenuBattleSteffIconToggle SteffIconBad = null;

	/// <summary>
	/// ダブルタップ受け付け時間(ゼロの場合はダブルタップ無効)
	/// </summary>
	private const float DOUOBLE_CLICK_ACCEPT_TIME = 0.25f;

	/// <summary>
	/// ダブルタップ受付時間用カウンタ
	/// </summary>
	private float m_AcceptDoubleClickTimeCnt = -1;

	/// <summary>
	/// Local position captured in Start and passed to every shake in PlayDamageShake as its origin.
	/// </summary>
	private Vector3 m_start_pos = Vector3.zero;

	[SerializeField]
	private UISprite JobIcon = null;

	/// <summary>
	/// Last flag word passed to SetSteffFlg, kept whole while each icon toggle receives only its
	/// masked part.
	/// </summary>
	private ulong m_SteffFlg = 0;


	public MenuCommonBar GetBarHP()
	{
		return BarHP;
	}
	
	public MenuCommonBar GetBarMP()
	{
		return BarMP;
	}

	/// <summary>
	/// Face texture object created as a child of this panel by UpdateFaceTex and destroyed there
	/// before each rebuild.
	/// </summary>
	private UITexture m_faceTex;

	void Start()
	{		
		// The overlay starts hidden; UpdateStatus and FlashRed are what turn it on.
		TabDead.gameObject.SetActive(false);
		// A negative index, the serialized default, skips face and name setup entirely.
		if(PlayerIndex >= 0){
			UpdateFaceTex(PlayerIndex);

			if (BattleManager.IsExistInstance()) {
				{
					GDDCharaStatus[] uteams = BattleManager.GetPartyStatus ();
					for (int i = 0; i < uteams.Length; ++i) {
						if (PlayerIndex == i) {
							UpdateName (uteams [i].Name);
							// The job icon is shown only in grand boss battles and is hidden in
							// every other case.
							if (BattleManager.IsGrandBossBattle ()) {
								UpdateJob (uteams [i].CurJobID);
							} else {
								JobIcon.gameObject.SetActive (false);
							}
						}
					}
				}
			}
			else
			{
				JobIcon.gameObject.SetActive (false);
				UpdateName(PlayDataManager.PlayerData.PartyStatus[PlayerIndex].Name);
			}
			// Copy kept for OnClick, because Update resets PlayerIndex to -1 after the face
			// texture loads.
			m_PlayerIndex = PlayerIndex;
		}

		m_start_pos = this.gameObject.transform.localPosition;

		// Starts with no flags, so both icon toggles begin from an empty set.
		m_SteffFlg = 0U;
		SetSteffFlg(m_SteffFlg);
	}


	public void UpdateName(string _name){
		LabelName.text = _name;
	}

	/// <summary>
	/// A job outside the four cases leaves the sprite name empty, while the icon object is still
	/// activated.
	/// </summary>
	public void UpdateJob(GameDataCommon.JOB _job)
	{
		JobIcon.gameObject.SetActive (true);
		string l_sprite_name = string.Empty;
		switch (_job) {
		case(GameDataCommon.JOB.SOLDIER):
			l_sprite_name = "job01_warrior";
			break;
		case(GameDataCommon.JOB.MAGE):
			l_sprite_name = "job02_magician";
			break;
		case(GameDataCommon.JOB.THIEF):
			l_sprite_name = "job03_thief";
			break;
		case(GameDataCommon.JOB.BARD):
			l_sprite_name = "job04_minstrel";
			break;
		default:
			break;
		}
		JobIcon.spriteName = l_sprite_name;
	}

	private bool m_reserveUpdateFaceTex;

	/// <summary>
	/// With _reserve true this only stores the index and sets the flag, and the next Update calls
	/// back with _reserve false to do the rebuild. Otherwise the old texture is destroyed, a new
	/// one is created and placed, and the static "c_FaceIcon" frame is hidden.
	/// </summary>
	public void UpdateFaceTex(int _PlayerIndex, bool _reserve = false){
		m_reserveUpdateFaceTex = _reserve;
		PlayerIndex = _PlayerIndex;
		if ( !_reserve ) 
		{
			if( m_faceTex != null ){
				// DestroyImmediate removes the old texture at once, before its replacement is
				// created in the same call.
				DestroyImmediate(m_faceTex.gameObject);
			}
			m_faceTex = CharaManager.CreateMainCharaCapTex("c_playerFaceIcon",this.gameObject, true, (uint)_PlayerIndex);
			if(m_faceTex != null){
				m_faceTex.transform.localPosition = new Vector3(52.0f,5.0f,-20.0f);
				m_faceTex.depth = 9;

				Transform l_tex_frame = transform.Find("c_FaceIcon");
				if(l_tex_frame != null){
					l_tex_frame.gameObject.SetActive(false);
				}
			}
		}
	}

	void Update(){
		if (m_reserveUpdateFaceTex) {
			UpdateFaceTex (PlayerIndex);
		}
		// Repeats each frame until the texture has loaded, then scales it to 94×94 once; setting
		// PlayerIndex to -1 stops it from being applied again.
		if(PlayerIndex >= 0 && m_faceTex != null && m_faceTex.mainTexture != null){
			m_faceTex.transform.localScale = new Vector3(94.0f, 94.0f, 1.0f);
			PlayerIndex = -1;
		}


		// -1 means idle; the first tap sets 0, and the count rises each frame until 0.25 s, then
		// returns to -1. At 60 fps that window lasts about 15 frames.
		if (m_AcceptDoubleClickTimeCnt >= 0) {
			m_AcceptDoubleClickTimeCnt += Time.deltaTime;
			if(m_AcceptDoubleClickTimeCnt >= DOUOBLE_CLICK_ACCEPT_TIME)
			{
				m_AcceptDoubleClickTimeCnt = -1;
			}
		}
	}

	/// <summary>
	/// 更新する
	/// </summary>
	public void UpdateStatus(int _lv,int _hp,int _max_hp,int _mp,int _max_mp, bool _is_lv_sync=false){
		LabelLv.text = _lv.ToString();
		if (_is_lv_sync) {
			LabelLv.color = new Color32 (0, 54, 255, 255);
		}
		LabelHP.text = _hp.ToString();
		LabelMaxHP.text = _max_hp.ToString();
		BarHP.SetValue(_hp,_max_hp,false);
		BarHP.UpdateBar();
		BarMP.SetValue(_mp,_max_mp,false);
		BarMP.UpdateBar();

		// Three cases: at zero HP the overlay switches to play list 1 and the attention tab hides.
		// Below 30% of max HP the overlay starts list 0 if it was hidden. Otherwise it hides
		// unless a damage flash is running.
		if(_hp == 0){
			if(TabDead.gameObject.activeSelf == false){
				TabDead.gameObject.SetActive(true);
			}
			if(TabDead.PlayListIndex == 0){
				TabDead.PlayListIndex = 1;
				TabDead.RefreshTween();
			}
			TabAttention.gameObject.SetActive(false);
		}else if(_hp < _max_hp*0.3f){
			if(TabDead.gameObject.activeSelf == false){
				TabDead.PlayListIndex = 0;
				TabDead.RunTween();
				TabDead.gameObject.SetActive(true);
			}
		}else if(TabDead.gameObject.activeSelf && m_isDamage == false){
			TabDead.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// ステイト変更
	/// </summary>
	/// <param name="_state">State.</param>
	public void ChangeState(ActiveState _state){
		switch(_state){
		case ActiveState.Active: TabPlayer.spriteName = "chrbase1"; break;
		case ActiveState.Deactive: TabPlayer.spriteName = "chrbase0"; break;
		}
	}

	/// <summary>
	/// Hits of 20 or more shake downward with a third argument of 3*damage/10, so 40 damage gives
	/// 12 over 0.5 s. Lighter hits use a fixed 3 over 0.3 s. The red flash uses the same duration
	/// as the shake.
	/// </summary>
	public void PlayDamageShake(uint _damage, bool _is_critical){
		MenuShake l_shake = this.gameObject.GetComponent<MenuShake>();
		// Without a MenuShake component there is neither a shake nor a flash.
		if(l_shake == null){
			return;
		}

		if(_damage >= 20){
			l_shake.MoveDir = Vector3.down;
			l_shake.Play(m_start_pos, false, (3.0f*_damage / 10), 0.5f, 50, false);
			StartCoroutine(FlashRed(0.5f));
		}else{
			l_shake.MoveDir = Vector3.zero;
			l_shake.Play(m_start_pos, false, 3.0f, 0.3f, 10, false);
			StartCoroutine(FlashRed(0.3f));
		}
	}

	public void SetPlayerNoneTabActive(bool _active)
	{
		TabPlayerNone.gameObject.SetActive(_active);
	}

	public void SetAttentionTabActive(bool _active)
	{
		TabAttention.gameObject.SetActive(_active);

		// The tween is restarted only when the tab was switched on, not when it was hidden.
		if (TabAttention.gameObject.activeSelf) {
			TabAttention.PlayListIndex = 0;
			TabAttention.RunTween();
		}
	}

	public void RefreshTabDead() {
		if (TabDead.gameObject.activeSelf) {
			TabDead.RefreshTween();
		}
	}

	/// <summary>
	/// Shows the overlay on play list 1 for _time seconds, then hides it whatever the HP is; the
	/// next UpdateStatus call shows it again if HP is still low.
	/// </summary>
	private IEnumerator FlashRed(float _time){
		m_isDamage = true;
		if(TabDead.gameObject.activeSelf == false){
			TabDead.gameObject.SetActive(true);
		}
		if(TabDead.PlayListIndex == 0){
			TabDead.PlayListIndex = 1;
			TabDead.RefreshTween();
		}
		yield return  new WaitForSeconds(_time);
		if(TabDead.gameObject.activeSelf == true){
			TabDead.gameObject.SetActive(false);
		}
		m_isDamage = false;
	}

	public void SetSteffFlg(ulong _steff_flg)
	{
		m_SteffFlg = _steff_flg;
		// The word is split by two fixed bit masks, and each icon toggle gets its own masked part.
		SteffIconGood.SetSteffFlg(m_SteffFlg & 26934146637312ul);
		SteffIconBad.SetSteffFlg(m_SteffFlg & 8246467354751ul);
	}

	private int m_PlayerIndex = 0;

	/// <summary>
	/// The first tap starts the timer, and a second tap within 0.25 s makes this member the
	/// attacker. This happens only if the just system is enabled, the member is not already the
	/// attacker, and the member is among the active battle characters.
	/// </summary>
	void OnClick()
	{
		// Taps are ignored once a battle result task has been registered.
		if (BattleManager.IsRegistBattleResultTask ()) {
			return;	// もうバトル終わった
		}
		Debug.Log ("[STATUS CLICK]"+m_PlayerIndex);
		if (m_AcceptDoubleClickTimeCnt < 0) {
			Debug.Log ("*****[STATUS CLICK START]*****");
			m_AcceptDoubleClickTimeCnt = 0;
		} else if (m_AcceptDoubleClickTimeCnt <= DOUOBLE_CLICK_ACCEPT_TIME) {
			if( !BattleManager.IsEnableJustSystem() ){
				return;
			}
			byte charaId = BattleManager.GetCharaId(false, (uint)m_PlayerIndex);
			if(BattleManager.GetAttackerCharaID() == charaId){
				return;
			}
			BattleChara[] ucharas = BattleManager.GetActiveBattleCharaAll(false);
			if(ucharas == null){
				return;
			}
			bool main_chara_check = false;
			// Scans every active character to confirm this member's id is among them; if it is
			// absent, the tap does nothing.
			foreach(BattleChara uchara in ucharas){
				if(uchara.charaId == charaId){
					main_chara_check = true;
				}
			}
			if(!main_chara_check){
				return;
			}
			SoundManager.Play(SND_TYP.SE,30401,1.0f,0.0f,0.0f);
			BattleManager.SetAttackerCharaID(charaId);
			BattleManager.SetJustSystemRecastTime();
			// Timer returns to idle so that a third tap starts a new pair instead of firing again.
			m_AcceptDoubleClickTimeCnt = -1;
		}
	}
}
