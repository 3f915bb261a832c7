/*
 * Runs a skill reset menu as an overlay. The static Play coroutine loads four prefabs,
 * instantiates this menu under the scene root, hides the menu bar and waits while the instance
 * stays active, then destroys it, removes the resources and restores the bar and input. Inside,
 * Update keeps the reset button enabled only while the player can pay, and a click asks for
 * confirmation, sends the reset request and then either shows a result and closes or restores the
 * menu. Closing means deactivating the game object, which ends the wait in Play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// スキルリセット屋
/// </summary>
public class TownResetSkill : MonoBehaviour
{
	public const string PREFAB_NAME		= "TownResetSkill";
	public const string FAIRY_COIN_PREFAB_NAME = "FairyCoin";

	[SerializeField] private UILabelGradation m_ResetSkillCoinNumLabel;
	[SerializeField] private UIPanel m_PartsPanel;
	[SerializeField] private GameObject m_Window;
	[SerializeField] private MenuCommonButton m_ResetSkillButton;
	[SerializeField] private GameObject m_TopNode;
	[SerializeField] private UIPanel m_FadePanel;

	private GameObject m_FairyCoin;

	// ウィンドウ
	private MenuYesNoWindow m_YesNoWindow;
	/// <summary>
	/// Created on first access from the YesNoWindow prefab that Play loads, parented to this menu
	/// and cached; returns null if the object cannot be created.
	/// </summary>
	public MenuYesNoWindow YesNoWindow {
		get {
			if (m_YesNoWindow != null) {
				return m_YesNoWindow;
			}
			GameObject obj = MenuResourceManager.CreateGameObject("YesNoWindow");
			if (obj == null) {
				return null;
			}
			m_YesNoWindow = obj.GetComponent<MenuYesNoWindow>();
			m_YesNoWindow.transform.parent = transform;
			return m_YesNoWindow;
		}
	}
	
	// 入力待ちウィンドウ(真っ黒板)
	private MenuTouchWaitWindow m_TouchWaitWindow;
	/// <summary>
	/// Same lazy creation and caching as YesNoWindow, for the TouchWaitWindow prefab.
	/// </summary>
	public MenuTouchWaitWindow TouchWaitWindow {
		get {
			if (m_TouchWaitWindow != null) {
				return m_TouchWaitWindow;
			}
			GameObject obj = MenuResourceManager.CreateGameObject("TouchWaitWindow");
			if (obj == null) {
				return null;
			}
			m_TouchWaitWindow = obj.GetComponent<MenuTouchWaitWindow>();
			m_TouchWaitWindow.transform.parent = transform;
			return m_TouchWaitWindow;
		}
	}

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{
	}

	// ----------------------------------------------------------------------------------------------------
	/// <summary>
	/// 終了時に呼ばれる関数
	/// </summary>
	void OnDestroy()
	{
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update()
	{
		// リセットスキルボタンの制御
		UpdateResetSkillButton();
	}

	private void UpdateResetSkillButton()
	{
		// Enabled only when coins reach reset_skill_fairy_coin_num and at least one learned skill
		// tip exists; e.g. 9 coins against a cost of 10 leaves the button disabled.
		bool result = (PlayDataManager.PlayerData.FairyCoin
		               >= GameDataManager.OutSideParam.Param.reset_skill_fairy_coin_num)
			&& (PlayDataManager.PlayerData.GetLearnedSkillTip() > 0);
		MenuUtil.ButtonAction(m_ResetSkillButton, result);
	}

	public bool CheckBusy()
	{
		// Play polls this; End clears it by deactivating the object.
		return gameObject.activeSelf;
	}

	/// <summary>
	/// 表示
	/// </summary>
	public IEnumerator Show() {
		GameObject coinObj = MenuResourceManager.CreateGameObject(FAIRY_COIN_PREFAB_NAME);
		// Kept in m_FairyCoin so PlayResetSkill can hide and show it; placed on the parts panel at
		// y 92 with unit scale.
		m_FairyCoin = coinObj;
		MenuResourceManager.RemoveResource(FAIRY_COIN_PREFAB_NAME);
		coinObj.transform.parent = m_PartsPanel.transform;
		coinObj.transform.localPosition = new Vector3(0, 92f, 0f);
		coinObj.transform.localScale = Vector3.one;
		yield return StartCoroutine(MenuUtil.PlayCommonAnimation(m_Window, 0));
		// Input is enabled only after the opening animation, undoing the disable done in Play.
		GameManager.EnableUIControl();
	}

	// ------------------------------------------------------------------------------------------------------------------------
	// 外部呼び出し

	/// <summary>
	/// 演出再生
	/// </summary>
	public static IEnumerator Play()
	{
		GameManager.DisableUIControl();

		// Each resource is requested and polled frame by frame, in order, before the menu is
		// created; Show and PlayResetSkill use the YesNoWindow, TouchWaitWindow and FairyCoin
		// prefabs.
		MenuResourceManager.LoadResource(PREFAB_NAME);
		while (MenuResourceManager.IsLoadedResource(PREFAB_NAME) == false) {
			yield return null;
		}
		MenuResourceManager.LoadResource("YesNoWindow");
		while (MenuResourceManager.IsLoadedResource("YesNoWindow") == false) {
			yield return null;
		}
		MenuResourceManager.LoadResource("TouchWaitWindow");
		while (MenuResourceManager.IsLoadedResource("TouchWaitWindow") == false) {
			yield return null;
		}
		MenuResourceManager.LoadResource(FAIRY_COIN_PREFAB_NAME);
		while (MenuResourceManager.IsLoadedResource(FAIRY_COIN_PREFAB_NAME) == false) {
			yield return null;
		}

		GameObject obj = MenuResourceManager.CreateGameObject(PREFAB_NAME);
		
		MenuBug bug = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bug != null) {
			bug.gameObject.SetActive(false);
		}

		GameManager.DisableUIControl();

		// シーンのルートオブジェクトを取得して登録する
		GameObject scene_root = SceneManager.GetActiveSceneRootGameObject();
		if ((obj != null) && (scene_root != null)) {
			obj.transform.parent = scene_root.transform;
		}

		if (obj != null) {
			TownResetSkill cs_obj = obj.GetComponent<TownResetSkill>();
			if( cs_obj != null) {
				yield return cs_obj.StartCoroutine(cs_obj.Show());
				// Waits until End deactivates the instance.
				while( cs_obj.CheckBusy()) {
					yield return null;
				}
			}

			// Destroyed even if the component is missing, after which all four resources are
			// removed.
			Destroy(obj);
		}

		MenuResourceManager.RemoveResource(PREFAB_NAME);
		MenuResourceManager.RemoveResource("YesNoWindow");
		MenuResourceManager.RemoveResource("TouchWaitWindow");
		MenuResourceManager.RemoveResource(FAIRY_COIN_PREFAB_NAME);

		if (bug != null) {
			bug.gameObject.SetActive(true);
		}
		
		GameManager.EnableUIControl();
		yield break;
	}

	// 戻るボタン
	private void OnBackButtonClick()
	{
		SoundUtil.PlaySE("se_sys_can");
		GameManager.DisableUIControl();
		StartCoroutine(End());
	}

	/// <summary>
	/// 終了時の処理
	/// </summary>
	public IEnumerator End()
	{
		// The fade panel animation is started without waiting; only the parts panel animation is
		// awaited before deactivation.
		MenuUtil.PlayCommonAnimation( m_FadePanel.gameObject, 1);
		yield return StartCoroutine(MenuUtil.PlayCommonAnimation(m_PartsPanel.gameObject, 1));
		gameObject.SetActive(false);
	}

	// ------------------------------------------------------------------------------------------------------------------------
	// リセット開始

	private void OnResetSkillButtonClick()
	{
		SoundUtil.PlaySE("se_sys_ok");
		GameManager.DisableUIControl();
		StartCoroutine(PlayResetSkill());
	}

	public IEnumerator PlayResetSkill()
	{
		m_TopNode.gameObject.SetActive(false);
		if (m_FairyCoin != null) {
			m_FairyCoin.SetActive(false);
		}

		YesNoWindow.ResetParam();
		YesNoWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("reset_skill_admin"), GameDataManager.OutSideParam.Param.reset_skill_fairy_coin_num);
		// Moves the window to y -681 and keeps its x and z; the result window below gets the same
		// position.
		YesNoWindow.Window.transform.localPosition = new Vector3(YesNoWindow.Window.transform.localPosition.x, -681f, YesNoWindow.Window.transform.localPosition.z);
		yield return StartCoroutine(YesNoWindow.ShowWindow());
		// 選択結果
		bool bReset = false;
		// The reset counts as done only if the user confirms and the network request ends without
		// error.
		if (YesNoWindow.Result == true) {
			bReset = true;

			// スキルリセット処理
			MenuNetBehaviour op = new MenuNetBehaviour(gameObject);
			op.Run(MenuGameDataUtil.ResetSkill());
			while (op.CheckBusy()) {
				yield return null;
			}

			if (op.IsError()) {
				bReset = false;
			}
		}

		if (bReset == true) {
			// Refreshes the button and main status before the result message is shown.
			UpdateResetSkillButton();
			MenuMainStatus.UpdateMainStatusMenu();

			// 結果メッセージ表示
			TouchWaitWindow.ResetParam();
			TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("reset_skill_result");
			TouchWaitWindow.Win.transform.localPosition = new Vector3(TouchWaitWindow.Win.transform.localPosition.x, -681f, TouchWaitWindow.Win.transform.localPosition.z);
			yield return StartCoroutine(TouchWaitWindow.Show());
			yield return StartCoroutine(End());
		} else {
			// On refusal or error the menu contents and coin come back and input is re-enabled;
			// the menu stays open.
			m_TopNode.gameObject.SetActive(true);
			if (m_FairyCoin != null) {
				m_FairyCoin.SetActive(true);
			}
			GameManager.EnableUIControl();
		}
	}
}
