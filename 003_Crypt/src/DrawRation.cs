/*
 * Serializable settings for one icon kind: its draw ratio, delay and appearance curve, scaling
 * factors, rush settings and an optional cap on how many may appear. The constructors differ only
 * in which of these they take. Every other field starts at a neutral value: magnitudes of 1, no
 * rush and no limit.
 */
using System;
using UnityEngine;

[Serializable]
public class DrawRation
{
	public enum AppearPattern
	{
		Linear,
		Sin,
		Cos,
		Sin2Cos,
	};

    public BattleIconType icon;
    public float ration;

    public AppearPattern pattern;
    public int delay;                   // フィーバー開始時点での待機時間

    public float ration_mag;
    public float cycle_mag;

	public int rush_cnt;				// じゃらん発生頻度
	public int rush_type;				// じゃらん種別(ハートでラッシュする等)

	public float rate_adjust;			// 出現率調整変数

	public int limit_num;				// 出現数リミット値(-1で無制限にする)
	public int remain_num;				// 残り出現数

	//--------------------------------

    public DrawRation()
    {
        ration = 1.0f;
        delay = 0;
        pattern = AppearPattern.Linear;

        ration_mag = 1.0f;
        cycle_mag = 1.0f;
        rush_cnt = 0;
        rate_adjust = 1.0f;

        limit_num = -1;
        remain_num = 0;
    }

    public DrawRation(BattleIconType ic, float r, int d, AppearPattern pt)
    {
        icon = ic;
        ration = r;
        delay = d;
        pattern = pt;

        ration_mag = 1.0f;
        cycle_mag = 1.0f;
        rush_cnt = 0;
        rate_adjust = 1.0f;

        limit_num = -1;
        remain_num = 0;
    }

    /// <summary>
    /// Only this overload sets a limit, and remain_num starts equal to it, so a limit of 5 leaves 5
    /// to appear. The other constructors use -1 for no limit and leave remain_num at 0.
    /// </summary>
    public DrawRation(BattleIconType ic, float r, int d, int l, AppearPattern pt)
	{
		icon = ic;
		ration = r;
		delay = d;
		pattern = pt;

        ration_mag = 1.0f;
        cycle_mag = 1.0f;
        rush_cnt = 0;
        rate_adjust = 1.0f;

        limit_num = l;
        remain_num = limit_num;
	}
    
    /// <summary>
    /// Only this overload takes cycle_mag from its argument, and every other constructor leaves it
    /// at 1.
    /// </summary>
    public DrawRation(BattleIconType ic, float r, int d, AppearPattern pt, float cy)
    {
        icon = ic;
        ration = r;
        delay = d;
        pattern = pt;

        ration_mag = 1.0f;
        cycle_mag = cy;
        rush_cnt = 0;
        rate_adjust = 1.0f;

        limit_num = -1;
        remain_num = 0;
    }
}
