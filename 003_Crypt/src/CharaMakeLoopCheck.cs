/*
 * Runs the final confirmation step of character making. OnSetup caches the confirmation panels
 * from m_main. OnStart fills the cost and count labels, resets panel visibility, picks the ending
 * panel for CharaMakeLogic.MenuMode, builds a 13-icon summary of the current make data and slides
 * the check menu in. Finish hides the summary window before showing that ending panel, and Back
 * fades out to the Body, Name or Job loop depending on mode. FinishCharaMake spends money or a
 * ticket according to mode, sends the avatar update request and then starts the mode's completion
 * flow.
 */
using System;
using System.Collections.Generic;
/// <summary>
/// プレイヤー作成ループ クラス.
/// </summary>
public class CharaMakeLoopCheck : CharaMakeLoop
{
	/// <summary>
	/// Summary icons created by BuildIcon, one per appearance setting in a fixed slot order from
	/// sex (0) to voice (12); OnEnd destroys their game objects and sets this back to null.
	/// </summary>
	protected CharaMakeItem[] m_icon_list;
	/// <summary>
	/// Text and Yes/No labels that ShowFinishWindow puts on the final-confirmation panel; they
	/// start empty here.
	/// </summary>
	protected string m_check_text = string.Empty;
	protected string m_check_yes = string.Empty;
	protected string m_check_no = string.Empty;
	protected UIPanel m_panel_end1;
	protected UIPanel m_panel_end2;
	protected UIPanel m_panel_end3;
	/// <summary>
	/// Ending panel for the current mode, chosen in OnStart: end1 for Normal and Prorogue, end2 for
	/// MemoryDome, end3 for any other mode; OnFinishButtonClick opens it after the summary window
	/// hides.
	/// </summary>
	protected UIPanel m_panel_cur_end;
	protected UIPanel m_panel_icon;
	protected UIPanel m_panel_win;

	/// <summary>
	/// セットアップ
	/// </summary>
	public override void OnSetup()
	{
		base.OnSetup ();
		// Panels are cached once from m_main so that every later show and hide call works on the
		// same instances.
		this.m_panel_end1 = m_main.MakeCheckEnd1Panel;
		this.m_panel_end2 = m_main.MakeCheckEnd2Panel;
		this.m_panel_end3 = m_main.MakeCheckEnd3Panel;
		this.m_panel_icon = m_main.MakeCheckIconPanel;
		this.m_panel_win = m_main.MakeCheckWindowPanel;
	}
	
	/// <summary>
	/// 開始.
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();

		// Labels show the style-change cost, the player's current money and, through the
		// <REMAKE_NUM> placeholder of the cm_check_style text, the held count of the item looked
		// up on the next line.
		m_main.UseCoinNumLabel.text = GameDataManager.OutSideParam.Param.style_change_money.ToString();
		m_main.UseCoinHaveLabel.text = PlayDataManager.PlayerData.Money.ToString();
		uint remake_num = PlayDataManager.InventoryStatus.GetItemNum(61800011u);
		m_main.RemakeTicketNumLabel.text = GameDataManager.SystemText.SearchTextString("cm_check_style", 1).Replace("<REMAKE_NUM>", remake_num.ToString());

