/*
 * Polls the server for news, unread letters, friend presents and friend applications once a check
 * has been reserved. Update counts down a wait timer. When the timer runs out, a reserve exists,
 * no check is running, no fade-out is active and an auth token is present, it queues each check
 * that the mask does not exclude and counts it in m_req_cnt. Every callback calls EndNetwork,
 * which ends the round at zero and restarts the timer. Request waits for the timer, while
 * RequestImmidiate zeroes it and can skip checks by mask.
 */
using UnityEngine;

public class NoticeCheck : MonoBehaviour
{
	/// <summary>
	/// A set bit skips that check for the next round; NONE runs them all.
	/// </summary>
	public enum CHECK_MASK
	{
		NONE            = 0,
		NEWS            = 0x0002,
		LETTER          = 0x0004,
		FRIEND_PRESENT  = 0x0008,
		FRIEND_APPLY    = 0x0010
	}

	private static	NoticeCheck	Instance	= null;

	private	bool	m_IsInitialize;
	private	bool	m_check_reserve;
	private	bool	m_checking;
	private	int		m_req_cnt;
	private	bool	m_disable_check;
	private	bool	m_update_letter;
	private CHECK_MASK
					m_check_mask;

	private readonly float 
				NOTICE_CHECK_SPAN	= 15 * 60;
	/// <summary>
	/// The first round waits 15 seconds.
	/// </summary>
	private	float	m_check_wait_time	= 15;

	//------------------------------------------------------
	private void Awake ()
	{
		if (Instance != null) {
			return;
		}

		Instance = this;
		m_IsInitialize    = true;
		m_disable_check	  = false;
	}

	private void Update ()
	{
		// The countdown pauses while SaveData.IsEnableSaveOnSleep is false or checks are disabled.
		if (m_check_wait_time > 0f && SaveData.IsEnableSaveOnSleep() && !m_disable_check) {
			m_check_wait_time -= Time.deltaTime;
		}

		if (m_check_reserve && (m_checking == false) && !m_update_letter && !MenuFade.IsFadeOut() && !string.IsNullOrEmpty(libgss.Network.instance.authToken) && !(m_check_wait_time > 0f)) {
			Net.ActionTask task = new Net.ActionTask();

			if ((m_check_mask & CHECK_MASK.NEWS) == 0) {
				Net.MasterDiffsAction.RequestParam_master_diffs param = new Net.MasterDiffsAction.RequestParam_master_diffs();
				param.masterName			= Net.MasterDiffsAction.RequestParam_master_diffs.MasterName.News;
				// Sends the stored download version; the response's version replaces it
				// afterwards.
				param.downloaded_version	= PlayDataManager.NewsStatus.DownloadVersion;
			
				task.Add(Net.ActionApi.MasterDiffs_master_diffs(param),
						(Net.ActionResult res, object arg)
						=>{
							if (res.success == true && res.responses.is_ok) {
								Net.MasterDiffsAction.ResponseParam_master_diffs diffRes = Net.ActionApi.MasterDiffsAction_master_diffsResponse(res);
								if (diffRes.is_ok) {
									// The delivered banner text is cleared before the current news
									// is added back, so earlier entries are not kept alongside it.
									NoticeBanner.ResetDeliveredText();
									PlayDataManager.NewsStatus.UpdateFromMasterDiffs(diffRes);

									string[] news = PlayDataManager.NewsStatus.GetNews(false);
									if (news != null && news.Length > 0) {
										for (int i = 0; i < news.Length; i++) {
											NoticeBanner.SetDeliveredText(new NoticeBanner.NoticeTextInfo() {text = news[i]});
										}
									}

									if (string.IsNullOrEmpty(diffRes.download_version) == false) {
										PlayDataManager.NewsStatus.DownloadVersion = diffRes.download_version;
									}
								}
							}
							// Called whether or not the request succeeded, so the pending count
							// still reaches zero.
							EndNetwork();
						},
						null
				);

				m_req_cnt ++;
			}

			Net.ActionTask task_letter_0 = null;
			Net.ActionTask task_letter_1 = null;
			if ((m_check_mask & CHECK_MASK.LETTER) == 0) {
				task_letter_0 = new Net.ActionTask();
				task_letter_0.Add(Net.ActionApi.InvitationStoredcheck_invitation_complete());
				// These two letter tasks run ahead of the main task; see the chaining below.
				task_letter_0.Add(Net.ActionApi.RankingStored_boost_target(), NetTaskData.UpdateRankingTarget);

				task_letter_1 = new Net.ActionTask();
				task_letter_1.Add(Net.ActionApi.BonusStored_check_bonus());

				MenuGameDataUtil.SetTaskCheckNotReadLetter(task,
					()=>{
						EndNetwork();
					}
				);

				m_req_cnt ++;
			}

			// Friend presents are checked only while MenuFriend.s_FriendExist is false.
			if ((m_check_mask & CHECK_MASK.FRIEND_PRESENT) == 0 && MenuFriend.s_FriendExist == false) {
				MenuGameDataUtil.SetTaskCheckFriendPresent(task,
					()=>{
						EndNetwork();
					}
				);

				m_req_cnt ++;
			}

			if ((m_check_mask & CHECK_MASK.FRIEND_APPLY) == 0) {
				MenuGameDataUtil.SetTaskCheckFriendApplied(task,
					()=>{
						EndNetwork();
					}
				);

				m_req_cnt ++;
			}

			m_checking = true;
			// If the mask skipped every check, nothing will call back. This call takes the count
			// to -1, clamps it to 0 and restarts the timer at once.
			if (m_req_cnt == 0) {
				EndNetwork();
			}

			// The mask covers one round only; later rounds run all checks.
			m_check_mask = CHECK_MASK.NONE;

			if (task_letter_0 != null) {
				// Order: task_letter_0, then task_letter_1, then the main task.
				CoroutineTask task2 = new CoroutineTask(task_letter_0).ContinuousTask(task_letter_1).ContinuousTask(task);
				StartCoroutine(task2);
			} else {
				StartCoroutine(task);
			}
		}
	}

	private void EndNetwork ()
	{
		// Example: three checks queued gives a count of 3, and the third callback brings it to 0.
		m_req_cnt --;
		if (m_req_cnt <= 0) {
			m_req_cnt = 0;
			m_checking = false;
			m_check_wait_time = NOTICE_CHECK_SPAN;
		}
	}

	//------------------------------------------------------
	public static void DisableCheck ()
	{
		if (Instance == null) {
			return;
		}

		Instance.m_disable_check = true;
	}

	//------------------------------------------------------
	public static void EnableCheck ()
	{
		if (Instance == null) {
			return;
		}

		Instance.m_disable_check = false;
	}

	//------------------------------------------------------
	public static void Request ()
	{
		if (Instance == null) {
			return;
		}

		Instance.m_check_reserve = true;
		// Unlike RequestImmidiate, this keeps the remaining wait time.
		Instance.m_check_mask = CHECK_MASK.NONE;
	}

	//------------------------------------------------------
	public static void RequestImmidiate (CHECK_MASK _check_mask)
	{
		if (Instance == null) {
			return;
		}
		
		Instance.m_check_reserve = true;
		Instance.m_check_wait_time = 0f;
		Instance.m_check_mask = _check_mask;
	}

	public static bool IsChecking ()
	{
		if (Instance == null) {
			return false;
		}
		
		return Instance.m_checking;
	}
}
