/*
 * Runs the menu screen for parting with party members. It builds one status card per offset slot
 * for the members after party index 0, and fades and slides the panel in and out. When a member
 * button is clicked, it runs a confirm, remove and result dialog sequence, which can be followed
 * by a friend-request dialog. Every animation and sequence runs on one private Coroutiner that
 * Update advances each frame, so none of them progress while this component is not updating. The
 * clicked slot reaches the sequence through m_outmember_idx. Setup, which Show calls, has to run
 * before the cards and colliders match the current party.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


//!
// 冒険の手帳「メニュー」-「仲間と別れる」

public class MenuPartyOut : MonoBehaviour
{
	//---------------------------------------------------------------------------
	[Serializable]
	public class ObjectSet_PartyOut
	{
		//!< メニューパネル
		public UIPanel		m_PartyOutPanel;
		//!< メニュー表示に係るオブジェクトのルート
		public GameObject	m_MemberRoot;
		//!< メニュー操作「戻るボタン」
		public GameObject	m_BackButton;
		//!< 参照用
		public Transform[]	m_Offsets;
		//!< 参照用
		public Collider[]	m_Colliders;
		//!< Topの黒い帯（下側）
		public GameObject	m_TopBlackBoard_B;
		//!< Topの黒い帯（上側）
		public GameObject	m_TopBlackBoard_T;
		//!< 参照用
		public UILabel[]	m_SkipLabels;
		//!< 参照用
		public UILabel[]	m_RodinLabels;
		//!< 親
		public Transform	m_Parent;
	}

	/// <summary>
	/// Options for Show and Setup; a null SetupParam leaves fonts, parent, position and the cancel
	/// callback as they are.
	/// </summary>
	public class SetupParam
	{
		public UIFont			m_FontSkip24;
		public UIFont			m_FontRodin24;
		public Transform		m_Parent;
		public Action			m_OnClickCancel;
		/// <summary>
		/// Vector3.zero is read as "keep the current position", so this field cannot place the menu
		/// exactly at the origin.
		/// </summary>
		public Vector3			m_localPos = Vector3.zero;
	}
	

	//=========================================================================
	//!< 読み込み先（TouchWaitWindow）
	private const string MENU_RES_TOUCH_WAIT_WIN = "TouchWaitWindow";
	//!< 読み込み先（YesNoWindow）
	private const string MENU_RES_YES_NO_WIN = "YesNoWindow";
	//!< 読み込み先
	private const string MENU_RES_MAIN_STATUS = "MainMenuMyCharaMainStatus";

	//キャンセルボタンが押されたときの挙動
	public Action m_OnClickCancel;
	//!< 仲間と別れたときのイベント.
	public Action m_OnOutMember;
	//---------------------------------------------------------------------------
	//!< 各オブジェクト参照
	[SerializeField] private ObjectSet_PartyOut	m_ObjectSet = new ObjectSet_PartyOut();
	//!< パーティキャラのステータス
	private List<MenuMyCharaMainStatus>		m_MainStatusList	= new List<MenuMyCharaMainStatus>();
	//!< コルーチン
	private Coroutiner						m_coroutine			= new Coroutiner();
	//!< 参照用、仲間と別れる実行シーケンスで使用
	private int								m_outmember_idx		= -1;
	
	//---------------------------------------------------------------------------
	//!< プロパティ「キャラ詳細メニューパネル」
	public UIPanel	PartyOutPanel
	{
		get { return m_ObjectSet.m_PartyOutPanel; }
	}
	//!< プロパティ「メニューの操作に関わるオブジェクト参照情報」
	public ObjectSet_PartyOut ObjSet
	{
		get { return m_ObjectSet; }
	}
	//!< プロパティ「上部の黒い帯を使うかどうか」
	public bool UseTopBlackBoard_B
	{
		get;
		set;
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	更新処理
	 */
	private void Update()
	{
		// This is the single pump for everything started on m_coroutine (show/hide tweens, the
		// party-out sequence and the friend-request sequence); each call advances them one step.
		m_coroutine.MoveNext();
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	メニュー用リソース読み込み
	 */
	public IEnumerator LoadResource()
	{
		// Queues the status-card prefab, then the loop yields until the resource manager reports
		// all pending loads done, which can include loads started elsewhere.
		MenuResourceManager.LoadResource(MENU_RES_MAIN_STATUS, 0);

		while (!MenuResourceManager.IsLoadedResourceAll())
		{
			yield return null;
		}

		yield break;
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	メニュー用リソースアンロード
	 */
	public IEnumerator UnloadResource()
	{
		// Releases only the status-card prefab queued by LoadResource; the dialog prefabs are not
		// released here.
		MenuResourceManager.RemoveResource(MENU_RES_MAIN_STATUS);

		yield break;
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	MenuTouchWaitWindow
	 * @brief	タッチ待ちのウィンドウを生成
	 */
	private MenuTouchWaitWindow	CreateTouchWaitWindow()
	{
		MenuTouchWaitWindow	window = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>(MENU_RES_TOUCH_WAIT_WIN);
		// The dialog is reset with a null parent, so it sits outside this menu's hierarchy.
		Common.Utility.ResetTransform(window.transform, null);
		return window;
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	MenuYesNoWindow
	 * @brief	Yes／Noウィンドウを生成
	 */
	private MenuYesNoWindow	CreateYesNoWindow()
	{
		MenuYesNoWindow		window	= MenuResourceManager.CreateGameObject<MenuYesNoWindow>(MENU_RES_YES_NO_WIN);
		Common.Utility.ResetTransform(window.transform, null);
		return window;
	}


	//-------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	MenuMyCharaMainStatus
	 * @brief	キャラクターステータスを生成
	 */
	private MenuMyCharaMainStatus	CreateMainStatus()
	{
		MenuMyCharaMainStatus		status	= MenuResourceManager.CreateGameObject<MenuMyCharaMainStatus>(MENU_RES_MAIN_STATUS);
		// First placed under this menu; Setup re-parents the card to its offset slot right after
		// creation.
		Common.Utility.ResetTransform(status.transform, this.transform);
		// The true flag includes inactive children, so every UIPanel inside the prefab is removed
		// and the card's widgets no longer belong to panels of their own.
		UIPanel []					panels	= status.GetComponentsInChildren<UIPanel>(true);
		foreach (UIPanel panel in panels)
		{
			Destroy(panel);
		}
		return status;
	}
	
	
	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	セットアップ
	 */
	public void	Setup(SetupParam _param = null)
	{
		// Cards are built once per offset and reused; PartyOutCleaning empties the list, so the
		// next Setup builds fresh ones.
		if (m_MainStatusList.Count == 0)
		{
			for (int i = 0; i < m_ObjectSet.m_Offsets.Length; i++)
			{
				MenuMyCharaMainStatus			status	= CreateMainStatus();
				Common.Utility.ResetTransform(status.transform, m_ObjectSet.m_Offsets[i].transform);
				m_MainStatusList.Add(status);
			}
		}
		for (int i = 0; i < m_MainStatusList.Count; i++)
		{
			// Slot i shows party member i+1, so party index 0 never gets a card. Example: with
			// PartyNum 2 and two offsets, slot 0 shows member 1 and slot 1 (member 2) is hidden.
			int		partyMemberIndex	= i + 1;
			bool	partyMemberActive	= partyMemberIndex < PlayDataManager.PlayerData.PartyNum;
			if (partyMemberActive)
			{
				GDDCharaStatus	charaStatus		= PlayDataManager.PlayerData.PartyStatus[partyMemberIndex];
				EasyCapCtx		charaCapCtx		= CharaManager.GetMainCharaCapCtx(true, (uint)partyMemberIndex);
				m_MainStatusList[i].UpdateParametor(charaStatus, charaCapCtx, true);
			}
			m_MainStatusList[i].SetMenuHide(!partyMemberActive);

			// The slot's collider follows the same flag, so a hidden card cannot be clicked;
			// m_Colliders needs at least as many entries as m_Offsets.
			m_ObjectSet.m_Colliders[i].enabled	= partyMemberActive;
		}

		//フォント反映
		if (_param != null)
		{
			foreach (UILabel label in m_ObjectSet.m_SkipLabels)
			{
				label.font	= _param.m_FontSkip24;
			}
			foreach (UILabel label in m_ObjectSet.m_RodinLabels)
			{
				label.font	= _param.m_FontRodin24;
			}
			//親変更
			if (_param.m_Parent)
			{
				m_ObjectSet.m_Parent = _param.m_Parent;
				Common.Utility.ResetTransform(this.transform, _param.m_Parent);
				// After re-parenting, each widget is told its parent changed so it re-resolves its
				// panel under the new parent.
				UIWidget[] allWidgets	= this.GetComponentsInChildren<UIWidget>();
				foreach(UIWidget aWidget in allWidgets)
				{
					aWidget.ParentHasChanged();
				}
			}
			//位置設定
			if (_param.m_localPos != Vector3.zero)
			{
				this.transform.localPosition = _param.m_localPos;
			}
			//キャンセルボタン押下時の振る舞い
			m_OnClickCancel = _param.m_OnClickCancel;

		}

		//仲間と別れるメニューではTopの黒い帯を出します
		if (UseTopBlackBoard_B && m_ObjectSet.m_TopBlackBoard_B)
		{
			// Turned on only when the caller set UseTopBlackBoard_B and the object is assigned;
			// PartyOutCleaning turns it off under the same condition.
			m_ObjectSet.m_TopBlackBoard_B.SetActive(true);
		}
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	仲間と別れるのクリーン
	 */
	public void	PartyOutCleaning()
	{
		if(m_MainStatusList != null)
		{
			foreach(var obj in m_MainStatusList)
			{
				// Unity's equality also treats already destroyed cards as null, so they are
				// skipped.
				if(obj == null)continue;
				Destroy(obj.gameObject);
			}

			// Emptying the list makes the next Setup recreate the cards.
			m_MainStatusList.Clear();
		}

		//仲間と別れるメニューで出したTopの黒い帯を消します
		if (UseTopBlackBoard_B && m_ObjectSet.m_TopBlackBoard_B)
		{
			m_ObjectSet.m_TopBlackBoard_B.SetActive(false);
		}
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	メニュー開く
	 */
	public IEnumerator	Show(SetupParam _param = null)
	{
		// セットアップ
		Setup(_param);

		// 開くメニュー＆黒背景フェードイン
		m_coroutine.StartImmediate(SlideInToUp(m_ObjectSet.m_MemberRoot));
		// The slide is started without waiting; only the fade is awaited, so Show ends when the
		// 0.2-second fade ends.
		yield return m_coroutine.StartChildImmediate(FadeIn(m_ObjectSet.m_PartyOutPanel.gameObject));
	}
	

	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	メニューを閉じる
	 */
	public IEnumerator	Hide()
	{
		// 開く・閉じる黒背景フェードアウト＆メニュー
		m_coroutine.StartImmediate(SlideOutToDown(m_ObjectSet.m_MemberRoot));
		// Cleanup waits for the fade, so the cards are destroyed only after the panel has faded
		// out.
		yield return m_coroutine.StartChild(FadeOut(m_ObjectSet.m_PartyOutPanel.gameObject));

		//仲間と別れるのクリーン
		PartyOutCleaning();
	}

	
	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	仲間と別れる実行
	 */
	private IEnumerator	Sequence_PartyOut_Exe()
	{
		Debug.Log("[女将メニュー]仲間と別れる実行シーケンス開始");

		//protect
		if (m_outmember_idx <= 0 || m_outmember_idx >= PlayDataManager.PlayerData.PartyNum)
		{
			yield break;
		}

		GDDCharaStatus	status 		= PlayDataManager.PlayerData.PartyStatus[m_outmember_idx];
		string 			member_name	= status.Name;
		string 			player_id	= status.PlayerID;

		//上部の黒いスペース
		m_ObjectSet.m_TopBlackBoard_T.SetActive(true);

		//ウィンドウ
		MenuYesNoWindow		yn_win			= CreateYesNoWindow();
		MenuTouchWaitWindow	wait_win		= CreateTouchWaitWindow();
		// Both dialogs are created up front and registered as one layer; every path past the guard
		// destroys them and pops the layer together at the end.
		MenuLayerManager.IncLayer(true, yn_win.gameObject, wait_win.gameObject);

		//YesNO表示
		string	bar_out_confirm	= GameDataManager.SystemText.SearchTextString("bar_out_confirm");
		yn_win.WinText.text		= string.Format(bar_out_confirm, member_name);	// 「{0}と別れますか？」
		yield return m_coroutine.StartChild(yn_win.ShowWindow());

		// The member type is read here while the index still points at the chosen member.
		GDDCharaStatus.PARTY_CHARA_TYPE	type		= PlayDataManager.PlayerData.PartyStatus[m_outmember_idx].PartyCharaType;
		bool	is_ok	= false;
		if (yn_win.Result)
		{
			// RemovePartyMember reports success through the callback; is_ok stays false if the
			// player answered No.
			yield return m_coroutine.StartChild
				(
					MenuGameDataUtil.RemovePartyMember
						(
							 m_outmember_idx
							,(bool b)=>{ is_ok = b; }
						)
				);
			if (is_ok)
			{
				//メインの子キャラは整理する
				for (int i = m_outmember_idx; i < 2; i++)
				{
					CharaManager.ChangeMainCharaIndex((uint)i, (uint)(i + 1));
				}
				// Destroys every main-character slot from the current PartyNum up to 2; with
				// PartyNum 2, only slot 2 is destroyed.
				for (int i = PlayDataManager.PlayerData.PartyNum; i < 3; i++)
				{
					CharaManager.DestroyMainChara((uint)i, true);
				}
			}
			
			//メインステータスの更新
			Setup();
			
			// ウィンドウで結果を表示
			if (is_ok)
			{
				string	bar_out_result	= GameDataManager.SystemText.SearchTextString("bar_out_result");
				wait_win.WinText.text	= string.Format(bar_out_result, member_name);	// 「{0}と別れました」
				yield return m_coroutine.StartChild(wait_win.Show());
			}
		}
		//フレンド申請を許可する場合は、フレンドかどうかを調べる
		if (is_ok && type == GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC)
		{
			int task_id = NetTask.Regist(
				Net.ActionApi.FriendStored_get_friendship(
					new Net.FriendStoredAction.RequestParam_get_friendship { player_id = player_id }
				)
			);
			while (!NetTask.IsDone(task_id)) yield return null;
			var res
				= Net.ActionApi.FriendStored_get_friendshipResponse(NetTask.GetResult(task_id));

			//フレンドじゃないなら
			if (res.friendship_info.status_cd == Net.ApiCommonData.
						FriendshipInfo.FriendState.Other
				|| res.friendship_info.status_cd == Net.ApiCommonData.
						FriendshipInfo.FriendState.None)
			{
				//申請を確認するシーケンス

				yield return m_coroutine.StartChild(PlaySendFriendRequest(player_id, member_name));
			}
		}

		//上部の黒いスペース
		m_ObjectSet.m_TopBlackBoard_T.SetActive(false);

		//ウィンドウ
		GameObject.Destroy(yn_win.gameObject);
		GameObject.Destroy(wait_win.gameObject);
		MenuLayerManager.DecLayer();
		

		Debug.Log("[女将メニュー]仲間と別れる実行シーケンス終了");

		//追加の支配人コールの対応
		if (is_ok && null != m_OnOutMember)
		{
			m_OnOutMember();
		}

		yield break;
	}

	//---------------------------------------------------------------------------
	/*!
	 * @param	_player_id	退団したメンバーのプレイヤーID
	 * @param	_name		名前
	 * @return	なし
	 * @brief	仲間と別れるのフレンド申請送信
	 */
	private IEnumerator	PlaySendFriendRequest(string _player_id, string _name)
	{
		// An empty ID exits before any window, layer or top band is touched, so nothing needs
		// undoing.
		if (string.IsNullOrEmpty(_player_id))
		{
			yield break;
		}

		string confirm_msg = null;
		string result_msg = null;

		//上部の黒いスペース
		m_ObjectSet.m_TopBlackBoard_T.SetActive(true);

		//ウィンドウ
		MenuYesNoWindow		yn_win			= CreateYesNoWindow();
		MenuTouchWaitWindow	wait_win		= CreateTouchWaitWindow();
		MenuLayerManager.IncLayer(true, yn_win.gameObject, wait_win.gameObject);

		confirm_msg = GameDataManager.SystemText.SearchTextString("bar_friend_single_confirm");
		confirm_msg = string.Format(confirm_msg, _name);
		result_msg = GameDataManager.SystemText.SearchTextString("bar_friend_single_result");
		result_msg = string.Format(result_msg, _name);

		//YesNO表示
		yn_win.WinText.text		= confirm_msg;
		yield return m_coroutine.StartChild(yn_win.ShowWindow());
		
		//はいを選んだ場合は申請する.
		if (yn_win.Result)
		{
			//操作を無効にして.
			GameManager.DisableUIControl();

			Net.ActionTask task = new Net.ActionTask();
			var res_list	= new List<Net.FriendStoredAction.ResponseParam_want_to_be_friends>();
			int task_id = NetTask.Regist(
				Net.ActionApi.FriendStored_want_to_be_friends(
					new Net.FriendStoredAction.RequestParam_want_to_be_friends
					{
						player_id = _player_id
					}
				),
				_not_show_err : true
			);
			while (!NetTask.IsDone(task_id)) yield return null;
			var res	= Net.ActionApi.FriendStored_want_to_be_friendsResponse(NetTask.GetResult(task_id));
			NetTask.Unregist(task_id);
			
			//エラー
			if (!res.is_ok)
			{
				// On failure the prepared success text is replaced by the message looked up from
				// the error code.
				result_msg = GnUtil.GetErroCodeSystemText(res.error_code);
			}
			
			//結果を通知.
			wait_win.WinText.text	= result_msg;
			wait_win.IsAutoResize	= true;
			yield return m_coroutine.StartChild(wait_win.Show());

			GameManager.EnableUIControl();
		}

		//上部の黒いスペース
		m_ObjectSet.m_TopBlackBoard_T.SetActive(false);

		//ウィンドウ
		GameObject.Destroy(yn_win.gameObject);
		GameObject.Destroy(wait_win.gameObject);
		MenuLayerManager.DecLayer();
		
		yield break;
	}

	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	イベント通知（メンバー１：別れる）
	 */
	private void		OnOutMemberClick_1()
	{
		// Button 1 maps to party index 1, which matches Setup's offset where card slot 0 shows
		// member 1.
		m_outmember_idx	= 1;
		m_coroutine.Start(Sequence_PartyOut_Exe());
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	イベント通知（メンバー２：別れる）
	 */
	private void		OnOutMemberClick_2()
	{
		m_outmember_idx	= 2;
		m_coroutine.Start(Sequence_PartyOut_Exe());
	}


	//---------------------------------------------------------------------------
	/*!
	 * @param	なし
	 * @return	なし
	 * @brief	イベント通知（キャンセル）
	 */
	private void		OnClickCancel()
	{
		if (null != m_OnClickCancel)
		{
			m_OnClickCancel();
		}
	}

	/// <summary>
	/// Adds or reuses a TweenAlpha, plays it and yields until onFinished fires. The callback
	/// removes the tween component, so the next fade starts on a fresh one. If no tween is
	/// obtained, the coroutine ends at once.
	/// </summary>
	private IEnumerator		Fade(GameObject _obj, float _from, float _to, float _duration, UITweener.Method _method)
	{
		TweenAlpha	ta	= GameManager.AddComponentNoDuplication<TweenAlpha>(_obj);
		if (ta)
		{
			bool	wait	= true;
			ta.enabled		= true;
			ta.from			= _from;
			ta.to			= _to;
			ta.duration		= _duration;
			ta.method		= _method;
			ta.onFinished	= (UITweener _tw)=>{Destroy(_tw);wait=false;};

			ta.Play(true);

			while (wait)
			{
				yield return null;
			}
		}
	}

	private IEnumerator		FadeIn(GameObject _obj)
	{
		// Alpha goes from 0 to 1 over 0.2 seconds, linearly.
		yield return m_coroutine.StartChildImmediate(Fade(_obj, 0.0f, 1.0f, 0.2f, UITweener.Method.Linear));
	}

	private IEnumerator		FadeOut(GameObject _obj)
	{
		yield return m_coroutine.StartChildImmediate(Fade(_obj, 1.0f, 0.0f, 0.2f, UITweener.Method.Linear));
	}

	private IEnumerator		Slide(GameObject _obj, Vector3 _from, Vector3 _to, float _duration, UITweener.Method _method)
	{
		TweenPosition	tp	= GameManager.AddComponentNoDuplication<TweenPosition>(_obj);
		if (tp)
		{
			bool	wait		= true;
			tp.enabled			= true;
			tp.from				= _from;
			tp.to				= _to;
			tp.duration			= 0.2f;
			tp.method			= _method;
			tp.onFinished	= (UITweener _tw)=>{Destroy(_tw);wait=false;};

			tp.Play(true);

			while (wait)
			{
				yield return null;
			}
		}
	}

	private IEnumerator		SlideInToUp(GameObject _obj)
	{
		Vector3	to		= _obj.transform.localPosition;
		// The current position is the resting place; the object starts 30 units below it and rises
		// with EaseOut.
		Vector3	from	= to + Vector3.down * 30.0f;
		yield return m_coroutine.StartChildImmediate(Slide(_obj, from, to, 0.2f, UITweener.Method.EaseOut));
	}

	private IEnumerator		SlideOutToDown(GameObject _obj)
	{
		Vector3	from	= _obj.transform.localPosition;
		// Mirror of SlideInToUp: the object sinks 30 units below where it currently is, with
		// EaseIn.
		Vector3	to		= from + Vector3.down * 30.0f;
		yield return m_coroutine.StartChildImmediate(Slide(_obj, from, to, 0.2f, UITweener.Method.EaseIn));
	}

}
