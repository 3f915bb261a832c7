/*
 * Static helpers for dungeon scenes: an encounter roll, checks that classify encounter and branch
 * values, a map-ID lookup of the dungeon type, and a random-number wrapper that logs each draw.
 * GetRandom draws through UnityEngine.Random and passes the seed seen before the draw to
 * PrintRandSeed, which logs it with a wrapping counter.
 */
using UnityEngine;

// ダンジョン系ユーティリティ
public class DungeonUtility
{
	// ライトのプレハブデータ名のプレフィックス
	public const string LIGHT_DATA_PREFIX = "Directional light_";
	// ライトのプレハブデータ（デフォルト）
	public const string LIGHT_DATA_DEFAULT = LIGHT_DATA_PREFIX + "1";

	//--------------------------------------------------------------------------
	// 乱数デバッグ表示
	public static uint RAND_PRINT_ID = 0;		// 乱数テーブルカウンタ

	//--------------------------------------------------------------------------
	// フィールドエンカウント抽選

	// フィールドエンカウント抽選
	private static DungeonEncountType DecideEncountType()
	{
		DungeonEncountType result = DungeonEncountType.BattleEncount;

		// The integer Range excludes its maximum, so the roll runs from 1 to 99. Rolls of 1–70
		// give a battle, 71–88 a trap, and 89 or more a mine; e.g. 75 gives a trap.
		int rand_result = GetRandom( "OfflineOnly", 1, 100 );
		if( ( 1 <= rand_result ) && ( rand_result <= 70 ) ) {
			result = DungeonEncountType.BattleEncount;
		}
		else if( ( 71 <= rand_result ) && ( rand_result <= 88 ) ) {
			result = DungeonEncountType.TrapEncount;
		}
		else if( ( 89 <= rand_result ) && ( rand_result <= 98 ) ) {
			result = DungeonEncountType.MineEncount;
		}
		else {
			result = DungeonEncountType.MineEncount;
		}
		
		return result;
	}
	
	// 移動エンカウントかどうか
	public static bool IsMoveEncount( DungeonEncountType _encount )
	{
		return (
			( _encount == DungeonEncountType.BattleEncount ) ||
			( _encount == DungeonEncountType.TrapEncount )
		);
	}
	
	// 分岐経路かどうか
	public static bool IsBranchesRoute( DungeonBranches _branches )
	{
		return (
			( _branches == DungeonBranches.MOVE_OP0 ) ||
			( _branches == DungeonBranches.MOVE_OP1 )
		);
	}

	// マップIDからダンジョンの種類を取得
	public static DungeonType GetDungeonType( uint _map_id )
	{
		// マップIDのダンジョンデータ参照
		GDSMapConfig.MapBase map_base_data = GameDataManager.MapConfig.SearchMapBase( _map_id );
		// An unknown map ID falls back to Haunt, which differs from the Default returned for known
		// maps that are not story haunts.
		if( map_base_data == null ) {
			return DungeonType.Haunt;
		}

		// ストーリー的な徘徊
		if( map_base_data.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT ) {
			return DungeonType.StoryHaunt;
		}

		// デフォルト
		return DungeonType.Default;
	}
	
	// 乱数取得
	public static int GetRandom( string _tag, int _min, int _max )
	{
		// ランダムシードを覚えておく
		int seed = Random.seed;

		// 乱数を取得
		int ret = Random.Range( _min, _max );

		// デバッグ表示
		PrintRandSeed( _tag, seed, _min, _max, ret );

		return ret;
	}

	// 乱数表示
	public static void PrintRandSeed( string _tag, int _seed, int _min, int _max, int _ret )
	{
		Debug.Log( "SeedID[" + RAND_PRINT_ID.ToString("d4") + "][" + _tag + "] Seed -> Cur[" + _seed + "] Range[" + _min + ":" + _max + "] Result[" + _ret + "]" );
		// When the counter reaches uint.MaxValue it is set to 0 before the increment, so the next
		// logged ID after the wrap is 1.
		if ( RAND_PRINT_ID == uint.MaxValue ) {
			RAND_PRINT_ID = 0;
		}
		RAND_PRINT_ID++;
	}
}
