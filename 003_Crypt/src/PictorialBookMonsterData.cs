/*
 * Builds the display record for one monster in the monster book and lists which monsters the book
 * shows. The constructor gathers everything at once. It looks up the base record by the raw book
 * id and the parameter and encounter records by that id times 100, and reads the player's hunt
 * count. From these it derives a medal rank from hunt thresholds, collects up to three distinct
 * attack commands as skill names, and composes a habitat string from the encounter locations. The
 * object is only read afterwards, through its properties. CreateMonsterList returns the ids
 * eligible for the book, optionally for one type, ordered by book sort number.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// モンスター図鑑用データ(1体分)
/// </summary>
public class PictorialBookMonsterData
{
	/// <summary>
	/// Number of hunt-count thresholds; the list view shows this many medal slots for each row.
	/// </summary>
	public const int RANK_LINE_NUM = 4;
	public const int SKILL_NUM = 3;

	/// <summary>
	/// Texts read once from system text by the static constructor. The two rank labels and the
	/// event label prefix the habitat level, UNKNOWN_NAME replaces the name of unhunted monsters,
	/// and NONE_SKILL fills unused skill slots.
	/// </summary>
	private static readonly string DUNGEON_RANK;
	private static readonly string DAIMASEKI_RANK;
	private static readonly string EVENT_RANK;
	private static readonly string UNKNOWN_NAME;
	private static readonly string NONE_SKILL;

	// 取得データ
	bool		m_is_error;
	bool		m_is_unknown;
	string		m_name;
	GDSCharaConfig.MONSTER_TYPE		m_type;
	int			m_rank;
	/// <summary>
	/// Hunt-count thresholds; each one the hunt count has reached raises m_rank by one.
	/// </summary>
	int[]		m_rank_line;
	uint		m_hunt_num;
	string		m_face_data;
	string		m_description;
	string[]	m_skill;
	string		m_habitat;
	bool		m_is_grand_boss;
	bool		m_is_boss;
	bool		m_is_deka;
	uint		m_monster_num;

	static PictorialBookMonsterData()
	{
		DUNGEON_RANK = GameDataManager.SystemText.SearchTextString("pictorial_book_monster_dungeon_rank");
		DAIMASEKI_RANK = GameDataManager.SystemText.SearchTextString("pictorial_book_monster_daimaseki_rank");
		EVENT_RANK = GameDataManager.SystemText.SearchTextString("pictorial_book_monster_event_rank");
		UNKNOWN_NAME = GameDataManager.SystemText.SearchTextString("pictorial_book_monster_unknown_name");
		NONE_SKILL = GameDataManager.SystemText.SearchTextString("pictorial_book_monster_none_skill");
	}

	/// <summary>
	/// エラーデータ判定(エラーを起こしていたら、表示するのをやめる)
	/// </summary>
	public bool IsErrorData { get { return m_is_error; } }

	/// <summary>
	/// 討伐数が０の場合、未討伐であることを示すフラグ
	/// </summary>
	public bool IsUnknown { get { return m_is_unknown; } }

	/// <summary>
	/// モンスター名
	/// </summary>
	public string Name { get { return m_name; } }

	/// <summary>
	/// モンスター属性(エレメント)
	/// </summary>
	public GDSCharaConfig.MONSTER_TYPE Type { get { return m_type; } }

	/// <summary>
	/// モンスターランク(0:X 1:F ～ 4:S)
	/// </summary>
	public int Rank { get { return m_rank; } }

	/// <summary>
	/// ランクごとの討伐数ライン
	/// </summary>
	public int[] RankLine { get { return m_rank_line; } }

	/// <summary>
	/// 討伐数
	/// </summary>
	public uint HuntNum { get { return m_hunt_num; } }

	/// <summary>
	/// モンスターパーツ名
	/// </summary>
	public string FaceData { get { return m_face_data; } }

	/// <summary>
	/// モンスターモデル
	/// </summary>
	public string ModelData { get { return m_face_data; } }

	/// <summary>
	/// モンスター説明文
	/// </summary>
	public string Description { get { return m_description; } }

	/// <summary>
	/// モンスターの特異なスキル名(3こ固定)
	/// </summary>
	public string[] Skill { get { return m_skill; } }

	/// <summary>
	/// モンスターの生息地データ
	/// </summary>
	public string Habitat { get { return m_habitat; } }

	/// <summary>
	/// グランドボスかどうか判定
	/// </summary>
	public bool IsGrandBoss { get { return m_is_grand_boss; } }
	
	/// <summary>
	/// ボスかどうか
	/// </summary>
	public bool IsBoss { get { return m_is_boss; } }

	/// <summary>
	/// 大型かどうか
	/// </summary>
	public bool IsDeka { get { return m_is_deka; } }

	/// <summary>
	/// 図鑑番号
	/// </summary>
	public uint MonsterNum { get { return m_monster_num; } }

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="_monster_id">モンスターID(倍されていない図鑑用ID)</param>
	public PictorialBookMonsterData(uint _monster_id)
	{
		// 初期化
		m_type = 0;
		m_hunt_num = 0;
		m_is_grand_boss = false;
		m_is_boss = false;
		m_is_deka = false;
		m_name = string.Empty;
		m_rank_line = new int[RANK_LINE_NUM];
		m_face_data = string.Empty;
		m_description = string.Empty;
		m_skill = new string[SKILL_NUM]{ NONE_SKILL, NONE_SKILL, NONE_SKILL };
		m_habitat = string.Empty;
		// Parameter and encounter tables are keyed by the book id times 100, while the base table
		// and the hunt dictionary use the raw id; for example, book id 12 looks up parameters and
		// encounters under 1200.
		uint monster_id = _monster_id * 100;

		GDSCharaConfig.MonsterBase monster_base
			= GameDataManager.CharaConfig.SearchMonsterBase( _monster_id );
		GDSCharaParam.MonsterParam monster_scr
			= GameDataManager.CharaParam.SearchMonsterParam( monster_id );

		// マスターで、エラーデータを作ってる場合、表示をやめさせる
		if( monster_base == null || monster_scr == null ){
			// The error is only flagged: construction carries on with defaults for whatever is
			// missing, and display code can test IsErrorData.
			m_is_error = true;
		}

		// プレイヤーの討伐数を取得
		var player_hunt_num_dic = PlayDataManager.PlayerData.HuntEnemyNum;
		// A missing dictionary or a missing entry counts as zero hunts, which also makes the
		// monster unknown.
		if( player_hunt_num_dic != null && player_hunt_num_dic.ContainsKey( _monster_id ) ){
			m_hunt_num = player_hunt_num_dic[ _monster_id ].Value;
		}else{
			m_hunt_num = 0;
		}

		// 未討伐モンスターは、名前を不明にするための設定
		m_is_unknown = (m_hunt_num==0);

		// モンスター図鑑番号
		m_monster_num = (monster_base==null)? 0: monster_base.book_sort_id;

		// モンスター名
		m_name = ( monster_base==null || m_is_unknown )? UNKNOWN_NAME: monster_base.GetName();

		// モンスターエレメント属性
		m_type = (monster_base==null)? 0: monster_base.monster_type;

		// Without a base record the boss flags stay false and m_rank_line stays the zero-filled
		// array created above.
		if( monster_base != null ){
			// モンスターがボスかどうかの判定
			m_is_boss = monster_base.is_boss_at_book;

			// モンスターが大型かどうかの判定
			m_is_deka = monster_base.is_big;

			// モンスターがグランドボスかどうかの判定
			m_is_grand_boss = monster_base.is_grandboss_at_book;

			// モンスターの討伐数ラインを取得
			m_rank_line = GameDataManager.BookConfig.GetHuntLine( monster_base.book_hunt_id );
		}

		// 討伐ランク
		for( int i=0; i<m_rank_line.Length; i++ ){
			// m_rank counts the thresholds already reached; for example, thresholds {1,10,30,100}
			// with 12 hunts give rank 2, and 100 or more hunts give 4.
			if( m_rank_line[i] <= m_hunt_num ){
				m_rank ++;
			}
		}

		// モンスターフェイスデータ名(対応モデルのパーツ名)
		m_face_data =  (monster_base==null)? string.Empty: monster_base.model_data_name;

		// 説明
		m_description = (monster_base==null)? string.Empty: monster_base.GetDescText();

		// 特異スキルデータを取得
		// ここでコンテナを利用して重複なしで特異スキルを格納する
		HashSet<uint> skill_contaner = new HashSet<uint>();

		// 通常攻撃２種の格納
		if( monster_scr != null && monster_scr.GetNormalBtlCmd( 1 ) != 0 ){
			// The set drops a command id that fills more than one slot, so at most three distinct
			// ids reach m_skill; an id of 0 means an empty slot and is skipped.
			skill_contaner.Add( monster_scr.GetNormalBtlCmd( 1 ) );
		}
		if( monster_scr != null && monster_scr.GetNormalBtlCmd( 2 ) != 0 ){
			skill_contaner.Add( monster_scr.GetNormalBtlCmd( 2 ) );
		}
		// ガード攻撃の格納
		if( monster_scr != null && monster_scr.GetGuardBtlCmd( 0 ) != 0 ){
			skill_contaner.Add( monster_scr.GetGuardBtlCmd( 0 ) );
		}

		// モンスターの特異な攻撃の名前を取得(ひとつも無い場合はNONE_SKILLのまま)
		int index = 0;
		foreach( uint btlcmd_id in skill_contaner ){
			// Slots are filled from index 0 in the set's enumeration order; any slots left over
			// keep NONE_SKILL.
			m_skill[index] = GameDataManager.BattleCommand.SearchBtlCmdData( btlcmd_id ).GetCmdName();
			index ++;
		}

		// 地名別の敵LVを含むクラスを生成
		GDSEncountConfig.InverseEncountData encount_data = GameDataManager.EncountConfig.SearchInverseEncountTable( monster_id );

		// モンスターの生息地名取得
		if( encount_data != null ){
			// map_name and level_text keep the values of the last location examined, so the
			// habitat uses the location that stopped the scan or, if none did, the last one.
			string map_name = string.Empty;
			int level = 0;
			GDSEncountConfig.CATEGORY categoly = GDSEncountConfig.CATEGORY.NONE;
			string level_text = string.Empty;
			bool is_destroy_check = false;
			bool is_daimaseki = false;
			bool is_maso_tose = false;
			uint[] id_data = encount_data.GetLocationID();
			for( int i=0; i<id_data.Length; i++ ){
				map_name = GameDataManager.MapConfig.GetMapName( id_data[i] );
				level = encount_data.GetLocationLv( i );
				categoly = encount_data.GetEncountCategory( i );
				// A location with no level or no map name clears any level text built earlier, but
				// the scan continues.
				if( level == 0 || string.IsNullOrEmpty( map_name ) ){
					level_text = string.Empty;
				}else{
					if( categoly == GDSEncountConfig.CATEGORY.FIELD ){
						// A FIELD location ends the scan; its label uses the level of location 0,
						// not of location i.
						level_text = "　" + DAIMASEKI_RANK + encount_data.GetLocationLv( 0 );
						is_destroy_check = true;
						break;
					}else if( categoly == GDSEncountConfig.CATEGORY.DUNGEON ){
						// Dungeon levels of 100 and above are only flagged here; they are later
						// shown with the event label and no number.
						if( 100 <= level ){
							is_daimaseki = true;
						}else{
							GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase( id_data[i] );
							// STORY_HAUNT point dungeons are only flagged. Later locations may still give
							// a normal dungeon label.
							if( map_base != null && map_base.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT ){
								is_maso_tose = true;
							}else{
								// An ordinary dungeon ends the scan with its own level; for
								// example, level 35 gives the separator, then DUNGEON_RANK, then
								// "35".
								level_text = "　" + DUNGEON_RANK + level;
								is_destroy_check = true;
								break;
							}
						}
					}
				}
			}
			
			// This fallback runs only if no location broke the loop. A STORY_HAUNT dungeon takes priority
			// over the event flag, and both use location 0, not the one that set the flag.
			if( 1 <= id_data.Length && !is_destroy_check ){
				if( is_maso_tose ){
					level_text = "　" + DUNGEON_RANK + encount_data.GetLocationLv( 0 );
				}else if( is_daimaseki ){
					level = encount_data.GetLocationLv( 0 );
					level_text = "　" + EVENT_RANK;
				}
			}

			// If the last map looked up has no name, the habitat becomes empty even when a label
			// was built.
			if( string.IsNullOrEmpty( map_name ) ){
				map_name = level_text = string.Empty;
			}
			// When no encounter table exists, m_habitat keeps its initial empty string.
			m_habitat = map_name + level_text;
		}
	}

	/// <summary>
	/// 図鑑表示対象のモンスターリストを作る
	/// (一応ソートもする)
	/// </summary>
	/// <param name="_type">モンスター属性タイプ.ALLの場合は全種</param>
	/// <returns></returns>
	public static uint[] CreateMonsterList( GDSCharaConfig.MONSTER_TYPE _type )
	{
		// 図鑑表示対象のリストを作る
		List<uint> list = new List<uint>();
		// NONE works as the all-types filter; any other type keeps only book entries of exactly
		// that type.
		for( int i=0; i<GameDataManager.CharaConfig.MonsterBaseList.Length; i++ ){
			GDSCharaConfig.MonsterBase data = GameDataManager.CharaConfig.MonsterBaseList[i];
			if( _type == GDSCharaConfig.MONSTER_TYPE.NONE ){
				if( data.appear_in_book ){
					list.Add( data.id );
				}
			}else{
				if( data.appear_in_book && data.monster_type == _type ){
					list.Add( data.id );
				}
			}
		}

		// ソート処理
		System.Comparison<uint> sort_delegate = delegate(uint _a, uint _b){
			// A missing base record sorts as book number 0, so it comes first.
			uint a = 0;
			uint b = 0;
			GDSCharaConfig.MonsterBase gdsa = GameDataManager.CharaConfig.SearchMonsterBase( _a );
			if( gdsa != null ){
				a = gdsa.book_sort_id;
			}
			GDSCharaConfig.MonsterBase gdsb = GameDataManager.CharaConfig.SearchMonsterBase( _b );
			if( gdsb != null ){
				b = gdsb.book_sort_id;
			}
			if( a < b ){
				return -1;
			}else if( a == b ){
				return 0;
			}else	
		  if( a > b ){
				return 1;
			}
			return 0;
		};
		
		// Sorts ascending by book_sort_id; List.Sort is not stable, so ids that share a book
		// number can end up in any order.
		list.Sort( sort_delegate );

		return list.ToArray();
	}
}
