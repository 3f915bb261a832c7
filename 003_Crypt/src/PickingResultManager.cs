/*
 * Plays the on-screen result of one gathering attempt. PlayResult stores the outcome and chains
 * three coroutines into one CoroutineTask. The first flies item icons, on success only. The second
 * opens the success or failure window with a telop and a sound. The third shows a next icon, the
 * experience menu, the bag-storing animation and, after a level-up, an optional SNS share.
 * EffectWait fills the icon arrays, and ItemGetBag uses them and then clears them; IsPlaying stays
 * true from PlayResult until the end of PickingEnd.
 */
using UnityEngine;
using System.Collections;
using Common;

public class PickingResultManager : MonoBehaviour {
	
	[SerializeField] private PickingResultMenu m_success_window;
	[SerializeField] private PickingResultMenu m_faild_window;
	[SerializeField] private PickItem          m_item_icon;

	[SerializeField] private GameObject        m_telop_success;
    [SerializeField] private GameObject        m_telop_faild;

	[SerializeField] private MenuBattleResult  m_lv_up_menu;
	[SerializeField] private MenuNextIcon      m_next_icon;

	/// <summary>
	/// Outcome of the attempt, read by every step of the chain to pick the success or failure
	/// branch.
	/// </summary>
	private PickingManager.PikingItemResult m_result;
	private CoroutineTask               m_task;
	/// <summary>
	/// Parallel to m_item_icon_array: entry i is the child UISprite of icon i. Both are filled only
	/// on success.
	/// </summary>
	private UISprite[]                  m_item_icon_sprite;
	private PickItem[]                  m_item_icon_array;
	private int                         m_remine_num;
	private PickingManager.PickingType  m_pickType = PickingManager.PickingType.None;
	private bool m_perfect = false;
	private bool m_point_break = false;

	private bool m_is_playing = false;
	public bool IsPlaying {
		get { return m_is_playing; }
		set { m_is_playing = value; }
	}

	// Use this for initialization
	IEnumerator Start () {
		// 経験値メニュー
		while (!MenuResourceManager.IsLoadedResource("MenuBattleResult")) {
			yield return null;
		}
		// Replaces any inspector-assigned value. PickingEnd instantiates copies of this object, so
		// that step relies on Start having finished.
		m_lv_up_menu = MenuResourceManager.CreateGameObject<MenuBattleResult>("MenuBattleResult");
		Utility.ChangeParent(m_lv_up_menu.transform, transform.parent);
	}

	//! 採取結果を出力
	public IEnumerator PlayResult(PickingManager.PikingItemResult _result, PickingManager.PickingType _type, Vector3 _icon_pos, int _remine_num, bool _perfect, int _get_exp, int _lv, System.Action<CoroutineTask> _complete_task, ObtainItemList _menu_obtain_list, bool _point_break)
	{
		m_result        = _result;
		m_pickType      = _type;
		m_perfect       = _perfect;
		m_point_break   = _point_break;

		m_is_playing = true;

		// 採取アイテムのリスト
		m_remine_num	= _remine_num;

		// 採取アイテムのアイコンを飛ばす
		m_task = new CoroutineTask(this.EffectWait(_icon_pos));
		// Each step starts only after the previous one ends: icon flight, then the window, then
		// the closing sequence.
		m_task = m_task.ContinuousTask(this.OpenWindow(_menu_obtain_list));
        m_task = m_task.ContinuousTask(this.PickingEnd(_lv, _get_exp));
		// The caller's callback receives the task once the whole chain is complete.
		m_task = m_task.OnComplete(_complete_task);
		
		yield return StartCoroutine(m_task);
	}
	//! 採取結果を飛ばすまでウエイト
	private IEnumerator EffectWait(Vector3 _icon_pos)
	{
		// 結果確定
		if (m_result.result == PickingManager.PikingItemResult.RESULT.SUCCESS)
		{
			// アイテムアイコンを出す数を算出
			m_item_icon_array  = new PickItem[m_result.num];
			// One icon per gathered item, e.g. num 3 creates three icons and three sprite slots.
			m_item_icon_sprite = new UISprite[m_result.num];
			
			// アイテムアイコンを生成
			{
				for(int idx = 0; idx < m_item_icon_array.Length; idx++)
				{
					m_item_icon_array[idx] = Instantiate(m_item_icon) as PickItem;
					Utility.ResetTransform(m_item_icon_array[idx].transform, m_item_icon.transform.parent);
				}
			}
			
			// アイコンを飛ばす
			{
				for(int idx = 0; idx < m_item_icon_array.Length; idx++)
				{
					// Spreads icons 100 units apart and centred on the default position. With 3
					// icons the shift is -100 + idx*100, giving offsets -100, 0 and +100.
					m_item_icon_array[idx].DefaultPos = m_item_icon_array[idx].DefaultPos - new Vector3(50f * (m_item_icon_array.Length-1), 0f) + idx * Vector3.right * 100f;
					StartCoroutine(m_item_icon_array[idx].StartAnime(_icon_pos, new Vector3(100f,100f,1f),m_result.item_id));
					m_item_icon_sprite[idx] = m_item_icon_array[idx].GetComponentInChildren<UISprite>();
					// Staggers launches by 0.2 s. EffectWait ends once the last icon is launched,
					// not when the flights finish.
					yield return new WaitForSeconds(0.2f);
				}
			}

			// Only the last icon gets the GetItemEffect, which ItemGetBag later ends with PlayEnd.
			int eff_idx = (m_item_icon_array.Length -1);

			GameManager.AddComponentNoDuplication<GetItemEffect>(m_item_icon_sprite[eff_idx].gameObject);
			m_item_icon_sprite[eff_idx].GetComponent<GetItemEffect>().Setup((uint)m_result.item_id);
			StartCoroutine(m_item_icon_sprite[eff_idx].GetComponent<GetItemEffect>().PlayIn(new Vector3(320f, -540f), m_item_icon_array[eff_idx].transform));
		}
	}

