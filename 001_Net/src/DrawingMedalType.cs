/*
 * Draws the next medal type by weighted random choice. DrawRation holds per-type settings, and
 * DrawingMedalType keeps a six-entry table of them. Each UpdateLotteryNumber call advances a 1 to
 * 360 cycle counter and turns each entry into an integer weight with GetLotteryBaseNumber. It then
 * picks an index by walking the cumulative weights, lets an active rush handler override the pick,
 * and applies per-type draw limits. GetCurrentLotteryNumber returns that last pick without drawing
 * again.
 */
using UnityEngine;

/// <summary>
/// 排出確率設定
/// </summary>
[System.Serializable]
public class DrawRation
{
    /// <summary>
    /// アイコン種別
    /// </summary>
    public BattleIconType icon;

    /// <summary>
    /// 排出確率
    /// </summary>
    public float ration;

    /// <summary>
    /// 遅延カウント
    /// </summary>
    public int delay;

    /// <summary>確率変動の種類</summary>
    public enum AppearPattern : int
    {
        Linear = 0,     //  線形（確率は変動しない）
        Sin = 1,        //  サイン
        Cos = 2,        //  コサイン
        Sin2Cos = 3,    //  サイン2乗のコサインと2乗のサイン
    }
    public AppearPattern pattern;   //  確率変動

    public float ration_mag;        //  確率の倍率
    public float cycle_mag;         //  周波数の倍率
    public int rush_cnt;            //  ラッシュ中の数値
    public int rush_type;           //  ラッシュの種別
    public float rate_adjust;       //  確率を一時的に調整
    public int limit_num;           //  期間内の排出上限数（(-1)で制限なし）
    public int remain_num;          //  残りの排出可能数　　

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
    /// Only this constructor sets a limit, starting remain_num at that limit; the others leave
    /// limit_num at -1, which the limit checks ignore because they test for a positive value.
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


/// <summary>
/// 排出確率設定
/// </summary>
public class DrawingMedalType
{
    const int RushLength = 14;          //  ラッシュ時のラッシュ長
    const int MedalTypeNum = 6;         //  メダルの種別数

	/// <summary>
	/// 色配列定義
	/// </summary>
	DrawRation[] m_DrawRate = new DrawRation[]{
        new DrawRation(BattleIconType.attack, 0.48f, 0, DrawRation.AppearPattern.Linear),
        new DrawRation(BattleIconType.heal, 0.12f, 0, DrawRation.AppearPattern.Linear),
        new DrawRation(BattleIconType.skill, 0.13f, 0, DrawRation.AppearPattern.Linear),
        new DrawRation(BattleIconType.special, 0.25f, 0, DrawRation.AppearPattern.Linear),
        new DrawRation(BattleIconType.fairy, 0.02f, 0, 1, DrawRation.AppearPattern.Linear),
        new DrawRation(BattleIconType.combo, 0.05f, 0, DrawRation.AppearPattern.Linear),
    };

    public DrawRation[] DrawRate{
        get { return m_DrawRate; }
    }

    /// <summary>
    /// Returns -1 when no entry uses the icon, so callers must check before indexing.
    /// </summary>
    public int SearchDrawRateIndex(BattleIconType _type)
    {
        for (int i = 0; i < m_DrawRate.Length; i++)
            if (m_DrawRate[i].icon == _type) return i;
        return -1;
    }

    //	抽選用カウンタ
    int m_current_lottery_num = 0;

    //	更新付け加算カウンタ
    int m_update_count = 0;

    //  デバッグ用排出カウンタ
    int m_debug_drawing_cnt = 0;

    public void Initialize()
    {
        m_rush_delegate = null;
    }

	/// <summary>
	/// Changes only the first matching entry; rate_adjust multiplies the final weight, so 0
	/// suppresses the type and 2 doubles it.
	/// </summary>
	public void SetAdjustRate( BattleIconType _type, float _rate )
	{
		foreach( DrawRation draw_rate in m_DrawRate ){
			if( draw_rate.icon == _type ){
				draw_rate.rate_adjust = _rate;
				break;
			}
		}
	}

	public void ResetAdjustRate( BattleIconType _type )
	{
		foreach( DrawRation draw_rate in m_DrawRate ){
			if( draw_rate.icon == _type ){
				draw_rate.rate_adjust = 1.0f;
				break;
			}
		}
	}

