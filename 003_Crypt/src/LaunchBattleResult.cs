using UnityEngine;

public class LaunchBattleResult : MonoBehaviour {
	
	[SerializeField] private MenuBattleResult m_result;

	// Use this for initialization
	void Start () {
		// The result menu is activated before ViewFameResult so the call runs on an active object.
		m_result.gameObject.SetActive(true);
		GDSQuestConfig.QuestBase quest_base = new GDSQuestConfig.QuestBase();
		quest_base.map_id = PlayDataManager.PlayerData.LastTownID + 30000u;
		m_result.ViewFameResult(500,200,PlayDataManager.PlayerData.LastTownID + 30000u, -672.0f, -200.0f, -432.0f);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
