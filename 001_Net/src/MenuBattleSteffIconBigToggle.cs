/*
 * Cycles a MenuBattleSteffIconBig through the currently set effect flags, showing one every
 * m_change_span seconds. SetSteffFlg stores the flags and shows an icon at once, or hides the
 * object when they are 0. UpdateSteffIcon diffs the flags against the previous call to keep
 * m_steff_list of icon versions in step, then moves from the last shown bit to the next set bit
 * inside a fixed mask, wrapping around. SetSteffVersion only changes flags already in the list, so
 * it takes effect only after UpdateSteffIcon has seen that flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuBattleSteffIconBigToggle : MonoBehaviour
{
	private MenuBattleSteffIconBig m_steff_icon;

	private ulong m_pre_steff_flg;
	private ulong m_now_steff_flg;
	private float m_time_cnt;
	private int m_now_flg_pos;

	/// <summary>
	/// Keys are single-bit flags; values are the icon version passed to SetSteff as _ver.
	/// </summary>
	private Dictionary<ulong, uint> m_steff_list = new Dictionary<ulong, uint>();

	private float m_change_span = 1.0f;

	// アイコン制御
	public void SetSteffFlg(ulong _steff_flg)
	{
		if( m_steff_icon == null )
		{
			m_steff_icon = this.GetComponent<MenuBattleSteffIconBig>();
		}

		m_now_steff_flg = _steff_flg;
		// The timer is reset so newly set flags stay shown for a full span.
		m_time_cnt = 0.0f;

		if (m_now_steff_flg > 0)
		{
			this.gameObject.SetActive(true);
			UpdateSteffIcon();
		}
		else
		{
			if (this.gameObject.activeSelf == true)
			{
				this.gameObject.SetActive(false);
			}
		}
	}

	// アイコンのバージョン
	public void SetSteffVersion( ulong _steff_flg, uint _ver )
	{
		if( m_steff_icon == null )
		{
			m_steff_icon = this.GetComponent<MenuBattleSteffIconBig>();
		}

		// Flags not yet in the list are ignored.
		if (m_steff_list.ContainsKey(_steff_flg))
		{
			m_steff_list[_steff_flg] = _ver;
		}
	}


	// アイコン切り替わり検出
	void Update()
	{
		m_time_cnt += Time.deltaTime;
		if (m_time_cnt >= m_change_span)
		{
			this.UpdateSteffIcon();
			m_time_cnt = 0.0f;
		}
	}

	// アイコン切り替え
	void UpdateSteffIcon() 
	{
		// CLEAR
		if (m_now_steff_flg == 0)
		{
			// リスト削除
			if (m_steff_list.Count > 0)
			{
				m_steff_list.Clear();
			}

			// 前回のフラグもクリア
			m_pre_steff_flg = 0;

			// 処理終了
			return;	
		}

		// 前回と違うフラグしか扱わないようにする
		ulong mask_flg = m_now_steff_flg ^ m_pre_steff_flg;
		// E.g. previous 0b0110 and now 0b0011 give a diff of 0b0101: bit 0 is added and bit 2
		// removed.
		if (mask_flg != 0)
		{
			for (int i = 0; i < 64; i++)
			{
				ulong my_flg = (1UL << i);

				// フラグに差分がある場合
				if ((mask_flg & my_flg) != 0)
				{
					// 立っている場合
					if ((m_now_steff_flg & my_flg) != 0)
					{
						// 追加
						if (m_steff_list.ContainsKey(my_flg) == false)
						{
							// A newly seen flag starts at version 0.
							m_steff_list[my_flg] = 0;	// とりあえずバージョン０に設定
						}
					}
					else
					{	
						// 削除
						if ((mask_flg & my_flg) != 0 && (m_now_steff_flg & my_flg) == 0 && m_steff_list.ContainsKey(my_flg) == true)
						{
							m_steff_list.Remove(my_flg);
						}
					}
				}
			}
		}

		int flg_pos = 0;

		// 現在のフラグを持つリストから、次に立っているフラグがあるか探す
		flg_pos = m_now_flg_pos + 1;	// 今の位置の次から調べる
		for (; ; )
		{
			ulong flg = 1UL << flg_pos;

			// 演出効果用のbit&&現在も立っている場合
			if ( ( flg & 26727581483008UL ) != 0 && (m_now_steff_flg & flg) > 0UL)
			{
				// 次のバージョンに設定、無かったらデフォルト
				uint use_steff_version = 0;

				// A flag missing from the list is shown with version 0.
				if( m_steff_list.ContainsKey( flg ) == true )
				{
					use_steff_version = m_steff_list[flg];
				}

				// 表示する
				m_steff_icon.SetSteff(flg, use_steff_version);
				break;
			}
			
			// 回り終わった
			if (flg_pos == m_now_flg_pos)
			{
				// Back at the starting bit with nothing found in the mask.
				break;
			}

			// 立っているフラグの中で、現在のフラグより大きいものがない場合は最初からにする
			if (0 == ( (long)m_now_steff_flg & ~((1L << (flg_pos + 1)) - 1) ) && flg_pos >= m_now_flg_pos)
			{
				// -1 becomes 0 after the increment below. E.g. with only bit 3 set and 5 last
				// shown, the search checks 6, finds nothing higher, wraps to 0 and stops at 3.
				flg_pos = -1;
			}

			// 調べる場所を１個進める
			flg_pos++;
		}

		// 表示情報更新
		m_now_flg_pos = flg_pos;
		// Kept for the next call's diff.
		m_pre_steff_flg = m_now_steff_flg;
	}

}
