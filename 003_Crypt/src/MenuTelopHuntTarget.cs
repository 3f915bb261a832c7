/*
 * Places a text label above an enemy character and keeps it there. Setup looks up the battle
 * character by id, stores its transform and height, and positions the label once. It then joins up
 * to three texts with line breaks according to the flags. LateUpdate repeats the positioning each
 * frame, after the character has moved.
 */
using UnityEngine;

public class MenuTelopHuntTarget : MonoBehaviour
{
	[SerializeField]
	private UILabel			m_text;
	// キャラクターの高さ
	private float			m_chara_height;
	// 座標追従用のオブジェクトの座標
	private Transform		m_target_trans;
	// NGUIのルートオブジェクト
	private NGUIUtilScalableUIRoot				m_ui_root;

	void LateUpdate()
	{
		if (m_target_trans != null) 
		{
			Vector3 screen_pos = GameManager.UIScalableWorldToScreenPos(m_ui_root, m_target_trans.position + (Vector3.up * m_chara_height));
			// The point is the character's position raised by its height, converted to UI screen
			// coordinates, with y offset by 1136 plus 50; for example, a screen y of -1000 gives
			// 186.
			transform.localPosition = new Vector3(screen_pos.x, 1136.0f + screen_pos.y + 50.0f);
		}
	}
	
	// 座標追従用のオブジェクトを指定
	public void Setup( byte _enemy_chara_id, NGUIUtilScalableUIRoot _ui_root, bool _is_hunt_target, bool _is_lucky_monster, int _medama_flg )
	{
		BattleChara battle_chara = BattleManager.GetBattleChara (_enemy_chara_id);
		m_target_trans = battle_chara.transform;
		m_chara_height = battle_chara.charaHeight;
		m_ui_root = _ui_root;
		Vector3 screen_pos = GameManager.UIScalableWorldToScreenPos(m_ui_root, m_target_trans.position + (Vector3.up * m_chara_height));
		transform.localPosition = new Vector3(screen_pos.x, 1136.0f + screen_pos.y + 50.0f);
		
		string top     = string.Empty;
		string mid     = GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target");
		string bottom  = GameDataManager.SystemText.SearchTextString ("battle_telop_lucky_monster");
		string medama  = GameDataManager.SystemText.SearchTextString ("battle_telop_medama", _medama_flg);
		
		// Texts are joined in this order: lucky text, hunt target text, then the medama text. A
		// line break is added only when something precedes it, so with only the hunt flag the
		// label holds just that text, and with no flags it is empty.
		if (_is_lucky_monster == true)
		{
			top += bottom;
		}
		if (_is_hunt_target == true)
		{
			top += (string.IsNullOrEmpty(top) ? string.Empty : "\n") + mid;
		}
		if (_medama_flg > 0)
		{
			top += (string.IsNullOrEmpty(top) ? string.Empty : "\n") + medama;
		}
		m_text.text = top;
		gameObject.SetActive (true);
	}
}
