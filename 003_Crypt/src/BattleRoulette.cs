/*
 * Drives the on-screen presentation of a battle roulette whose logic lives in a CommonRoulette
 * component on the same GameObject. StartRoulette installs this class's show, start, stop, hide
 * and abort handlers into CommonRoulette's delegate fields, then calls Setup and Play. Each
 * handler except the abort handler runs a coroutine on a private Coroutiner, which only advances
 * in Update. The coroutine plays NGUI tweens and calls the continuation CommonRoulette passed in,
 * handing control back to the roulette. The same GameObject must also carry UIPanel, TweenPosition
 * and TweenAlpha, because these are fetched with GetComponent and used without null checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// バトルルーレットUI
/// </summary>
public class BattleRoulette : MonoBehaviour
{
	/*
	 * 定数
	 */
	private const float ROULETTE_ANIME_IN_Y = 320f;
	/// <summary>
	/// Y 0 is where the panel rests while shown; ScrollInRoulette moves it from Y 320 down to 0 and
	/// ScrollOutRoulette moves it back. Z stays at -100 in both directions.
	/// </summary>
	private const float ROULETTE_ANIME_OUT_Y = 0f;
	private const float ROULETTE_ANIME_Z = -100f;

	/*
	 * メンバー変数
	 */

	// テロップ
	[SerializeField]
	private GameObject RouletteTelop = null;

	// テロップ背景
	[SerializeField]
	private GameObject RouletteTelopBG = null;

	// テロップ下線
	[SerializeField]
	private GameObject RouletteTelopLine = null;

	// メッセージ
	[SerializeField]
	private GameObject RouletteFairyMsg = null;

	// スキル妖精
	[SerializeField]
	private GameObject RouletteFairy = null;

	// スキルスロットセット
	[SerializeField]
	private GameObject RouletteSkillSlotSet = null;

	// スキル名
	[SerializeField]
	private GameObject RouletteSkillDescript = null;

	// ルーレット結果メッセージ
	[SerializeField]
	private GameObject RouletteFairyEffectMsg = null;

	// メッセージID
	[SerializeField]
	private string m_fiary_msg_id = "battle_roulette_yes_no_win_desc";

	// ルーレットコンポーネント
	private CommonRoulette m_CommonRoulette = null;

	// 開始/終了結果通知
	private System.Action<int> m_StartEndCallBack = null;

	// コルーチン実行マネージャー
	private Coroutiner m_coroutine = null;

	/*
	 * MonoBehaviour
	 */
	void Awake()
	{
		// コルーチン実行マネージャー生成
		m_coroutine = new Coroutiner();

		// テロップ非表示
		if(RouletteTelop)
		{
			RouletteTelop.SetActive(false);
		}

		// テロップ背景非表示
		if(RouletteTelopBG)
		{
			RouletteTelopBG.SetActive(false);
		}

		// スキル名非表示
		if(RouletteSkillDescript)
		{
			RouletteSkillDescript.SetActive(false);
		}

		// ルーレット結果メッセージ非表示
		if(RouletteFairyEffectMsg)
		{
			RouletteFairyEffectMsg.SetActive(false);
		}

		// フェアリーメッセージ非表示
		if(RouletteFairyMsg)
		{
			RouletteFairyMsg.SetActive(false);
		}

		// フェアリー非表示
		if(RouletteFairy)
		{
			RouletteFairy.SetActive(false);
		}

		// The panel starts fully transparent and only becomes visible once ScrollInRoulette's
		// TweenAlpha fades it from 0 to 1.
		var panel = GetComponent<UIPanel>();
		panel.alpha = 0f;

		// StartRoulette, AbortRoulette, SetDisableFairyCoinButton and the handlers all dereference
		// this without a null check, so CommonRoulette must sit on this GameObject.
		m_CommonRoulette = GetComponent<CommonRoulette>();
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		// Coroutines started through m_coroutine are advanced by this call rather than by Unity's
		// own scheduler, so they only make progress while this component receives Update.
		m_coroutine.MoveNext();
	}

	/// <summary>
	/// ルーレット開始
	/// </summary>
	public void StartRoulette(CommonRoulette.RouletteComponent[] _components = null, System.Action<int,bool> _dlg = null, int[] _stop_type_list = null, System.Action<int> _dlg_start_end = null)
	{
		// The handlers are reassigned on every call, so a second StartRoulette replaces the
		// earlier result delegate and start callback.
		m_CommonRoulette.m_roulette_result_dlg = _dlg;
		m_CommonRoulette.m_roulette_show_dlg = DelegeteShow;
		m_CommonRoulette.m_roulette_start_dlg = DelegeteStart;
		m_CommonRoulette.m_roulette_stop_dlg = DelegeteStop;
		m_CommonRoulette.m_roulette_hide_dlg = DelegeteHide;
		m_CommonRoulette.m_roulette_aborted_dlg = DelegeteAborted;

		m_StartEndCallBack = _dlg_start_end;

		// Setup has to run before Play so the roulette holds the new components, message id and
		// stop types when it starts.
		m_CommonRoulette.Setup(_components, -1, m_fiary_msg_id, _stop_type_list);
		m_CommonRoulette.Play();
	}

	/// <summary>
	/// ルーレット中断
	/// </summary>
	public void AbortRoulette()
	{
		m_CommonRoulette.Abort();
	}

	/// <summary>
	/// ルーレットコインボタン使用不可
	/// </summary>
	public void SetDisableFairyCoinButton()
	{
		m_CommonRoulette.SetDisableFairyButton(BattleManager.LimitedBattleFairyCoinWindowTextId());
	}

	/// <summary>
	/// 表示デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	private void DelegeteShow(System.Action _dlg)
	{
		// Wrapping the work in a coroutine lets the continuation _dlg run only after the scroll-in
		// animation has finished.
		m_coroutine.Start(_DelegeteShow(_dlg));
	}

	/// <summary>
	/// 表示デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	/// <returns></returns>
	private IEnumerator _DelegeteShow(System.Action _dlg)
	{
		// Passing true hides the slots and skill names instantly, resetting them before the panel
		// scrolls in.
		HideSkillIcons(true);
		HideSkillDescs(true);

		// スキル名
		if(RouletteSkillDescript)
		{
			RouletteSkillDescript.SetActive(false);
		}

		// テロップ背景非表示
		if(RouletteTelopBG)
		{
			RouletteTelopBG.SetActive(false);
		}

		// テロップ下線非表示
		if(RouletteTelopLine)
		{
			RouletteTelopLine.SetActive(false);
		}

		// スクロールイン
		bool is_show_roulette = false;
		// The flag is set from the alpha tween's onFinished, and the loop below yields one frame
		// at a time until that 0.3 s fade ends.
		ScrollInRoulette(()=>
			{
				is_show_roulette = true;
			});
		while(!is_show_roulette)
		{
			yield return null;
		}

		// フェアリー出現
		ShowFairy(()=>
			{
				// フェアリーメッセージ表示
				ShowFairyMessage();
			});

		// スキル名
		ShowSkillDescription();

		// The roulette resumes as soon as the scroll-in is done; the fairy slide and the
		// skill-name fade keep running and are not awaited.
		_dlg();
	}

	/// <summary>
	/// 開始デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	private void DelegeteStart(System.Action _dlg)
	{
		m_coroutine.Start(_DelegeteStart(_dlg));
	}

	/// <summary>
	/// 開始デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	/// <returns></returns>
	private IEnumerator _DelegeteStart(System.Action _dlg)
	{
		// The roulette continuation runs first, then the coin count is reported:
		// FairyCoinUseType.Use3 gives 3, Use5 gives 5, and any other type gives 0.
		_dlg();

		//コイン使用状態
		int coin_num = 0;
		if(m_CommonRoulette.FairyCoinType == CommonRoulette.StopInfo.FairyCoinUseType.Use3)
		{
			coin_num = 3;
		}else
		if(m_CommonRoulette.FairyCoinType == CommonRoulette.StopInfo.FairyCoinUseType.Use5)
		{
			coin_num = 5;
		}
		// The callback is read into a local so the null check and the call use the same delegate.
		var end_dlg = m_StartEndCallBack;
		if(end_dlg != null)
		{
			end_dlg(coin_num);
		}

		yield return null;
	}

	/// <summary>
	/// 停止デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	/// <param name="_result"></param>
	private void DelegeteStop(System.Action _dlg, int _result)
	{
		m_coroutine.Start(_DelegeteStop(_dlg, _result));
	}

	/// <summary>
	/// 停止デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	/// <param name="_result"></param>
	/// <returns></returns>
	private IEnumerator _DelegeteStop(System.Action _dlg, int _result)
	{
		// ルーレット結果メッセージ表示
		var msg = RouletteFairyEffectMsg.GetComponent<FairyRouletteResultMsg>();
		// _result 3, 2 and any other value each select their own title text key and top/bottom
		// gradient. The colours are written as 0–255 components and divided by 255 into Unity's
		// 0–1 range; for example, 254/255 ≈ 0.996.
		if(_result == 3)
		{
			msg.LabelTitleColorTop = new Color(254f,101f,191f,255f)/255f;
			msg.LabelTitleColorBottom = new Color(214f,0f,103f,255f)/255f;
			msg.SetTitle( GameDataManager.SystemText.SearchTextString("battle_roulette_skill_0") );
		}
		else if(_result == 2)
		{
			msg.LabelTitleColorTop = new Color(246f,108f,1f,255f)/255f;
			msg.LabelTitleColorBottom = new Color(239f,150f,0f,255f)/255f;
			msg.SetTitle( GameDataManager.SystemText.SearchTextString("battle_roulette_skill_1") );
		}
		else
		{
			msg.LabelTitleColorTop = new Color(127f,179f,214f,255f)/255f;
			msg.LabelTitleColorBottom = new Color(5f,51f,79f,255f)/255f;
			msg.SetTitle( GameDataManager.SystemText.SearchTextString("battle_roulette_skill_2") );
		}
		ShowFairyEffectMessage();

		//演出の時間を少しだけ増やすため
		yield return m_coroutine.StartWaitForSeconds(0.5f);
		// This runs 0.5 s after the result message appears, and the message then stays for another
		// 1.5 s, so about 2 s pass before the continuation.
		m_CommonRoulette.ResultDelegateForce(false);

		// 1.5秒待つ
		yield return m_coroutine.StartWaitForSeconds(1.5f);

		// The 0.2 s fade-out is started but not awaited; _dlg runs straight after it begins.
		HideFairyEffectMessage();

		_dlg();
	}

	/// <summary>
	/// 非表示デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	private void DelegeteHide(System.Action _dlg)
	{
		m_coroutine.Start(_DelegeteHide(_dlg));
	}

	/// <summary>
	/// 非表示デリゲート
	/// </summary>
	/// <param name="_dlg"></param>
	/// <returns></returns>
	private IEnumerator _DelegeteHide(System.Action _dlg)
	{
		// 0.3秒待つ(ちょっとテロップが移動してから消す)
		yield return m_coroutine.StartWaitForSeconds(0.3f);

		// The fairy, its message and the skill name are hidden instantly here, while the panel
		// itself fades out through ScrollOutRoulette below.
		HideFairy(true);
		HideFairyMessage(true);
		HideSkillDescription(true);

		// テロップ非表示
		if(RouletteTelop)
		{
			RouletteTelop.SetActive(false);
		}

		// スクロールアウト
		bool is_hide_roulette = false;
		// Uses the same flag-and-yield wait as the scroll-in, ending when the alpha tween's
		// onFinished fires.
		ScrollOutRoulette(()=>
			{
				is_hide_roulette = true;
			});
		while(!is_hide_roulette)
		{
			yield return null;
		}

		_dlg();

		yield return null;
	}

	/// <summary>
	/// 中断デリゲート
	/// </summary>
	private void DelegeteAborted()
	{
		// メインパネル
		var panel = GetComponent<UIPanel>();
		// The abort path resets everything at once without tweens. Disabling the panel's position
		// and alpha tweens stops an in-flight scroll from raising the alpha again. No continuation
		// is called here.
		panel.alpha = 0f;
		var t_main = GetComponent<TweenPosition>();
		t_main.enabled = false;
		var t_alpha = GetComponent<TweenAlpha>();
		t_alpha.enabled = false;

		// フェアリー非表示
		if(RouletteFairy)
		{
			RouletteFairy.SetActive(false);
		}
		// フェアリーメッセージ非表示
		if(RouletteFairyMsg)
		{
			RouletteFairyMsg.SetActive(false);
		}

		// スキル名非表示
		if(RouletteSkillDescript)
		{
			RouletteSkillDescript.SetActive(false);
		}
		// ルーレット結果メッセージ非表示
		if(RouletteFairyEffectMsg)
		{
			RouletteFairyEffectMsg.SetActive(false);
		}
	}

	/// <summary>
	/// スキルスロット登場
	/// </summary>
	private void ShowSkillIcons()
	{
		if(RouletteSkillSlotSet == null)
		{
			return;
		}

		// Every child TweenSetPositonAndAlpha is animated, so each slot in the set plays its own
		// show tween.
		var animators = RouletteSkillSlotSet.GetComponentsInChildren<TweenSetPositonAndAlpha>();
		if(animators == null)
		{
			return;
		}

		foreach(var animator in animators)
		{
			animator.Show();
		}
	}

	/// <summary>
	/// スキルスロット非表示
	/// </summary>
	private void HideSkillIcons(bool _no_anime)
	{
		if(RouletteSkillSlotSet == null)
		{
			return;
		}

		var animators = RouletteSkillSlotSet.GetComponentsInChildren<TweenSetPositonAndAlpha>();
		if(animators == null)
		{
			return;
		}

		foreach(var animator in animators)
		{
			animator.Hide(_no_anime);
		}
	}

	/// <summary>
	/// スキル名登場
	/// </summary>
	private void ShowSkillDescs()
	{
		var animators = RouletteSkillDescript.GetComponentsInChildren<TweenSetPositonAndAlpha>();
		if(animators == null)
		{
			return;
		}

		foreach(var animator in animators)
		{
			animator.Show();
		}
	}

	/// <summary>
	/// スキル名非表示
	/// </summary>
	private void HideSkillDescs(bool _no_anime)
	{
		var animators = RouletteSkillDescript.GetComponentsInChildren<TweenSetPositonAndAlpha>();
		if(animators == null)
		{
			return;
		}

		foreach(var animator in animators)
		{
			animator.Hide(_no_anime);
		}
	}

	/// <summary>
	/// スキルスロット登場/非表示演出終了チェック
	/// </summary>
	/// <returns></returns>
	private bool IsEndMoveSkillIcons()
	{
		var animators = RouletteSkillSlotSet.GetComponentsInChildren<TweenSetPositonAndAlpha>();
		if(animators == null)
		{
			return true;
		}

		bool is_end = true;
		foreach(var animator in animators)
		{
			if(!animator.IsEnd())
			{
				is_end = false;
				break;
			}
		}

		return is_end;
	}

	/// <summary>
	/// スキルスロット名登場
	/// </summary>
	private void ShowSkillDescription()
	{
		// スキル名
		RouletteSkillDescript.SetActive(true);

		// スキル数補正
		var label_list = RouletteSkillDescript.GetComponentsInChildren<UILabel>();
		foreach(var label in label_list)
		{
			// Only the first label named "font07" is processed, and the loop stops after it
			// whether or not it had a MenuTextSetup.
			if(label.name == "font07")
			{
				var text = label.GetComponent<MenuTextSetup>();
				// The text is built once from MenuTextSetup, then that component is destroyed so
				// it cannot overwrite the formatted text; later calls keep the already
				// formatted text.
				if(text == null)
				{
					break;
				}
				text.UpdateText();
				GameObject.Destroy(text);

				// The label text is used as a format string: {0} becomes 5 in a grand boss battle
				// and 10 otherwise, so "…{0}…" turns into "…10…" in a normal battle.
				label.text = string.Format(label.text, BattleManager.IsGrandBossBattle() ? 5 : 10);
				break;
			}
		}

		// onFinished is cleared below so that if this is the tween HideSkillDescription used, its
		// deactivation callback cannot hide the name right after it fades in.
		var tween = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteSkillDescript);
		tween.enabled = false;
		tween.duration = 0.2f;
		tween.method = UITweener.Method.EaseOut;
		tween.from = 0f;
		tween.to = 1f;
		// This tween setup is repeated throughout the class: disable the tween, set its values,
		// call Reset and re-enable it, so it restarts from 'from' instead of continuing a previous
		// run.
		tween.Reset();
		tween.enabled = true;
		tween.onFinished = null;
	}

	/// <summary>
	/// スキルスロット名非表示
	/// </summary>
	private void HideSkillDescription(bool _is_no_anime = false)
	{
		// The instant path skips the tween entirely and deactivates the object at once.
		if(_is_no_anime)
		{
			RouletteSkillDescript.SetActive(false);
			return;
		}

		var tween = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteSkillDescript);
		tween.enabled = false;
		tween.duration = 0.2f;
		tween.method = UITweener.Method.EaseOut;
		tween.from = 1f;
		tween.to = 0f;
		tween.Reset();
		tween.enabled = true;
		tween.onFinished = (x) =>
			{
				RouletteSkillDescript.SetActive(false);
			};
	}

	/// <summary>
	/// ルーレットスクロールイン
	/// </summary>
	/// <param name="_dlg"></param>
	private void ScrollInRoulette(System.Action _dlg)
	{
		var tween = GetComponent<TweenPosition>();
		tween.enabled = false;
		tween.from = new Vector3(0f, ROULETTE_ANIME_IN_Y, ROULETTE_ANIME_Z);
		tween.to = new Vector3(0f, ROULETTE_ANIME_OUT_Y, ROULETTE_ANIME_Z);
		tween.duration = 0.3f;
		tween.Reset();
		tween.enabled = true;

		// Both tweens last 0.3 s, but only the alpha tween reports completion, so _dlg stands for
		// both.
		var tween2 = GetComponent<TweenAlpha>();
		tween2.enabled = false;
		tween2.from = 0f;
		tween2.to = 1f;
		tween2.duration = 0.3f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = (x) =>
			{
				_dlg();
			};
	}

	/// <summary>
	/// ルーレットスクロールアウト
	/// </summary>
	/// <param name="_dlg"></param>
	private void ScrollOutRoulette(System.Action _dlg)
	{
		// This mirrors ScrollInRoulette, moving from the shown Y back up to 320 while the alpha
		// falls from 1 to 0.
		var tween = GetComponent<TweenPosition>();
		tween.enabled = false;
		tween.from = new Vector3(0f, ROULETTE_ANIME_OUT_Y, ROULETTE_ANIME_Z);
		tween.to = new Vector3(0f, ROULETTE_ANIME_IN_Y, ROULETTE_ANIME_Z);
		tween.duration = 0.3f;
		tween.Reset();
		tween.enabled = true;

		var tween2 = GetComponent<TweenAlpha>();
		tween2.enabled = false;
		tween2.from = 1f;
		tween2.to = 0f;
		tween2.duration = 0.3f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = (x) =>
			{
				_dlg();
			};
	}

	/// <summary>
	/// フェアリー表示
	/// </summary>
	private void ShowFairy(System.Action _dlg = null)
	{
		if(RouletteFairy == null)
		{
			return;
		}

		RouletteFairy.SetActive(true);

		var tween = RouletteFairy.GetComponent<TweenPosition>();
		tween.enabled = false;
		// The fairy slides in from 102 units to the left over 0.3 s while fading in over 0.2 s.
		// _dlg fires when the fade ends, so the message appears while the slide is still running.
		tween.from = new Vector3(-102f, 0f, 0f);
		tween.to = new Vector3(0f, 0f, 0f);
		tween.duration = 0.3f;
		tween.method = UITweener.Method.EaseOut;
		tween.Reset();
		tween.enabled = true;

		var tween2 = RouletteFairy.GetComponent<TweenAlpha>();
		tween2.enabled = false;
		tween2.from = 0f;
		tween2.to = 1f;
		tween2.duration = 0.2f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = (x) =>
			{
				if(_dlg != null) _dlg();
			};
	}

	/// <summary>
	/// フェアリー非表示
	/// </summary>
	private void HideFairy(bool _is_no_anime = false,System.Action _dlg = null)
	{
		if(RouletteFairy == null)
		{
			return;
		}

		// The same end action serves both the instant path and the tween path, so the object is
		// deactivated and _dlg is called either way.
		System.Action end_action = ()=>
			{
				RouletteFairy.SetActive(false);
				if(_dlg != null) _dlg();
			};
		if(_is_no_anime)
		{
			end_action();
			return;
		}

		var tween = RouletteFairy.GetComponent<TweenAlpha>();
		tween.enabled = false;
		tween.from = 1f;
		tween.to = 0f;
		tween.duration = 0.3f;
		tween.Reset();
		tween.enabled = true;
		tween.onFinished = (x) =>
			{
				end_action();
			};
	}

	/// <summary>
	/// フェアリーメッセージ表示
	/// </summary>
	private void ShowFairyMessage(System.Action _dlg = null)
	{
		if(RouletteFairyMsg == null)
		{
			return;
		}

		RouletteFairyMsg.SetActive(true);

		var tween2 = RouletteFairyMsg.GetComponent<TweenAlpha>();
		tween2.enabled = false;
		tween2.from = 0f;
		tween2.to = 1f;
		tween2.duration = 0.2f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = (x) =>
			{
				if(_dlg != null) _dlg();
			};
	}

	/// <summary>
	/// フェアリーメッセージ非表示
	/// </summary>
	private void HideFairyMessage(bool _is_no_anime = false,System.Action _dlg = null)
	{
		if(RouletteFairyMsg == null)
		{
			return;
		}

		System.Action end_action = ()=>
			{
				RouletteFairyMsg.SetActive(false);
				if(_dlg != null) _dlg();
			};
		if(_is_no_anime)
		{
			end_action();
			return;
		}

		var tween2 = RouletteFairyMsg.GetComponent<TweenAlpha>();
		tween2.enabled = false;
		tween2.from = 1f;
		tween2.to = 0f;
		// The message fades out in 0.1 s, faster than the fairy's 0.3 s.
		tween2.duration = 0.1f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = (x) =>
			{
				end_action();
			};
	}

	/// <summary>
	/// フェアリー結果メッセージ表示
	/// </summary>
	private void ShowFairyEffectMessage()
	{
		if(RouletteFairyEffectMsg == null)
		{
			return;
		}

		RouletteFairyEffectMsg.SetActive(true);

		var tween2 = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteFairyEffectMsg);
		tween2.enabled = false;
		tween2.from = 0f;
		tween2.to = 1f;
		tween2.duration = 0.2f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = null;

		// 効果音再生
		SoundManager.Play(SND_TYP.SE, 20130, 1f, 0f, 0f);
	}

	/// <summary>
	/// フェアリー結果メッセージ非表示
	/// </summary>
	private void HideFairyEffectMessage(bool _is_no_anime = false)
	{
		if(RouletteFairyEffectMsg == null)
		{
			return;
		}

		System.Action end_action = ()=>
			{
				RouletteFairyEffectMsg.SetActive(false);
			};
		if(_is_no_anime)
		{
			end_action();
			return;
		}

		// This fades the result message from 1 to 0 over 0.2 s and deactivates it on finish;
		// ShowFairyEffectMessage activates it again before its next fade-in.
		var tween2 = GameManager.AddComponentNoDuplication<TweenAlphaChild>(RouletteFairyEffectMsg);
		tween2.enabled = false;
		tween2.from = 1f;
		tween2.to = 0f;
		tween2.duration = 0.2f;
		tween2.Reset();
		tween2.enabled = true;
		tween2.onFinished = (x) =>
			{
				end_action();
			};
	}
}
