using UnityEngine;

/// <summary>
/// Cycles one small icon through the set bits every m_change_span seconds. Bits in the 1610613120
/// mask are skipped.
/// </summary>
public class MenuBattleSteffIconToggle : MonoBehaviour
{
	[SerializeField]
	private MenuBattleSteffIcon m_steff_icon;

	private ulong m_now_steff_flg;
	private float m_time_cnt;
	private int m_now_flg_pos;

	[SerializeField]
	private float m_change_span = 1.0f;

	public void SetSteffFlg( ulong _steff_flg )
	{
		if( m_steff_icon == null )
		{
			m_steff_icon = this.GetComponent<MenuBattleSteffIcon>();
		}

		m_now_steff_flg = _steff_flg;
		// The timer restarts, so a newly set icon stays up for a full span.
		m_time_cnt = 0.0f;

		if(m_now_steff_flg > 0)
		{
			this.gameObject.SetActive(true);
			UpdateSteffIcon();
		}
		else
		{
			if( this.gameObject.activeSelf == true )
			{
				this.gameObject.SetActive( false );
			}
		}
	}

	void Update()
	{
		if( m_now_steff_flg == 0 )
		{
			return;
		}

		m_time_cnt += Time.deltaTime;
		if( m_time_cnt >= m_change_span )
		{
			UpdateSteffIcon();
			m_time_cnt = 0.0f;
		}
	}

	// アイコン切り替え
	void UpdateSteffIcon()
	{
		if( m_now_steff_flg == 0 )
		{
			return;
		}

		// 現在のフラグを持つリストから、次に立っているフラグがあるか探す
		int flg_pos = m_now_flg_pos + 1;	// 今の位置の次から調べる
		int check_cnt = 0;
		// The search starts after the current bit and wraps to bit 0 when no higher bit is set. It
		// stops after returning to the starting bit or after 64 positions have been checked.
		for (; ; )
		{
			ulong flg = 1UL << flg_pos;

			// 演出効果用のbit以外&&現在も立っている場合
			if ( ( flg & 1610613120UL ) == 0 && (m_now_steff_flg & flg) > 0)
			{
				// 表示
				m_steff_icon.SetSteff( (BattleCharaDataBase.STEFF)flg );
				break;
			}
			
			// 一周して見つからなかった
			if (flg_pos == m_now_flg_pos || ++check_cnt >= 64)
			{
				break;
			}

			// 立っているフラグの中で、現在のフラグより大きいものがない場合は最初からにする
			if (0 == ((long)m_now_steff_flg & ~((1L << (flg_pos + 1)) - 1)))
			{
				flg_pos = -1;
			}

			// 調べる場所を１個進める
			flg_pos++;
		}

		// 表示情報更新
		m_now_flg_pos = flg_pos;
	}
}
