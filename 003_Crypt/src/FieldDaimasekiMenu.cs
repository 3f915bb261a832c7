/*
 * Drives a menu for choosing a stone level. Setup builds the list from the FieldConfig.StoneList
 * entries whose GetOpenCond is true and hands its size to a MenuCommonConveyor, which calls
 * AddIcon and RemoveIcon to create and destroy one cloned Node per index. Show and Hide fade the
 * panels. IsShow gates clicks, and IsPlaying stays true until the closing fade ends. A rank button
 * click runs ChangeStoneLv, which asks for confirmation, sends the change, stores it in
 * ResultStoneLv and player data, and reports success through CallBackEnd. All timed work runs on
 * m_coroutiner, which Update steps.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FieldDaimasekiMenu : MonoBehaviour
{
	/// <summary>
	/// Scene references, assigned through Property by FieldDaimasekiMenuProperty.Awake. Setup,
	/// Show, Hide and the click flow all dereference it, so they must not run before it is set.
	/// </summary>
	private FieldDaimasekiMenuProperty		main				= null;

	private Coroutiner						m_coroutiner		= new Coroutiner();

	private const float						FADE_TIME			= 0.25f;

	/// <summary>
	/// Slots indexed like m_stone_list. An entry is null until the conveyor asks AddIcon for that
	/// index, and becomes null again after RemoveIcon.
	/// </summary>
	private Node[]				m_node_list			= null;
	private bool				m_is_playing		= false;
	private bool				m_is_show			= false;
	private GDSFieldConfig.StoneData[]	m_stone_list = null;
	/// <summary>
	/// Extra node shown on the check panel during confirmation; NodeSetup refreshes it for the
	/// chosen stone.
	/// </summary>
	private Node				m_sel_node			= null;
	private int					m_ret_stone_lv		= (-1);			// 戻り（１〜３：石レベル、－１：未変更）
	private System.Action<bool>		m_call_back_end			= null;

	#region property
	/// @brief プロパティ
	public FieldDaimasekiMenuProperty Property
	{
		set { main = value; }
	}
	/// @brief 動作中取得
	public bool IsPlaying
	{
		get { return m_is_playing; }
	}
	/// @brief 表示中取得
	public bool IsShow
	{
		get { return m_is_show; }
	}
	/// @brief 結果取得
	public int ResultStoneLv
	{
		get { return m_ret_stone_lv; }
	}
	/// @brief 終了時コールバック
	public System.Action<bool> CallBackEnd
	{
		set { m_call_back_end = value; }
	}
	#endregion

	#region public method
	void Start()
	{
	}

	void Update()
	{
		// Every coroutine started on m_coroutiner advances only through this per-frame call,
		// including the fades, the delays and the confirmation flow.
		m_coroutiner.MoveNext();
	}

	/// @brief 表示
	public void Show()
	{
		// The cancel button is greyed out and unclickable unless the DAIMASEKI cancel flag is set.
		SetLockCancel( ! PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_IS_ENABLE_DAIMASEKI_CANCEL, true) );

		m_is_playing = true;
		TweenAlpha.Begin(main.BackPanel.gameObject, FADE_TIME, 1.0f);
		// IsShow turns true only after the fade-in delay, so OnButtonClick ignores clicks made
		// during the fade.
		ShowConveyor(() =>
		{
			m_is_show = true;
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.DAIMASEKI, 0.3f);
		});
	}

	/// @brief 非表示
	public void Hide()
	{
		// IsShow drops at once to block further clicks, while IsPlaying stays true until the
		// fade-out delay ends.
		m_is_show = false;
		TweenAlpha.Begin(main.BackPanel.gameObject, FADE_TIME, 0.0f);
		HideConveyor(() =>
		{
			m_is_playing = false;
		});
	}

	private void SetLockCancel(bool _is_lock)
	{
		GameObject button_cancel = main.ButtonCansel;
		UIWidget[] widget_list = button_cancel.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget widget in widget_list)
		{
			if (_is_lock)
			{
				// The grey 128 tint only marks the locked state; the collider below is what blocks
				// taps.
				widget.color = new Color32(128, 128, 128, 255);
			}
			else
			{
				widget.color = new Color32(255, 255, 255, 255);
			}
		}
		button_cancel.collider.enabled = ! _is_lock;
	}

	/// @brief 表示
	public void ShowConveyor(System.Action _call_end = null)
	{
		TweenAlpha.Begin(main.CommonPanel.gameObject, FADE_TIME, 1.0f);
		TweenAlpha.Begin(main.DragPanel.gameObject, FADE_TIME, 1.0f);
		// The ratio r goes into Mathf.Lerp, which clamps it to 0..1, so the conveyor alpha stays
		// between 0 and 1.
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p, r) => {
			main.Conveyor.PanelAlpha = Mathf.Lerp(0.0f, 1.0f, r);
		}, null, FADE_TIME, 0.0f));
		if (_call_end != null)
		{
			// The end callback is a separate delay of the same FADE_TIME, not tied to the
			// animation's own end.
			m_coroutiner.Start(Common.Enumerator.DelayCall(_call_end, FADE_TIME));
		}
	}

	/// @brief 非表示
	public void HideConveyor(System.Action _call_end = null)
	{
		// The check panel is faded in here too, so Hide also leaves the check panel visible.
		TweenAlpha.Begin(main.CheckPanel.gameObject, FADE_TIME, 1.0f);
		TweenAlpha.Begin(main.CommonPanel.gameObject, FADE_TIME, 0.0f);
		TweenAlpha.Begin(main.DragPanel.gameObject, FADE_TIME, 0.0f);
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p, r) => {
			main.Conveyor.PanelAlpha = Mathf.Lerp(1.0f, 0.0f, r);
		}, null, FADE_TIME, 0.0f));
		if (_call_end != null)
		{
			m_coroutiner.Start(Common.Enumerator.DelayCall(_call_end, FADE_TIME));
		}
	}

	/// @brief セットアップ
	public void Setup()
	{
		// 石リストをプレイヤーLvで絞り込む
		List<GDSFieldConfig.StoneData> filtered_list = new List<GDSFieldConfig.StoneData>();
		// Entries whose GetOpenCond is false are left out entirely, so every index below is a
		// position in the filtered list, not in StoneList.
		foreach (GDSFieldConfig.StoneData data in GameDataManager.FieldConfig.StoneList)
		{
			if (data.GetOpenCond())
			{
				filtered_list.Add(data);
			}
		}
		m_stone_list = filtered_list.ToArray();
		// One slot per filtered stone; the conveyor fills the slots later through AddIcon.
		m_node_list = new Node[m_stone_list.Length];

		// 初期状態
		main.CommonPanel.alpha = 0.0f;		// 共通　
		main.DragPanel.alpha = 0.0f;		// ドラッグ部
		main.BackPanel.alpha = 0.0f;		// 背景
		main.CheckPanel.alpha = 0.0f;		// チェック

		//パネル数セットアップ
		main.Conveyor.CallbackFuncAddObject = AddIcon;
		main.Conveyor.CallbackFuncRemoveObject = RemoveIcon;
		main.Conveyor.PanelAlpha = 0.0f;

		// 現在表示用
		m_sel_node = Node.Clone(main.NodeTemplate);
		Common.Utility.ResetTransform(m_sel_node.Parent.transform, main.CheckPanel.transform);
		// Fixed position on the check panel for the node that previews the chosen stone.
		m_sel_node.Parent.transform.localPosition = new Vector3(19.0f, -318.0f);

		// コンベアオブジェクトにデータをセットする
		if (main != null)
		{
			main.Conveyor.Reset(false, false);
			// ObjectNum equals the filtered stone count, so the conveyor asks only for indices
			// that AddIcon can resolve.
			main.Conveyor.ObjectNum = m_node_list.Length;
			main.Conveyor.ForceUpdate();
		}
	}

	private void OnButtonClick(GameObject _obj)
	{
		if (!m_is_show)
		{
			return;
		}

		switch (_obj.name)
		{
			case "act_cansel":
				Hide();
				break;
			case "rank_button":
				// The button's parent is expected to be the node root that AddIcon named with the
				// two-digit index. For example, "03" is parsed back into 3.
				int idx = int.Parse(_obj.transform.parent.name);
				m_coroutiner.StartImmediate(ChangeStoneLv(idx, m_call_back_end));
				break;
		}
	}
	#endregion


	#region private method
	/// <summary>
	/// Confirmation flow for one stone, with UI input disabled throughout except while the yes/no
	/// window waits for an answer. Success needs both a yes answer and a true result from
	/// SendChangeStoneLv. Only then are PlayerData.StoneLv and ResultStoneLv updated and the menu
	/// closed; otherwise the conveyor fades back in and the menu stays open. _dlg receives the same
	/// success value at the end.
	/// </summary>
	private IEnumerator ChangeStoneLv(int _idx, System.Action<bool> _dlg = null)
	{
		GameManager.DisableUIControl();

		GDSFieldConfig.StoneData data = m_stone_list[_idx];
		// The preview node is set up with _is_cur false, so no check mark shows on it.
		NodeSetup(m_sel_node, data, _idx, false);
		HideConveyor(null);
		TweenAlpha.Begin(main.CheckPanel.gameObject, FADE_TIME, 1.0f);

		// YesNoを呼ぶ
		MenuResourceManager.LoadResource("YesNoWindow", 0);
		while (!MenuResourceManager.IsLoadedResource("YesNoWindow")) { yield return null; }
		MenuYesNoWindow yn_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow");
		// The resource entry is removed once the window instance has been created from it.
		MenuResourceManager.RemoveResource("YesNoWindow");
		string text = GameDataManager.SystemText.SearchTextString("stone_change_check");
		yn_win.ResetParam();
		yn_win.WinText.text = text.Replace("<STONE_LV>", data.rank.ToString());

		int hdl = m_coroutiner.Start(yn_win.ShowWindow());
		GameManager.EnableUIControl();
		// The handle stays registered while ShowWindow runs, so this loop waits for the player's
		// answer.
		while (m_coroutiner.IsExist(hdl)) { yield return null; }
		GameManager.DisableUIControl();

		TweenAlpha.Begin(main.CheckPanel.gameObject, FADE_TIME, 0.0f);
		bool is_choice_ret = yn_win.Result;
		// The answer is read before the window is destroyed.
		UnityEngine.Object.Destroy(yn_win.gameObject);

		bool is_wait = true;
		bool result = false;
		if (is_choice_ret == true)
		{
			// api呼ぶ
			m_coroutiner.Start(MenuGameDataUtil.SendChangeStoneLv(data.rank, (b) =>
			{
				result = b;
				is_wait = false;
			}));
			// Blocks until SendChangeStoneLv invokes the callback with its outcome.
			while (is_wait) { yield return null; }
		}

		if (is_choice_ret == true && result == true)
		{
			// 反映
			PlayDataManager.PlayerData.StoneLv = data.rank;
			// For example, a successful choice of a rank 2 stone sets both values to 2. A refusal
			// or a failed send leaves ResultStoneLv as it was, which is -1 if nothing has been
			// changed before.
			m_ret_stone_lv = data.rank;

			// 終了
			m_is_show = false;
			TweenAlpha.Begin(main.BackPanel.gameObject, FADE_TIME, 0.0f);
			// IsPlaying clears after the back panel's fade, as in Hide. The conveyor was already
			// hidden at the start of this flow.
			m_coroutiner.Start(Common.Enumerator.DelayCall(() =>
			{
				m_is_playing = false;
			}, FADE_TIME));
		}
		else
		{
			// 戻るアニメ
			bool is_end = false;
			ShowConveyor(() => { is_end = true; });
			// Input stays disabled until ShowConveyor's FADE_TIME delay has passed.
			while (!is_end) { yield return null; }
		}

		GameManager.EnableUIControl();

		if (_dlg != null)
		{
			_dlg(is_choice_ret == true && result == true);
		}
	}

	/// @brief ノードのアイコンオブジェクトを追加
	private void AddIcon(int _idx, Transform _parent)
	{
		// Indices outside the slot array are ignored, so a conveyor count larger than the list
		// creates nothing.
		if (_idx < 0 || _idx >= m_node_list.Length)	return;

		GDSFieldConfig.StoneData data = m_stone_list[_idx];
		if (data == null) { return; }

		Node node = Node.Clone(main.NodeTemplate);
		// Two-digit name that OnButtonClick parses back into the index.
		node.Parent.name = _idx.ToString("d2");
		Common.Utility.ResetTransform(node.Parent.transform, _parent);
		node.Parent.transform.localPosition = main.NodeTemplate.Parent.transform.localPosition;
		// The stone whose rank equals the player's StoneLv is marked current: its check mark shows
		// and its button is disabled.
		NodeSetup(node, data, _idx, PlayDataManager.PlayerData.StoneLv == data.rank);
		m_node_list[_idx] = node;
	}

	/// @brief ノードのアイコンオブジェクトを削除
	private void RemoveIcon(int _idx, Transform _parent)
	{
		if (_idx < 0 || _idx >= m_node_list.Length)	return;

		if (m_node_list[_idx] != null)
		{
			// Destroying the root GameObject removes all of the node's widgets along with it.
			UnityEngine.Object.Destroy(m_node_list[_idx].Parent);
			m_node_list[_idx] = null;
		}
	}


	private void NodeSetup(Node _node, GDSFieldConfig.StoneData _stone_data, int _idx, bool _is_cur)
	{
		// SetLock must run before SetCurrent, because SetLock re-enables the button collider and
		// SetCurrent(true) has to switch it off afterwards.
		_node.SetLock(_stone_data.GetOpenCond() == false);
		_node.SetRank(_stone_data.rank);
		_node.SetCurrent(_is_cur);

		// プレートを３種類の中で一番低い値に
		if (_idx == m_stone_list.Length - 1)
		{
			_node.SpritePlate.spriteName = "field_rank_list03";
		}
		else if (_idx == m_stone_list.Length - 2)
		{
			_node.SpritePlate.spriteName = "field_rank_list02";
		}
		else
		{
			_node.SpritePlate.spriteName = "field_rank_list01";
		}
	}
	#endregion

	/// <summary>
	/// References into one icon's hierarchy. The instance serialized on the property serves as the
	/// template for Clone.
	/// </summary>
	[Serializable]
	public class Node
	{
		[SerializeField]
		public GameObject				Parent;				// 代表
		[SerializeField]
		public MenuCommonButton			Button;
		[SerializeField]
		public UISprite					SpriteCheck;
		[SerializeField]
		public UISprite					SpritePlate;
		[SerializeField]
		public UISprite					SpriteCrystal;
		[SerializeField]
		public UISprite					SpriteLock;
		[SerializeField]
		public UILabelGradation			LabelRank;
		[SerializeField]
		public UILabelGradation			LabelLevel;

		public static Node Clone(Node _from)
		{
			Node clone = new Node();
			// The template root is copied and activated, so the template itself may stay inactive.
			clone.Parent = Instantiate(_from.Parent) as GameObject;
			clone.Parent.gameObject.SetActive(true);
			Common.Utility.ResetTransform(clone.Parent.transform, _from.Parent.transform.parent);
			clone.Parent.transform.localPosition = _from.Parent.transform.localPosition;

			// Each member of the clone is found under the new root by the name of the template's
			// matching object, so those names must be findable inside the copied hierarchy.
			clone.Button		= Common.Utility.FindComponentChildren<MenuCommonButton>(_from.Button.name, clone.Parent, false);
			clone.SpriteCheck	= Common.Utility.FindComponentChildren<UISprite>(_from.SpriteCheck.name, clone.Parent, false);
			clone.SpritePlate	= Common.Utility.FindComponentChildren<UISprite>(_from.SpritePlate.name, clone.Parent, false);
			clone.SpriteCrystal	= Common.Utility.FindComponentChildren<UISprite>(_from.SpriteCrystal.name, clone.Parent, false);
			clone.SpriteLock	= Common.Utility.FindComponentChildren<UISprite>(_from.SpriteLock.name, clone.Parent, false);
			clone.LabelRank		= Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelRank.name, clone.Parent, false);
			clone.LabelLevel	= Common.Utility.FindComponentChildren<UILabelGradation>(_from.LabelLevel.name, clone.Parent, false);
			return clone;
		}

		public void SetLock(bool _is_lock)
		{
			// Inactive children are included, so the lock sprite is reached even while it is
			// hidden.
			UIWidget[] widget_list = Parent.GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget widget in widget_list)
			{
				// The lock sprite is shown in white only when locked. Every other widget is tinted
				// grey 128 when locked and white otherwise.
				if (widget == SpriteLock)
				{
					if (_is_lock)
					{
						widget.gameObject.SetActive(true);
						widget.color = Color.white;
					}
					else
					{
						widget.gameObject.SetActive(false);
					}
				}
				else
				{
					if (_is_lock)
					{
						widget.color = new Color32(128, 128, 128, 255);
					}
					else
					{
						widget.color = new Color32(255, 255, 255, 255);
					}
				}
			}

			// Unlocking re-enables the collider; SetCurrent may disable it again afterwards.
			Button.collider.enabled = ! _is_lock;
		}

		public void SetRank(byte _rank)
		{
			GDSFieldConfig.StoneData data = GameDataManager.FieldConfig.SearchStone(_rank);
			// An unknown rank leaves the labels and the crystal sprite as they were.
			if (data == null)
			{
				return;
			}
			string text = GameDataManager.SystemText.SearchTextString("stone_plate_rank");
			LabelRank.text = text.Replace("<STONE_LV>", data.rank.ToString());
			string elevel_text = GameDataManager.SystemText.SearchTextString("stone_plate_scope");
			// The level range text takes the stone's lv_min and lv_max.
			elevel_text = elevel_text.Replace("<ELV_MIN>", data.lv_min.ToString());
			elevel_text = elevel_text.Replace("<ELV_MAX>", data.lv_max.ToString());
			LabelLevel.text = elevel_text;
			SpriteCrystal.spriteName = data.icon_name;
		}

		public void SetCurrent(bool _is_cur)
		{
			if (_is_cur)
			{
				SpriteCheck.gameObject.SetActive(true);
				// The current stone cannot be chosen again. Passing false leaves the collider as
				// SetLock set it.
				Button.collider.enabled = false;
			}
			else
			{
				SpriteCheck.gameObject.SetActive(false);
			}
		}
	}
}