		// Every ending panel starts hidden and inactive, while the summary icon and window panels
		// start fully visible at scale one, so entering this loop again after a hide animation
		// begins from a known state.
		this.m_panel_end1.alpha = 0;
		this.m_panel_end2.alpha = 0;
		this.m_panel_end3.alpha = 0;
		this.m_panel_icon.alpha = 1;
		this.m_panel_win.alpha = 1;
		this.m_panel_end1.gameObject.SetActive(false);
		this.m_panel_end2.gameObject.SetActive(false);
		this.m_panel_end3.gameObject.SetActive(false);
		this.m_panel_icon.gameObject.SetActive(true);
		this.m_panel_win.gameObject.SetActive(true);
		this.m_panel_icon.transform.localScale = UnityEngine.Vector3.one;
		this.m_panel_win.transform.localScale = UnityEngine.Vector3.one;
		this.m_panel_icon.alpha = 1;
		this.m_panel_win.alpha = 1;
		if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Normal || CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Prorogue){
			this.m_panel_cur_end = this.m_panel_end1;
		}
		else if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome){
			this.m_panel_cur_end = this.m_panel_end2;
		}
		else{
			this.m_panel_cur_end = this.m_panel_end3;
		}

		// Finish and cancel buttons are enabled on entry; OnEnd disables them again.
		this.SetMakeCheckButtonEnable(true);

		m_main.MainChara.CameraIndex = 1;
		m_main.MainChara.SendMessage("OnZoomOutEvent");
		this.BuildIcon();
		this.SlideIn(m_main.CheckMenuNull, 1);
	}
	
	/// <summary>
	/// 終了.
	/// </summary>
	public override void OnEnd()
	{
		this.SetMakeCheckButtonEnable(false);
		m_main.MainChara.IsControl = true;
		// Setting the list to null after destroying it means a second OnEnd, or an OnEnd before
		// BuildIcon has run, skips the loop.
		if(this.m_icon_list != null){
			foreach(CharaMakeItem item in this.m_icon_list){
				UnityEngine.GameObject.Destroy(item.gameObject);
			}
			this.m_icon_list = null;
		}
		// Base OnEnd runs last, after the buttons are disabled and the icons destroyed.
		base.OnEnd();
	}

	/// <summary>
	/// 決定ボタンクリック.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnFinishButtonClick(UnityEngine.GameObject _obj)
	{
		// Outside Normal mode, confirming requires the edited data to differ from the player's
		// stored CharaMake; unchanged data only shows the cm_check_error touch window and the
		// screen stays as it is.
		if(CharaMakeLogic.MenuMode != CharaMakeLogic.Mode.Normal && !this.IsCheckMakeDiff()){
			// エラー
			m_main.TouchWin.ResetParam();
			m_main.TouchWin.IsUseDark = true;
			m_main.TouchWin.WinText.text = GameDataManager.SystemText.SearchTextString("cm_check_error");
			this.ShowTouchWaitWin();
		}
		else{
			// The ending panel is opened from the hide animation's completion callback, so the
			// summary window is fully hidden before the final-confirmation panel appears.
			base.OnFinishButtonClick(_obj);
			this.HideMakeCheckWindow(()=>{
				this.ShowFinishWindow(this.m_panel_cur_end);
			});
		}
	}

	/// <summary>
	/// 戻る.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnBackButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnBackButtonClick(_obj);
		// Back target depends on mode: MemoryDome returns to Body, Remake to Name, and every other
		// mode to Job; after the fade-out, each resets the target menu to shown and the check menu
		// to hidden before changing loop.
		if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome){
			System.Action _action = ()=>{
				m_main.ResetMenuPos(m_main.ListMenuNull, true);
				m_main.ResetMenuPos(m_main.CheckMenuNull, false);
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Body, false);
				};
			// Coroutines running on m_main are stopped before the fade starts, so none of them
			// keep running during the loop change.
			m_main.StopAllCoroutines();
			this.FadeOut(_action);
		}
		else if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake){
			System.Action _action = ()=>{
				m_main.ResetMenuPos(m_main.NameMenuNull, true);
				m_main.ResetMenuPos(m_main.CheckMenuNull, false);
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Name, false);
				};
			m_main.StopAllCoroutines();
			this.FadeOut(_action);
		}
		else{
			System.Action _action = ()=>{
				m_main.ResetMenuPos(m_main.JobMenuNull, true);
				m_main.ResetMenuPos(m_main.CheckMenuNull, false);
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Job, false);
				};
			m_main.StopAllCoroutines();
			this.FadeOut(_action);
		}
	}

	/// <summary>
	/// YesNoめででの Yesが押された時
	/// </summary>
	public override void OnCheckYesButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnCheckYesButtonClick (_obj);
	}
	public override void OnCheckYes2ButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnCheckYes2ButtonClick (_obj);
	}
	public override void OnCheckNoButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnCheckNoButtonClick (_obj);
		
	}

	/// <summary>
	/// 作成内容が現在の設定と異なるか.
	/// </summary>
	/// <returns>異なる場合 true.</returns>
	protected bool IsCheckMakeDiff()
	{
		// True when the data assembled across the loops compares unequal, under the != operator of
		// these types, to the player's stored CharaMake; OnFinishButtonClick uses it to block
		// unchanged submissions outside Normal mode.
		return m_main.GetLoopMakeData() != PlayDataManager.PlayerData.PlayerStatus.CharaMake;
	}

	/// <summary>
	/// 作成終了
	/// </summary>
	/// <param name="_fail_dlg">失敗時処理.</param>
	protected System.Collections.IEnumerator FinishCharaMake(System.Action _fail_dlg)
	{
		// UI input stays disabled while money or a ticket is spent and the avatar request is in
		// flight; it is enabled again before the result is handled.
		GameManager.DisableUIControl();
		bool is_ok = true;
		if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome){
			//メモリーダイブ時はここでお金を消費する
			PlayDataManager.PlayerData.Money -= GameDataManager.OutSideParam.Param.style_change_money;
			if(PlayDataManager.PlayerData.Money < 0){
				PlayDataManager.PlayerData.Money  = 0;
			}
		}
		else if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake){
			//リメイク用にリメイクチケットを消費する
			MenuNetBehaviour netbehaviour = new MenuNetBehaviour(m_main.gameObject);
			netbehaviour.Run(MenuGameDataUtil.UseCharacterRemakeTicket());
			while(netbehaviour.CheckBusy() == true){
				yield return null;
			}
			if(netbehaviour.IsError() == true){
				//メッセージ表示
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
				while(NetTask.IsShowMessageEx() == true){
					yield return null;
				}
				is_ok = false;
			}
		}
		bool is_result = false;
		if(is_ok == true){
			//アバター変更開始
			CharaMakeData charaMakeData = m_main.GetLoopMakeData();
			Net.ActionTask actiontask = new Net.ActionTask();
			Net.AvatarStoredAction.RequestParam_update_avatar request = new Net.AvatarStoredAction.RequestParam_update_avatar();
			request.hair_type = charaMakeData.m_parts_hair;
			request.hair_color_type = charaMakeData.m_color_hair;
			request.face_type = charaMakeData.m_parts_outline;
			request.eyebrow_type = charaMakeData.m_parts_brow;
			request.eye_type = charaMakeData.m_parts_eye;
			request.mouth_type = charaMakeData.m_parts_mouth;
			request.lip_type = charaMakeData.m_color_lip;
			request.special_type = charaMakeData.m_parts_special;
			request.skin_type = charaMakeData.m_color_skin;
			request.eye_color_type = charaMakeData.m_color_eye;
			request.voice = charaMakeData.m_voice_no;
			request.eye_offset_x = charaMakeData.m_offset_eye_x;
			request.eye_offset_y = charaMakeData.m_offset_eye_y;
			request.brow_offset_x = charaMakeData.m_offset_brow_x;
			request.brow_offset_y = charaMakeData.m_offset_brow_y;
			request.body_type = charaMakeData.m_body_type;
			request.gender = charaMakeData.m_sex_type;
			// Gold is sent only in MemoryDome mode, matching the local deduction above.
			request.gold = CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome ? GameDataManager.OutSideParam.Param.style_change_money : 0;
			// Remake and MemoryDome keep the player's current job; other modes send the job chosen
			// in the Job loop.
			if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake || CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome){
				request.job = (Net.ApiCommonData.JobType)PlayDataManager.PlayerData.PlayerStatus.CurJobID;
			}
			else{
				request.job = (Net.ApiCommonData.JobType)m_main.GetLoopValU(CharaMakeLogic.Loop.Job);
			}
			request.char_name = m_main.MainChara.CharaName;
			request.age_cd = (int)PlayDataManager.AgeConfig;
			// The request is registered before the job-select effect starts, so the network call
			// and the effect run at the same time and the code then waits for both.
			int taskKey = NetTask.Regist(Net.ActionApi.AvatarStored_update_avatar(request));
			if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Normal || CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Prorogue){
				//職業選択終了の演出が終わるまで待つ
				bool is_play = true;
				m_main.StartCoroutine(CharaMakeLogic.JobSelectFinish(m_main.MainChara, ()=>{
							is_play = false;
						})
				);
				while(is_play == true){
					yield return null;
				}
			}
			while(NetTask.IsDone(taskKey) == false){
				yield return null;
			}
			Net.AvatarStoredAction.ResponseParam_update_avatar response = Net.ActionApi.AvatarStored_update_avatarResponse(NetTask.GetResult(taskKey));
			// A failed update shows the return-to-title message, waits for it to close, returns to
			// title and ends the coroutine here.
			if(response.is_ok == false){
				//ネット接続エラーのメッセージ表示
				NetTask.ShowMessageEx(false, NetTask.MessType.ReturnTitle);
				while(NetTask.IsShowMessageEx() == true){
					yield return null;
				}
				GameManager.ReturnToTitle();
				yield break;
			}
			is_result = response.is_ok;
			// The task is unregistered only after its result has been read.
			NetTask.Unregist(taskKey);
		}

		GameManager.EnableUIControl();

		if(is_result == false && _fail_dlg != null){
			_fail_dlg();
		}
		else{
			// Normal and Prorogue go straight to ShowFinish; MemoryDome and Remake first show a
			// touch window with cm_check_finish text 0 or 1 and start ShowFinish from its close
			// callback.
			if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Normal || CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Prorogue){
				m_main.StartCoroutine(m_main.ShowFinish());
			}
			else if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome){
				m_main.TouchWin.ResetParam();
				m_main.TouchWin.IsUseFadeOut = false;
				m_main.TouchWin.IsUseDark = true;
				m_main.TouchWin.WinText.text = GameDataManager.SystemText.SearchTextString("cm_check_finish", 0);
				this.ShowTouchWaitWin(()=>{
					m_main.StartCoroutine(m_main.ShowFinish());
				});
			}
			else if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake){
				m_main.TouchWin.ResetParam();
				m_main.TouchWin.IsUseFadeOut = false;
				m_main.TouchWin.IsUseDark = true;
				m_main.TouchWin.WinText.text = GameDataManager.SystemText.SearchTextString("cm_check_finish", 1);
				this.ShowTouchWaitWin(()=>{
					m_main.StartCoroutine(m_main.ShowFinish());
				});
			}
		}
		yield break;
	}

	/// <summary>
	/// 表示アイコン構築.
	/// </summary>
	protected void BuildIcon()
	{
		// Thirteen slots, one per summary item; each is created with a three-digit name such as
		// 005 and placed by GetMakeCheckIconPos for its index.
		this.m_icon_list = new CharaMakeItem[13];
		for(int i=0;i<this.m_icon_list.Length;i++){
			this.m_icon_list[i] = m_main.CreateItemIcon(i.ToString("d3"), (uint)i, 2).GetComponent<CharaMakeItem>();
			this.m_icon_list[i].transform.localPosition = m_main.GetMakeCheckIconPos(i);
		}
		GDSCharaMake charaMake = GameDataManager.CharaMake;
		CharaMakeData data = m_main.GetLoopMakeData();
		// Sex and body types are treated as 1-based here, since the lists are indexed at value
		// minus one.
		this.m_icon_list[0].CreateSex(SEX_SPR_LIST[data.m_sex_type-1], SEX_TEXT_LIST[data.m_sex_type-1]);
		int frame = 0;
		// Frame 1 is used only for sex type 2 with body type 3; the body sprite name joins sex,
		// body and 000, e.g. sex 1 with body 2 gives 12000.
		if(data.m_sex_type == 2 && data.m_body_type == 3){
			frame = 1;
		}
		this.m_icon_list[1].CreateBody(data.m_sex_type.ToString()+data.m_body_type.ToString()+"000", BODY_TEXT_LIST[data.m_body_type-1], frame);
		// Slots 2 to 7 show the hair, outline, brow, eye, mouth and special parts, each looked up
		// by ID in the chara-make data and drawn with its No.
		GDSCharaMake.PartsInfo info = charaMake.SearchParts(data.HairID);
		this.m_icon_list[2].CreateHair(info, (int)info.No);
		info = charaMake.SearchParts(data.OutlineID);
		this.m_icon_list[3].CreateFaceParts(info, (int)info.No);
		info = charaMake.SearchParts(data.BrowID);
		this.m_icon_list[4].CreateFaceParts(info, (int)info.No);
		info = charaMake.SearchParts(data.EyeID);
		this.m_icon_list[5].CreateFaceParts(info, (int)info.No);
		info = charaMake.SearchParts(data.MouthID);
		this.m_icon_list[6].CreateFaceParts(info, (int)info.No);
		info = charaMake.SearchParts(data.SpecialID);
		this.m_icon_list[7].CreateFaceParts(info, (int)info.No);
		// Slots 8 to 11 show the skin, hair, eye and lip colours, each with its own sprite list;
		// slot 12 shows the voice number.
		GDSCharaMake.ColorInfo.ColorData color = charaMake.SearchColorData(GDSCharaMake.ColorType.Skin, data.m_color_skin);
		this.m_icon_list[8].CreateColorParts(color, SKIN_COLOR_SPR_LIST);
		color = charaMake.SearchColorData(GDSCharaMake.ColorType.Hair, data.m_color_hair);
		this.m_icon_list[9].CreateColorParts(color, HAIR_COLOR_SPR_LIST);
		color = charaMake.SearchColorData(GDSCharaMake.ColorType.Eye, data.m_color_eye);
		this.m_icon_list[10].CreateColorParts(color, EYE_COLOR_SPR_LIST);
		color = charaMake.SearchColorData(GDSCharaMake.ColorType.Lip, data.m_color_lip);
		this.m_icon_list[11].CreateColorParts(color, LIP_COLOR_SPR_LIST);
		this.m_icon_list[12].CreateVoice(data.m_voice_no);
		// In MemoryDome mode every child widget and the icon sprite of slots 0, 1, 3 to 7 and 12
		// are tinted to 0.5 grey, leaving hair (2) and the four colour slots (8 to 11) at normal
		// colour.
		if(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome){
			//メモリーダイブの時は髪型と色以外のアイコンを暗くする
			System.Action<CharaMakeItem> set_dark = (x) => {
				foreach(UIWidget widget in x.GetComponentsInChildren<UIWidget>()){
					widget.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
				}
				x.IconSprite.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
			};
			set_dark(this.m_icon_list[0]);
			set_dark(this.m_icon_list[1]);
			set_dark(this.m_icon_list[3]);
			set_dark(this.m_icon_list[4]);
			set_dark(this.m_icon_list[5]);
			set_dark(this.m_icon_list[6]);
			set_dark(this.m_icon_list[7]);
			set_dark(this.m_icon_list[12]);
		}
	}

	/// <summary>
	/// 決定ボタンの使用可否.
	/// </summary>
	/// <param name="_is_enable">使用可否.</param>
	protected virtual void SetMakeCheckButtonEnable(bool _is_enable)
	{
		// Finish and cancel buttons are toggled together; when enabled the finish button gets the
		// sys_ok text with argument 1, when disabled an empty text and 0.
		if(_is_enable){
			m_main.SetButtonFinishEnable(true, "sys_ok", 1);
			m_main.SetButtonCanselEnable(true);
		}
		else{
			m_main.SetButtonFinishEnable(false, string.Empty, 0);
			m_main.SetButtonCanselEnable(false);
		}
	}

	/// <summary>
	/// 決定ボタンの使用可否.
	/// </summary>
	/// <param name="_is_enable">使用可否.</param>
	/// <param name="_text_yes">Yes用テキスト</param>
	/// <param name="_text_no">No用テキスト</param>
	protected virtual void SetFinishButtonEnable(bool _is_enable, string _text_yes, string _text_no)
	{
		// The Yes and No buttons of the final-confirmation panel are toggled together, with the
		// given labels or with empty labels when disabled.
		if(_is_enable){
			m_main.SetButtonCheckYes(true, _text_yes);
			m_main.SetButtonCheckNo(true, _text_no);
		}
		else{
			m_main.SetButtonCheckYes(false, string.Empty);
			m_main.SetButtonCheckNo(false, string.Empty);
		}
	}

	/// <summary>
	/// 各部ボタン選択ウィンドウを表示.
	/// </summary>
	/// <param name="_dlg">終了時処理.</param>
	protected void ShowMakeCheckWindow(System.Action _dlg = null)
	{
		// User events stay locked from here until the window panel's show animation (list index 0)
		// completes; that callback also enables the buttons and then calls _dlg, while the icon
		// panel animates alongside and its callback only restores its alpha.
		this.IsUserEventLock = true;
		this.m_panel_win.gameObject.SetActive(true);
		MenuCommonAnimation anim = this.m_panel_win.GetComponentInChildren<MenuCommonAnimation>();
		anim.BaseAlpha = 1.0f;
		anim.PlayListIndex = 0;
		anim.OnCompeteFunc = ()=>{
			this.m_panel_win.alpha = 1.0f;
			this.SetMakeCheckButtonEnable(true);
			this.IsUserEventLock = false;
			if(_dlg != null){
				_dlg();
			}
		};
		anim.RefreshTween();

		this.m_panel_icon.gameObject.SetActive(true);
		MenuCommonAnimation anim2 = this.m_panel_icon.GetComponentInChildren<MenuCommonAnimation>();
		anim2.BaseAlpha = 1.0f;
		anim2.PlayListIndex = 0;
		anim2.OnCompeteFunc = ()=>{
			this.m_panel_icon.alpha = 1.0f;
		};
		anim2.RefreshTween();
	}

	/// <summary>
	/// 各部ボタン選択ウィンドウを非表示.
	/// </summary>
	/// <param name="_dlg">終了時処理.</param>
	protected void HideMakeCheckWindow(System.Action _dlg = null)
	{
		// Buttons are disabled and events locked first, so no press lands while the hide animation
		// (list index 1) plays; _dlg runs only after the window panel has been made transparent
		// and deactivated.
		this.IsUserEventLock = true;
		this.SetMakeCheckButtonEnable(false);
		MenuCommonAnimation anim = this.m_panel_win.GetComponentInChildren<MenuCommonAnimation>();
		anim.BaseAlpha = 1.0f;
		anim.PlayListIndex = 1;
		anim.OnCompeteFunc = ()=>{
			this.m_panel_win.alpha = 0;
			this.m_panel_win.gameObject.SetActive(false);
			this.IsUserEventLock = false;
			if(_dlg != null){
				_dlg();
			}
		};
		anim.RefreshTween();

		MenuCommonAnimation anim2 = this.m_panel_icon.GetComponentInChildren<MenuCommonAnimation>();
		anim2.BaseAlpha = 1.0f;
		anim2.PlayListIndex = 1;
		anim2.OnCompeteFunc = ()=>{
			this.m_panel_icon.alpha = 0;
			this.m_panel_icon.gameObject.SetActive(false);
		};
		anim2.RefreshTween();
	}

	/// <summary>
	/// 最終確認ウィンドウを表示.
	/// </summary>
	/// <param name="_dlg">終了時処理.</param>
	protected void ShowFinishWindow(UIPanel _panel, System.Action _dlg = null)
	{
		// The given ending panel gets m_check_text on the final label; its Yes/No buttons receive
		// m_check_yes and m_check_no, and events unlock, only after the show animation completes.
		this.IsUserEventLock = true;
		_panel.gameObject.SetActive(true);
		m_main.FinalCheckLabel.text = this.m_check_text;
		MenuCommonAnimation anim = _panel.GetComponentInChildren<MenuCommonAnimation>();
		anim.BaseAlpha = 1.0f;
		anim.PlayListIndex = 0;
		anim.OnCompeteFunc = ()=>{
			_panel.alpha = 1.0f;
			this.SetFinishButtonEnable(true, this.m_check_yes, this.m_check_no);
			this.IsUserEventLock = false;
			if(_dlg != null){
				_dlg();
			}
		};
		anim.RefreshTween();
	}
	
	/// <summary>
	/// 最終確認ウィンドウを非表示.
	/// </summary>
	/// <param name="_dlg">終了時処理.</param>
	protected void HideFinishWindow(UIPanel _panel, System.Action _dlg = null)
	{
		// Yes/No are cleared and events locked first; after the hide animation the panel is made
		// transparent and deactivated, events unlock and _dlg is called.
		this.IsUserEventLock = true;
		this.SetFinishButtonEnable(false, string.Empty, string.Empty);
		MenuCommonAnimation anim = _panel.GetComponentInChildren<MenuCommonAnimation>();
		anim.BaseAlpha = 1.0f;
		anim.PlayListIndex = 1;
		anim.OnCompeteFunc = ()=>{
			_panel.alpha = 0;
			_panel.gameObject.SetActive(false);
			this.IsUserEventLock = false;
			if(_dlg != null){
				_dlg();
			}
		};
		anim.RefreshTween();
	}
}
