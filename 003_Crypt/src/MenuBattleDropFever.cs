/*
 * Runs a timed tap-to-collect bonus sequence over a battle enemy, in which the player taps circles
 * that track the enemy's marker points to earn money per hit and reserved items at touch
 * thresholds. Initialize must run first: it preloads effects, attaches the follow camera, draws
 * the items up front and prepares the prize bag. Play then chains four coroutines in order (camera
 * intro, bar and telop entry, the timed touch phase, the closing result window). OnTouch and
 * LateUpdate share the circle array, the touch counter and the reserved item list, and Finish
 * waits on two flags that GetItem and GetMoney clear while they run. End releases icons, effects
 * and the camera component.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

// ドロップフィーバー演出
public class MenuBattleDropFever : MonoBehaviour
{
	/// <summary>
	/// Serializable so that the inspector-filled m_dummy_item_info array can hold fallback item ids
	/// used when the lottery returns an unknown item.
	/// </summary>
	[System.Serializable]
	public class ItemInfo
	{
		public string name;
		public int item_id;
	}
	
	[SerializeField] private UIPanel m_panel_circle = null;
	[SerializeField] private UIPanel m_panel_effect = null;
	[SerializeField] private MenuDropFeverBar m_fever_bar = null;
	[SerializeField] private DropFeverCircle m_obj_drop_circle = null;
	[SerializeField] private MenuDropFeverWindow m_item_window = null;
	[SerializeField] private MenuDropFeverItem m_drop_item = null;
	[SerializeField] private UIPanel m_item_icon_panel = null;
	[SerializeField] private MenuDropFeverStartTelop m_drop_fever_telops = null;
	[SerializeField] private MenuSlideInOut m_fever_end = null;
	[SerializeField] private UIRoot m_ui_root_object = null;
	[SerializeField] private Camera m_panel_camera = null;
	[SerializeField] private MenuDFMoneyEffect m_effect_get_money_telop = null;
	[SerializeField] private ItemInfo[] m_dummy_item_info = null;

	static readonly int CIRCLE_HP = 12;
	static readonly int GUI_LAYER = 8;
	static readonly int GET_ITEM_NUM = 3;
	
	/// <summary>
	/// One circle per marker point of the enemy, built by CreateTargetCircle; it stays null until
	/// then, and LateUpdate and OnTouch return early or do nothing while it is null.
	/// </summary>
	private DropFeverCircle[] m_drop_fever_circle = null;
	private int[] m_circle_hp = null;
	/// <summary>
	/// Set false by Initialize and kept false until the tutorial text closes in UpdateDropFever;
	/// Finish sets it false again, so taps only count during the timed phase.
	/// </summary>
	private bool m_enable_touch = true;
	/// <summary>
	/// This flag and m_get_money_flg are false while a GetItem or GetMoney coroutine is running,
	/// and Finish loops until both are true before tearing anything down.
	/// </summary>
	private bool m_get_item_flg = true;
	private bool m_get_money_flg = true;
	private GameObject m_ui_root = null;
	private BattleChara m_enemy_object = null;
	private float m_fever_meter_width = 0.0f;
	private GameObject m_drop_fever_camera = null;
	private static readonly string LINE_EFFECT = "eb001100";
	private static readonly string HIT_EFFECT = "eb001200";
	private static readonly string PIYORI_EFFECT = "eb040500";
	private GameObject m_effect_concent_line = null;

	private GameObject m_effect_piyori = null;
	private Transform m_transform_piyori = null;

	private CoroutineTask m_task = null;
	/// <summary>
	/// Item icons already stored in the bag, laid out in a row by GetItem and destroyed by Finish.
	/// </summary>
	private List<MenuDropFeverItem> m_get_item_object_list = null;
	private float m_get_money = 0.0f;
	
	/// <summary>
	/// Filled only by Initialize and cleared only by End, so a second Initialize without End would
	/// append to the previous draw.
	/// </summary>
	private List<ItemInfo> m_reserve_item_list = new List<ItemInfo>(); // ゲットする予定のアイテムリスト
	/// <summary>
	/// Maps item id to how many times it was obtained, so Finish can print repeats as one line with
	/// a count.
	/// </summary>
	private Dictionary<uint, int> m_get_item_list = new Dictionary<uint, int>();
	private float m_drop_money_per_touch = 5.0f;
	private uint m_max_get_money = 100;
	
	private int[][] m_drop_fever_info = null;
	private PrizeInBag m_prize_bag = null;
	private SoundData m_bgm_drop_fever = null;
	public System.Action<uint> OnGetItem { get; set; }

	private NGUIUtilScalableUIRoot m_ui_scl_root = null;

	// 効果音
	static readonly int SE_DROP_FEVER_START = 30360;
	static readonly int SE_DROP_FEVER_END = 30380;
	static readonly int SE_HIT_MONEY = 20082;
	static readonly int SE_HIT_NORMAL = 40000;
	static readonly int SE_ITEM_GET = 20130;
	static readonly int SE_CRAP = 30280;

	private int m_touch_cnt = 0;
	private int m_get_item_cnt = 0;

	private SoundData m_bgm_sound = null;
	private SoundData m_se_hit = null;

	/// <summary>
	/// Runs after animation so circles follow the enemy's marker points for the current frame.
	/// </summary>
	void LateUpdate()
	{
		if (m_drop_fever_circle != null) {
			// ウィンドウに対する縮小率
			float rat = NGUIUtilPos.GetAdjustRation(m_ui_root.GetComponent<UIRoot>());
			// 黒幕の横幅
			float width = CalcBlackAreaWidth();
			
			CharaNullPosCollector  col = m_enemy_object.GetComponent<CharaNullPosCollector>();
			for ( int nCnt = 0; nCnt < col.NullPosNum; nCnt++ )
			{
				Vector3 pos = col.GetPos( nCnt );
				
				Vector3 game_pos = AspectCamera.WorldToScreenPoint(pos);

				// A hidden circle marked as reactivatable reappears 0.5 seconds after the time it
				// was hidden.
				if (!m_drop_fever_circle[nCnt].gameObject.activeSelf && m_drop_fever_circle[nCnt].ReactiveFlg) {
					if (Time.time - m_drop_fever_circle[nCnt].UnDispTime >= 0.5f) {
						m_drop_fever_circle[nCnt].gameObject.SetActive(true);
						m_circle_hp[nCnt] = 25 - CIRCLE_HP;
					}
				}
				
				// With one marker point, a circle that is playing its SetMovePos motion is left
				// alone so this per-frame placement does not cancel it.
				if (col.NullPosNum > 1 || (col.NullPosNum == 1 && !m_drop_fever_circle[nCnt].MoveFlg)) {
					m_drop_fever_circle[nCnt].gameObject.transform.localPosition = (game_pos - new Vector3(width , 0, 0)) * rat;
				}

			}
		}

		// ぴより君
		if (m_transform_piyori != null && m_effect_piyori != null) {
			m_effect_piyori.transform.position = m_transform_piyori.position;
		}

	}

	/// <summary>
	/// _camera must be non-null, since a DropFeverCamera component is added to it here and removed
	/// again in End.
	/// </summary>
	public void Initialize(BattleChara _enemy, GameObject _camera, ushort _enemy_level , SoundData _sound_data, uint[] _item_id_list, int[][] _drop_fever_info) {

		m_bgm_sound = _sound_data;
		// エフェクトのプリロード
		EffectManager.LoadResourceRequest(LINE_EFFECT, EffectManager.GROUP_ID.NONE);
		EffectManager.LoadResourceRequest(HIT_EFFECT, EffectManager.GROUP_ID.NONE);
		EffectManager.LoadResourceRequest(PIYORI_EFFECT, EffectManager.GROUP_ID.NONE);
		
		m_enemy_object = _enemy;

		m_fever_bar.gameObject.SetActive(false);
		m_fever_bar.Init();

		m_drop_fever_camera = _camera;
		m_drop_fever_camera.AddComponent<DropFeverCamera>();
		m_drop_fever_camera.GetComponent<DropFeverCamera>().TargetObject = _enemy;

		m_enable_touch = false;
		
		GameObject ui_root = NGUIUtilPos.GetUIRootGameObject(m_panel_circle.gameObject);
		m_ui_root = ui_root;
		
		// 生成したCircleの削除
		if (m_drop_fever_circle != null) {
			foreach (DropFeverCircle circle in m_drop_fever_circle) {
				if (circle != null) {
					DestroyImmediate(circle.gameObject);
				}
			}
			m_drop_fever_circle = null;
		}
		m_panel_circle.gameObject.SetActive(true);
		
		m_get_item_object_list = new List<MenuDropFeverItem>();

		m_drop_fever_telops.gameObject.SetActive(true);

		m_get_money = 0.0f;

		// The cap grows by 10 per enemy level and each touch pays 4 percent of it, e.g. level 5
		// gives 150 and 6 per touch, so 25 touches reach the cap.
		m_max_get_money = (uint)(100 + _enemy_level * 10);	// base (fix value) * (1 + (level * rate))
		m_drop_money_per_touch =   m_max_get_money * 0.04f ; // 4%

		m_drop_fever_info = _drop_fever_info;

		// ゲットするアイテムを抽選しておく
		GDSItemConfig item_config = GameDataManager.ItemConfig;

		// Draws GET_ITEM_NUM items before play, taking each slot's lottery parameter from row 0 of
		// _drop_fever_info minus one, or -1 when that row is absent.
		for (int nCnt = 0; nCnt < GET_ITEM_NUM; nCnt++) {
			
			int drop_fever_info = 0;
			if(m_drop_fever_info != null && m_drop_fever_info[0] != null){
				drop_fever_info = m_drop_fever_info[0][nCnt]-1;
			} else {
				drop_fever_info = -1;
			}
			
			GDSEncountConfig.ItemData result_info = GDSEncountConfig.LotDropItem(_item_id_list, null, 
						GDSEncountConfig.DROP_ITEM.TYPE_FEVER, drop_fever_info );


			uint item_id = result_info.item_id;
			GDSItemConfig.BaseInfo itemConfig = item_config.SearchAll( item_id );

			// 抽選に失敗しちゃった場合はダミーを抽選
			if(itemConfig == null)
			{
				item_id = (uint)this.m_dummy_item_info[Random.Range(0,this.m_dummy_item_info.Length)].item_id;
				itemConfig = item_config.SearchAll (item_id);

				// ダミーも見つからなければこの枠は飛ばす
				if(itemConfig == null){
					continue;
				}
			}

			ItemInfo info = new ItemInfo();
			info.item_id = (int)itemConfig.item_id;
			info.name = itemConfig.GetName();
			m_reserve_item_list.Add(info);
			
			// Icon textures are requested now so they are ready when GetItem shows the item; End
			// unloads the same ids.
			IconManager.LoadRequestTextureFromItem (itemConfig.item_id);
		}

		// プライズボックスの読み込みと初期化
		m_prize_bag = MenuResourceManager.CreateGameObject<PrizeInBag> ("PrizeInBag");
		m_prize_bag.gameObject.transform.parent = transform.parent;
		// Kept far off screen until StartDropFever activates it and slides it in.
		m_prize_bag.transform.localPosition = new Vector3 (3000.0f, 3000.0f);
		
		m_ui_scl_root = m_ui_root.GetComponent<NGUIUtilScalableUIRoot>();

		m_touch_cnt = 0;
		m_get_item_cnt = 0;

	}

	/// <summary>
	/// Reverses Initialize: unloads reserved icons, resets the atlas shader, clears the reservation
	/// and removes the preloaded effects and the camera component.
	/// </summary>
	public void End () {
		
		if (gameObject.activeSelf) {
			gameObject.SetActive(false);
		}

		// アイテム画像削除
		foreach(ItemInfo info in m_reserve_item_list)
		{
			IconManager.UnloadRequestTexture ((uint)info.item_id);
		}

		IconManager.SetUIAtlasShader ("lv5Common/Texture Color Alpha For NGUI");
		m_reserve_item_list.Clear ();

		// プリロードしたエフェクトリソースを削除
		EffectManager.RemoveResource (LINE_EFFECT);
		EffectManager.RemoveResource (HIT_EFFECT);
		EffectManager.RemoveResource (PIYORI_EFFECT);
		
		DestroyImmediate(m_drop_fever_camera.GetComponent<DropFeverCamera>());
	}
	
	/// <summary>
	/// Returns false without starting anything when there is no enemy or it lacks marker points;
	/// otherwise the four stages run strictly one after another.
	/// </summary>
	public bool Play () {

		if (m_enemy_object == null)
		{
			return false;
		}
		if(m_enemy_object.GetComponent<CharaNullPosCollector>() == null)
		{
			return false;
		}
		
		m_task = new CoroutineTask(CameraWait ());
		m_task = m_task.ContinuousTask (StartDropFever ());
		// 7秒ベタ打ち
		m_task = m_task.ContinuousTask (UpdateDropFever (7.0f));	// time
		m_task = m_task.ContinuousTask (Finish(0.4f));// 終了演出

		StartCoroutine (m_task);
		return true;
	}

	/// <summary>
	/// Handles a tap by testing it against each active circle; the first hit pays money, may grant
	/// the next reserved item, and ends the loop.
	/// </summary>
	private void OnTouch(DFTouchEventListener go)
	{
		if (m_drop_fever_circle == null) {
			return;
		}
		
		if (!m_enable_touch) {
			return;
		}
		
		CharaNullPosCollector  col = m_enemy_object.GetComponent<CharaNullPosCollector>();
		for ( int nCnt = 0; nCnt < col.NullPosNum; nCnt++ )
		{
			Vector3 pos = col.GetPos( nCnt );
			
			Vector2 local_pos = m_drop_fever_circle[nCnt].gameObject.transform.localPosition;
			
			if (m_drop_fever_circle[nCnt] == null) {
				continue;
			}

			if (!m_drop_fever_circle[nCnt].gameObject.activeSelf) {
				continue;
			}
			
			if (IsHitTarget(go.LastTouchPos, local_pos)) {


				if(m_se_hit != null && !m_se_hit.IsEnd()){
					m_se_hit.Stop(0.0f);
				}
				m_se_hit = SoundManager.Play(SND_TYP.SE, SE_HIT_NORMAL);

				m_touch_cnt++;

				int rotio = 0;

				// Row 1 of the fever info gives cumulative touch thresholds per item; without it
				// the thresholds are 10, 20 and 30, since m_touch_cnt is never reset during play.
				bool bGetFlag = (m_get_item_cnt < m_reserve_item_list.Count);

				if(m_drop_fever_info != null && m_drop_fever_info[1] != null && bGetFlag){
					rotio = m_drop_fever_info[1][m_get_item_cnt];
				} else {
					Debug.LogError("DropFeverInfo is null!!!!! : " + m_drop_fever_info);
					rotio = 10 * (m_get_item_cnt + 1) ;
				}

				// タッチ回数が規定数に達したらアイテムがもらえる
				if (bGetFlag && m_touch_cnt >= rotio )
				{

					if( bGetFlag )
					{
						SoundManager.Play(SND_TYP.SE, SE_ITEM_GET);
						m_get_item_cnt++;
						// The circle is hidden and its index is passed to GetItem, which calls
						// SetDispFlg on it again once the item is stored.
						m_drop_fever_circle[nCnt].SetDispFlg(false);
						m_circle_hp[nCnt] = 0;

						// ウィンドウに対する縮小率
						float rat = NGUIUtilPos.GetAdjustRation(m_ui_root.GetComponent<UIRoot>());
						// 黒幕の横幅
						float width = CalcBlackAreaWidth();

						// ドロップフィーバーの演出的にワールド座標がとれないので.
						// ゲームスクリーン上の座標へ変える処理
						Vector3 get_pos = AspectCamera.WorldToScreenPoint(pos);
						// Flips y into the UI's downward coordinate space and then removes the
						// side bar and scales, matching the placement used for the circles.
						get_pos.y = -(Screen.height - get_pos.y);
						get_pos = (get_pos - new Vector3(width , 0, 0)) * rat;
						
						m_enemy_object.PlayReaction(null, 2u, false, false, false, false);
						if (BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
							PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt++;
						StartCoroutine(GetItem(get_pos, nCnt));

						break;
					}
				}
				else if (m_touch_cnt % 5 == 0 && m_drop_fever_circle.Length == 1 && nCnt == 0) {	// データで一つしかない時で演出
					// 複数匹はむずかしいぽ

					// ドロップフィーバーの演出的にワールド座標がとれないので.
					// ゲームスクリーン上の座標へ変える処理
					// ウィンドウに対する縮小率
					float rat = NGUIUtilPos.GetAdjustRation(m_ui_root.GetComponent<UIRoot>());
					// 黒幕の横幅
					float width = CalcBlackAreaWidth();
					Vector3 get_pos = AspectCamera.WorldToScreenPoint(pos);
					m_drop_fever_circle[nCnt].SetMovePos((get_pos - new Vector3(width , 0, 0)) * rat, 120.0f);
				} 
				SoundManager.Play(SND_TYP.SE, SE_HIT_MONEY);
				
				// Shifts the circle's local y down by the UI's manual height so the hit effect
				// lands in the effect panel's space.
				Vector2 fire_effect_pos = new Vector2(local_pos.x, -m_ui_scl_root.manualHeight + local_pos.y);
				PlayHitEffectPos2(fire_effect_pos, EffectManager.GetResource(HIT_EFFECT));

				// Money is added by the coroutine, so the telop created just above reads the total
				// from before this touch.
				StartCoroutine(GetMoney());
				
				m_enemy_object.Shake();
				
				break;
			}
		}
		
	}
	
	/// <summary>
	/// Waits for the dizzy effect to load and spawn, switches to the fever BGM, then blocks until
	/// the camera reports its intro finished before hiding every other character except the enemy.
	/// </summary>
	private IEnumerator CameraWait () {

		yield return StartCoroutine(CreatePiyoriEffect());

		DropFeverCamera camera = m_drop_fever_camera.GetComponent<DropFeverCamera>();

		m_bgm_drop_fever = SoundManager.InterruptBGM( 13020, 0.0f );
		SoundManager.Play(SND_TYP.SE, SE_CRAP);

		StartCoroutine(m_drop_fever_telops.ApperTelop());

		SoundManager.Play(SND_TYP.SE, SE_DROP_FEVER_START);

		while ( !camera.FinishStartFlg ) {
			
			yield return null;
				
		}

		BattleManager.SetCharaActiveAll (false, false);
		if (m_enemy_object != null)
		{
			m_enemy_object.gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// Brings in the bar, message and telop, then the prize bag, and only after the telop leaves
	/// creates the line effect and the touch circles.
	/// </summary>
	private System.Collections.IEnumerator StartDropFever()
	{
		m_fever_bar.gameObject.SetActive(true);
		yield return StartCoroutine(m_fever_bar.Apper(0.3f));

		ControlMessage.Setup( "control_message_drop_fever", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.FeverTop );
		ControlMessage.SetSmallSizeFont();
		ControlMessage.OpenNotClose();

		yield return StartCoroutine(m_drop_fever_telops.Show(0.2f));

		m_prize_bag.gameObject.SetActive(true);
		StartCoroutine(m_prize_bag.PlaySlideIn());

		yield return StartCoroutine(m_drop_fever_telops.DisapperTelop(0.5f));
		
		// コンセントオーラ（♪が流れてくるエフェクト）を生成
		CreateLineEffect();
		
		// ドロップフィーバーのタッチ用円生成
		CreateTargetCircle();

		yield return new WaitForSeconds(0.06f);
	}
	
	/// <summary>
	/// The timer does not start until any tutorial text is closed; the bar is fed elapsed and total
	/// time each frame for _time seconds.
	/// </summary>
	private IEnumerator UpdateDropFever(float _time)
	{
		MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.BTL_DROP_FEVER);

		while(MenuTutorial.IsShowingTutorialText())
		{
			yield return null;
		}

		m_enable_touch = true;
		float time_cnt = 0.0f;
		while (time_cnt < _time) {
			time_cnt += Time.deltaTime;
			m_fever_bar.SetNowFeverTime(time_cnt, _time);
			yield return null;
		}
	}
	
	private IEnumerator Finish(float _time)
	{
		// タッチ無効化
		m_enable_touch = false;

		ControlMessage.CloseAlpha ();
		// Polls every frame until no item or money coroutine is still running, so nothing they
		// touch is destroyed mid-animation.
		while (true) {
			 // タッチ入力が終わるまで待つ
			if (m_get_item_flg && m_get_money_flg) {

				// 円消去
				if (m_drop_fever_circle != null) {
					foreach (DropFeverCircle circle in m_drop_fever_circle) {
						circle.SetDispFlg(false);
					}
				}
				
				// ライン消去
				if (m_effect_concent_line != null) {
					DestroyImmediate(m_effect_concent_line);
				}
				// 演出終了でバー消去
				m_fever_bar.End();
				yield return StartCoroutine(m_fever_bar.Disapper(0.6f));

				SoundManager.Play(SND_TYP.SE, SE_DROP_FEVER_END);

				m_fever_end.gameObject.SetActive(true);
				m_fever_end.enabled = true;
				m_fever_end.PlayAnime ();
				
				// Bgmを戻す
				if(m_bgm_drop_fever != null){
					m_bgm_drop_fever.Stop(2.0f);
				}
				SoundManager.PauseBGM( false, 2.0f );

				while( m_fever_end.isPlayingAnime ){
					yield return null;
				}

				yield return StartCoroutine(m_prize_bag.PlayCloseAndSlideOut());
				
				// スロっとアイテム 文字列生成
				string item_list_string = string.Empty;
				int nCnt = 0;
				// Builds one line per item id, e.g. ids obtained 2 and 1 times produce "name×2"
				// and then a bare "name".
				foreach (KeyValuePair<uint, int> pair in m_get_item_list) {
					if (nCnt != 0) {
						item_list_string += "\n";
					}
					GDSItemConfig.BaseInfo config =  GameDataManager.ItemConfig.SearchAll(pair.Key);
					item_list_string += MenuUtil.GetMenuItemName(config);
					if (pair.Value > 1) {
						item_list_string += "×" + pair.Value;
					}
					Debug.Log(item_list_string);
					nCnt++;
				}
				
				// スロットのウィンドウ
				m_get_money = m_drop_money_per_touch * m_touch_cnt;

				yield return StartCoroutine(m_item_window.OpenWindow((int)m_get_money, item_list_string, gameObject.transform));

				m_get_item_list.Clear();
				if (BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
					PlayDataManager.DungeonStatus.DungeonResult.TotalMoney += (uint)m_get_money;
				BattleManager.AddBtlResultMoney((int)m_get_money);
				
				// スロっとしたアイテムを削除
				foreach (MenuDropFeverItem obj in m_get_item_object_list) {
					DestroyImmediate(obj.gameObject);
				}
				m_get_item_object_list.Clear();

				// ぴよりくん
				if (m_effect_piyori != null) {
					DestroyImmediate(m_effect_piyori);
				}
				
				gameObject.SetActive(false);
				
				Net.BattleEncounterStoredAction.RequestParam_battle_result result =  BattleManager.GetResultInfoForNetwork();

				// Touch count goes to the cookie roulette result only when a cookie is used and
				// the roulette count is above 1, otherwise to the normal one.
				if(result.is_use_cookie && BattleManager.GetFairyRouletteCount() > 1){
					result.roulette_cookie.touch_count = m_touch_cnt;
				} else {
					result.roulette_normal.touch_count = m_touch_cnt;
				}

				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Runs for one granted item: spawns its icon, animates it into the bag, records it in the
	/// battle result and the per-id count, then lines up the stored icons.
	/// </summary>
	private IEnumerator GetItem(Vector3 _get_pos, int _index_point)
	{
		m_get_item_flg = false;

		// アイテムを生成
		MenuDropFeverItem item = Instantiate(m_drop_item) as MenuDropFeverItem;
		
		// Leaving here keeps m_get_item_flg false, and Finish waits until it is true again.
		if (item == null) {
			yield break;
		}
		
		item.transform.parent = m_item_icon_panel.transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localRotation = Quaternion.identity;
		item.transform.localScale = Vector3.one;
		item.gameObject.layer = m_item_icon_panel.gameObject.layer;
		item.gameObject.SetActive( true );
		
		// OnTouch has already incremented m_get_item_cnt, so the reserved entry for this grant is
		// one below it.
		int item_count = m_get_item_cnt - 1;
		yield return StartCoroutine(item.Setup(_get_pos, m_reserve_item_list[item_count].item_id));
		
		yield return StartCoroutine(m_prize_bag.PlayStoreItem(item.gameObject.GetComponentInChildren<UISprite>()));
		
		BattleManager.AddBtlResultItemList( new BattleManager.ItemInfo( (uint)m_reserve_item_list[item_count].item_id , 1 , 0 ) );
		
		uint item_id = (uint)m_reserve_item_list[item_count].item_id;
		if (m_get_item_list.ContainsKey(item_id)) {
			m_get_item_list[item_id]++;
		}
		else {
			m_get_item_list.Add(item_id, 1);
		}


		m_get_item_object_list.Add(item);

		// 所定の位置まで並べる
		int item_num = m_get_item_object_list.Count;
		// Centres the row on x 320 with 64 units per icon, e.g. three icons sit at 256, 320 and
		// 384 at y -700.
		float pading_x = 32.0f * (item_num - 1);
		for (int nCnt = 0; nCnt < item_num; nCnt++) {
			Transform trans = m_get_item_object_list[nCnt].gameObject.transform;
			trans.localPosition = new Vector3(320.0f + nCnt * 64.0f - pading_x , - 700.0f);
		}

		m_drop_fever_circle[_index_point].SetDispFlg(false, true);

		m_get_item_flg = true;
	
		if (this.OnGetItem != null)
		{
			this.OnGetItem(item_id);
		}
	}

	/// <summary>
	/// Adds one touch's worth to the running total and holds m_get_money_flg false while the bag
	/// plays its money animation.
	/// </summary>
	private IEnumerator GetMoney()
	{
		m_get_money_flg = false;

		m_get_money += m_drop_money_per_touch;
		
		yield return StartCoroutine(m_prize_bag.PlayStoreMoney());
		
		m_get_money_flg = true;
	}
	
	/// <summary>
	/// Compares in screen pixels: the target is projected by the aspect camera and the radius is
	/// 100 UI units scaled to pixels, about 169 for a 1920-pixel-high screen against a manual
	/// height of 1136.
	/// </summary>
	private bool IsHitTarget(Vector2 _pos, Vector3 _target_pos)
	{
		float pos_y = m_ui_scl_root.manualHeight;
		float size = (100.0f * Screen.height / pos_y);
		
		Vector3 circle_pos = AspectCamera.WorldToScreenPoint(_target_pos);
		
		Vector2 temp = _pos;
		Vector2 distance = new Vector2(circle_pos.x - temp.x, circle_pos.y - temp.y);
		
		// タップ座標が円の座標 + 半径以内かどうか調べる
		if (distance.x * distance.x + distance.y * distance.y <= size * size) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Converts the touch into UI units using the manual width and height and subtracts it from the
	/// circle's local position, then uses the same radius as the other overload.
	/// </summary>
	private bool IsHitTarget(Vector2 _pos, Vector2 _target_pos) {
		float pos_y = m_ui_scl_root.manualHeight;
		float size = (100.0f * Screen.height / pos_y);
		Vector2 circle_pos = new Vector2(_target_pos.x - _pos.x / Screen.width * m_ui_root.GetComponent<NGUIUtilScalableUIRoot>().manualWidth, _target_pos.y - _pos.y / Screen.height * pos_y );
		
		Vector2 distance = circle_pos;

		// タップ座標が円の座標 + 半径以内かどうか調べる
		if (distance.x * distance.x + distance.y * distance.y <= size * size) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns false only when the enemy lacks marker points; each circle starts at CIRCLE_HP and
	/// is flattened to z 0 after placement.
	/// </summary>
	private bool CreateTargetCircle()
	{
		// ウィンドウに対する縮小率
		float rat = NGUIUtilPos.GetAdjustRation(m_ui_root.GetComponent<UIRoot>());
		// 黒幕の横幅
		float width = CalcBlackAreaWidth();

		CharaNullPosCollector  col = m_enemy_object.GetComponent<CharaNullPosCollector>();
		if(col == null){
			return false;
		}
		m_drop_fever_circle = new DropFeverCircle[col.NullPosNum];
		m_circle_hp = new int[col.NullPosNum];
		for (int nCnt = 0; nCnt < col.NullPosNum; nCnt++)
		{
			Vector3 pos = col.GetPos( nCnt );
			
			Vector3 game_pos = AspectCamera.WorldToScreenPoint(pos);
			// Screen y is negated and then raised by 568 through the subtracted offset before
			// scaling by the UI ratio.
			game_pos.y = -game_pos.y;
			// LIVE2D: y方向のオフセットは、ビルボードの以降にあわせて調整.
			GameObject obj = CreateGameObject(m_obj_drop_circle.gameObject, m_panel_circle.gameObject);
			// Overrides the GUI layer assigned by CreateGameObject.
			obj.layer = LayerMask.NameToLayer("DropFeverCircle");
			obj.name = m_obj_drop_circle.name + (nCnt + 1);
			obj.transform.localPosition = (game_pos - new Vector3(width , -568, 0)) * rat;
			obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, 0.0f);
			obj.transform.localScale = Vector3.one * 128.0f;
			
			m_drop_fever_circle[nCnt] = obj.GetComponent<DropFeverCircle>();
			m_circle_hp[nCnt] = CIRCLE_HP;
		}

		return true;
	}
	
	/// <summary>
	/// Half the screen width left over after fitting the manual width to the screen height, e.g.
	/// 1440x1920 with a 640x1136 layout gives (1440 - 1081.7) / 2, about 179; a negative result
	/// means the layout is wider than the screen.
	/// </summary>
	private float CalcBlackAreaWidth()
	{
		float x = m_ui_scl_root.manualWidth;
		float height = m_ui_scl_root.manualHeight;
		return (Screen.width - x * (Screen.height / height)) * 0.5f;
	}
	
	/// <summary>
	/// Returns null for a missing template; parenting, zeroed local transform and the GUI layer
	/// apply only when both the copy and the parent exist.
	/// </summary>
	private static GameObject CreateGameObject(GameObject _createObj, GameObject _parent) 
	{
		if (!_createObj) {
			return null;
		}
		GameObject obj = Instantiate(_createObj) as GameObject;
		if (obj && _parent) {
			obj.transform.parent = _parent.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.layer = LayerMask.NameToLayer("GUI");
		}
		
		return obj;
	}

	/// <summary>
	/// Projects a world point to normalized 0 to 1 screen coordinates and lets the scalable root
	/// map that into UI space before spawning the effect.
	/// </summary>
	private void PlayHitEffect(Vector3 _pos, GameObject _res)
	{
		NGUIUtilScalableUIRoot scalable_root = m_ui_scl_root;

		Vector3 pos = AspectCamera.WorldToScreenPoint(_pos);

		pos.x /= Screen.width;
		pos.y /= Screen.height;
	
		Vector2 new_pos = scalable_root.ConvScreenPos(pos.x, pos.y, null );

		PlayHitEffectPos2(new_pos, _res);
	}

	/// <summary>
	/// Strips the effect's Billboard so it keeps the fixed rotation set below, moves every child
	/// onto the effect layer, and asks it to delete itself; the money telop is spawned even when
	/// the effect could not be created.
	/// </summary>
	private void PlayHitEffectPos2(Vector2 _pos, GameObject _res)
	{
		GameObject obj = CreateGameObject(_res, m_panel_effect.gameObject);
		if (obj) {

			var billboard = obj.GetComponent<Billboard>();

			billboard = obj.GetComponentInChildren<Billboard>();

			if (null != billboard) {
				GameObject work = billboard.gameObject;
				DestroyImmediate (billboard);
				work.transform.localScale = Vector3.one * 128.0f;
			}
			obj.layer = LayerMask.NameToLayer("DropFeverEffect");
			foreach (Transform child in obj.GetComponentsInChildren<Transform>()) {
				child.gameObject.layer = obj.layer;
			}
			ParticleScale particle_scale = obj.GetComponentInChildren<ParticleScale>();
			if (particle_scale != null) {
				particle_scale.gameObject.transform.localScale = Vector3.one * 170.0f;
			}

			obj.transform.localPosition = _pos;
			obj.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
			obj.transform.localScale = Vector3.one;
			obj.SetActive(true);
			obj.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
		}

		
		// エフェクトを出す
		CreateMoenyTelop(_pos);
	}
	
	/// <summary>
	/// Places the line effect at a fixed UI position on the circle panel; Finish destroys it once
	/// the touch phase is over.
	/// </summary>
	private void CreateLineEffect()
	{
		m_effect_concent_line = CreateGameObject(EffectManager.GetResource(LINE_EFFECT), m_panel_circle.gameObject);
		if (m_effect_concent_line != null) {
			
			var billboard = m_effect_concent_line.GetComponent<Billboard>();
			billboard = m_effect_concent_line.GetComponentInChildren<Billboard>();
			if (null != billboard) {
				GameObject work = billboard.gameObject;
				DestroyImmediate (billboard);
				work.transform.localScale = Vector3.one * 64.0f;
			}
			
			m_effect_concent_line.layer = LayerMask.NameToLayer("DropFeverCircle");
			
			foreach (Transform child in m_effect_concent_line.GetComponentsInChildren<Transform>()) {
				child.gameObject.layer = m_effect_concent_line.layer;
			}
			
			m_effect_concent_line.transform.localPosition = new Vector3(320.0f, 662.0f);
			m_effect_concent_line.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
			m_effect_concent_line.transform.localScale = new Vector3(110f, 110f);
			m_effect_concent_line.SetActive(true);
		}
	}

	/// <summary>
	/// The effect is attached to this object and LateUpdate copies the position of the enemy child
	/// named "atc91" every frame; without that child no effect is made.
	/// </summary>
	private IEnumerator CreatePiyoriEffect()
	{
		while(!EffectManager.IsLoadedResource(PIYORI_EFFECT))
		{
			yield return null;
		}

		// 位置を取得
		m_transform_piyori = null;
		// LIVE2D: Live2DではBillboardが消されてるので、直ぐ下から「atc91」の子供をみつける
		foreach ( Transform transChild in m_enemy_object.gameObject.GetComponentsInChildren<Transform>() ) if ( transChild.name == "atc91" ) {
			m_transform_piyori = transChild;
			break;
		}
		
		if (m_transform_piyori != null) {
			m_effect_piyori = CreateGameObject(EffectManager.GetResource(PIYORI_EFFECT), gameObject);
			// 敵の大きさに合わせてエフェクトをサイズを変える
			float rate = m_enemy_object.charaHeight / 2.5f;
			
			m_effect_piyori.transform.localScale = Vector3.one * rate;
		}
		else {
			m_effect_piyori = null;
		}
	}
	
	private void	CreateMoenyTelop(Vector3 _pos)
	{
		GameObject obj = CreateGameObject(m_effect_get_money_telop.gameObject, m_panel_effect.gameObject);
		if (obj) {
			obj.layer = LayerMask.NameToLayer("DropFeverEffect");
			
			foreach ( Transform child in obj.GetComponentsInChildren<Transform>() ) {
				child.gameObject.layer = obj.layer;
			}
			
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
			
			MenuDFMoneyEffect money = obj.GetComponent<MenuDFMoneyEffect>();
			// Shows the difference of the two truncated totals, e.g. 12.8 and 6.4 per touch give
			// 12 minus 6, so "+6G".
			int get_money = (int)(m_get_money - m_drop_money_per_touch);
			int now_money = (int)(m_get_money);
			money.Setup("+" + (now_money - get_money).ToString() + "G", _pos, 50);
			money.Play();
		}
	}

}
