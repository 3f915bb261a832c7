/*
 * Throws three dice in two stages and settles their faces. The first throw picks target faces in
 * DecideDiceSpot from the server result held by m_dropDice, then throws dice 0 and 1. Before the
 * second throw animation plays, SetDiceResult reads where those two dice landed, picks a face for
 * die 2, sends all three through BattleManager.RequestEnd and waits for its callback. The second
 * throw then sends die 2 to the face stored there. ChangeSpot, GoldService and Service run
 * Service_Roll, which lifts and turns chosen dice to new faces and writes them back to m_dropDice;
 * AnimExit walks the character out along a spline.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class DropDiceFairy : MonoBehaviour {
    /// <summary>
    /// Throw stage. OnMotEventThrowDice is the only code that advances it: None before any throw,
    /// First after dice 0 and 1, Second after die 2.
    /// </summary>
    public enum ThrowDiceType {
        None,
        First,
        Second,
    }

    /// <summary>
    /// Outcome of the request sent by SetDiceResult. None while it is pending; PlayAnimation polls
    /// this until it changes.
    /// </summary>
    public enum EndCode {
        None,
        Success,
        Error,
    }

    private const float DROP_DICE_PLAY_SPEED_ACCEL = 2.0f;
    /// <summary>
    /// Threshold for the sum of the first two dice. DecideDiceSpot uses it to reject low sums when
    /// rare_drop_chance is set; ThrowDice and SetDiceResult use it to choose how the third face is
    /// picked.
    /// </summary>
    private const int DROP_CHANCE_SUM_VAL = 7;

    [SerializeField] private DropDiceManager m_dropDice = null;
    /// <summary>
    /// Waypoints AnimExit passes through after the character's current position, in array order.
    /// </summary>
    [SerializeField] private Transform[] m_exit_transforms = null;
    private bool m_is_exit = false;

    /// <summary>
    /// Set by SetDices. Indices 0, 1 and 2 are used directly throughout, so at least three dice are
    /// expected.
    /// </summary>
    private RollOfDice[] m_dice = null;
    private ThrowDiceType m_throw_dice = ThrowDiceType.None;
    [SerializeField] private string m_standAnimationName = "std100";
    [SerializeField] private string m_throwAnimationName = "acc100";
    [SerializeField] private string m_walkAnimationName = "wlk100";
    [SerializeField] private string m_invertAnimationName = "acc120";
    [SerializeField] private float m_moveSpeed = 1.5f;
    [SerializeField] private float m_diceRotSpeedPrepare = 4.0f;
    [SerializeField] private Vector3 m_diceScalePrepare = 0.7f * Vector3.one;

    /// <summary>
    /// Target faces 1..6 chosen by DecideDiceSpot, one per die. Index 0 and 1 are the first throw;
    /// index 2 is die 2.
    /// </summary>
    private int[] m_diceNormalResult = new int[3];
    public int DiceNormalResult0 => m_diceNormalResult[0];
    public int DiceNormalResult1 => m_diceNormalResult[1];
    public int DiceNormalResult2 => m_diceNormalResult[2];
  
    /// <summary>
    /// A stored 0 means no spot has been chosen yet, and it is reported as 6. DecideDiceSpot sets
    /// the stored value when the first two targets match; Service_Roll sets it after a change made
    /// without moving.
    /// </summary>
    public int DropChanceDiceSpot => m_drop_chance_spot == 0 ? 6 : m_drop_chance_spot;
    private int m_drop_chance_spot = 0;
    private bool m_gold_chance = false;
    /// <summary>
    /// Face that a forced-miss first throw chose for die 1. ThrowDice(2) reuses it as die 1's
    /// second target when it lies in 1..6.
    /// </summary>
    private int m_force_miss_spot = 0;
    private bool m_is_changing_spot = false;
    public bool IsChangingSpot => m_is_changing_spot;

    /// <summary>
    /// Handshake between Service_Roll and MotEvent_ChangeSpot. The start flag is set while the
    /// rotation coroutine runs, and the finished flag is set when it ends.
    /// </summary>
    private bool m_is_start_spot_mot_event = false;
    private bool m_is_finished_spot_mot_event = false;
    /// <summary>
    /// Per-die target faces 1..6 for a spot change, where 0 leaves that die alone.
    /// MotEvent_ChangeSpot and Service_Roll both read it.
    /// </summary>
    private uint[] m_change_spots = null;

    /// <summary>
    /// Both are written by SetDiceResult before the second throw, and ThrowDice(2) uses them as die
    /// 2's target.
    /// </summary>
    private int m_lose_no = 0;
    private int m_ret_dice2 = 0;
    private EndCode m_net_work_end = EndCode.None;

    public void SetDices(RollOfDice[] _dices) {
        m_dice = _dices;
    }

    public bool IsExited => m_is_exit;

    /// <summary>
    /// Passes true for _is_throw_anim. If the first throw is already done, PlayAnimation therefore
    /// runs SetDiceResult and waits for the network before playing the animation.
    /// </summary>
    public void PlayDice() {
        StartCoroutine(PlayAnimation(m_throwAnimationName, m_standAnimationName, false, true));
    }

    /// <summary>
    /// Shows the die, sets its scale tween target to m_diceScalePrepare and starts it spinning.
    /// ThrowDice later tweens from that scale back to one.
    /// </summary>
    public void PrepareDice(int _idx) {
        m_dice[_idx].gameObject.SetActive(true);
        TweenScale twn_scale = m_dice[_idx].GetComponent<TweenScale>();
        if (twn_scale != null) {
            twn_scale.to = m_diceScalePrepare;
        }
        m_dice[_idx].Rotate(m_diceRotSpeedPrepare);
    }

    private void DecideDiceSpot() {
        // Seeds Unity's shared generator from real time since startup times 100, so the Range
        // calls that follow depend on it. For example, 12.345 s gives seed 1234.
        UnityEngine.Random.seed = (int)(100f * Time.realtimeSinceStartup);

        var server_result = m_dropDice.GetServerDiceResult();
        // Any rare_chance flag requests a triple of 1s; any normal_chance flag requests a triple
        // of equal faces from 2..6.
        bool is_rare6 = server_result.rare_chance.Force3 || server_result.rare_chance.Force2 || server_result.rare_chance.Keep;
        bool is_norm6 = server_result.normal_chance.Force3 || server_result.normal_chance.Force2 || server_result.normal_chance.Keep;
        // When both triples are requested, Range(0,100)%6 >= 1 holds for 83 of the 100 values (0,
        // 6, ..., 96 fail). In those cases the rare request is dropped and the normal triple is
        // used.
        if (is_rare6 && is_norm6) {
            bool is_priori_rare = UnityEngine.Random.Range(0, 100) % 6 >= 1;
            if (is_priori_rare) {
                is_rare6 = false;
            }
        }

        // The *_force flags request matching faces on the first two dice only; the branches below
        // pick which faces.
        bool is_rare3 = server_result.rare_chance_force.Force3 || server_result.rare_chance_force.Force2 || server_result.rare_chance_force.Keep;
        bool is_norm3 = server_result.normal_chance_force.Force3 || server_result.normal_chance_force.Force2 || server_result.normal_chance_force.Keep;
        bool is_norm_1 = false;
    
        // Range's upper bound is exclusive for ints, so Range(2,7) yields 2..6.
        if (is_rare6) {
            m_diceNormalResult[0] = 1;
            m_diceNormalResult[1] = 1;
            m_diceNormalResult[2] = 1;
        } else if (is_norm6) {
            int num = UnityEngine.Random.Range(2, 7);
            m_diceNormalResult[0] = num;
            m_diceNormalResult[1] = num;
            m_diceNormalResult[2] = num;
        } else if (is_rare3 || is_norm3) {
            int fst = 0, snd = 0, thd = 0;
            bool is_miss = true;
            // Rare-only request: 1 chance in 6 of a pair of equal faces from 2..6 with a free
            // third die. Normal-only request: Range(1,16) gives 1 chance in 15 of a pair of 1s. If
            // neither branch hits, or both flags are set, is_miss stays true.
            if (is_rare3 && !is_norm3) {
                if (UnityEngine.Random.Range(1, 7) == 1) {
                    fst = UnityEngine.Random.Range(2, 7);
                    snd = fst;
                    thd = UnityEngine.Random.Range(1, 7);
                    is_miss = false;
                }
            } else if (!is_rare3 && is_norm3) {
                if (UnityEngine.Random.Range(1, 16) == 1) {
                    fst = 1;
                    snd = fst;
                    thd = UnityEngine.Random.Range(1, 7);
                    is_miss = false;
                }
            }

            // Rerolls all three dice until the result is not a miss and not an excluded pair. With
            // is_rare3, a pair of 1s is rejected; with is_norm3, a pair from 2..6 is rejected.
            // When both flags are set, only unequal first faces pass. If rare_drop_chance is set,
            // a first-two sum below 7 counts as a miss. A successful chance branch exits at once,
            // because its pair is never the excluded kind.
            while (is_miss || (fst == snd && (is_rare3 && fst == 1 || is_norm3 && fst != 1))) {
                is_miss = false;
                fst = UnityEngine.Random.Range(1, 7);
                snd = UnityEngine.Random.Range(1, 7);
                thd = UnityEngine.Random.Range(1, 7);
                if (server_result.rare_drop_chance || is_norm_1) {
                    if (fst + snd < DROP_CHANCE_SUM_VAL) {
                        is_miss = true;
                    }
                }
            }

            m_diceNormalResult[0] = fst;
            m_diceNormalResult[1] = snd;
            // Keeps this branch from producing a triple. For example, 4,4,4 has its third die
            // rerolled until it differs, such as 4,4,2.
            if (fst == snd && fst == thd) {
                while (fst == thd) {
                    thd = UnityEngine.Random.Range(1, 7);
                }
            }
            m_diceNormalResult[2] = thd;
        } else {
            int fst = 0, snd = 0, thd = 0;
            // The loop starts with 0,0,0, so it runs at least once and repeats while all three are
            // equal. When rare_drop_chance is set and the sum is below 7, the locals are turned
            // into a triple to force another roll. For example, 2,3,5 (sum 5) repeats, while 4,5,1
            // is kept.
            while (fst == snd && snd == thd) {
                fst = UnityEngine.Random.Range(1, 7);
                snd = UnityEngine.Random.Range(1, 7);
                thd = UnityEngine.Random.Range(1, 7);
                m_diceNormalResult[0] = fst;
                m_diceNormalResult[1] = snd;
                m_diceNormalResult[2] = thd;
                if (server_result.rare_drop_chance || is_norm_1) {
                    if (fst + snd < DROP_CHANCE_SUM_VAL) {
                        snd = fst;
                        thd = fst;
                    }
                }
            }
        }

        if (m_dropDice != null) {
            // Bonus bit 0 forces a pair from 3..6 on the first two dice. A pair of 2s is replaced,
            // and a third 2 follows it, so 2,2,2 can become 5,5,5. An unequal pair is replaced and
            // the third die is left as it was. Pairs of 1s and pairs from 3..6 stay unchanged.
            if ((m_dropDice.BonusType & 1u) > 0) {
                if (m_diceNormalResult[0] == 2 && m_diceNormalResult[1] == 2) {
                    m_diceNormalResult[0] = UnityEngine.Random.Range(3, 7);
                    m_diceNormalResult[1] = m_diceNormalResult[0];
                    if (m_diceNormalResult[2] == 2) {
                        m_diceNormalResult[2] = m_diceNormalResult[0];
                    }
                }
                else if (m_diceNormalResult[0] != m_diceNormalResult[1]) {
                    m_diceNormalResult[0] = UnityEngine.Random.Range(3, 7);
                    m_diceNormalResult[1] = m_diceNormalResult[0];
                }
            }
        }

        if (m_diceNormalResult[0] == m_diceNormalResult[1]) {
            m_drop_chance_spot = __CalcSafeDropChanceSpot(m_diceNormalResult[0], m_diceNormalResult[1]);
        }

        // Range(0,100) yields 0..99, so a gold_chance_percent of 30 succeeds on 30 of the 100
        // values.
        m_gold_chance = UnityEngine.Random.Range(0, 100) < server_result.gold_chance_percent;
    }

    /// <summary>
    /// Unequal inputs return the smaller value. Equal inputs return a random face: from 4..6 when
    /// the value is 3 or less, otherwise from 3..6 without the value itself, so 5 gives one of 3, 4
    /// or 6. For any input 1..6 the list holds three entries.
    /// </summary>
    private int __CalcSafeDropChanceSpot(int _result_0, int _result_1) {
        if (_result_0 < _result_1) {
            return _result_0;
        } else if (_result_0 > _result_1) {
            return _result_1;
        } else {
            System.Collections.Generic.List<int> spots = new System.Collections.Generic.List<int>();
            if (_result_0 <= 3) {
                spots.Add(4);
                spots.Add(5);
                spots.Add(6);
            } else {
                for (int i = 3; i <= 6; i++) {
                    if (i == _result_0) {
                        continue;
                    }
                    spots.Add(i);
                }
            }

            if (0 < spots.Count) {
                int spot_idx = UnityEngine.Random.Range(0, spots.Count);
                return spots[spot_idx];
            }
        }

        return 0;
    }

    /// <summary>
    /// Index 0 or 1 runs the First simulation on that die. Index 2 reruns dice 0 and 1 with the
    /// Second simulation and throws die 2. Every call then tweens the die back to full scale.
    /// </summary>
    private void ThrowDice(uint _idx, bool _force_miss) {
        bool ev = true;

        m_dice[_idx].gameObject.SetActive(true);
        if (_idx == 2) {
            // Faces where dice 0 and 1 actually landed after the first throw.
            int dice1 = (int)m_dice[0].CalculateSpot(false);
            int dice2 = (int)m_dice[1].CalculateSpot(false);
            int lose_no = 0;
            int dice3_lose_spot = 0;

            // Draws a roll whose face on die 2 (via GetSpot) does not equal both landed faces and
            // is not DropChanceDiceSpot. The Range draws repeat until both conditions hold.
            while (true) {
                do {
                    lose_no = UnityEngine.Random.Range(1, 7);
                    dice3_lose_spot = (int)m_dice[2].GetSpot((uint)(lose_no - 1));
                } while (dice1 == dice3_lose_spot && dice2 == dice3_lose_spot);
                if (DropChanceDiceSpot != dice3_lose_spot) {
                    break;
                }
            }

            Debug.Log("Dice lose_no = " + lose_no);

            int dice1_ret = m_diceNormalResult[0];
            int dice2_ret = m_diceNormalResult[1];
            // After a forced-miss first throw, die 1's second simulation targets the face it
            // missed with, as long as that face is in 1..6.
            if (_force_miss && 1 <= m_force_miss_spot && m_force_miss_spot <= 6) {
                dice2_ret = m_force_miss_spot;
            }

            // Each of dice 0 and 1 is passed both its landed face and its decided target face.
            m_dice[0].ThrowOnSimulation(RollOfDice.SimulationIdx.Second, dice1, dice1_ret, false);
            m_dice[1].ThrowOnSimulation(RollOfDice.SimulationIdx.Second, dice2, dice2_ret, false);

            var server_result = m_dropDice.GetServerDiceResult();
            var spot1 = m_dropDice.IsDropDiceChanceForce;
            var spot2 = m_dropDice.IsDropDiceChangeFaceForce;
            // Landed pair of 1s. The pair is safe when the chance-force mode and the face-change
            // mode agree with a matching rare flag; RareChange checks both the forced and the
            // plain rare flag sets.
            if (dice1 == dice2 && dice1 == 1) {
                bool drop_chance_safe = false;
                if (spot1 == DropDiceManager.ChanceForce.Rare || spot1 == DropDiceManager.ChanceForce.RareChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.rare_chance_force.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.rare_chance_force.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.rare_chance_force.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }

                if (spot1 == DropDiceManager.ChanceForce.None || spot1 == DropDiceManager.ChanceForce.RareChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.rare_chance.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.rare_chance.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.rare_chance.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }

                // When safe, die 2 targets m_lose_no if IsService is set, otherwise m_ret_dice2.
                // When not safe, IsService is cleared and m_lose_no is used.
                if (drop_chance_safe) {
                    m_dice[2].ThrowOnSimulation(RollOfDice.SimulationIdx.Second,
                        m_dropDice.IsService ? m_lose_no : m_ret_dice2,
                        -1, true);
                } else {
                    m_dropDice.IsService = false;
                    m_dice[2].ThrowOnSimulation(RollOfDice.SimulationIdx.Second,
                        m_lose_no,
                        -1, true);
                }
            }
            else if (dice1 == dice2 && dice1 != 1) {
                // Landed pair other than 1s, checked against the normal flag sets the same way.
                // The unsafe case here uses m_ret_dice2.
                bool drop_chance_safe = false;
                if (spot1 == DropDiceManager.ChanceForce.Normal || spot1 == DropDiceManager.ChanceForce.NormalChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.normal_chance_force.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.normal_chance_force.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.normal_chance_force.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }

                if (spot1 == DropDiceManager.ChanceForce.None || spot1 == DropDiceManager.ChanceForce.NormalChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.normal_chance.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.normal_chance.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.normal_chance.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }
                if (drop_chance_safe) {
                    m_dice[2].ThrowOnSimulation(RollOfDice.SimulationIdx.Second,
                        m_dropDice.IsService ? m_lose_no : m_ret_dice2, -1,
                        true);
                } else {
                    m_dropDice.IsService = false;
                    m_dice[2].ThrowOnSimulation(RollOfDice.SimulationIdx.Second,
                        m_ret_dice2,
                        -1, true);
                }
            } else {
                // Unequal landed faces. Die 2 always targets m_lose_no and IsService is cleared.
                if (DROP_CHANCE_SUM_VAL <= dice1 + dice2) {
                    if (server_result.rare_drop_chance) {
                        lose_no = UnityEngine.Random.Range(0, 100) % 2 == 0 ? dice1 : dice2;
                    } else {
                        do {
                            lose_no = UnityEngine.Random.Range(1, 7);
                        } while (dice1 == lose_no || dice2 == lose_no);
                    }
                } else if (m_gold_chance) {
                    lose_no = UnityEngine.Random.Range(0, 100) % 2 == 0 ? dice1 : dice2;
                }

                m_dropDice.IsService = false;

                m_dice[2].ThrowOnSimulation(RollOfDice.SimulationIdx.Second, m_lose_no, -1, true);
            }
        } else {
            // Picks a missing face for this die that differs from its target. A target above 1
            // also needs a lower face, and a target above 2 rules out 1. Traced: target 1 allows
            // 2..6, target 2 forces 1, target 3 forces 2, and target 5 allows 2..4.
            if (_force_miss) {
                int num_miss = 0;
                do {
                    do {
                        do {
                            num_miss = UnityEngine.Random.Range(1, 7);
                        } while (num_miss == m_diceNormalResult[_idx]);
                    } while (m_diceNormalResult[_idx] > 1 && num_miss > m_diceNormalResult[_idx]);
                } while (m_diceNormalResult[_idx] > 2 && (num_miss == 1 || num_miss > m_diceNormalResult[_idx]));

                m_force_miss_spot = num_miss;
                m_dice[_idx].ThrowOnSimulation(RollOfDice.SimulationIdx.First, num_miss, -1, true);
            } else {
                m_dice[_idx].ThrowOnSimulation(
                    RollOfDice.SimulationIdx.First,
                    m_diceNormalResult[_idx],
                    -1, true);
            }
        }
    
        // Tweens from the current (prepared) scale back to one, restarting the tween.
        TweenScale twn_scale = m_dice[_idx].GetComponent<TweenScale>();
        if (twn_scale != null) {
            twn_scale.from = m_dice[_idx].transform.localScale;
            twn_scale.to = Vector3.one;
            twn_scale.enabled = true;
            twn_scale.Reset();
        }
    }

    /// <summary>
    /// Null or empty input is ignored. Each entry is a target face for the die with the same index,
    /// and 0 leaves that die alone.
    /// </summary>
    public void ChangeSpot(uint[] _change_spots) {
        if (_change_spots == null || _change_spots.Length == 0) {
            return;
        }

        StartCoroutine(Service_Roll(_change_spots));
    }

    public void GoldService(uint _spot) {
        // Accepts faces 1..DiceSpotsNum only. It sets both of the first two dice to that face and
        // leaves die 2 alone. Index 2 is written, so at least three dice are needed.
        if (_spot <= 0 || RollOfDice.DiceSpotsNum < _spot) {
            return;
        }

        uint[] spot = new uint[m_dice.Length];
        spot[0] = _spot;
        spot[1] = _spot;
        spot[2] = 0;

        StartCoroutine(Service_Roll(spot));
    }

    /// <summary>
    /// Changes only the last die, after the character walks to it (is_move true). Faces outside
    /// 1..DiceSpotsNum are ignored.
    /// </summary>
    public void Service(uint _spot) {
        if (_spot <= 0 || RollOfDice.DiceSpotsNum < _spot) {
            return;
        }

        uint[] spot = new uint[m_dice.Length];
        for (int i = 0; i < spot.Length; ++i) {
            spot[i] = 0;
        }

        spot[spot.Length - 1] = _spot;

        StartCoroutine(Service_Roll(spot, true));
    }

    /// <summary>
    /// Walks to a die if asked, then plays the invert animation. After it ends, the callback starts
    /// MotEvent_ChangeSpot and this coroutine waits for it. Next it fixes the changed dice and
    /// reports each one to m_dropDice once it stops. IsChangingSpot stays true from start until one
    /// second after the last report.
    /// </summary>
    private IEnumerator Service_Roll(uint[] _change_spots, bool _is_move = false) {
        if (_change_spots == null || _change_spots.Length == 0) {
            yield break;
        }

        int change_num = _change_spots.Length;
        m_change_spots = _change_spots;

        m_is_changing_spot = true;

        // Snapshot of the first three spots before any change, compared against the new spots at
        // the end.
        uint[] prev_spots = new uint[3];
        m_dropDice.SpotArray.CopyTo(prev_spots, 0);

        // Walks only to the first die with a nonzero target.
        if (_is_move) {
            for (int i = 0; i < change_num; ++i) {
                if (_change_spots[i] != 0) {
                    yield return StartCoroutine(MoveToDice((uint)(i)));
                    break;
                }
            }
        }

        // Flags are reset before the animation. The callback then starts MotEvent_ChangeSpot only
        // if it has neither begun nor finished, so it is never started a second time.
        m_is_finished_spot_mot_event = false;
        m_is_start_spot_mot_event = false;
        StartCoroutine(PlayAnimation(m_invertAnimationName, m_standAnimationName, false, false, () => {
            if (!m_is_start_spot_mot_event && !m_is_finished_spot_mot_event) {
                StartCoroutine(MotEvent_ChangeSpot());
            }
        }));
        while (!m_is_finished_spot_mot_event) {
            yield return null;
        }

        for (int i = 0; i < change_num; ++i) {
            if (m_change_spots[i] != 0) {
                m_dice[i].FixDice();
            }
        }

        uint idx = 0;

        // Dice are reported in index order; a die that is still moving holds up all later ones
        // until it stops.
        while (idx < change_num) {
            if (m_change_spots[idx] == 0) {
                ++idx;
                continue;
            }

            if (m_dice[idx].IsStop() == false) {
                yield return null;
                continue;
            }

            m_dropDice.ChangeSpot(idx);
            ++idx;
        }

        if (!_is_move) {
            uint[] after_spots = m_dropDice.SpotArray;
            // After a change without moving, the drop chance spot becomes die 0's previous face if
            // die 0 kept its face, otherwise die 1's previous face. For example, previous 2,5 with
            // die 0 still 2 gives 5; previous 3,3 changed to 6,6 gives 3.
            m_drop_chance_spot = (int)((prev_spots[0] == after_spots[0]) ? prev_spots[1] : prev_spots[0]);

            print("prev0:" + prev_spots[0] + "prev1:" + prev_spots[1] + "after_spot0:" + after_spots[0] + "after_spot1:" + after_spots[1]);
        }

        yield return new WaitForSeconds(1.0f);

        m_is_changing_spot = false;
    }

    /// <summary>
    /// Target point is 1.2 units short of the die along the horizontal line from the character,
    /// raised 1 unit. Travel time is distance / m_moveSpeed, so 3 units at 1.5 takes 2 s. The turn
    /// runs over 0.3 s while the walk animation plays.
    /// </summary>
    private IEnumerator MoveToDice(uint _idx) {
        Vector3 height = Vector3.up;
        Vector3 direction = (m_dice[_idx].transform.position - transform.position).normalized;
        Vector3 direction_xz = new Vector3(direction.x, 0.0f, direction.z).normalized;
        Vector3 trg_pos = m_dice[_idx].transform.position - 1.2f * direction_xz + height;
        float distance = (trg_pos - transform.position).magnitude;
        float move_duration = distance / m_moveSpeed;

        Vector3 rot_direction = direction;
        rot_direction.y = 0;
        // Turns the current forward onto the flattened direction to the die, applied on top of the
        // current rotation, so only the heading changes.
        Quaternion trg_rotation = Quaternion.FromToRotation(transform.forward, rot_direction) * transform.rotation;

        TweenPosition tween_pos = TweenPosition.Begin(gameObject, move_duration, trg_pos);
        tween_pos.method = UITweener.Method.Linear;

        TweenRotation tween_rot = TweenRotation.Begin(gameObject, 0.3f, trg_rotation);
        tween_rot.method = UITweener.Method.Linear;
        animation.Play(m_walkAnimationName);
        // Waits for both tweens to finish, then removes the tween components so later Begin calls
        // start fresh.
        while (tween_pos.enabled == true || tween_rot.enabled == true) {
            yield return null;
        }
        Destroy(tween_pos);
        Destroy(tween_rot);
    }

    /// <summary>
    /// For each die with a nonzero target, lifts it 2 units over 0.2 s, turns off gravity and
    /// freezes its position. It then rotates it over 0.4 s by ChangeSpotQuat indexed by current
    /// face minus 1 and target face minus 1. m_change_spots must not be longer than m_dice.
    /// </summary>
    private IEnumerator MotEvent_ChangeSpot() {
        int change_pos_num = (m_change_spots == null) ? 0 : m_change_spots.Length;
        if (m_change_spots == null || change_pos_num == 0) {
            yield break;
        }

        m_is_start_spot_mot_event = true;

        TweenPosition[] tween_pos_array = new TweenPosition[change_pos_num];
        TweenRotation[] tween_rot_array = new TweenRotation[change_pos_num];
        for (int i = 0; i < change_pos_num; ++i) {
            tween_pos_array[i] = null;
            tween_rot_array[i] = null;
            if (m_change_spots[i] == 0) {
                continue;
            }

            Vector3 trg_pos = m_dice[i].transform.localPosition + 2.0f * Vector3.up;
            tween_pos_array[i] = TweenPosition.Begin(m_dice[i].gameObject, 0.2f, trg_pos);
            m_dice[i].rigidbody.useGravity = false;
            m_dice[i].rigidbody.constraints = RigidbodyConstraints.FreezePosition;

            uint now_spot = m_dice[i].CalculateSpot(false);
            uint change_spot_idx = m_change_spots[i] - 1;
            Quaternion trg_rotation = m_dice[i].gameObject.transform.localRotation * RollOfDice.ChangeSpotQuat[now_spot - 1, change_spot_idx];
            tween_rot_array[i] = TweenRotation.Begin(m_dice[i].gameObject, 0.4f, trg_rotation);
        }

        int idx = 0;
        // Walks the rotations in index order. When one finishes, gravity is restored and both
        // tweens are removed; otherwise it waits a frame.
        while (idx < change_pos_num) {
            if (tween_rot_array[idx] == null) {
                ++idx;
                continue;
            }

            if (tween_rot_array[idx].enabled == false) {
                m_dice[idx].rigidbody.useGravity = true;
                Destroy(tween_pos_array[idx]);
                Destroy(tween_rot_array[idx]);
                ++idx;
            } else {
                yield return null;
            }
        }

        // Releases Service_Roll's wait and clears the start flag.
        m_is_finished_spot_mot_event = true;
        m_is_start_spot_mot_event = false;
    }

    /// <summary>
    /// Builds a path from the current position through m_exit_transforms, smooths it with
    /// Spline.Interpolate, and measures each segment. It then plays the throw animation at 1.5
    /// speed, turns to identity rotation over 0.3 s, and moves along the path before setting
    /// IsExited.
    /// </summary>
    public IEnumerator AnimExit() {
        Vector3 init_pos = transform.position;
        Quaternion init_rot = transform.rotation;
        int trans_num = m_exit_transforms.Length;
        Vector3[] exit_positions = new Vector3[trans_num + 1];
        exit_positions[0] = init_pos;
        for (int i = 0; i < trans_num; ++i) {
            exit_positions[i + 1] = m_exit_transforms[i].position;
        }
        Vector3[] intp_positions = Spline.Interpolate(exit_positions, 7);
        int intp_num = intp_positions.Length;
        float total_length = 0.0f;
        float[] lengths = new float[intp_num - 1];
        for (int i = 0; i < intp_num - 1; ++i) {
            lengths[i] = (intp_positions[i + 1] - intp_positions[i]).magnitude;
            total_length += lengths[i];
        }

        foreach (AnimationState state in animation) {
            state.speed = 1.5f;
        }
        StartCoroutine(PlayAnimation(m_throwAnimationName, m_standAnimationName, false, false));
        TweenRotation twn_rot = TweenRotation.Begin(gameObject, 0.3f, Quaternion.identity);
        if (twn_rot) {
            twn_rot.from = init_rot.eulerAngles;
            twn_rot.Reset();
            twn_rot.enabled = true;
        }
        float anim_time = 1.0f;
        for (int i = 0; i < intp_num - 1; ++i) {
            // The whole path takes 1 s, and each segment gets time in proportion to its length.
            // For example, segments of 1 and 3 units take 0.25 s and 0.75 s.
            float time = anim_time * lengths[i] / total_length;
            float now_time = 0.0f;
            while (now_time < time) {
                now_time += Time.deltaTime;
                // The ratio is clamped, so the last frame of each segment lands exactly on its end
                // point.
                float rat = Mathf.Min(now_time / time, 1.0f);
                Vector3 pos = Vector3.Lerp(intp_positions[i], intp_positions[i + 1], rat);
                transform.position = pos;
                yield return null;
            }
        }


        m_is_exit = true;
    }

    private IEnumerator PlayAnimation(string _anime_name, string _next_anime = null, 
        bool _is_loop = false, bool _is_throw_anim = false, System.Action _callback = null) {
        // Applies only to the throw animation after the first throw. SetDiceResult sends the
        // request, and the coroutine waits for the callback. On Error the manager is switched to
        // End and no animation plays.
        if (m_throw_dice == ThrowDiceType.First && _is_throw_anim) {
            SetDiceResult();
    
            while (m_net_work_end == EndCode.None) {
                yield return null;
            }
    
            if (m_net_work_end == EndCode.Error) {
                m_dropDice.ChangeState(DropDiceManager.DropDiceState.End);
                yield break;
            }
        }

        if (animation.GetClip(_anime_name) != null) {
            var state = animation[_anime_name];
            state.wrapMode = _is_loop ? WrapMode.Loop : WrapMode.Once;
        }

        // A non-looping clip that is already playing is rewound instead of restarted. The next
        // clip is queued to fade in, and the callback runs once the first clip stops.
        if (!_is_loop && animation.IsPlaying(_anime_name)) {
            animation.Rewind(_anime_name);
        } else {
            animation.Play(_anime_name);
        }
        if (_next_anime != null) {
            animation.CrossFadeQueued(_next_anime);
        }
        while (animation.IsPlaying(_anime_name)) {
            yield return null;
        }

        if (_callback != null) {
            _callback();
        }
    }

    /// <summary>
    /// The first call decides faces, then throws dice 0 and 1; the second call throws die 2. Later
    /// calls do nothing. Bonus bit 0 forces a miss on die 1 in the first throw and carries that
    /// miss into the second.
    /// </summary>
    private void OnMotEventThrowDice() {
        bool is_reincarne = false;
        if (m_dropDice != null) {
            if ((m_dropDice.BonusType & 1u) > 0) {
                is_reincarne = true;
            }
        }


        if (m_throw_dice == ThrowDiceType.None) {
            DecideDiceSpot();

            SoundManager.Play(default(SND_TYP), 30145, 1f, 0f, 0f);
            ThrowDice(0, false);
            ThrowDice(1, is_reincarne);

            m_throw_dice = ThrowDiceType.First;
        } else if (m_throw_dice == ThrowDiceType.First) {
            SoundManager.Play(default(SND_TYP), 30145, 1f, 0f, 0f);
            ThrowDice(2, is_reincarne);
            m_throw_dice = ThrowDiceType.Second;
        }
    }

    /// <summary>
    /// Reads the landed faces of dice 0 and 1 and picks die 2's face under the same chance rules as
    /// ThrowDice. It stores the results in m_lose_no and m_ret_dice2, then sends the three faces to
    /// the server. The callback sets m_net_work_end.
    /// </summary>
    private void SetDiceResult() {
        bool ev = true;
    
        int dice1 = (int)m_dice[0].CalculateSpot(false);
        int dice2 = (int)m_dice[1].CalculateSpot(false);
        int ret_spot = 0;
        int goods_spot = 0;
        int dice3_lose_spot = 0;
        while (true) {
            // Same search as in ThrowDice: a roll whose die 2 face neither equals both landed
            // faces nor is DropChanceDiceSpot.
            do {
                goods_spot = UnityEngine.Random.Range(1, 7);
                dice3_lose_spot = (int)m_dice[2].GetSpot((uint)(goods_spot - 1));
            } while (dice1 == dice3_lose_spot && dice2 == dice3_lose_spot);
            if (DropChanceDiceSpot != dice3_lose_spot) {
                break;
            }
        }



        Debug.Log("Dice lose_no = " + goods_spot);

        var server_result = m_dropDice.GetServerDiceResult();
        var spot1 = m_dropDice.IsDropDiceChanceForce;
        var spot2 = m_dropDice.IsDropDiceChangeFaceForce;
        {
            // Pair of 1s. With rare_drop_chance, the fallback face becomes DropChanceDiceSpot. If
            // safe, die 2 matches die 0 to make a triple; otherwise IsService is cleared and the
            // fallback is used.
            if (dice1 == dice2 && dice1 == 1) {
                if (server_result.rare_drop_chance) {
                    goods_spot = DropChanceDiceSpot;
                }

                bool drop_chance_safe = false;
                if (spot1 == DropDiceManager.ChanceForce.Rare || spot1 == DropDiceManager.ChanceForce.RareChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.rare_chance_force.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.rare_chance_force.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.rare_chance_force.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }

                if (spot1 == DropDiceManager.ChanceForce.None || spot1 == DropDiceManager.ChanceForce.RareChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.rare_chance.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.rare_chance.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.rare_chance.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }

                if (drop_chance_safe) {
                    ret_spot = dice1;
                } else {
                    m_dropDice.IsService = false;
                    ret_spot = goods_spot;
                }
            }
            else if (dice1 == dice2 && dice1 != 1) {
                // Pair other than 1s, same rule, with normal_drop_chance and the normal flag sets.
                if (server_result.normal_drop_chance) {
                    goods_spot = DropChanceDiceSpot;
                }

                bool drop_chance_safe = false;
                if (spot1 == DropDiceManager.ChanceForce.Normal || spot1 == DropDiceManager.ChanceForce.NormalChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.normal_chance_force.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.normal_chance_force.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.normal_chance_force.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }

                if (spot1 == DropDiceManager.ChanceForce.None || spot1 == DropDiceManager.ChanceForce.NormalChange) {
                    if ((spot2 == DropDiceManager.ChangeFaceForce.None && server_result.normal_chance.Keep)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Two && server_result.normal_chance.Force2)
                        || (spot2 == DropDiceManager.ChangeFaceForce.Three && server_result.normal_chance.Force3)) {
                        drop_chance_safe |= ev;
                    }
                }
                if (drop_chance_safe) {
                    ret_spot = dice1;
                } else {
                    m_dropDice.IsService = false;
                    ret_spot = goods_spot;
                }
            } else {
                // Unequal faces. A sum of 7 or more with rare_drop_chance copies one of the two
                // faces, chosen 50/50 by parity of 0..99. A sum of 7 or more without it picks a
                // face matching neither, so 3,5 gives one of 1, 2, 4 or 6. Below 7 with
                // m_gold_chance copies one of the two; otherwise the earlier draw stays.
                if (DROP_CHANCE_SUM_VAL <= dice1 + dice2) {
                    if (server_result.rare_drop_chance) {
                        goods_spot = UnityEngine.Random.Range(0, 100) % 2 == 0 ? dice1 : dice2;
                    } else {
                        do {
                            goods_spot = UnityEngine.Random.Range(1, 7);
                        } while (dice1 == goods_spot || dice2 == goods_spot);
                    }
                } else if (m_gold_chance) {
                    goods_spot = UnityEngine.Random.Range(0, 100) % 2 == 0 ? dice1 : dice2;
                }

                m_dropDice.IsService = false;
                ret_spot = goods_spot;
            }
        }



        uint spot_dice1 = m_dice[0].CalculateSpot(false);
        uint spot_dice2 = m_dice[1].CalculateSpot(false);
        m_lose_no = goods_spot;

        m_ret_dice2 = ret_spot;


        // The request carries the landed faces of dice 0 and 1 and the chosen die 2 face. The
        // callback maps success to Success and failure to Error.
        BattleManager.RequestEnd(m_dropDice, DropDiceManager.PlayType.Normal, new uint[] { spot_dice1, spot_dice2, (uint)ret_spot },
            (bool _ret) => {
                m_net_work_end = _ret ? EndCode.Success : EndCode.Error;
            });
    }

    private void Update() {
        if (m_dice != null) {
            float cost = 1.0f;
            bool is_touch = false;
            // A tap counts only after the die thrown in the current stage has played over 0.5 s:
            // die 0 after the first throw, die 2 after the second.
            if (m_throw_dice == ThrowDiceType.First && m_dice[0].GetPlayTime() > 0.5f
                || m_throw_dice == ThrowDiceType.Second && m_dice[2].GetPlayTime() > 0.5f) {
                if (InputTouch.GetTapCount(0) > 0) {
                    cost = -1.0f;
                    is_touch = true;
                }
            }

            // On a tap that frame, passes -1 as the simulation play speed to every non-null die.
            if (is_touch) {
                foreach (var d in m_dice) {
                    if (d != null) {
                        d.SetPlaySpeedOnSimulation(cost);
                    }
                }
            }
        }
    }
}