	// 採取結果画面を開くまで
	private IEnumerator OpenWindow(ObtainItemList _menu_obtain_list)
	{
		string  result_message = string.Empty;
		PickingResultMenu window = null;
		// 採取成功
		if(m_result.result == PickingManager.PikingItemResult.RESULT.SUCCESS){
			m_telop_success.SetActive(true);
			TweenPosition twn_pos = m_telop_success.GetComponent<TweenPosition>();
			if(twn_pos != null){
				twn_pos.Play(true);
			}
			UI.SetColorChildren(m_telop_success,Color.white);
			result_message = GameDataManager.SystemText.SearchTextString("picking_item_get_text");
			window = m_success_window;
			SoundManager.Play(SND_TYP.SE, MenuUtil.SOUND_ID_ITEM_GET);
			// Telop timing: with a tween duration of 0.5, the fade starts at 1.0 s and lasts 0.3
			// s, and the obtain telop is scheduled at 1.3 s.
			float delay = twn_pos.duration + 0.5f;
			float fade_sec = 0.3f;
			StartCoroutine(Enumerator.WidgetFade<UIWidget>(m_telop_success, 0.0f, fade_sec, delay));
			
			// The obtained-item telop is shown only when a set-up list accepts the item id and
			// count.
			if(_menu_obtain_list != null && _menu_obtain_list.IsSetupped) {
				if(_menu_obtain_list.SetObtainedItemID((uint) m_result.item_id, (uint) m_result.num)) {
					_menu_obtain_list.ShowObtainTelop(0.5f, delay+fade_sec);
				}
			}
		}
		else
		{
			SoundManager.Play(SND_TYP.SE, 20131);
			m_telop_faild.SetActive(true);
			m_telop_faild.GetComponent<TweenPosition>().Play(true);
			// 失敗ポイント消滅時
			if(m_point_break)
			{
				result_message = GameDataManager.SystemText.SearchTextString("picking_failed_text");
			}
			// 採取素材を取得できなかった場合
			else
			{
				result_message = GameDataManager.SystemText.SearchTextString("picking_no_item_text");
			}
			window = m_faild_window;
		}

		// The chain waits here until the chosen window has finished its fade-in.
		yield return StartCoroutine(window.OpenWindow(m_result.name, m_result.num, result_message));
	}

