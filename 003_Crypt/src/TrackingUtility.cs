/*
 * Sends story-progress tracking to the server. TrackStory logs the id and runs a coroutine that
 * registers a network task to set the "tutorial_phase" field to the story id. The coroutine waits
 * for the task, reads the response and then unregisters the task. A story id can also be kept in a
 * static field and sent later by TrackStoryReserved, where 0 means nothing is reserved.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/*
	アクセス解析
*/

public class TrackingUtility
{
	static uint ReserveID;
	static private readonly string m_AdStoreAcessCodeIOS = "YOUR_ADSTORE_ACCESS_CODE_IOS";
	static private readonly string m_AdStoreAcessCodeAndroid = "YOUR_ADSTORE_ACCESS_CODE_ANDROID";
	static public string AdStoreAcessCodeIOS { get { return m_AdStoreAcessCodeIOS; } }
	static public string AdStoreAcessCodeAndroid { get { return m_AdStoreAcessCodeAndroid; } }

	static public void Setup()
	{
	}

	static public void TrackCharageItem(uint _item_id, uint _item_num)
	{

	}

	/// ストーリーを見た時のトラッキング
	static public void TrackStory(uint _id)
	{
		Debug.Log("KPI:" + _id);
		Coroutiner _coroutiner = new Coroutiner();
		_coroutiner.StartImmediate( RequestTrackDataSendToNetworkStory(_id), null);

	}
	static public void ReserveTrackStory(uint _id)
	{
		// A later reservation overwrites an unsent earlier one. Reserving 0 cancels it, because
		// TrackStoryReserved ignores 0.
		ReserveID = _id;
	}	
	//ムービー再生後にStoryをトラッキングしたかった場合に利用します
	static public void TrackStoryReserved()
	{
		if (ReserveID == 0)
			return;
		TrackStory(ReserveID);
		// Cleared after sending so that a repeated call does not track the same story again.
		ReserveID = 0;
	}
	static public void TrackAction(string _act_name)
	{

	}

	public static IEnumerator RequestTrackDataSendToNetworkStory(uint _story_id)
	{
		Net.ActionTask net_task = new Net.ActionTask();

		int send_task_id = NetTask.Regist(
			Net.ActionApi.CommonAction_common_update_field(new Net.CommonAction.RequestParam_common_update_field(){update_field = "tutorial_phase", value = (int)_story_id}),
			null,
			false);
		// Polls once per frame until the registered task completes.
		while (NetTask.IsDone(send_task_id)==false)
			yield return null;

		Net.CommonAction.ResponseParam_common_update_field send_response =
			Net.ActionApi.CommonAction_common_update_fieldResponse(NetTask.GetResult(send_task_id));

		NetTask.Unregist(send_task_id);
	}
}
