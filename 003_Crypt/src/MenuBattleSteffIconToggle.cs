/*
 * Cycles a single MenuBattleSteffIcon through the set bits of a flag word, moving to the next one
 * every m_change_span seconds. SetSteffFlg stores the word, resets the timer, and either shows the
 * next icon at once or hides the object when the word is zero. UpdateSteffIcon searches the bits
 * in a circle, starting just after the last bit it showed.
 */
using UnityEngine;

/// <summary>
/// 常に一つのステータス異常状態のみを表示するためのトグルコンポーネント
/// </summary>
public class MenuBattleSteffIconToggle : MonoBehaviour
{
	[SerializeField] private MenuBattleSteffIcon m_steff_icon = null;

	private uint m_now_steff_flg = 0;
	private float m_time_cnt = 0.0f;
	[SerializeField] private float m_change_span = 1.0f;
	private int m_now_flg_pos = 0;

	/// <summary>
	/// ステータス異常状態フラグ登録
	/// </summary>
	/// <param name="_steff_flg">Steff flg.</param>
	public void SetSteffFlg( uint _steff_flg )
	{
		// Falls back to an icon component on this same object.
		if( m_steff_icon == null ) {
			m_steff_icon = GetComponent<MenuBattleSteffIcon>();
		}

		m_now_steff_flg = _steff_flg;
		m_time_cnt = 0.0f;

		if( m_now_steff_flg > 0 ) {
			gameObject.SetActive( true );
			UpdateSteffIcon();
		}
		else {
			if( gameObject.activeSelf ) {
				gameObject.SetActive( false );
			}
		}
	}
	
	void Update()
	{
		if( m_now_steff_flg == 0 ) { return; }
		m_time_cnt += Time.deltaTime;

		if( m_time_cnt >= m_change_span ) {
			UpdateSteffIcon();
			m_time_cnt = 0.0f;
		}
	}

	/// <summary>
	/// トグル方式で、次の登録されているステータス異常アイコンを表示する
	/// </summary>
	void UpdateSteffIcon()
	{
		if( m_now_steff_flg == 0 ) { return; }
		int steff_flg_num = 31;
		int fix_pos = 0;

		// Wraps from bit 31 back to 0 and stops at the first set bit that is not ZENSIN, or after
		// coming back to the start. For example, with bits 1 and 4 set and last position 4, it
		// checks 5…31, then 0, then shows bit 1.
		fix_pos = m_now_flg_pos + 1;

		while( true ) {
			var steff = 1u << fix_pos;

			// ゼンシンを表示させないため
			if( (steff & (uint)BattleCharaData.STEFF.ZENSIN) > 0 ) { }
			else {
				if( (m_now_steff_flg & steff) > 0 ) {
					m_steff_icon.SetSteff( (BattleCharaData.STEFF)(steff) );
					break;
				}
			}

			// 一巡したら終了
			if( fix_pos == m_now_flg_pos ) { break; }

			if( fix_pos >= steff_flg_num ) {
				fix_pos = -1;
			}
			fix_pos++;
		}

		m_now_flg_pos = fix_pos;
	}
}
