/*
 * Lets the player pick one of two maps tied to a place. FieldEnterSelectProperty.Awake adds this
 * component, passes it the references and triggers OnAwake, which parks both panels transparent at
 * SlideOffset. Setup fills the labels, quest balloons and greyed buttons from the place's first
 * two map ids. Show slides the panels in, and OnButtonClick leads to a confirmation, a lock
 * message or a finished choice with ResultMapId set. IsPlaying turning false marks the end of the
 * choice, and ResumePlay reopens it without animation. All animations and windows run on
 * m_coroutiner, which Update steps.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

public class FieldEnterSelect : MonoBehaviour
{
	private FieldEnterSelectProperty	main						= null;

	private Coroutiner					m_coroutiner				= new Coroutiner();

	private bool						m_is_playing				= false;	// 動作中判定
	/// <summary>
	/// True while the panels move or a window flow runs; clicks are ignored during that time.
	/// </summary>
	private bool						m_is_animating				= false;
	private uint[]						m_map_id_list				= null;		// 表示マップ情報
	/// <summary>
	/// 0 means no map was chosen; ResumePlay resets it to 0.
	/// </summary>
	private uint						m_ret_map_id				= 0;		// 選択ダンジョンマップid
	private const float					FADE_TIME					= 0.3f;		// 変化時間

	#region property
	/// @brief プロパティ
	public FieldEnterSelectProperty Property
	{
		set { main = value; }
	}
	/// @brief 表示中取得
	public bool IsPlaying { get { return m_is_playing; } }
	/// @brief 結果取得
	public uint ResultMapId { get { return m_ret_map_id; } }
	#endregion

	/// @brief 起動
	void OnAwake()
	{
		// 初期状態
		main.PanelCommon.alpha = 0.0f;		// 共通　
		main.PanelSelect.alpha = 0.0f;		// 選択部
		// Both panels start at SlideOffset so that Show can slide them to the origin.
		main.PanelCommon.transform.localPosition = GetOffsetPos(main.PanelCommon.transform, main.SlideOffset);
		main.PanelSelect.transform.localPosition = GetOffsetPos(main.PanelSelect.transform, main.SlideOffset);
	}

	void Update()
	{
		m_coroutiner.MoveNext();
	}

	/// @brief 表示
	public void Show()
	{
		m_is_playing = true;
		m_is_animating = true;
		MovePanel(main.PanelCommon, true);
		MovePanel(main.PanelSelect, true);

		// After the slide-in, a nonzero AutoDestPoint is taken as the result at once and ends the
		// selection without a click.
		m_coroutiner.Start(Common.Enumerator.DelayCall(() =>
		{
			m_is_animating = false;

			if (PlayDataManager.PlayerData.AutoDestPoint != 0u)
			{
				m_ret_map_id = PlayDataManager.PlayerData.AutoDestPoint;
				m_is_playing = false;
			}

		}, FADE_TIME));
	}

	/// @brief 非表示
	public void Hide()
	{
		m_is_animating = true;
		MovePanel(main.PanelCommon, false);
		MovePanel(main.PanelSelect, false);

		m_coroutiner.Start(Common.Enumerator.DelayCall(() =>
		{
			m_is_animating = false;
			// Ends the selection after the slide-out without touching ResultMapId.
			m_is_playing = false;

		}, FADE_TIME));
	}

	/// @brief 再開
	public void ResumePlay()
	{
		m_ret_map_id = 0;
		m_is_playing = true;
	}

	/// @brief セットアップ
	public void Setup(GDSFieldConfig.Place _place, PlayDataManager.QuestDestinationInfo _quest_dest, UIAtlas _balloon_atlas)
	{
		// A null place leaves the buttons and balloons untouched. Otherwise ref_map_id needs at
		// least two entries, one for each button.
		if (_place == null) { return; }

		m_map_id_list = _place.ref_map_id;

		main.ButtonMap01.CreateShadow();
		main.ButtonMap02.CreateShadow();

		// クエストバルーンセットアップ
		QuestSetup(main.BalloonStory01, _balloon_atlas, true , m_map_id_list[0], _quest_dest.story_dest_array);
		QuestSetup(main.BalloonQuest01, _balloon_atlas, false, m_map_id_list[0], _quest_dest.other_dest_array);
		QuestSetup(main.BalloonStory02, _balloon_atlas, true , m_map_id_list[1], _quest_dest.story_dest_array);
		QuestSetup(main.BalloonQuest02, _balloon_atlas, false, m_map_id_list[1], _quest_dest.other_dest_array);

		// ボタンセットアップ
		SetupButton(m_map_id_list[0], main.ButtonMap01, main.LabelMapName01);
		SetupButton(m_map_id_list[1], main.ButtonMap02, main.LabelMapName02);
	}

	private void SetupButton(uint _map_id, MenuCommonButton _button, UILabelGradation _label)
	{
		GDSMapConfig.MapBase mapbase = GameDataManager.MapConfig.SearchMapBase(_map_id);
		if (mapbase != null)
		{
			_label.text = mapbase.GetName();
			// For a closed map, every widget except the button's shadow is dimmed to half
			// brightness while keeping its current alpha.
			if (! mapbase.IsOpen())
			{
				UIWidget[] widget_list = _button.GetComponentsInChildren<UIWidget>();
				foreach (UIWidget widget in widget_list)
				{
					if (widget != _button.Shadow)
					{
						widget.color = new Color(0.5f, 0.5f, 0.5f, widget.alpha);
					}
				}
			}
		}
	}
	
	private void QuestSetup(GameObject _parent, UIAtlas _atlas, bool _is_story, uint _map_id, uint[] _quest_map_array)
	{
		foreach (uint map_id in _quest_map_array)
		{
			// At most one QuestIcon is added per call, because the loop stops at the first
			// matching id.
			if (_map_id != map_id) { continue; }
			
			QuestIcon quest_icon = _parent.AddComponent<QuestIcon>();
			quest_icon.Type = QuestIcon.SpriteType.Btm;
			quest_icon.SetupIcon(_is_story ? QuestIcon.IconType.Story : QuestIcon.IconType.Other, 0, _atlas, 0);
			break;
		}
	}

	/// @brief ボタンアクション
	private void OnButtonClick(GameObject _obj)
	{
		if (m_is_animating || ! m_is_playing)
		{
			// Ignored clicks also suppress the button's click sound.
			_obj.GetComponent<MenuCommonButton>().IsDisableClickSE = true;
			return;
		}

		// map_id stays 0 for cancel and for unknown names, so the block below is skipped.
		uint map_id = 0u;
		switch (_obj.name)
		{
			case "win_select_n":
				Hide();
				break;

			case "btn_dug011":
				map_id = m_map_id_list[0];
				break;
			case "btn_dug012":
				map_id = m_map_id_list[1];
				break;

		}

		if (map_id != 0u)
		{
			GDSMapConfig.MapBase mapbase = GameDataManager.MapConfig.SearchMapBase(map_id);
			if (mapbase != null)
			{
				if (mapbase.IsOpen())
				{
					// m_is_animating blocks further clicks until the confirmation callback. Only a
					// true answer stores the map and ends the selection.
					m_is_animating = true;
					m_coroutiner.Start(ShowDungeonInCheck(mapbase, (x) =>
					{
						m_is_animating = false;
						if (x)
						{
							m_ret_map_id = map_id;
							m_is_playing = false;
						}
					}));
				}
				else
				{
					m_is_animating = true;
					m_coroutiner.Start(ShowError(mapbase, () =>
					{
						m_is_animating = false;
					}));
				}
			}
		}
	}

	#region private method
	private IEnumerator ShowError(GDSMapConfig.MapBase _map, Action _func_ret)
	{
		// Without flag info for the map's open flag, the lock message is skipped and the callback
		// fires at once.
		GDSFlagConfig.FlagInfo flag_info = GameDataManager.FlagConfig.SearchFlagInfo(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _map.GetOpenFlagID());
		if (flag_info == null)
		{
			_func_ret();
			yield break;
		}

		GameManager.DisableUIControl();

		MenuResourceManager.LoadResource("TouchWaitWindow", 0);
		while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow")) { yield return null; }
		MenuTouchWaitWindow tch_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
		MenuResourceManager.RemoveResource("TouchWaitWindow");
		// The window is parented beside this menu rather than under it.
		tch_win.transform.parent = this.transform.parent;

		GameManager.EnableUIControl();

		tch_win.ResetParam();
		tch_win.IsUseDark = true;
		// The message text comes from the lock-message id in the flag's local info.
		tch_win.WinText.text = GameDataManager.SystemText.SearchTextString(flag_info.local_info.message.GetLockMessageID());
		int hdl = m_coroutiner.Start(tch_win.Show());
		while (m_coroutiner.IsExist(hdl)) { yield return null; }

		Destroy(tch_win.gameObject);
		_func_ret();
	}


	private IEnumerator ShowDungeonInCheck(GDSMapConfig.MapBase _map, Action<bool> _func_ret)
	{
		// A confirmation is asked only for a non-town map while a different dungeon has a continue
		// id. Town maps, a continue id of 0, or the same id return true at once. Example: with
		// ContinueDungeonId 5, map id 7 asks and map id 5 does not.
		if (_map.point_type == GDSMapConfig.POINT_TYPE.TOWN)
		{
			_func_ret(true);
			yield break;
		}
		else if (PlayDataManager.DungeonStatus.ContinueDungeonId == 0)
		{
			_func_ret(true);
			yield break;
		}
		else if (PlayDataManager.DungeonStatus.ContinueDungeonId == _map.id)
		{
			_func_ret(true);
			yield break;
		}

		GameManager.DisableUIControl();

		// The panels slide out while the warning shows and slide back in whatever the answer is.
		MovePanel(main.PanelCommon, false);
		MovePanel(main.PanelSelect, false);

		MenuResourceManager.LoadResource("YesNoWindow", 0);
		while (!MenuResourceManager.IsLoadedResource("YesNoWindow")) { yield return null; }
		MenuYesNoWindow yn_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow");
		MenuResourceManager.RemoveResource("YesNoWindow");
		yn_win.transform.parent = this.transform.parent;

		GameManager.EnableUIControl();

		yn_win.ResetParam();
		yn_win.IsUseBackDark = true;
		yn_win.WinText.text = GameDataManager.SystemText.SearchTextString("field_menu_dug_in_wrn");
		int hdl = m_coroutiner.Start(yn_win.ShowWindow());
		while (m_coroutiner.IsExist(hdl)) { yield return null; }

		bool ret = yn_win.Result;

		MovePanel(main.PanelCommon, true);
		MovePanel(main.PanelSelect, true);

		Destroy(yn_win.gameObject);
		_func_ret(ret);
	}
	#endregion

	#region move method
	private Vector3 GetOffsetPos(Transform _trans, Vector2 _offset)
	{
		Vector3 pos = _trans.localPosition;
		// The result is absolute, not relative: x and y are replaced by the offset and only z is
		// kept. For example, (10, 20, 5) with offset (0, -50) gives (0, -50, 5).
		return new Vector3(_offset.x, _offset.y, pos.z);
	}

	private void MovePanel(UIPanel _panel, bool _is_in)
	{
		// Sliding in goes from SlideOffset to the origin with alpha 0 to 1 using LerpDec. Sliding
		// out is the reverse using LerpInc, and both take FADE_TIME.
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p, r) => {
			if (_is_in)
			{
				_panel.transform.localPosition = Common.Math.LerpDec(GetOffsetPos(_panel.transform, main.SlideOffset), GetOffsetPos(_panel.transform, Vector2.zero), r);
				_panel.alpha = Common.Math.LerpDec(0f, 1f, r);
			}
			else
			{
				_panel.transform.localPosition = Common.Math.LerpInc(GetOffsetPos(_panel.transform, Vector2.zero), GetOffsetPos(_panel.transform, main.SlideOffset), r);
				_panel.alpha = Common.Math.LerpInc(1f, 0f, r);
			}
		}, null, FADE_TIME, 0.0f));
	}
	#endregion
}
