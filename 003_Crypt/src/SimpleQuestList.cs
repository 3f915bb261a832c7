///////////////////////////////////////////////////////////////////////
///
/// SimpleQuestList.cs
/// QuestList簡易ビューワ
///
///////////////////////////////////////////////////////////////////////

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimpleQuestList : MonoBehaviour
{
	//=========================================================================
	// const / enum
	//=========================================================================
	/// <summary>
	/// 表示位置
	/// </summary>
	public enum PosType
	{
		/// <summary>
		/// 広場
		/// </summary>
		Plaza,

		/// <summary>
		/// その他
		/// </summary>
		Other,
	}

	/// <summary>
	/// 表示
	/// </summary>
	public enum ShowType
	{
		/// <summary>
		/// 通常
		/// </summary>
		Normal,

		/// <summary>
		/// アニメーションして追加
		/// </summary>
		AnimLastAccept,
	}

	/// <summary>
	/// 更新方法
	/// </summary>
	public enum UpdateType
	{
		/// <summary>
		/// 初期化
		/// </summary>
		Initialize,

		/// <summary>
		/// 削除して次回追加を予約する
		/// </summary>
		DeleteAndReserve,

		/// <summary>
		/// 追加
		/// </summary>
		Add,
	}
	
	/// <summary>
	/// Ten card slots laid out as two rows of five; slot 0 always holds the story item.
	/// </summary>
	private static readonly int CARD_NUM 			= 10;					/// ビューに表示するカードの数
	/// <summary>
	/// Normal quests fill the slots from this index onward, so slot 0 is kept for the story item.
	/// </summary>
	private static readonly int STORY_NUM 			= 1;					/// ビューに表示するストーリーカードの数
	
	/// <summary>
	/// Loaded in Start, released in OnDestroy, and passed to items as the effect they play when a
	/// card is added.
	/// </summary>
	private static readonly string EFF_ADD 			= "eo001800";			/// エフェクト「QuestのCardが追加される」
	private static readonly string QUEST_CARD_VIEWER= "QuestCardUIRoot";	/// Questカードビューワーの名前
	
	//=========================================================================
	// public
	//=========================================================================
	public System.Action<uint, int> OnRetireQuest
	{
		get;
		set;
	}
	
	public System.Action OnShowCard
	{
		get;
		set;
	}
	public System.Action OnHideCard
	{
		get;
		set;
	}
	
	//=========================================================================
	void Awake()
	{
		// Places the panel for the serialized position type and starts hidden; Show makes it
		// visible.
		this.SetPosType(m_pos_type);
		this.SetVisible(false);
		
		m_ObjItemStory.QuestType = SimpleQuestListItem.Type.Story;
		m_ObjItemNormal.QuestType = SimpleQuestListItem.Type.Other;
		// Slots 0 and 1 are the two inspector items, and every other slot is cloned from the
		// normal item.
		m_item_array[0] = m_ObjItemStory;
		m_item_array[1] = m_ObjItemNormal;
		for (int i = 0; i < CARD_NUM; ++i)
		{
			SimpleQuestListItem item = m_item_array[i];
			if (item == null)
			{
				item = GameObject.Instantiate(m_ObjItemNormal) as SimpleQuestListItem;
			}
			// Slots are named "00" to "09". OnCardButtonClick parses the clicked object's parent
			// name back into this index, so the names must stay numeric.
			item.name = i.ToString("d2");
			item.transform.parent = m_ObjItemNormal.transform.parent;
			// The column is i % 5 and the row is i / 5. For example, i = 7 lands at origin + (2 ×
			// 96, 1 × -92) = (192, -92) with the default offset.
			item.transform.localPosition = m_TransBtnOrigin.localPosition
										+ new Vector3(i % 5 * m_BtnOffset.x, i / 5 * (int)m_BtnOffset.y);
			item.transform.localScale = Vector3.one;
			m_item_array[i] = item;
		}
	}
	
	void Start()
	{
		this.UpdateCardIcon(UpdateType.Initialize);
		MenuResourceManager.LoadResource(EFF_ADD, 0);
		MenuResourceManager.LoadResource(QUEST_CARD_VIEWER, 0);
	}
	void OnDestroy()
	{
		MenuResourceManager.RemoveResource(EFF_ADD);
		MenuResourceManager.RemoveResource(QUEST_CARD_VIEWER);
	}
	
	//-------------------------------------------------------------------
	/// カードをタッチした
	//-------------------------------------------------------------------
	void OnCardButtonClick(GameObject _go)
	{
		if (_go == null || _go.transform.parent == null)
		{
			return;
		}
		
		int index = 0;
		// A parent name that does not parse as a number is ignored.
		if (int.TryParse(_go.transform.parent.name, out index))
		{
			m_coroutiner.StartImmediate(this.ShowQuestCard(index));
		}
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 表示位置を決定する
	/// </summary>
	/// <param name="_pos_type">位置を指定</param>
	public void SetPosType(PosType _pos_type)
	{
		// The position type also decides IsAutoHide; only non-plaza lists hide themselves.
		if (_pos_type == PosType.Plaza)
		{
			m_Panel.transform.localPosition = m_TransListPlaza.transform.localPosition;
		}
		else
		{
			m_Panel.transform.localPosition = m_TransListOther.transform.localPosition;
		}
		
		m_pos_type = _pos_type;
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 表示
	/// </summary>
	/// <param name="_visible">表示するならtrue, しないならfalse</param>
	public void SetVisible(bool _visible)
	{
		// IsShowing changes even when there is no panel to toggle.
		IsShowing = _visible;
		if (m_Panel != null)
		{
			m_Panel.gameObject.SetActive(_visible);
		}
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 更新する
	/// </summary>
	/// <param name="_type">更新方法</param>
	public void UpdateCardIcon(UpdateType _type)
	{
		switch (_type)
		{
		case UpdateType.Initialize:
			// Clears every card and lays out all active quests at once, without animation.
			this.SetQuestList(this.CollectActiveQuestIDList(), false, true);
			break;
		
		case UpdateType.DeleteAndReserve:
			// Active IDs already on screen are redrawn now, and new ones wait in m_reserve_list.
			// For example, shown {1, 2} and active {2, 5} give show_list {2} and reserve {5}; the
			// card for 1 is cleared by the reset.
			List<uint> list = this.CollectActiveQuestIDList();
			m_reserve_list.Clear();
			List<uint>	show_list = new List<uint>();
			foreach (uint id in list)
			{
				if (!m_show_quest_list.Contains(id))
				{
					m_reserve_list.Add(id);
				}
				else
				{
					show_list.Add(id);
				}
			}
			
			this.SetQuestList(show_list, false, true);
			break;
		
		case UpdateType.Add:
			// Appends the reserved IDs with animation and without resetting; AddRange copies them
			// into the shown list before the reserve is cleared.
			this.SetQuestList(m_reserve_list, true, false);
			m_reserve_list.Clear();
			break;
		}
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// QuestListに乗せるデータを設定する
	/// </summary>
	/// <param name="_quest_list">乗せるデータ</param>
	/// <param name="_is_anm">
	/// アニメーションするならtrue
	/// </param>
	/// <param name="_is_reset">
	/// 全カードリセットするならtrue
	/// </param>
	private void SetQuestList(List<uint> _quest_list, bool _is_anm, bool _is_reset)
	{
		// Collects every item that needs a redraw, so each one is redrawn once at the end.
		List<SimpleQuestListItem>	spr_list = new List<SimpleQuestListItem>();
		if (_is_reset)
		{
			// A reset blanks each item that held a quest and queues it, so cards whose quests are
			// gone redraw as empty.
			foreach (SimpleQuestListItem spr in m_item_array)
			{
				if (spr == null || spr.Quest == null)
				{
					continue;
				}
				
				spr.SetQuest(null);
				spr_list.Add(spr);
			}
		}
		
		// Finds the first empty normal slot from index 1. After a reset this is 1; when adding, it
		// continues after the filled slots. For example, with slots 1 to 3 filled it stops at 4,
		// and with all filled it ends at 10.
		int pos_ofs = STORY_NUM;
		for (; pos_ofs < CARD_NUM; ++pos_ofs)
		{
			if (m_item_array[pos_ofs].Quest == null)
			{
				break;
			}
		}

		foreach (uint id in _quest_list)
		{
			// IDs with no active status or quest are skipped and take no slot.
			GDDQuestStatus.ActiveStatus	active_status = PlayDataManager.QuestStatus.SearchActiveStatus(id);
			if (active_status == null || active_status.Quest == null)
			{
				continue;
			}
			
			SimpleQuestListItem target = null;
			// Every story quest goes to the single story item, and its SetQuest decides whether it
			// becomes the main quest or the sub quest.
			if (active_status.Quest.category == GDSQuestConfig.CATEGORY.STORY)
			{
				target = m_ObjItemStory;
			}
			else
			{
				// Checks the count before taking a slot.
				if (pos_ofs >= CARD_NUM)
				{
					// Returning here also skips the redraw loop and the shown-list update below,
					// so cards assigned earlier in this call stay undrawn.
					Debug.LogError("!!!Too many ID");
					return;
				}
				target = m_item_array[pos_ofs];
				++pos_ofs;
			}
			
			target.SetQuest(active_status.Quest);
			// Stops an item already queued by the reset, or the story item given two quests, from
			// being redrawn twice.
			if (!spr_list.Contains(target))
			{
				spr_list.Add(target);
			}
		}
		
		foreach (SimpleQuestListItem spr in spr_list)
		{
			spr.UpdateSprite(_is_anm, EFF_ADD);
		}
		
		// A reset replaces the record of shown IDs, and an add extends it; DeleteAndReserve
		// compares against this record.
		if (_is_reset)
		{
			m_show_quest_list = _quest_list;
		}
		else
		{
			m_show_quest_list.AddRange(_quest_list);
		}
		
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// アクティブのあるQuestIDリストを収集する
	/// </summary>
	/// <returns>
	/// アクティブのあるQuestIDリスト
	/// </returns>
	private List<uint> CollectActiveQuestIDList()
	{
		List<uint> ret = new List<uint>();
		// IDs come in ActiveStatusList order, with null entries skipped.
		foreach (GDDQuestStatus.ActiveStatus status in PlayDataManager.QuestStatus.ActiveStatusList)
		{
			if (status == null)
			{
				continue;
			}
			
			ret.Add(status.quest_id);
		}
		
		return ret;
	}

	//-------------------------------------------------------------------
	/// <summary>
	/// 表示する
	/// </summary>
	/// <param name="_show_type">表示方法</param>
	public void Show(ShowType _show_type = ShowType.Normal)
	{
		// Normal drops any pending callback. AnimLastAccept makes the reserved cards animate in
		// once the slide-in ends.
		if (_show_type == ShowType.Normal)
		{
			m_on_finished_slide = null;
		}
		else if (_show_type == ShowType.AnimLastAccept)
		{
			m_on_finished_slide = () =>{ this.UpdateCardIcon(UpdateType.Add); };
		}
		
		this.SetVisible(true);
		this.SlideIn();
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 非表示にする
	/// </summary>
	public void Hide()
	{
		// The panel is deactivated only when the slide-out finishes, so IsShowing stays true until
		// then.
		m_on_finished_slide = () =>{ this.SetVisible(false); };
		this.SlideOut();
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 飛んできて表示する
	/// </summary>
	private void SlideIn()
	{
		float from_pos_x = Common.UI.ScreenHalf.x;
		// Slides in from x = -ScreenHalf.x to 0 while the alpha goes from 0 to 1.
		this.Slide(-from_pos_x, 0, 0, 1, 0.5f);
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// 飛んでいって非表示になる
	/// </summary>
	private void SlideOut()
	{
		float to_pos_x = 0;
		float from_pos_x = Common.UI.ScreenHalf.x;
		// Slides out from x = 0 to -ScreenHalf.x while the alpha goes from 1 to 0, a little faster
		// than the slide-in.
		this.Slide(to_pos_x, -from_pos_x, 1, 0, 0.4f);
	}
	
	//-------------------------------------------------------------------
	/// <summary>
	/// スライド移動させる
	/// </summary>
	/// <param name="_from_pos_x">移動元位置x</param>
	/// <param name="_to_pos_x">移動先位置x</param>
	/// <param name="_from_alp">移動元アルファ</param>
	/// <param name="_to_alp">移動先アルファ</param>
	/// <param name="_sec">かかる時間</param>
	private void Slide(float _from_pos_x, float _to_pos_x, float _from_alp, float _to_alp, float _sec)
	{
		// Only x changes; the panel's current y and z are kept.
		Vector3 from_pos = m_Panel.transform.localPosition;
		from_pos.x = _from_pos_x;
		Vector3 to_pos = m_Panel.transform.localPosition;
		to_pos.x = _to_pos_x;
		TweenPosition t_pos = TweenPosition.Begin(m_Panel.gameObject, _sec, to_pos);
		if (t_pos != null)
		{
			t_pos.from = from_pos;
			t_pos.method = UITweener.Method.EaseOut;
			// The pending callback is not cleared after it runs; each Show or Hide replaces it. A
			// non-plaza list that is still showing schedules Hide through the coroutiner, and once
			// that slide-out ends IsShowing is false, so it does not schedule again.
			t_pos.onFinished = (UITweener x) =>
				{
					if (m_on_finished_slide != null)
					{
						m_on_finished_slide();
					}
					if (IsAutoHide && this.IsShowing)
					{
						m_coroutiner.Start
						(
							Common.Enumerator.DelayCall(()=>{ this.Hide(); }, 3)
						);
					}
				};
			t_pos.enabled = true;
			// Reset restarts the tween from its from value, so a slide already running starts
			// over.
			t_pos.Reset();
		}
		
		TweenAlpha t_alpha = TweenAlpha.Begin(m_Panel.gameObject, _sec, _to_alp);
		if (t_alpha != null)
		{
			t_alpha.from = _from_alp;
			t_alpha.enabled = true;
			t_alpha.Reset();
		}
	}
	
	//-----------------------------------------------------------------------
	void Update()
	{
		// The card coroutine and the auto-hide delay both move forward only through this per-frame
		// step.
		m_coroutiner.MoveNext();
	}
	
	//-----------------------------------------------------------------------
	/// <summary>
	/// クエストカードを表示する
	/// </summary>
	/// <param name="_idx">どのクエストをクリックしたか</param>
	/// <returns>
	/// 待機処理
	/// </returns>
	private IEnumerator ShowQuestCard(int _idx)
	{
		// Guards against indexes parsed from names that fall outside the slot array.
		if (_idx < 0 || _idx >= m_item_array.Length)
		{
			yield break;
		}
		
		SimpleQuestListItem item = m_item_array[_idx];
		if (item == null)
		{
			yield break;
		}
		
		GameObject go = MenuResourceManager.CreateGameObject(QUEST_CARD_VIEWER);
		if (go == null)
		{
			yield break;
		}
		
		// UI control stays disabled from here until the viewer closes, even when the card has no
		// IDs.
		GameManager.DisableUIControl();
		
		QuestCardUIRoot card_viewer = go.GetComponent<QuestCardUIRoot>();
		if (card_viewer != null)
		{
			uint[] id_array = item.GetQuestIDArray();
			if (id_array != null)
			{
				this.Hide();
				
				card_viewer.OnRetireQuest = this.OnRetireQuest;
				card_viewer.IsLoopView = false;
				// Opens on the last ID; for a story item with a sub quest, [main, sub] opens at
				// index 1, the sub quest.
				card_viewer.ViewQuestCard(id_array, id_array.Length - 1, QuestCardUIRoot.ViewType.Check_QuestList);
				
				if (OnShowCard != null)
				{
					OnShowCard();
				}

				// Waits one frame at a time until the viewer reports it has stopped viewing.
				while (card_viewer.IsViwing)
				{
					yield return null;
				}
				
				if (OnHideCard != null)
				{
					OnHideCard();
				}
			}
		}
		
		GameManager.EnableUIControl();
		Object.Destroy(go);
		
		// If the list was hidden, it is rebuilt from the active quests as they are now and shown
		// again.
		if (!this.IsShowing)
		{
			this.UpdateCardIcon(UpdateType.Initialize);
			this.Show(ShowType.Normal);
		}
	}
	
	//=========================================================================
	// inspector
	//=========================================================================
	[SerializeField] private UIPanel				m_Panel;
	[SerializeField] private Transform				m_TransListPlaza;
	[SerializeField] private Transform				m_TransListOther;
	[SerializeField] private Transform				m_TransBtnOrigin;
	/// <summary>
	/// x is the column step and y the row step; y is cast to int before use.
	/// </summary>
	[SerializeField] private Vector2				m_BtnOffset				= new Vector2(96.0f, -92.0f);
	[SerializeField] private SimpleQuestListItem	m_ObjItemStory			= null;
	[SerializeField] private SimpleQuestListItem	m_ObjItemNormal			= null;

	//=========================================================================
	// private member variable
	//=========================================================================
	private Coroutiner		m_coroutiner			= new Coroutiner();				/// コルーチン再生機
	private PosType			m_pos_type;												/// 表示位置
	
	/// <summary>
	/// Set by Show and Hide, and run by the position tween's onFinished.
	/// </summary>
	private System.Action	m_on_finished_slide;									/// スライド移動が終わったら呼び出す

	/// QuestListが表示するボタンの先頭
	private SimpleQuestListItem[] m_item_array = new SimpleQuestListItem[CARD_NUM];
	
	/// 現在表示中のQuestリスト
	private List<uint>		m_show_quest_list = new List<uint>();
	
	/// 予備リスト
	private List<uint> 		m_reserve_list = new List<uint>();

	//=========================================================================
	// public accessor
	//=========================================================================
	/// <summary>
	/// 自動的に非表示にするかどうか
	/// </summary>
	private bool IsAutoHide
	{
		// Plaza lists stay on screen; any other position hides itself after each slide ends.
		get { return (m_pos_type != PosType.Plaza); }
	}
	
	/// <summary>
	/// 表示しているかどうか
	/// </summary>
	public bool IsShowing
	{
		get;
		private set;
	}
	
	/// <summary>
	/// 更新カードが現在表示中のカードと違うかどうか
	/// </summary>
	public bool IsReserved
	{
		// True between a DeleteAndReserve that found new quests and the Add that places them.
		get { return m_reserve_list.Count > 0; }
	}
}
