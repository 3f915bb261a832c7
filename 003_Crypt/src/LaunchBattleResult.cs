/*
 * Shows the battle result menu at start with fixed sample data: 500 previous and 200 gained
 * experience.
 */
using UnityEngine;

public class LaunchBattleResult : MonoBehaviour {
	
	[SerializeField] private MenuBattleResult m_result;

	// Use this for initialization
	void Start () {
		m_result.gameObject.SetActive(true);
		GDSQuestConfig.QuestBase quest_base = new GDSQuestConfig.QuestBase();
		// The map ID is the last town ID offset by 30000u, so town 5 gives 30005.
		quest_base.map_id = PlayDataManager.PlayerData.LastTownID + 30000u;
		MenuBattleResult.ResultInfo info = new MenuBattleResult.ResultInfo();
		info.Reset();
		info.prev_exp = 500;
		info.get_exp = 200;
		info.map_id = quest_base.map_id;
		m_result.ViewFameResult(info, -672.0f, -200.0f, -432.0f);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
