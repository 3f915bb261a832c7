/*
 * Runs the talk-command picker of the royal room menu. On start it fills a node list from the
 * princess's command table and hands the conveyor AddIcon and RemoveIcon, so list rows are created
 * and destroyed on demand. A buy click moves state from Select to Check and opens a yes/no window.
 * A yes sends the command request and a progress-status request together, then spends FP, applies
 * the heal or item effect locally, saves, and returns to the Top loop with four behavior values.
 * Back returns to Top with the behavior alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Net;
using UnityEngine;

public class MenuRoyalRoomLoopTalkSelect : MenuRoyalRoomLoop
{
	// 内部クラス.
	private class NodeData
	{
		/// <summary>
		/// Spawned row for this entry; null until the conveyor calls AddIcon, and set back to null
		/// by RemoveIcon.
		/// </summary>
		public MenuRoyalRoomScript.TalkNode			m_node;			// ノードに付随したオブジェクト
		public GDSPrincessConfig.CmdData			m_cmd_data;		// コマンドのデータ
	}
	/// <summary>
	/// Select is the only state that accepts clicks. Check covers both the confirmation window and
	/// the network request. End is set once the loop is leaving.
	/// </summary>
	public enum State
	{
		Select = 0,	// 選択待ち.
		Check,		// 実行確認中.

		End,		// 終了
	}

	#region public method

	public override void			OnUpdate()
	{
		base.OnUpdate();
	}

	public override void OnButtonClick(GameObject _obj)
	{
		// Outside Select a click only mutes its sound, so a second purchase cannot start while a
		// confirmation or request is still running.
		if (this.m_state == State.Select)
		{
			switch(_obj.name)
			{
			case "BackButton":
				this.m_state		= State.End;
				this.m_behavior		= SelectBehavior.Back;
				base.ChangeLoop(Loop.Top,
								new object[]{	this.m_behavior}
								);
				break;
			case "btn_buy_bg":	// 購入ボタン
				// AddIcon passes the index formatted to three digits to TalkNode.Copy, so 7
				// becomes "007". The button's grandparent name must parse back to that integer, or
				// the click is ignored and state stays Select.
				int idx = -1;
				if (int.TryParse(_obj.transform.parent.parent.name,out idx))
				{
					this.m_state		= State.Check;
					this.m_sel_idx		= idx;
					this.ShowRunCheck(idx);
				}
				break;
			}
		}
		else
		{
			// 何かしら操作中はSEをなくす.
			_obj.GetComponent<MenuCommonButton>().IsDisableClickSE = true;
		}
	}

	#endregion

	#region private method

	// インのループ開始処理.
	protected override IEnumerator LoopStart(object[] _params)
	{
		MenuRoyalRoomLoop.main.TalkMenuRoot.SetActive(true);
		this.SetupList();
		yield return null;

		// Every behavior field is reset here so values from an earlier run are not passed to Top.
		this.m_state					= State.Select;
		this.m_behavior					= SelectBehavior.None;
		this.m_behavior_param			= 0;
		this.m_behavior_action			= null;

		// The character faces both ways while picking; LoopEnd sets this back to None.
		this.m_chara.ForceLookAtType	= MenuRoyalRoomChara.LookAt.Both;

		MenuFade.PlayFadeIn(false,MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
	}

	// Inのループ終了処理.
	protected override IEnumerator LoopEnd()
	{
		// Setting End first means clicks made during the fade-out only mute their sound.
		this.m_state				= State.End;
		this.m_chara.ForceLookAtType= MenuRoyalRoomChara.LookAt.None;

		MenuFade.PlayFadeOut(false,MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		// The conveyor is reset and updated after the fade has finished, and one frame passes
		// before the menu root is hidden.
		MenuRoyalRoomLoop.main.Conveyor.Reset(false,false);
		MenuRoyalRoomLoop.main.Conveyor.ForceUpdate();
		yield return null;

		MenuRoyalRoomLoop.main.TalkMenuRoot.SetActive(false);
	}

	// リストの作成.
	private void			SetupList()
	{
		// If no table is found nothing is rebuilt, and m_node_list keeps whatever it held before
		// (null on a first run, so AddIcon returns early).
		GDSPrincessConfig.CmdTbl tbl = GameDataManager.PrincessConfig.SearchCmdTbl(MenuRoyalRoomLoop.main.PrincessData.cmd_tbl_id);
		if (tbl == null)
		{
			return;
		}

		int num = tbl.cmd_list.Length;
		// The scroll bar appears only for four or more commands; with three it is hidden.
		if (num < 4)
		{
			MenuRoyalRoomLoop.main.ScrollBar.gameObject.SetActive(false);
		}
		else
		{
			MenuRoyalRoomLoop.main.ScrollBar.gameObject.SetActive(true);
		}
		// Only the command data is filled in here. Each node's row is made later, when the
		// conveyor calls AddIcon for that index.
		this.m_node_list					= new NodeData[num];
		for (int k0=0; k0 < num; ++k0)
		{
			this.m_node_list[k0]				= new NodeData();
			this.m_node_list[k0].m_cmd_data		= tbl.cmd_list[k0];
		}
		MenuRoyalRoomLoop.main.Conveyor.ObjectNum				= num;
		// The callbacks are assigned before ForceUpdate so that update can already call AddIcon.
		MenuRoyalRoomLoop.main.Conveyor.CallbackFuncAddObject	= AddIcon;
		MenuRoyalRoomLoop.main.Conveyor.CallbackFuncRemoveObject= RemoveIcon;
		MenuRoyalRoomLoop.main.Conveyor.ForceUpdate();
	}
	
	// アイコン差込み.
	private void			AddIcon(int _idx,Transform _parent)
	{
		if (this.m_node_list == null)
		{
			return;
		}

		// 生成.
		if (_idx >= this.m_node_list.Length)
		{
			return;
		}
		// The template is copied, re-parented under the conveyor slot, and given the template's
		// own local position.
		MenuRoyalRoomScript.TalkNode node = MenuRoyalRoomScript.TalkNode.Copy(_idx.ToString("d3"),MenuRoyalRoomLoop.main.TalkNodeTemplate);
		Common.Utility.ResetTransform(node.Parent.transform,_parent);
		node.Parent.transform.localPosition	= MenuRoyalRoomLoop.main.TalkNodeTemplate.Parent.transform.localPosition;

		// A row shows in one of three ways. Locked by level: an unlock message. Open but not
		// runnable (FP too low or effect unsupported): the price, with the buy button's collider
		// off and a grey shadow. Otherwise the buy button works.
		GDSPrincessConfig.CmdData cmd_data	= this.m_node_list[_idx].m_cmd_data;

		// 値設定
		if (cmd_data.IsOpen(MenuRoyalRoomLoop.main.PrincessStatus.flv) == false)
		{
			// 未開放
			node.PriceRoot.SetActive(false);
			node.UnlockRoot.SetActive(true);
			node.LabelName.text					= GameDataManager.SystemText.SearchTextString("royal_talk_unknown");
			// <FLV_NUM> is replaced with need_flv; with need_flv 5 the message shows 5.
			node.LabelUnlockNum.text			= GameDataManager.SystemText.SearchTextString("royal_lock_msg").Replace("<FLV_NUM>",cmd_data.need_flv.ToString());
		}
		else if (MenuRoyalRoomLoop.main.PrincessStatus.fp < cmd_data.fp ||
				 this.IsEnableCommandEffect(cmd_data) == false)
		{
			// 開放済みだが実行不可.
			node.PriceRoot.SetActive(true);
			node.UnlockRoot.SetActive(false);
			node.LabelName.text					= cmd_data.GetTitleText(MenuRoyalRoomLoop.main.PrincessData.id);
			node.LabelPriceNum.text				= cmd_data.fp.ToString();
			// With the collider off, this row's buy button cannot reach OnButtonClick.
			node.ButtonBuy.collider.enabled		= false;
			node.ButtonBuy.ShadowBase.color		= new Color32(128,128,128,255);
		}
		else
		{
			// 開.
			node.PriceRoot.SetActive(true);
			node.UnlockRoot.SetActive(false);
			node.LabelName.text					= cmd_data.GetTitleText(MenuRoyalRoomLoop.main.PrincessData.id);
			node.LabelPriceNum.text				= cmd_data.fp.ToString();
		}

		// The row is kept so RemoveIcon can destroy it later.
		this.m_node_list[_idx].m_node		= node;
	}

	// アイコン排除.
	private void			RemoveIcon(int _idx,Transform _parent)
	{
		// Indexes outside the list and rows already removed are ignored; otherwise the row's
		// parent object is destroyed.
		if (this.m_node_list == null ||
			_idx < 0 ||
			_idx >= this.m_node_list.Length)
		{
			return;
		}
		if (this.m_node_list[_idx].m_node != null)
		{
			UnityEngine.GameObject.Destroy(this.m_node_list[_idx].m_node.Parent);
			this.m_node_list[_idx].m_node	= null;
		}
	}

	// 指定タイプの会話イベントが発動できるか？
	private bool			IsEnableCommandEffect(GDSPrincessConfig.CmdData _cmd)
	{
		// A null command or any effect type outside these five returns false, which makes AddIcon
		// grey out the row.
		if (_cmd == null)
		{
			return false;
		}
		switch(_cmd.eff_type)
		{
		case GDSPrincessConfig.EFF_TYPE.ADD_ITEM:
			return true;
		case GDSPrincessConfig.EFF_TYPE.HEAL_HP:		// HPを回復する.
			return true;
		case GDSPrincessConfig.EFF_TYPE.HEAL_MP:		// MPを回復する.
			return true;
		case GDSPrincessConfig.EFF_TYPE.HEAL_HPMP:		// HPとMPを回復する.
			return true;
		case GDSPrincessConfig.EFF_TYPE.NONE:			// 世間話等.
			return true;
		}
		return false;
	}

	// 実行確認表示.
	private void			ShowRunCheck(int _idx)
	{
		// The confirmation text fills <PRI_NAME> and <CMD_NAME> from the princess and the selected
		// command.
		string text = GameDataManager.SystemText.SearchTextString("royal_talk_check");
		text = text.Replace("<PRI_NAME>",MenuRoyalRoomLoop.main.PrincessData.GetName());
		text = text.Replace("<CMD_NAME>",this.m_node_list[_idx].m_cmd_data.GetTitleText(MenuRoyalRoomLoop.main.PrincessData.id));
		MenuRoyalRoomLoop.main.YesNoWin.ResetParam();
		MenuRoyalRoomLoop.main.YesNoWin.IsAutoResize		= true;
		MenuRoyalRoomLoop.main.YesNoWin.IsUseBackDark		= true;
		MenuRoyalRoomLoop.main.YesNoWin.WinText.text		= text;
		// The callback runs after the ShowWindow coroutine ends, and reads the answer from Result.
		base.LoopCoroutine(MenuRoyalRoomLoop.main.YesNoWin.ShowWindow(),
							() =>
							{
								this.ResultRunCheck(MenuRoyalRoomLoop.main.YesNoWin.Result);
							}
							);
	}

	// 実行確認結果.
	private void			ResultRunCheck(bool _result)
	{
		// A "no" goes back to Select, leaving Check.
		if (_result == false)
		{
			// いいえ.
			this.m_state		= State.Select;
			return;
		}

		base.LoopCoroutine(this.RunTalkCommand(),null);
	}

	// 会話コマンドを実行する？
	private IEnumerator		RunTalkCommand()
	{
		// m_sel_idx was set in OnButtonClick before the confirmation window opened.
		GDSPrincessConfig.CmdData cmd_data				= this.m_node_list[this.m_sel_idx].m_cmd_data;

		// サーバーからアイテムをもらう.
		PrincessStoredAction.RequestParam_action_command req			= new PrincessStoredAction.RequestParam_action_command();
		PrincessStoredAction.ResponseParam_action_command res			= null;
		req.princess_id													= MenuRoyalRoomLoop.main.PrincessData.id;
		req.table_id													= MenuRoyalRoomLoop.main.PrincessData.cmd_tbl_id;
		req.command_idx													= (int)cmd_data.sub_id;

		// ブーストチェック.
		GameDataStoredAction.RequestParam_get_gamedata_by_name req_gd	= new GameDataStoredAction.RequestParam_get_gamedata_by_name();
		GameDataStoredAction.ResponseParam_get_gamedata_by_name res_gd	= null;
		req_gd.game_data_type											= GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
		req_gd.sub_type													= GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.none;

		ActionTask action_task											= new ActionTask();
		// Both requests go into one task, and the loop below waits until the whole task is done.
		// Each callback fills res or res_gd.
		action_task.Add(ActionApi.PrincessStored_action(req),
						(x,y) =>
						{
							res	= ActionApi.PrincessStored_actionResponse(x);
						},null
						);
		action_task.Add(ActionApi.GameDataStored_get_gamedata_by_name(req_gd),
						(x,y) =>
						{
							res_gd	= ActionApi.GameDataStored_get_gamedata_by_nameResponse(x);
						},null
						);
		int task_id																= NetTask.Regist(action_task,null);
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}
		NetTask.Unregist(task_id);

		// リクエストがエラーになっていた場合、再設定.
		bool result														= false;
		// If the command response is missing or not ok, the loop returns to Select with no FP
		// spent and nothing saved. A failed boost response alone does not stop the command.
		if (res != null &&
			res.is_ok)
		{
			result															= true;
		}
		if (result == false)
		{
			this.m_state													= State.Select;
			yield break;
		}

		// ブースト設定.
		if (res_gd != null &&
			res_gd.is_ok)
		{
			// Index 3 gets start_at plus duration in seconds; a duration of 3600 gives start_at
			// plus one hour.
			if (PlayDataManager.m_date_time_array[0] < GameManager.NowServerTime)
			{
				PlayDataManager.m_date_time_array[3]	= res_gd.progress_status.boost_effect.princess_command.start_at
														+ TimeSpan.FromSeconds(res_gd.progress_status.boost_effect.princess_command.duration);
			}
		}

		// どの行動が決定したか.
		GDSPrincessConfig.ActSet action					= cmd_data.GetActSet(MenuRoyalRoomLoop.main.PrincessData.id, (int)cmd_data.sub_id);

		// FPを消費する.
		MenuRoyalRoomLoop.main.IsLevelUp				= MenuRoyalRoomLoop.main.PrincessStatus.UseFP(cmd_data.fp);
		MenuRoyalRoomLoop.main.PrincessStatus.AddUsedCommandList((int)cmd_data.sub_id);

		// 現在のHPとMPを記憶する.
		int[,] hp_mp_list								= new int[PlayDataManager.PlayerData.PartyNum,2];
		for (int i0=0; i0 < PlayDataManager.PlayerData.PartyNum; ++i0)
		{
			hp_mp_list[i0,0]							= PlayDataManager.PlayerData.PartyStatus[i0].NowHp;
			hp_mp_list[i0,1]							= PlayDataManager.PlayerData.PartyStatus[i0].NowMp;
		}

		// 行動.
		switch(cmd_data.eff_type)
		{
		case GDSPrincessConfig.EFF_TYPE.HEAL_HP:		// HPを回復する.
			this.m_behavior				= SelectBehavior.HpHeal;
			this.m_behavior_param		= hp_mp_list;
			this.m_behavior_action		= action.LotActData();
			this.m_behavior_command		= cmd_data;
			for (int i0=0; i0 < PlayDataManager.PlayerData.PartyNum; ++i0)
			{
				GDDCharaStatus chara_status		= PlayDataManager.PlayerData.PartyStatus[i0];
				// eff_param is a percentage of the maximum: eff_param 30 with MaxHp 250 adds 75,
				// cast to ushort.
				chara_status.AddNowHp((ushort)Mathf.RoundToInt(cmd_data.eff_param / 100.0f * chara_status.MaxHp));
			}
			break;	
		case GDSPrincessConfig.EFF_TYPE.HEAL_MP:		// MPを回復する.
			this.m_behavior				= SelectBehavior.MpHeal;
			this.m_behavior_param		= hp_mp_list;
			this.m_behavior_action		= action.LotActData();
			this.m_behavior_command		= cmd_data;
			for (int i0=0; i0 < PlayDataManager.PlayerData.PartyNum; ++i0)
			{
				GDDCharaStatus chara_status		= PlayDataManager.PlayerData.PartyStatus[i0];
				chara_status.AddNowMp((ushort)Mathf.RoundToInt(cmd_data.eff_param / 100.0f * chara_status.MaxMp));
			}
			break;	
		case GDSPrincessConfig.EFF_TYPE.HEAL_HPMP:		// HPとMPを回復する.
			this.m_behavior				= SelectBehavior.HpMpHeal;
			this.m_behavior_param		= hp_mp_list;
			this.m_behavior_action		= action.LotActData();
			this.m_behavior_command		= cmd_data;
			for (int i0=0; i0 < PlayDataManager.PlayerData.PartyNum; ++i0)
			{
				GDDCharaStatus chara_status		= PlayDataManager.PlayerData.PartyStatus[i0];
				chara_status.AddNowHp((ushort)Mathf.RoundToInt(cmd_data.eff_param / 100.0f * chara_status.MaxHp));
				chara_status.AddNowMp((ushort)Mathf.RoundToInt(cmd_data.eff_param / 100.0f * chara_status.MaxMp));
			}
			break;	
		// For items the behavior parameter is the server response itself, not the HP/MP snapshot.
		// NONE has no case, so m_behavior stays at the None set in LoopStart.
		case GDSPrincessConfig.EFF_TYPE.ADD_ITEM:	// アイテムをくれる.
			this.m_behavior				= SelectBehavior.ItemGet;
			this.m_behavior_param		= res;
			this.m_behavior_action		= action.LotActData();
			this.m_behavior_command		= cmd_data;
			if (res != null)
			{
				// アイテム情報を探す.
				GDSItemConfig.BaseInfo basei_item		= GameDataManager.ItemConfig.SearchAll(res.cmd.arg_item.id);
				if (basei_item != null)
				{
					// 実際にくれようとしているアイテムが、最大数を超えていないか.
					if (PlayDataManager.InventoryStatus.GetItemNum(basei_item.item_id) + (ulong)res.cmd.arg_item.num < basei_item.stack_max)
					{
						INVENTORY_HANDLE[] handles = PlayDataManager.InventoryStatus.AddItem(basei_item.item_id, (uint)res.cmd.arg_item.num, ADD_ITEM_ATTR_BIT.NONE);
						if (handles != null)
						{
							// The server id is copied onto the equip data of the first returned
							// handle only.
							GDDInventoryStatus.EquipData icon_data								= PlayDataManager.InventoryStatus.GetEquipData(handles[0]);
							if (icon_data != null)
							{
								icon_data.srv_id				= res.cmd.arg_item.srv_id;
							}
						}
					}
				}
			}
			break;
		}

		// The save runs after every local change and before the loop changes.
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL,true);

		// 終了指示.
		this.m_state					= State.End;
		// Top receives four values here, in this order, unlike the one value sent by the Back
		// button.
		base.ChangeLoop(Loop.Top,
						new object[]{
								this.m_behavior,
								this.m_behavior_param,
								this.m_behavior_action,
								this.m_behavior_command}
						);
	}

	#endregion

	#region private var

	// 調べたコマンドリスト.
	private NodeData[]						m_node_list		= null;				// ノードのリスト.

	// 制御変数.
	private State							m_state			= State.Select;		// 現在の状態.
	private MenuRoyalRoomLoop.SelectBehavior m_behavior		= SelectBehavior.None;	// どのような動きをするか.
	private object							m_behavior_param= null;
	private GDSPrincessConfig.CmdData		m_behavior_command	= null;			// 動きがあるならどのコマンドを使用したか.
	private GDSPrincessConfig.ActData		m_behavior_action	= null;			// 動きがあるならどのアクションか.
	private int								m_sel_idx		= 0;				// 選択したコマンド.

	#endregion
}