    private delegate bool RushPattern(ref int _lottery_num);    //  排出ラッシュ時処理の定義
    private RushPattern m_rush_delegate = null;                 //  排出ラッシュ時処理

    /// <summary>
    /// 排出抽選数の更新
    /// アップデートされた時に一度だけ呼ばれる
    /// </summary>
    /// <returns>The lottery number.</returns>
    public int UpdateLotteryNumber( bool _drawing_medal_normalize = false )
    {
        m_update_count++;
        // Keeps the counter in 1..360 so it can act as degrees of phase in GetLotteryBaseNumber.
        if (m_update_count > 360)
        {
            m_update_count -= 360;
        }

        //  通常の確率出現部を処理
        //	ボールの総重さ
        int total_weight = 0;

        int[] lottery_base = new int[MedalTypeNum];
        //	ボールの重さ加算
        for ( int count = 0; count < MedalTypeNum; count++ ) {
            lottery_base[count] = GetLotteryBaseNumber(m_DrawRate[count]);
            total_weight += lottery_base[count];
        }

        //  排出数の決定
        int balls = Random.Range(0, total_weight);

        //  どの色にするかを決定
        m_current_lottery_num = 0;
        // The roll excludes total_weight. With the default table the weights are about 480, 120,
        // 130, 250, 20 and 50 (total near 1050); a roll of 500 passes attack (500-480=20) and
        // lands on heal. Zero-weight entries are never chosen, and if nothing matches the pick
        // stays 0.
        for (int count = 0; count < MedalTypeNum; count++)
        {
            if (balls < lottery_base[count] && lottery_base[count] > 0)
            {
                m_current_lottery_num = count;
                break;
            }
            balls -= lottery_base[count];
        }

        //  残り出現期間があるか否かでの抽選数を調整
        if ( m_rush_delegate != null ) {
            // The rush handler may overwrite the pick by reference and returns true when the rush
            // is over, which clears it.
            bool rush_end = m_rush_delegate(ref m_current_lottery_num );
            if ( rush_end ) {
                m_rush_delegate = null;
            }
        }

        // Counting happens after the rush override, so a forced pick also uses up the limit. When
        // fairy's count runs out, its ration is added to entry 1 of the table, shifting that share
        // there.
        if(m_DrawRate[m_current_lottery_num].limit_num > 0 )
        {
            m_DrawRate[m_current_lottery_num].remain_num--;
            if (m_DrawRate[m_current_lottery_num].icon == BattleIconType.fairy && m_DrawRate[m_current_lottery_num].remain_num <= 0 )
            {
                m_DrawRate[1].ration += m_DrawRate[m_current_lottery_num].ration;
            }
        }

        return m_current_lottery_num;
    }

    /// <summary>排出ベース数を割り出す</summary>
    /// <param name="_dr">排出確率定義</param>
    private int GetLotteryBaseNumber(DrawRation _dr)
    {
        float rate = 0.0f;
        float cnt = m_update_count + _dr.delay;
        // cycle_mag stretches the period: with 1, a count of 90 gives π/2 (the sine peak) and 360
        // gives 2π; delay shifts the phase, and the loop folds values above 2π back.
        float a = (cnt * Mathf.PI) / (180.0f * _dr.cycle_mag);
        while (a > Mathf.PI * 2.0f) a -= Mathf.PI * 2.0f;

        // While a rush handler is set, special and fairy weigh 0, so only the handler can pick
        // them.
        if (m_rush_delegate != null)
        {
            //  ラッシュ時は天使，スペシャルを排出させない
            if (_dr.icon == BattleIconType.special || _dr.icon == BattleIconType.fairy)
            {
                return 0;
            }
        }

        float mag = _dr.ration_mag;
        switch (_dr.pattern)
        {
            case DrawRation.AppearPattern.Linear:   // リニア
                rate = (_dr.ration * mag);
                break;
            case DrawRation.AppearPattern.Sin:      // SIN
                rate = (_dr.ration * mag * Mathf.Sin(a));
                break;
            case DrawRation.AppearPattern.Cos:      // COS
                rate = (_dr.ration * mag * Mathf.Cos(a));
                break;
            // Any other pattern, including Sin2Cos, gets a fixed weight of 1 and skips the limit
            // and rate_adjust checks.
            default:
                return 1;
        }

        //  ゼロ以下にならないように
        if (rate > 0.0f)
        {
            //  排出可能数が無い場合は排出させない
            if (_dr.limit_num > 0 && _dr.remain_num <= 0)
            {
                rate = 0.0f;
            }
        }
        else
        {
            rate = 0.0f;
        }

		// Scales to an integer weight: ration 0.25 with both multipliers at 1 gives about 250;
		// negative sine or cosine phases were already clamped to 0.
		return Mathf.FloorToInt(( rate * 1000.0f * _dr.rate_adjust));
    }