	// 採取後の結果表示終了まで
	private IEnumerator PickingEnd(int _lv, int _exp)
	{
		// ネクストアイコン生成
		MenuNextIcon next_icon = Instantiate(m_next_icon) as MenuNextIcon;
		if(next_icon)
		{
			Debug.Log(next_icon.name);
			next_icon.transform.parent = gameObject.transform.parent;
			// Places the next icon on whichever window OpenWindow opened.
			next_icon.Position = (m_result.result == PickingManager.PikingItemResult.RESULT.SUCCESS) ? m_success_window.transform.localPosition : m_faild_window.transform.localPosition;
			yield return StartCoroutine(next_icon.Play());
		}

		// Both windows and telops close only after the next icon's animation returns.
		HideWindow();

		// 採取結果経験値を表示
		MenuBattleResult result = Instantiate(m_lv_up_menu) as MenuBattleResult;
		result.gameObject.transform.parent = transform.parent;
		result.gameObject.SetActive(true);
		yield return null; // 1フレーム待たないとOnEnableがsetActiveで呼ばれない
		yield return null; // 更に1フレーム待たないとFindWidgetsがアクセスできない
		int exp = _exp;
		// Activated again after the two waits, right before the result is displayed.
		result.gameObject.SetActive(true);
		// The gathering type value shifted by one selects the experience type, e.g. type value 0
		// becomes ExpType value 1.
		result.ViewPickingResult(exp, (MenuBattleResult.ExpType)m_pickType + 1);
		// 終わるまで待機
		while(!result.IsEnd)
		{
			yield return null;
		}

		// Read before the menu object is destroyed on the next line.
		bool is_lv_up = result.IsLvUp;
		
		DestroyImmediate(result.gameObject);

		// 素材を取得できた場合のみ
		if(m_result.result == PickingManager.PikingItemResult.RESULT.SUCCESS)
		{
			// Hides the template created in Start, not the copy shown above.
			m_lv_up_menu.gameObject.SetActive(false);
			yield return StartCoroutine(ItemGetBag());
		}
		// The share runs only on a level-up and when CheckRunOff returns false. The loop below
		// waits for it before EndShare.
		if (is_lv_up && !MenuShareSNS.CheckRunOff())
		{
			string message = MenuShareSNS.GetMessage(MenuShareSNS.Mode.PickingLevelUp)
				.Replace("<PICKING>", GameDataCommon.SystemText.SearchTextString("picking_type_name", (int)m_pickType))
				.Replace("<LEVEL>", PlayDataManager.PlayerData.PlayerStatus.GetGatherLv(m_pickType, false).ToString());
			StartCoroutine(MenuShareSNS.RunShare(this, MenuShareSNS.Mode.PickingLevelUp, message));
			while (MenuShareSNS.IsRunning())
			{
				yield return null;
			}
			MenuShareSNS.EndShare();
		}

		// Cleared last, so IsPlaying covers the bag animation and the share too.
		m_is_playing = false;
	}

	private IEnumerator ItemGetBag()
	{

		// アイテム取得
		MenuResourceManager.LoadResource("PrizeInBag", 0);
		while (!MenuResourceManager.IsLoadedResource("PrizeInBag"))
		{
			yield return null;
		}
		PrizeInBag bag = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
		MenuResourceManager.RemoveResource("PrizeInBag");
		if (bag)
		{
			// Places the bag at x = 1000 before its storing animation plays.
			bag.transform.localPosition = new Vector3(1000f, 0);

            // 通常の素材アイテム取得演出後にアイテムが飛んでいくように変更
            foreach (UISprite sprite in m_item_icon_sprite)
            {
                GetItemEffect effect = sprite.GetComponent<GetItemEffect>();
                if (effect != null) {
                    StartCoroutine(effect.PlayEnd());
                }
            }

			// Waits while the icon sprites are stored into the bag with a 0.3 value. The icons are
			// destroyed and both arrays cleared only after that.
			yield return StartCoroutine(bag.PlayStoringItemSpriteArray(gameObject.transform.parent, m_item_icon_sprite, 0.3f));
			foreach (PickItem sprite in m_item_icon_array)
			{
				Destroy(sprite.gameObject);
			}
			m_item_icon_array = null;
			m_item_icon_sprite = null;
		}
	}

    /// <summary>
    /// Closes both windows and both telops whatever the result was.
    /// </summary>
    public void HideWindow(){
        m_telop_faild.SetActive(false);
        m_telop_success.SetActive(false);
		m_faild_window.CloseWindow();
		m_success_window.CloseWindow();
    }

	//! アニメーション初期化
	public void ResetAnimation()
	{
		m_item_icon.ResetAnime();
        m_telop_faild.GetComponent<TweenPosition>().Reset();
        m_telop_success.GetComponent<TweenPosition>().Reset();
		m_lv_up_menu.Reset();
	}

}
