/*
 * Static helpers for dungeon logic: classifying encounter and branch values, drawing random
 * numbers, and resolving a map model id. Every GetRandom call passes through PrintRandSeed, which
 * advances the shared RAND_PRINT_ID counter. GetMapModelId turns course and encounter enums into
 * route and floor types and asks GameDataCommon.DungeonConfig for the id.
 */
using System;
using UnityEngine;

/// <summary>
/// ダンジョン用ユーティリティ
/// </summary>
public class DungeonUtility
{
    public const string LIGHT_DATA_PREFIX  = "Directional light_";
	public const string LIGHT_DATA_DEFAULT = "Directional light_1";

    /// <summary>
    /// Counts GetRandom draws; PrintRandSeed resets it to 0 at uint.MaxValue before adding one, so
    /// the value after MaxValue is 1.
    /// </summary>
    public static uint RAND_PRINT_ID = 0;

    #region Local functions

    /// <summary>
    /// Integer Random.Range excludes its maximum, so num is 1 to 99: 1–70 gives battle, 71–88 trap,
    /// 89–98 mine, and 99 falls to the last branch, also mine. For example, 80 picks trap.
    /// </summary>
    private static DungeonEncountType DecideEncountType()
    {
        DungeonEncountType encount = DungeonEncountType.BattleEncount;
        int num = DungeonUtility.GetRandom("OfflineOnly", 1, 100);
        if (num >= 1 && num <= 70)
        {
            encount = DungeonEncountType.BattleEncount;
        }
        else if (num >= 71 && num <= 88)
        {
            encount = DungeonEncountType.TrapEncount;
        }
        else if (num >= 89 && num <= 98)
        {
            encount = DungeonEncountType.MineEncount;
        }
        else
        {
            encount = DungeonEncountType.MineEncount;
        }
        return encount;
    }

    #endregion Local functions

    #region Public functions

    /// <summary>
    /// True only for battle and boss encounters.
    /// </summary>
    public static bool IsMoveEncount(DungeonEncountType _encount)
    {
        if (_encount == DungeonEncountType.BattleEncount ||
            _encount == DungeonEncountType.BossEncount)
        {
            return true;
        }
        return false;
    }

    public static bool IsBranchesRoute(DungeonBranches _branches)
    {
        if (_branches == DungeonBranches.Begin ||
            _branches == DungeonBranches.Continue)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The seed is read before drawing, so the logged seed is the state that produced num; _max is
    /// exclusive.
    /// </summary>
    public static int GetRandom(string _tag, int _min, int _max)
    {
        int seed = UnityEngine.Random.seed;
        int num = UnityEngine.Random.Range(_min, _max);
        DungeonUtility.PrintRandSeed(_tag, seed, _min, _max, num);
        return num;
    }

    public static void PrintRandSeed(string _tag, int _seed, int _min, int _max, int _ret)
    {
        if (_tag != "OfflineOnly")
        {
        }
        if (DungeonUtility.RAND_PRINT_ID == uint.MaxValue)
        {
            DungeonUtility.RAND_PRINT_ID = 0u;
        }
        // Runs on every call whatever the tag.
        DungeonUtility.RAND_PRINT_ID += 1u;
    }

    /// <summary>
    /// Course maps to route and encounter to floor; battle and trap both give ZAKO, and any other
    /// value stays UNKNOWN. A Gold course with a mine encounter asks for GOLD with UNKNOWN.
    /// </summary>
    public static string GetMapModelId (byte _rank = 0, DungeonCourseType _course_type = DungeonCourseType.Unkown, DungeonEncountType _enc_type = default(DungeonEncountType))
    {
        // ルート
        GDSDungeonCommon.ROUTE_TYPE rout = GDSDungeonCommon.ROUTE_TYPE.UNKNOWN;
             if (_course_type == DungeonCourseType.Normal ) { rout = GDSDungeonCommon.ROUTE_TYPE.NORMAL; }
        else if (_course_type == DungeonCourseType.Gold   ) { rout = GDSDungeonCommon.ROUTE_TYPE.GOLD; }
        else if (_course_type == DungeonCourseType.Boss    ) { rout = GDSDungeonCommon.ROUTE_TYPE.BOSS; }
        // フロア
        GDSDungeonCommon.FLOOR_TYPE floor = GDSDungeonCommon.FLOOR_TYPE.UNKNOWN;
             if (_enc_type == DungeonEncountType.BattleEncount) { floor = GDSDungeonCommon.FLOOR_TYPE.ZAKO; }
        else if (_enc_type == DungeonEncountType.TrapEncount  ) { floor = GDSDungeonCommon.FLOOR_TYPE.ZAKO; }
        else if (_enc_type == DungeonEncountType.BossEncount    ) { floor = GDSDungeonCommon.FLOOR_TYPE.BOSS; }
        return GameDataCommon.DungeonConfig.GetMapModelId(_rank, rout, floor);
    }

    #endregion Public functions
}