    //  ラッシュ時の処理
    bool RushSperical(ref int lottery_num)
    {
        // Indexes the table by the enum value, so the table order must match the BattleIconType
        // values.
        DrawRation spe_draw_ration = m_DrawRate[(int)BattleIconType.special];

        //  ラッシュ開始処理
        if ( spe_draw_ration.rush_cnt == RushLength ) {
            //  ラッシュのパターンを決定
            spe_draw_ration.rush_type = Random.Range(0, 4);
        }

        // rush_cnt counts down from RushLength. Even rush types end on the call that sees 13 and
        // odd types on the call that sees 14, each forcing special; a rush starting at 14
        // therefore ends on its first call for odd types and by its second for even ones.
        bool rush_end = false;

        //  ラッシュ終了処理
        if (spe_draw_ration.rush_type % 2 == 0)
        {
            //  0,2 フィーバー直前終了
            if (spe_draw_ration.rush_cnt == (RushLength - 1))
            {
                lottery_num = (int)BattleIconType.special;
                rush_end = true;
            }
        }
        else
        {
            //  1,3 フィーバー直前保留
            if (spe_draw_ration.rush_cnt == RushLength)
            {
                lottery_num = (int)BattleIconType.special;
                rush_end = true;
            }
        }

        spe_draw_ration.rush_cnt--;

        //  ラッシュ終了判定を行っていなければ
        if ( ! rush_end )
        {
            //  ランダムで強制終了
            bool set_normal = false;
            if (lottery_num != (int)BattleIconType.special)
            {
                // Int Random.Range gives 0..55, so the early-end chance is (14 - rush_cnt)/56,
                // e.g. 1/56 when rush_cnt is 13, rising as the count falls.
                if ( Random.Range(0, 56) < (RushLength - spe_draw_ration.rush_cnt) )
                {
                    lottery_num = (int)BattleIconType.special;
                    spe_draw_ration.rush_cnt = 0;    //  終了
                    set_normal = true;
                }
            } else {
                set_normal = true;
            }
            //  通常のスペシャル抽選をさせる
            if (set_normal || spe_draw_ration.rush_cnt == 0)
            {
                //  スペシャル専用のオフセットを修正
                spe_draw_ration.delay += 180 + Random.Range(0, 180);
                // Moves special's phase by 180 to 359 and folds a total over 360 back once, so the
                // next normal cycle starts at a new point.
                if (spe_draw_ration.delay > 360) spe_draw_ration.delay -= 360;
                return true;
            }
        }

        return rush_end;
    }

    //  ラッシュ時の処理
    bool RushFairy(ref int lottery_num)
    {
        DrawRation fai_draw_ration = m_DrawRate[(int)BattleIconType.fairy];

        //  ラッシュ開始処理
        if ( fai_draw_ration.rush_cnt == 4 ) {
            //  排出上限があるか否か
            fai_draw_ration.rush_type = Random.Range(0, 2);
        }

        // Type 0, chosen when rush_cnt is 4, forces fairy twice: the first call drops 4 to 3, and
        // the second zeroes the count and ends. Type 1 forces fairy only on odd counts, so from 4
        // it yields fairy on the 2nd and 4th calls and ends when the count reaches 0.
        if (fai_draw_ration.rush_type == 0)
        {
            lottery_num = (int)BattleIconType.fairy;
            if ( fai_draw_ration.rush_cnt <= 3 ) {
                fai_draw_ration.rush_cnt = 0;
            }
        }
        else
        {
            if ( fai_draw_ration.rush_cnt % 2 == 1 ) {
                lottery_num = (int)BattleIconType.fairy;
            }
        }

        if (fai_draw_ration.rush_cnt > 0)
            fai_draw_ration.rush_cnt--;

        return fai_draw_ration.rush_cnt == 0;
    }

    /// <summary>
    /// 現在の抽選数を取得する
    /// 抽選更新時には更新されない
    /// </summary>
    /// <returns>The current lottery number.</returns>
    public int GetCurrentLotteryNumber()
    {
        return m_current_lottery_num;
    }
}
