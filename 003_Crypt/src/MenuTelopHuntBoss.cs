/*
 * Fills and plays the hunt boss telop in three cases chosen by two flags. Setup writes texts
 * looked up by key into the labels, builds the wave text through CreateText and hides the labels
 * that a case does not use. Play then starts the wave text that Setup prepared. Setup must run
 * before Play, because Play reads the flags that Setup stores.
 */
using UnityEngine;

public class MenuTelopHuntBoss : MonoBehaviour 
{
	[SerializeField]
	// テロップ「撃破数クリア」
	private UILabel				m_telop_clear;
	[SerializeField]
	// テロップ「経験値２倍」
	private UILabel				m_telop_exp;
	[SerializeField]
	// テロップ「撃破数」
	private UILabel				m_telop_num;
	[SerializeField]
	private MenuIdleText		m_telop_clear_wave;
	[SerializeField]
	private MenuIdleText		m_telop_exp_wave;
	// イベントダンジョン用
	// 撃破報酬獲得
	private bool				m_is_lucky_monster;
	// クエスト撃破
	private bool				m_is_quest_hunt;

	public void Setup( int _hunt_num, int _purpose_num, bool _is_quest_clear, bool _is_lucky_monster)
	{
		m_is_lucky_monster	= _is_lucky_monster;
		m_is_quest_hunt		= _is_quest_clear;

		// When both flags are set, the exp-rate text, formatted with 2, goes to the exp label and
		// both wave texts are built.
		if (_is_quest_clear == true && _is_lucky_monster == true)
		{
			m_telop_exp.text	= string.Format (GameDataManager.SystemText.SearchTextString ("battle_telop_exp_rate"), 2);
			m_telop_clear.text	= GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target_clear");
			m_telop_num.text	= string.Format (GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target_num"), _hunt_num, _purpose_num);
			m_telop_clear_wave.CreateText ();
			m_telop_exp_wave.CreateText ();
		}
		else if (_is_quest_clear == true)
		{
			m_telop_exp.gameObject.SetActive (false);
			m_telop_clear.text	= GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target_clear");
			m_telop_num.text	= string.Format (GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target_num"), _hunt_num, _purpose_num);
			m_telop_clear_wave.CreateText ();
			
		}
		else
		{
			m_telop_exp.gameObject.SetActive (false);
			// Reached whenever the quest flag is false, whatever the lucky flag is. Here the
			// exp-rate text goes into the clear label and the count label is hidden.
			m_telop_clear.text	= string.Format (GameDataManager.SystemText.SearchTextString ("battle_telop_exp_rate"), 2);
			m_telop_num.gameObject.SetActive (false);
			m_telop_clear_wave.CreateText ();
		}
	}

	public void Play ()
	{
		// This matches Setup's first case, the only one that builds the exp wave text, so every
		// other case plays only the clear wave.
		if (m_is_quest_hunt == true && m_is_lucky_monster == true)
		{
			m_telop_clear_wave.Play ();
			m_telop_exp_wave.Play ();
		}
		else
		{
			m_telop_clear_wave.Play ();
		}
	}
}
