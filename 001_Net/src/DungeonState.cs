/*
 * Holds dungeon progress as nested state: a list of Rank objects, each with Course objects, each
 * with a route of Point objects. The current screen, rank, course and point ids are not stored
 * here; they are read and written through GameDataCommon.DungeonStatus, so every instance shares
 * them. Randomness comes from seeds kept at each level (rank, course, point). Each seeded helper
 * sets UnityEngine.Random.seed to its own seed around a DungeonUtility.GetRandom call and then
 * writes back the value it read. Building a route depends on call order: course types are shuffled
 * first, then branches are laid out, then each point's encounters are drawn.
 */
using System;
using System.Collections.Generic;
using Common;
using Crypt;
using UnityEngine;

// ダンジョン共用 データ

public class DungeonState
{
	#region 列挙
	/// <summary>
	/// Screen ids with many aliases. Aliases share the numeric value of their target, so a switch
	/// cannot list two names for the same value, and ToString may return either name.
	/// </summary>
	[System.Serializable]
	public enum Screen : sbyte
	{
		Rank = 0,
		Select,
		Search,
		ModeChange,

		// 呼び出し側の別名 (値は MainMenuLoopController のループ番号: 0 階層, 1 コース, 2 フロア)
		Top = Rank, RANK = Rank, LANK = Rank, RankLoop = Rank, MENU_MAIN = Rank, MENU_NORMAL_BOOST = Rank,
		COURSE = Select, SELECT = Select, SelectLoop = Select, SelectPoint = Select, ZoomTransition = Select,
		SEARCH = Search, SearchCtrl = Search, Map = Search, MapLoop = Search, GatherLoop = Search, Combat = Search, FLOOR = Search,
	}

	#endregion

	#region クラス定義
	/// <summary>
	/// One stop on a course route. It keeps a small sorted list of encounter types with a matching
	/// list of opened flags, a cursor into both (EncountIndex), a branch state, a lane index
	/// (PlaceSubIndex) and its own random seed.
	/// </summary>
	[System.Serializable]
	public class Point
	{
		#region 変数
		private Crypt.cbyte c_id = new Crypt.cbyte();
		private Crypt.cArray<Crypt.csbyte, sbyte> c_encount_list = new Crypt.cArray<Crypt.csbyte, sbyte>(1);
		private Crypt.cArray<Crypt.cbool, bool> c_encount_opened_list = new Crypt.cArray<Crypt.cbool,bool>(1);
		private Crypt.cbyte c_encount_idx = new Crypt.cbyte(0);
		private Crypt.csbyte c_branches = new Crypt.csbyte();
		private Crypt.cbyte c_place_sub_idx = new Crypt.cbyte(0);
		private Crypt.cint c_point_seed = new Crypt.cint();
		#endregion

		#region プロパティ
		// 複合化項目
		private byte m_id { get{ return c_id.Value; } set { c_id.Value = value; } }
		private Crypt.cArray<Crypt.csbyte, sbyte> m_encount_list { get{ return c_encount_list; } set{ c_encount_list = value; } }
		private Crypt.cArray<Crypt.cbool, bool> m_encount_opened_list { get{ return c_encount_opened_list; } set{ c_encount_opened_list = value; } }
		private byte m_encount_idx { get{ return c_encount_idx.Value; } set { c_encount_idx.Value = value; } }
		private DungeonBranches m_branches { get {return (DungeonBranches)c_branches.Value;} set {c_branches.Value=(sbyte)value;}}
		private byte m_place_sub_idx { get { return c_place_sub_idx.Value; } set { c_place_sub_idx.Value = value; } }
		private int m_point_seed { get { return c_point_seed.Value; } set { c_point_seed.Value = value; } }

		public byte Id
		{
			get	{ return m_id; }
			set	{ m_id = value; }
		}

		/// <summary>
		/// Reads and writes the entry at EncountIndex. The index must stay below
		/// EncountList.Length, or both this and IsEncountOpened fail.
		/// </summary>
		public DungeonEncountType Encount
		{
			get{ return (DungeonEncountType)m_encount_list[m_encount_idx]; }
			set{ m_encount_list[m_encount_idx] = (sbyte)value; }
		}
		
		public Crypt.cArray<Crypt.csbyte, sbyte> EncountList
		{
			get	{ return m_encount_list; }
			set	{ m_encount_list = value; }
		}

		public bool IsEncountOpened
		{
			get { return m_encount_opened_list[m_encount_idx]; }
			set { m_encount_opened_list[m_encount_idx] = value; }
		}
		public Crypt.cArray<Crypt.cbool, bool> EncountOpenedList
		{
			get { return m_encount_opened_list; }
			set { m_encount_opened_list = value; }
		}

		/// <summary>
		/// Encountリストのindex
		/// </summary>
		public byte EncountIndex
		{
			get { return m_encount_idx; }
			set { m_encount_idx = value; }
		}

		/// <summary>
		/// Returns the positions in EncountList whose type passes DungeonUtility.IsMoveEncount. It
		/// is rebuilt on each read. SetBattleEncount and SetBossEncount use its length to decide
		/// whether the point keeps two entries.
		/// </summary>
		public int[] BattleEncountIndexList
		{
			get
			{
				List<int> list = new List<int>();
				for (int i = 0; i < this.EncountList.Length; ++i)
				{
					if (DungeonUtility.IsMoveEncount((DungeonEncountType)EncountList[i]))
					{
						list.Add(i);
					}
				}
				return list.ToArray();
			}
		}

        /// <summary>
        /// 分岐情報
		/// 0:単独
		/// 1:開始
		/// 2:終了
		/// 3:継続
		/// </summary>
        public DungeonBranches Branches
        {
            get { return m_branches; }
            set { m_branches = value; }
        }

		/// <summary>
		/// A point whose branch state passes DungeonUtility.IsBranchesRoute counts as two floors;
		/// any other point counts as one.
		/// </summary>
		public int FloorNum
		{
			get
			{
				if (DungeonUtility.IsBranchesRoute(m_branches))
				{
					return 2;
				}
				return 1;
			}
		}

        public byte PlaceSubIndex
        {
            get { return m_place_sub_idx; }
            set { m_place_sub_idx = value; }
        }

		public int PointSeed
		{
			get { return m_point_seed; }
			set { m_point_seed = value; }
		}
		#endregion

		#region メソッド
		/// <summary>
		/// Clears the cursor and lane, then draws a fresh PointSeed from the full int range. It
		/// then draws encounters from that seed. Trap, and Mine when picking is enabled, become
		/// candidates only if _is_enable_treasure is set; otherwise the point gets only battle
		/// entries. Branches must already be set, because ResetEncount reads it.
		/// </summary>
		public void ResetPoint(bool _is_enable_treasure)
		{
			this.EncountIndex = 0;
			this.PlaceSubIndex = 0;

			this.PointSeed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);
			
			List<DungeonEncountType> encountTypes = new List<DungeonEncountType>();
			if (_is_enable_treasure)
			{
				encountTypes.Add(DungeonEncountType.TrapEncount);
				if (GameDataCommon.DungeonStatus.IsEnablePicking())
				{
					encountTypes.Add(DungeonEncountType.MineEncount);
				}
			}
			this.ResetEncount(this.PointSeed, encountTypes.ToArray());
		}

		public void ResetEncount(int _seed, params DungeonEncountType[] _encount_list)
		{
			// The caller's seed is saved here and put back at the end, so that seeding the draw
			// with _seed does not leave the global seed changed.
			int cur_seed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = _seed;

			List<DungeonEncountType> type_list = new List<DungeonEncountType>();
			foreach (DungeonEncountType encount in _encount_list)
			{
				type_list.Add(encount);
			}

			// エンカウント数の抽選
			int max_encount = DungeonUtility.GetRandom("OfflineOnly", 1, 4);
			// add_num is counted but never read afterwards.
			int add_num = 0;

			List<sbyte> list = new List<sbyte>();

			// ムーブエンカウント
			list.Add((sbyte)DungeonEncountType.BattleEncount);
			add_num++;
			// A Begin point gets a second battle entry, and that entry uses up one of the drawn
			// slots. Example: a draw of 3 on a Begin point gives two battle entries, max_encount
			// drops to 2, and only one candidate type is added, for three entries in total.
			if (this.Branches == DungeonBranches.Begin)
			{
				list.Add((sbyte)DungeonEncountType.BattleEncount);
				add_num++;
				max_encount--;
			}

			// バトルエンカウント
			if (max_encount >= 2 && type_list.Count > 0)
			{
				int rand_idx = DungeonUtility.GetRandom("OfflineOnly", 0, type_list.Count);
				list.Add((sbyte)type_list[rand_idx]);
				// Removing the chosen candidate stops the special slot below from picking the same
				// type twice.
				type_list.RemoveAt(rand_idx);
			}
			
			// 特殊エンカウント
			if (max_encount >= 3 && type_list.Count > 0)
			{
				int rand_idx = DungeonUtility.GetRandom("OfflineOnly", 0, type_list.Count);
				list.Add((sbyte)type_list[rand_idx]);
				type_list.RemoveAt(rand_idx);
			}

			// Sorting orders the entries by numeric enum value, so the final order does not follow
			// the order in which they were drawn.
			list.Sort();
			EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(list.ToArray());

			// A new opened list is made with the same length as the encounter list, with every
			// entry closed.
			this.EncountOpenedList = new Crypt.cArray<Crypt.cbool, bool>(new bool[this.EncountList.Length]);
			for (int i = 0; i < this.EncountOpenedList.Length; ++i)
			{
				this.EncountOpenedList[i] = false;
			}

			UnityEngine.Random.seed = cur_seed;
		}

		/// <summary>
		/// Replaces the encounter list with a single None entry. Used for a route's first point.
		/// </summary>
		public void SetNotEncount()
		{
			this.EncountList = new Crypt.cArray<csbyte, sbyte>(new sbyte[1]{(sbyte)DungeonEncountType.None});
		}

		/// <summary>
		/// Keeps two entries when the current list already has more than one move-type entry (as a
		/// Begin point does). Otherwise the list becomes one battle entry.
		/// </summary>
		public void SetBattleEncount()
		{
			if (this.BattleEncountIndexList.Length > 1)
			{
				this.EncountList = new Crypt.cArray<csbyte, sbyte>(new sbyte[2]
					{
						(sbyte)DungeonEncountType.BattleEncount,
						(sbyte)DungeonEncountType.BattleEncount
					});
			}
			else
			{
				this.EncountList = new Crypt.cArray<csbyte, sbyte>(new sbyte[1]{(sbyte)DungeonEncountType.BattleEncount});
			}
		}

		public void SetBossEncount()
		{
			if (this.BattleEncountIndexList.Length > 1)
			{
				this.EncountList = new Crypt.cArray<csbyte, sbyte>(new sbyte[2]
					{
						(sbyte)DungeonEncountType.BossEncount,
						(sbyte)DungeonEncountType.BossEncount
					});
			}
			else
			{
				this.EncountList = new Crypt.cArray<csbyte, sbyte>(new sbyte[1]{(sbyte)DungeonEncountType.BossEncount});
			}
		}

		/// <summary>
		/// Builds the pool 0..(_pop_max-1) and passes it, together with PointSeed, the encounter
		/// count and _pop_max, to Common.Utility.GetRandomParamTable. The result depends only on
		/// those inputs.
		/// </summary>
		public int[] GetPopPointIndex(int _pop_max)
		{
			List<int> pop_list = new List<int>();
			for (int i = 0; i < _pop_max; i++)
			{
				pop_list.Add(i);
			}
			return Common.Utility.GetRandomParamTable<int>(this.PointSeed, this.EncountList.Length, _pop_max, 0, pop_list.ToArray());
		}

		/// <summary>
		/// Reseeds with PointSeed before every call, so each call with the same bounds starts from
		/// the same seed.
		/// </summary>
		public int GetRandom(int _min, int _max)
		{
			int cur_seed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = this.PointSeed;
			int result = DungeonUtility.GetRandom("Point", _min, _max);
			UnityEngine.Random.seed = cur_seed;
			return result;
		}
		#endregion
	}

	/// <summary>
	/// One route choice within a rank. Header holds its id, flags and type. Data holds the points,
	/// seeds, the pick list and the gold entry index. The current point id is read through the
	/// shared DungeonStatus, not stored per course.
	/// </summary>
	[System.Serializable]
	public class Course
	{
		#region 要素クラス
		public class Header
		{
			private Crypt.cbyte		c_id				= new Crypt.cbyte();
			private Crypt.cbool		c_is_route_reset	= new Crypt.cbool(false);
			private Crypt.cbool		c_is_cleared		= new Crypt.cbool();
			private Crypt.cbool		c_is_opened			= new Crypt.cbool();
			private Crypt.cbool		c_is_completed		= new Crypt.cbool();
			private Crypt.csbyte	c_course_type		= new Crypt.csbyte();

			public byte m_id
			{
				get	{ return c_id.Value; }
				set	{ c_id.Value = value; }
			}
			public bool m_is_route_reset
			{
				get	{ return c_is_route_reset.Value; }
				set	{ c_is_route_reset.Value = value; }
			}
			public bool m_is_cleared
			{
				get	{ return c_is_cleared.Value; }
				set	{ c_is_cleared.Value = value; }
			}
			public bool m_is_opened
			{
				get	{ return c_is_opened.Value; }
				set	{ c_is_opened.Value = value; }
			}
			public bool m_is_completed
			{
				get	{ return c_is_completed.Value; }
				set	{ c_is_completed.Value = value; }
			}
			public DungeonCourseType m_course_type
			{
				get	{ return (DungeonCourseType)c_course_type.Value; }
				set	{ c_course_type.Value = (sbyte)value; }
			}
		}

		public class Data
		{
			public Point[]	m_point_state;
			
			/// <summary>
			/// Starts at -1; __ResetRoute sets it back to -1 on each rebuild.
			/// </summary>
			private Crypt.cint					c_battle_encount_seed		= new Crypt.cint(-1);	// 無効値 (GDSEncountConfig.INVALID_RAND_SEED と同じ)
			private Crypt.cint					c_dungeon_seed				= new Crypt.cint();
			private Crypt.cint					c_route_name_seed			= new Crypt.cint();
			private Crypt.cArray<Crypt.cbyte, byte>		c_pick_list		= new Crypt.cArray<Crypt.cbyte, byte>(0);
			private Crypt.csbyte				c_pick_type					= new Crypt.csbyte();
			private Crypt.csbyte				c_enter_gold_idx			= new Crypt.csbyte();


			public int m_battle_encount_seed
			{
				get	{ return c_battle_encount_seed.Value; }
				set	{ c_battle_encount_seed.Value = value; }
			}
			public int m_dungeon_seed
			{
				get	{ return c_dungeon_seed.Value; }
				set	{ c_dungeon_seed.Value = value; }
			}
			public int m_route_name_seed
			{
				get	{ return c_route_name_seed.Value; }
				set	{ c_route_name_seed.Value = value; }
			}
			public Crypt.cArray<Crypt.cbyte, byte>	m_pick_list
			{
				get	{ return c_pick_list; }
				set	{ c_pick_list = value; }
			}
			public GameDataCommon.PickingType m_pick_type
			{
				get	{ return (GameDataCommon.PickingType)c_pick_type.Value; }
				set	{ c_pick_type.Value = (sbyte)value; }
			}
			public sbyte m_enter_gold_idx
			{
				get	{ return c_enter_gold_idx.Value; }
				set	{ c_enter_gold_idx.Value = value; }
			}
		}
		#endregion

		#region 変数
		private Header	m_header	= new Header();
		private Data	m_data		= new Data();
		#endregion

		#region プロパティ
		public Header CourseHeader
		{
			get	{ return m_header; }
			set	{ m_header = value; }
		}

		public Data CourseData
		{
			get	{ return m_data; }
			set	{ m_data = value; }
		}
		
		// 複合化項目
		public byte Id
		{
			get { return m_header.m_id; }
			set { m_header.m_id = value; }
		}
		
		public bool IsCleared
		{
			get{ return m_header.m_is_cleared; }
			set{ m_header.m_is_cleared = value; }
		}
		
		public bool IsOpened
		{
			get{ return m_header.m_is_opened; }
			set{ m_header.m_is_opened = value; }
		}

		/// <summary>
		/// True only when the course is cleared and no pick entry is still non-zero.
		/// </summary>
		public bool IsCompleted
		{
			get { return this.IsCleared && this.IsPickComplete; }
		}

		/// <summary>
		/// Looks up the shared current point id in this course's list. It returns null if that id
		/// belongs to a point on another course's longer route.
		/// </summary>
		public Point CurrentPoint
		{
			get { return this.SearchPoint(GameDataCommon.DungeonStatus.CurrentPointId); }
		}
		
		public byte CurrentPointId
		{
			get { return GameDataCommon.DungeonStatus.CurrentPointId; }
			set { GameDataCommon.DungeonStatus.CurrentPointId = value; }
		}
	
		public DungeonCourseType CourseType
		{
			get { return this.m_header.m_course_type; }
			set { this.m_header.m_course_type = value; }
		}
		
		public int	EncountSeed
		{
			get { return this.m_data.m_battle_encount_seed; }
			set { this.m_data.m_battle_encount_seed = value; }
		}

		public int RandomSeed
		{
			get { return this.m_data.m_dungeon_seed; }
			set { this.m_data.m_dungeon_seed = value; }
		}

		/// <summary>
		/// Not stored. It is computed again on each read from the course seed and from whether a
		/// gold entry exists, so it stays the same until RandomSeed or EnterGoldIndex changes.
		/// </summary>
		public DungeonNormalRouteType NormalRouteType
		{
			get	{ return this.DecideNormalRouteType(this.IsEnterGoldCourse()); }
		}
		
		public Point[] PointList
		{
			get { return this.m_data.m_point_state; }
			set { this.m_data.m_point_state = value; }
		}

		public Crypt.cArray<Crypt.cbyte, byte> PickList
		{
			get { return this.m_data.m_pick_list; }
			set { this.m_data.m_pick_list = value; }
		}
		
		/// <summary>
		/// Fills the list with 1..n, where n is PopupGatherNum when the argument is negative. Both
		/// sources are cast to byte, so counts above 255 wrap.
		/// </summary>
		public void PickupPickList(int _pickup_num = -1)
		{
			byte pickup_max = _pickup_num < 0 ? (byte)GameDataCommon.DungeonStatus.PopupGatherNum : (byte)_pickup_num;
			this.PickList = new Crypt.cArray<Crypt.cbyte, byte>(pickup_max);
			for (int i = 0; i < this.PickList.Length; ++i)
			{
				this.PickList[i] = (byte)(i+1);
			}
		}

		public void SetPickIdx(int _idx, byte _val)
		{
			this.m_data.m_pick_list[_idx] = _val;
		}

		/// <summary>
		/// An entry above zero means the pick is still present. An index past the end reads as
		/// absent rather than throwing.
		/// </summary>
		public bool IsPickPopup(int _idx)
		{
			if (_idx >= this.m_data.m_pick_list.Length)
			{
				return false;
			}
			return this.m_data.m_pick_list[_idx] > 0;
		}

		public GameDataCommon.PickingType PickType
		{
			get{ return GameDataCommon.DungeonStatus.PopupGatherType; }
			set{ GameDataCommon.DungeonStatus.PopupGatherType = value; }
		}
	
		/// <summary>
		/// Chooses one of the enabled picking types with the course-seeded draw, so repeated reads
		/// give the same type while the seed and the enabled list stay unchanged. Falls back to
		/// Mine when none are enabled.
		/// </summary>
		public GameDataCommon.PickingType EncountPickType
		{
			get
			{
				GameDataCommon.PickingType[] enablePickTypes = GameDataCommon.DungeonStatus.GetEnablePickingType();
				if (enablePickTypes != null && enablePickTypes.Length > 0)
				{
					return enablePickTypes[GetRandom(0, enablePickTypes.Length)];
				}
				return GameDataCommon.PickingType.Mine;
			}
		}

		/// <summary>
		/// Stored as sbyte. -1 means the course has no gold entry point.
		/// </summary>
		public int EnterGoldIndex
		{
			get { return this.m_data.m_enter_gold_idx; }
			set { this.m_data.m_enter_gold_idx = (sbyte)value; }
		}

		public bool IsRouteReset
		{
			get{ return m_header.m_is_route_reset; }
			set{ m_header.m_is_route_reset = value; }
		}		

		/// <summary>
		/// Returns true for an empty list and false as soon as one entry is non-zero.
		/// </summary>
		public bool IsPickComplete
		{
			get
			{
				bool isComplete = true;
				foreach(byte pick in PickList)
				{
					if (pick > 0)
					{
						isComplete = false;
						break;
					}
				}
				return isComplete;
			}
		}
		#endregion

		#region メソッド
		/// <summary>
		/// Linear search by id; returns null when the id is absent. PointList must not be null
		/// here, or the foreach throws.
		/// </summary>
		public Point SearchPoint(byte _id)
		{
			foreach(Point p in this.PointList)
			{
				if(	p.Id == _id )
				{
					return p;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the point after the matching one in array order. Returns null when the id is the
		/// last point or is missing.
		/// </summary>
		public Point SearchNextPoint(byte _id)
		{
			for (int i = 0; i < this.PointList.Length-1; i++)
			{
				if (this.PointList[i].Id == _id)
				{
					return this.PointList[i+1];
				}
			}
			return null;
		}

		public int GetPlaceIndex(byte _id)
		{
			for (int i = 0; i < this.PointList.Length; i++)
			{
				if (this.PointList[i].Id == _id)
				{
					return i;
				}
			}
			return -1;
		}

		// このコースに金トラップが存在するフラグ
		public bool IsEnterGoldCourse()
		{
			return this.EnterGoldIndex >= 0;
		}
		
		// 指定したポイントが連鎖開始ポイントかどうか
		public bool IsEnterGoldPoint(byte _point_id)
		{
			// GetPlaceIndex returns -1 for an unknown id. With no gold entry, EnterGoldIndex is
			// also -1, so an unknown id compares equal here.
			int pos = this.GetPlaceIndex(_point_id);
			return (pos == this.EnterGoldIndex);
		}
		
		// 現在のポイントが連鎖のルート上かどうか
		public bool IsInGoldRoot()
		{
			// A Gold course counts as being on the route everywhere. On other courses, the current
			// point must sit at or after the entry index, and an unknown current point (-1) never
			// qualifies.
			if (this.CourseType == DungeonCourseType.Gold)
			{
				return true;
			}
			int pos = this.GetPlaceIndex(this.CurrentPointId);
			if (this.IsEnterGoldCourse() && pos >= this.EnterGoldIndex)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Undoes progress on the current point by closing its encounter and clearing the cursor
		/// and lane. It then moves the shared current id back one point. At the first point it
		/// resets the point but leaves the id in place.
		/// </summary>
		public void RevertPrevPoint()
		{
			Debug.Log("Revert Floor Point");

			for (int i = 0; i < this.PointList.Length; ++i)
			{
				if (this.PointList[i].Id != this.CurrentPointId)
				{
					continue;
				}

				this.PointList[i].IsEncountOpened = false;
				this.PointList[i].EncountIndex = 0;
				this.PointList[i].PlaceSubIndex = 0;
				if (i > 0)
				{
					this.CurrentPointId = this.PointList[i - 1].Id;
				}
				break;
			}
		}

		/// <summary>
		/// Only records the id and marks the route as pending. The route is built later, by
		/// CheckRouteReset.
		/// </summary>
		public void Setup(byte _id, bool _is_random = true)
		{
			this.Id = _id;
			this.IsRouteReset = true;
		}

		/// <summary>
		/// Rebuilds the route once for each time the flag was set. Clearing the flag afterwards
		/// stops later calls from drawing a new route.
		/// </summary>
		public void CheckRouteReset()
		{
			if (this.IsRouteReset)
			{
				this.ResetRoute();
				this.IsRouteReset = false;
			}
		}

		/// <summary>
		/// Order matters in this rebuild. RandomSeed is set before the course-seeded pick-count
		/// draw. Points get ids 0..n-1 in array order. SetupBranches runs before ResetPoint because
		/// encounter drawing reads Branches. The first point is then forced to no encounter and
		/// marked opened, and the last point to a boss encounter. roomNum must be at least 1.
		/// Because CurrentPointId is shared, rebuilding any course moves the global current point
		/// to 0.
		/// </summary>
		public void __ResetRoute(int _seed, byte _room_num)
		{
			Debug.Log(Id + " : " + _seed);
			
			IsCleared			= false;
			IsOpened			= false;
			CurrentPointId		= 0;
			EncountSeed			= -1;	// 無効値 (GDSEncountConfig.INVALID_RAND_SEED と同じ)

			int roomNum = _room_num;
			this.RandomSeed = _seed;
			// DecideEnterGoldIndex reads CourseType, so the type must already be assigned, as
			// ResetRank does by shuffling first.
			this.EnterGoldIndex = this.DecideEnterGoldIndex(roomNum);
			int randNum = this.GetRandom(1, 4);
			this.PickList = new Crypt.cArray<Crypt.cbyte, byte>(randNum);
			for (int i = 0; i < randNum; i++)
			{
				this.PickList[i] = (byte)(i+1);
			}

			this.PointList = new Point[roomNum];
			for ( int i=0; i<roomNum; ++i )
			{
				this.PointList[i]		= new Point();
				this.PointList[i].Id	= (byte)i;
			}
			CurrentPointId = this.m_data.m_point_state[0].Id;
			if ( PointList!=null )
			{
				this.SetupBranches(true);
				for ( int i=0; i<roomNum; ++i )
				{
					// Treasure encounters are only offered on routes of six or more points.
					this.PointList[i].ResetPoint(roomNum >= 6);
				}
				PointList[0].SetNotEncount();
				PointList[0].IsEncountOpened = true;
				PointList[PointList.Length-1].SetBossEncount();
				CurrentPointId = PointList[0].Id;
			}
		}

		/// <summary>
		/// Picks the room count and passes a fresh full-range seed. The Vron tutorial always gets 4
		/// rooms. A course that is neither Normal nor Unkown, outside the tutorial, gets a draw on
		/// 0..8, and a result of 5 or more gives a longer route from the 6..11 draw. Every other
		/// case uses the 4..6 draw. Because the conditions short-circuit, the 0..8 draw is taken
		/// only when the earlier tests pass.
		/// </summary>
		public void ResetRoute()
		{
			if (GameDataCommon.DungeonStatus.IsVronTutorial())
			{
				this.__ResetRoute(DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue), 4);
			}
			else if (!GameDataCommon.DungeonStatus.IsProgressingTutorial() && this.m_header.m_course_type != DungeonCourseType.Normal && this.m_header.m_course_type != DungeonCourseType.Unkown 
			    && DungeonUtility.GetRandom("OfflineOnly", 0, 8) >= 5)
			{
				byte rand = (byte)DungeonUtility.GetRandom("OfflineOnly", 6, 11);
				this.__ResetRoute(DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue), rand);
			}
			else
			{
				byte rand = (byte)DungeonUtility.GetRandom("OfflineOnly", 4, 6);
				this.__ResetRoute(DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue), rand);
			}
		}


		/// <summary>
		/// 連鎖トラップの開始地点を決定する
		/// </summary>
		/// <param name="_root_num"></param>
		/// <returns></returns>
		private int DecideEnterGoldIndex(int _root_num)
		{
			// Only Normal courses can get a gold entry. The chance check accepts draws that are
			// multiples of 10, and the index is then drawn with a lower bound of 1.
			int index = -1;		// 指定無し
			if (this.CourseType != DungeonCourseType.Normal)
			{
				return index;
			}
			bool is_enter_gold_gourse = (DungeonUtility.GetRandom("OfflineOnly", 0, 100) % 10==0);
			if (!is_enter_gold_gourse)
			{
				return index;
			}
			return DungeonUtility.GetRandom("OfflineOnly", 1, _root_num);
		}

		/// <summary>
		/// Walks the points as a state machine. Each point receives the state produced after the
		/// previous point's toss, so point 0 is always None. Example: tosses T,F,T,T give None,
		/// Begin, Continue, End. The Tutorial_1 check skips tossing, which leaves every point None.
		/// </summary>
		public void SetupBranches(bool _is_new_route = false)
		{
			DungeonBranches prev = DungeonBranches.None;
			int cur_seed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = this.RandomSeed;

			for (int i = 0; i < this.PointList.Length; i++)
			{
				this.PointList[i].Branches = prev;

				if (GameDataCommon.DungeonStatus.IsProgressingTutorial_1())
				{
					continue;
				}
				
				// A route built here draws a new toss for each point; a route laid from the server's data
				// keeps the one course-seeded toss that its saved lanes (place sub indices) match.
				bool is_branch = ((_is_new_route ? DungeonUtility.GetRandom("Course", 0, 2) : this.GetRandom(0, 2)) != 0);

				switch (prev)
				{
				case DungeonBranches.None:
					if (is_branch)
					{
						prev = DungeonBranches.Begin;
					}
					break;
				case DungeonBranches.Begin:
					if (is_branch)
					{
						prev = DungeonBranches.End;
					}
					else
					{
						prev = DungeonBranches.Continue;
					}
					break;
				case DungeonBranches.End:
					if (is_branch)
					{
						prev = DungeonBranches.Begin;
					}
					else
					{
						prev = DungeonBranches.None;
					}
					break;
				// Continue only moves on to End; without a branch toss it stays Continue.
				case DungeonBranches.Continue:
					if (is_branch)
					{
						prev = DungeonBranches.End;
					}
					break;
				}
			}

			// The seed is restored before the fix-ups below, which draw nothing.
			UnityEngine.Random.seed = cur_seed;

			if (this.EnterGoldIndex >= 0)
			{
				// The gold entry point is forced to Begin. Its neighbours are then adjusted to
				// keep a valid chain: a Begin before it becomes None and a Continue before it
				// becomes End; after it, None becomes End and Begin becomes Continue.
				if (this.PointList[this.EnterGoldIndex].Branches != DungeonBranches.Begin)	// すでに開始ポイントの場合は何もしない
				{
					// 前後のポイントの調整をする
					this.PointList[this.EnterGoldIndex].Branches = DungeonBranches.Begin;

					int before_ptidx = this.EnterGoldIndex - 1;
					if (before_ptidx >= 0)
					{
						switch (this.PointList[before_ptidx].Branches)
						{
							case DungeonBranches.Begin:
								this.PointList[before_ptidx].Branches = DungeonBranches.None;
								break;
							case DungeonBranches.Continue:
								this.PointList[before_ptidx].Branches = DungeonBranches.End;
								break;
						}
					}
					int after_ptidx = this.EnterGoldIndex + 1;
					if (after_ptidx < this.PointList.Length)
					{
						switch (this.PointList[after_ptidx].Branches)
						{
							case DungeonBranches.None:
								this.PointList[after_ptidx].Branches = DungeonBranches.End;
								break;
							case DungeonBranches.Begin:
								this.PointList[after_ptidx].Branches = DungeonBranches.Continue;
								break;
							default:
								break;
						}
					}
				}
			}

			// A Boss course's last point may not open or continue a branch, so Begin falls back to
			// None and Continue to End.
			if (this.CourseType == DungeonCourseType.Boss)
			{
				Point point = this.PointList[this.PointList.Length-1];
				if (point.Branches == DungeonBranches.Begin)
				{
					point.Branches = DungeonBranches.None;
				}
				if (point.Branches == DungeonBranches.Continue)
				{
					point.Branches = DungeonBranches.End;
				}
			}

		}

		/// <summary>
		/// Sets only the current point's lane. It starts from the previous point's lane, switches
		/// to lane 1 at a Begin point whose cursor is past 0, and returns to lane 0 at an End
		/// point.
		/// </summary>
		public void SetupPlaceSubIndex()
		{
			for (int i = 0; i < this.PointList.Length; ++i)
			{
				if (this.CurrentPointId != this.PointList[i].Id)
				{
					continue;
				}

				if (i>0)
				{
					this.PointList[i].PlaceSubIndex = this.PointList[i - 1].PlaceSubIndex;
				}
				if (this.PointList[i].Branches == DungeonBranches.Begin)
				{
					if (this.PointList[i].EncountIndex > 0)
					{
						this.PointList[i].PlaceSubIndex = 1;
					}
				}
				else if (this.PointList[i].Branches == DungeonBranches.End)
				{
					this.PointList[i].PlaceSubIndex = 0;
				}
			}
		}
		
		/// <summary>
		/// Predicts the lane the next point would get for a chosen encounter id, using the same
		/// Begin/End rules. It must not be called at the last point, where SearchNextPoint returns
		/// null.
		/// </summary>
		public int CalcPlaceSubIndex(int _encount_id)
		{
			Point next_point = this.SearchNextPoint(this.CurrentPointId);
			int cursub = this.CurrentPoint.PlaceSubIndex;
			if (next_point.Branches == DungeonBranches.Begin)
			{
				if( _encount_id > 0 )
				{
					cursub = 1;
				}
			}
			else if (next_point.Branches == DungeonBranches.End)
			{
				cursub = 0;
			}
			return cursub;
		}

		/// <summary>
		/// Weighted choice over eight route types, with weights totalling 100 (cumulative
		/// 4,10,20,32,46,62,80,100). Example: a draw of 25 first falls under 32, giving i=3. With
		/// no gold point the index is mirrored to 7-3=4, so the heavier weights favour the high
		/// indices when a gold point exists and the low indices when it does not.
		/// </summary>
		public DungeonNormalRouteType DecideNormalRouteType(bool _exist_gold_point)
		{
			uint[] weights = new uint[]
			{
				4, 6, 10, 12, 14, 16, 18, 20,
			};
			uint sum = 0;
			foreach (uint n in weights)
			{
				sum += n;
			}
			int n2 = this.GetRandom(0, (int)sum);
			uint sum2 = 0;
			int i = 0;
			for (i = 0; i < weights.Length; i++)
			{
				sum2 += weights[i];
				if (n2 < sum2)
				{
					break;
				}
			}
			if (!_exist_gold_point)
			{
				i = (weights.Length - 1) - i;
			}
			return (DungeonNormalRouteType)i;
		}

		public string GetCourseName(DungeonType _dug_type)
		{
			if (_dug_type == DungeonType.Default)
			{
				switch (this.CourseType)
				{
				case DungeonCourseType.Boss:
					return GameDataCommon.SystemText.SearchTextString("dug_menu_route_boss");
				case DungeonCourseType.Gold:
					return GameDataCommon.SystemText.SearchTextString("dug_menu_route_gold");
				default:
					return GameDataCommon.SystemText.SearchTextString("dug_menu_route_normal", (int)this.NormalRouteType);
				}
			}
			else	// ↑にこのパスは入らないと思うけど、一応。
			{
				return GameDataCommon.SystemText.SearchTextString("dug_menu_route_normal", (int)this.NormalRouteType);
			}

		}

		/// <summary>
		/// Reseeds with RandomSeed on every call, so calls with equal bounds start from the same
		/// seed. That is why the route type and light names stay stable.
		/// </summary>
		public int GetRandom(int _min, int _max)
		{
			int cur_seed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = this.RandomSeed;
			int result = DungeonUtility.GetRandom("Course", _min, _max);
			UnityEngine.Random.seed = cur_seed;
			return result;
		}

		/// <summary>
		/// The suffix comes from the course seed once the course is cleared and from the point's
		/// seed before that. An unknown point gives an empty string.
		/// </summary>
		public string GetPointLightName(byte _point_id)
		{
			if (this.CourseType == DungeonCourseType.Gold)
			{
				return "Directional light_g";
			}
			if (this.IsCleared)
			{
				return "Directional light_" + this.GetRandom(1, 4).ToString();
			}

			Point point = this.SearchPoint(_point_id);
			if (point == null)
			{
				return string.Empty;
			}
			return "Directional light_" + point.GetRandom(1, 4).ToString();
		}
		#endregion
	}

	/// <summary>
	/// One difficulty level holding its courses, its own seed, a lock flag and clear counters. Ids
	/// of 100 or more mark event ranks.
	/// </summary>
	[System.Serializable]
	public class Rank
	{
		#region 定数
		public const byte MaxClearCount = 8;
		public const byte EventRankId = 101;
		#endregion
		
		#region 変数
		private Course[]			m_course_state;
		private Crypt.cbyte			c_id					= new Crypt.cbyte();
		private Crypt.cint			c_rank_seed				= new Crypt.cint();
		/// <summary>
		/// New ranks start locked until UpdateRankLock or a caller unlocks them.
		/// </summary>
		private Crypt.cbool			c_is_lock				= new Crypt.cbool(true);
		private Crypt.cbyte			c_perf_clear_count		= new Crypt.cbyte();
		private Crypt.cuint			c_clear_count			= new Crypt.cuint();
		private Crypt.cbool			c_is_cleared			= new Crypt.cbool();
		private Crypt.cuint			c_bonus_count			= new Crypt.cuint();

		#endregion

		#region プロパティ
		// 複合化項目
		private byte m_id { get { return c_id.Value; } set { c_id.Value = value; } }
		private int	m_rank_seed { get { return c_rank_seed.Value; } set { c_rank_seed.Value = value; } }
		private bool m_is_lock { get { return c_is_lock.Value; } set { c_is_lock.Value = value; } }
		private byte m_perf_clear_count { get { return c_perf_clear_count.Value; } set { c_perf_clear_count.Value = value; } }
		private uint m_clear_count { get { return c_clear_count.Value; } set { c_clear_count.Value = value; } }
		private bool m_is_cleared { get { return c_is_cleared.Value; } set { c_is_cleared.Value = value; } }
		private uint m_bonus_count { get { return c_bonus_count.Value; } set { c_bonus_count.Value = value; } }

		public byte Id
		{
			get {return m_id;}
			set {m_id = value;}
		}
		/// <summary>
		/// Example: Id 101 (EventRankId) gives Lv 1 and IsEvent true; Id 7 gives Lv 7 and IsEvent
		/// false.
		/// </summary>
		public byte Lv
		{
			get { return (byte)(Id % 100); }
		}
		public bool IsEvent
		{
			get{ return (Id/100 > 0); }
		}

		public Course[] CourseList
		{
			get {return m_course_state;}
			set {m_course_state = value;}
		}
	
		public static int DefaultCourseNum
		{
			get	{ return MaxClearCount; }
		}

		public int RankSeed
		{	get{return m_rank_seed;}set{m_rank_seed=value;}		}

		// ダンジョンが解放されているかどうか
		public bool IsLock
		{
			set{ m_is_lock = value; }
			get{ return m_is_lock; }
		}
		
		// 一回でもクリアしたかどうか
		public bool IsClearedOnce
		{
			get{ return m_is_cleared; }
			set { m_is_cleared = value; }
		}
		
		// 現在挑戦中のランクがクリア済みかどうか
		public bool IsClearedNow
		{
			get
			{
				if (this.CourseList == null)
				{
					return false;
				}
				foreach (Course course in this.CourseList)
				{
					if (course.CourseType == DungeonCourseType.Boss)
					{
						return course.IsCleared;
					}
				}
				return false;
			}
		}

		// 与えられた最大数が8以下制限
		public byte PerfClearCount
		{
			set { m_perf_clear_count = (byte)Mathf.Min(value, MaxClearCount); }
			get { return m_perf_clear_count; }
		}

		public uint ClearCount
		{
			get { return m_clear_count; }
			set { m_clear_count = value; }
		}
		
		public uint BonusCount
		{
			get { return m_bonus_count; }
			set { m_bonus_count = value; }
		}
		#endregion

		#region メソッド
		/// <summary>
		/// PerfClearCount stops at 8 through its setter, while ClearCount keeps growing.
		/// </summary>
		public void AddClearCount()
		{
			IsClearedOnce = true;
			PerfClearCount++;
			ClearCount++;
		}

		public Course SearchCourse(byte _id)
		{
			if (this.CourseList == null)
			{
				return null;
			}
			foreach(Course p in this.CourseList)
			{
				if(	p.Id == _id )
				{
					return p;
				}
			}
			return null;
		}

		public int GetCourseIndex(byte _id)
		{
			if (this.CourseList == null)
			{
				return -1;
			}
			
			for (int i = 0; i < this.CourseList.Length; ++i)
			{
				if( this.CourseList[i].Id == _id ) return i;
			}
			return -1;
		}

		/// <summary>
		/// Creates courses with ids 0..(_num-1). It then runs a forced ResetRank, which shuffles
		/// their types and builds every route.
		/// </summary>
		public void CreateCourse( int _num )
		{
			this.CourseList = new Course[_num];
			
			for ( int i=0; i<this.CourseList.Length; ++i )
			{
				this.CourseList[i] = new Course();
				this.CourseList[i].Setup((byte)i);
				this.CourseList[i].IsRouteReset	= true;
			}
			this.ResetRank(true);
		}

		/// <summary>
		/// Always draws a new RankSeed. Unless forced, cleared courses keep their open flag, type
		/// and route. The shuffle must come before the route rebuild because route building reads
		/// CourseType. With a null CourseList only the seed changes.
		/// </summary>
		public void ResetRank(bool _is_fourse_reset)
		{
			this.RankSeed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);

			if( this.CourseList!=null )
			{
				foreach ( Course course in this.CourseList )
				{
					if (course != null)
					{
						if (!course.IsCleared || _is_fourse_reset)
						{
							course.IsOpened = false;
						}
					}
				}
				this.ShuffleCourseType();
				foreach ( Course course in this.CourseList )
				{
					if (course != null)
					{
						if (!course.IsCleared || _is_fourse_reset)
						{
							course.IsRouteReset = true;
							course.CheckRouteReset();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// A single course always becomes Boss. Otherwise Gold and Boss stay in the pool unless a
		/// cleared course already holds them. The uncleared courses then take the entries returned
		/// by GetRandomParamTable, called with the rank seed, Normal and the remaining pool.
		/// </summary>
		public void ShuffleCourseType()
		{
			if (this.CourseList.Length == 0) return;
			if (this.CourseList.Length == 1)
			{
				this.CourseList[0].CourseType = DungeonCourseType.Boss;
				return;
			}
			
			// 現在生き残っているTypeを走査
			List<DungeonCourseType>	type_list = new List<DungeonCourseType>() { DungeonCourseType.Gold, DungeonCourseType.Boss };
			List<Course> random_list = new List<Course>();
			int count = 0;
			foreach(Course c in this.CourseList)
			{
				if (c.IsCleared)
				{
					// クリア済みコースをType候補から除外する
					if (type_list.Contains(c.CourseType))
					{
						type_list.Remove(c.CourseType);
					}
				}
				else
				{
					random_list.Add(c);
					count++;
				}
			}
			
			// シャッフルする
			DungeonCourseType[] course_types = Common.Utility.GetRandomParamTable<DungeonCourseType>(this.m_rank_seed,
			                                                                                         random_list.Count, 
			                                                                                         random_list.Count,
			                                                                                         DungeonCourseType.Normal,
			                                                                                         type_list.ToArray());
			for (int i = 0; i < random_list.Count; i++)
			{
				if (!random_list[i].IsCleared)
				{
					random_list[i].CourseType = course_types[i];
				}
			}
		}

		/// <summary>
		/// Returns NONE when the config or this rank's entry is missing.
		/// </summary>
		public GDSDungeonCommon.RANK_LOCK_TYPE RankLockType()
		{
			GDSDungeonConfig config = GameDataCommon.DungeonConfig;
			if (config == null)
			{
				return GDSDungeonCommon.RANK_LOCK_TYPE.NONE;
			}
			GDSDungeonConfig.Rank rank_data = config.SearchRank(this.Id);
			if (rank_data == null)
			{
				return GDSDungeonCommon.RANK_LOCK_TYPE.NONE;
			}
			return rank_data.LockType;
		}

		/// <summary>
		/// Order of precedence: a special name for this map and rank, then a weekday name, then the
		/// event name, then the formatted level.
		/// </summary>
		public string GetRankName(uint _map_id = 0)
		{
			// 特別処理ランクの表示判定
			string specialKey = GDSDungeonConfig.Rank.GetRankSpecialNameId(_map_id, this.Id);
			string name = GameDataCommon.SystemText.SearchTextString(specialKey);
			if (!string.IsNullOrEmpty(name))
			{
				return name;
			}


			// ランクデータを取得する
			GDSDungeonConfig.Rank config = GameDataCommon.DungeonConfig.SearchRank(this.Id);

			// ランクのサプライズを表示するとき
			if (config!=null && config.day_of_week != GameDataCommon.DAY_OF_WEEK.NONE)
			{
				// 各ランク(曜日)名
				return GameDataCommon.SystemText.SearchTextString("dug_menu_rank_area_week", (int)config.day_of_week);
			}

			if (this.IsEvent)
			{
				return GameDataCommon.SystemText.SearchTextString("dug_menu_rank_area_event");
			}
			
			string format = GameDataCommon.SystemText.SearchTextString("dug_menu_disp_cource_rank");
			return string.Format(format, this.Lv);
		}

		/// <summary>
		/// Reseeds with RankSeed around each draw, matching the course and point helpers.
		/// </summary>
		public int GetRandom(int _min, int _max)
		{
			int cur_seed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = this.RankSeed;
			int result = DungeonUtility.GetRandom("Rank", _min, _max);
			UnityEngine.Random.seed = cur_seed;
			return result;
		}
		#endregion
	}

	/// <summary>
	/// Run totals: clear, enemy and game-over counts, experience, money, and normal and rare item
	/// counts.
	/// </summary>
	public class Result
	{
		private Crypt.cuint c_clear_cnt = new Crypt.cuint(0);
		private Crypt.cuint c_enemy_cnt = new Crypt.cuint(0);
		private Crypt.cuint c_gameover_cnt = new Crypt.cuint(0);
		private Crypt.cuint c_total_exp = new Crypt.cuint(0);
		private Crypt.cuint c_total_money = new Crypt.cuint(0);
		private Crypt.cshort c_total_nml_item_num = new Crypt.cshort(0);
		private Crypt.cshort c_total_rare_item_num = new Crypt.cshort(0);
		
		public uint ClearCnt
		{
			get { return this.c_clear_cnt.Value; }
			set { this.c_clear_cnt.Value = value; }
		}
		
		public uint EnemyCnt
		{
			get { return this.c_enemy_cnt.Value; }
			set { this.c_enemy_cnt.Value = value; }
		}
		
		public uint GameOverCnt
		{
			get { return this.c_gameover_cnt.Value; }
			set { this.c_gameover_cnt.Value = value; }
		}
		
		public uint TotalExp
		{
			get { return this.c_total_exp.Value; }
			set { this.c_total_exp.Value = value; }
		}
		
		public uint TotalMoney
		{
			get { return this.c_total_money.Value; }
			set { this.c_total_money.Value = value; }
		}
		
		public short NormalItemCnt
		{
			get { return this.c_total_nml_item_num.Value; }
			set { this.c_total_nml_item_num.Value = value; }
		}
		
		public short RareItemCnt
		{
			get { return this.c_total_rare_item_num.Value; }
			set { this.c_total_rare_item_num.Value = value; }
		}
	}
	#endregion

	#region クラス変数
	private Rank[] m_rank_state;
	#endregion

	#region クラス変数アクセサ
	public Rank[] RankList
	{
		get { return this.m_rank_state; }
		set { this.m_rank_state = value; }
	}
	
	public Screen CurrentScreen
	{
		get { return GameDataCommon.DungeonStatus.CurrentScreen; }
		set { GameDataCommon.DungeonStatus.CurrentScreen = value; }
	}
	
	/// <summary>
	/// Returns null when no rank has the shared current id. CurrentCourse and CurrentPoint do not
	/// check for that and throw.
	/// </summary>
	public Rank CurrentRank
	{
		get { return this.SearchRank(this.CurrentRankId); }
	}

	public byte CurrentRankId
	{
		get { return GameDataCommon.DungeonStatus.CurrentRankId; }
		set { GameDataCommon.DungeonStatus.CurrentRankId = value; }
	}
	#endregion

	#region メソッド
	public Rank SearchRank(byte _id)
	{
		if (this.RankList == null)
		{
			return null;
		}

		foreach(Rank r in this.RankList)
		{
			if( r.Id == _id ) return r;
		}
		return null;
	}

	public int GetRankIndex(byte _id)
	{
		if (this.RankList == null)
		{
			return -1;
		}

		for(int i=0; i<this.RankList.Length; ++i)
		{
			if( this.RankList[i].Id == _id ) return i;
		}
		return -1;
	}

	/// <summary>
	/// Adds one to the current id with a byte cast, so 255 wraps to 0.
	/// </summary>
	public Rank GetNextRank()
	{
		return this.SearchRank((byte)(this.CurrentRankId + 1));
	}

	/// <summary>
	/// Recomputes every rank in the config from locked. A NONE lock type unlocks. An event rank
	/// whose open condition holds unlocks. FROM_FRONT_RANK unlocks id 1 or below, or when the
	/// previous id was cleared once. Other types unlock when the lock item is held and the previous
	/// rank is missing or cleared once. Ranks absent from the config keep their current flag.
	/// </summary>
	public void UpdateRankLock()
	{
		GDSDungeonConfig config = GameDataCommon.DungeonConfig;
		if (config == null)
		{
			return;
		}
		
		foreach (Rank rank_state in this.RankList)
		{
			GDSDungeonConfig.Rank rank_data = config.SearchRank(rank_state.Id);
			if (rank_data == null)
			{
				continue;
			}
			
			rank_state.IsLock = true;

			if (rank_data.LockType == GDSDungeonCommon.RANK_LOCK_TYPE.NONE)
			{
				rank_state.IsLock = false;
			}

			if (rank_data.is_event && rank_data.GetOpenCond())
			{
				rank_state.IsLock = false;
			}
			else if (rank_data.LockType == GDSDungeonCommon.RANK_LOCK_TYPE.FROM_FRONT_RANK)
			{
				if (rank_state.Id <= 1)
				{
					rank_state.IsLock = false;
				}
				else
				{
					DungeonState.Rank prev_rank = this.SearchRank((byte)(rank_state.Id - 1));
					if (prev_rank != null && prev_rank.IsClearedOnce)
					{
						rank_state.IsLock = false;
					}
				}
			}
			else
			{
				IGDDInventoryStatus inventory = GameDataCommon.InventoryStatus;
				if(inventory == null)
				{
					continue;
				}
				if (inventory.GetItemNum(rank_data.LockItemID) > 0)
				{
					DungeonState.Rank prev_rank = this.SearchRank((byte)(rank_state.Id - 1));
					if (prev_rank == null || (prev_rank != null && prev_rank.IsClearedOnce))
					{
						rank_state.IsLock = false;
					}
				}
			}
		}
	}

	public Course CurrentCourse
	{
		get { return this.CurrentRank.SearchCourse(this.CurrentCourseId); }
	}

	public byte CurrentCourseId
	{
		get { return GameDataCommon.DungeonStatus.CurrentCourseId; }
		set { GameDataCommon.DungeonStatus.CurrentCourseId = value; }
	}

	public Point CurrentPoint
	{
		get { return CurrentCourse.CurrentPoint; }
	}

	public byte CurrentPointId
	{
		get { return GameDataCommon.DungeonStatus.CurrentPointId; }
		set { GameDataCommon.DungeonStatus.CurrentPointId = value; }
	}

	/// <summary>
	/// Creates one rank per config entry. These ranks have no courses yet, so the forced ResetRank
	/// here only draws their seeds.
	/// </summary>
	public void SetupState(GDSDungeonConfig _config)
	{
		this.RankList = new Rank[_config.RankNum];

		for (int i = 0; i < this.RankList.Length; ++i)
		{
			this.RankList[i] = new Rank();
			
			// ランク
			this.RankList[i].Id = _config.RankList[i].id;
			this.RankList[i].ResetRank(true);
		}
	}

	/// <summary>
	/// Rebuilds the list in config order and reuses existing ranks by id, so their progress is
	/// kept. Ids new to the config get fresh ranks, and ranks no longer in the config are dropped.
	/// </summary>
	public void CheckBuildRank(GDSDungeonConfig _config)
	{
		// ダンジョン構築前には実行しない
		if (!_config.IsBuilt())
		{
			return;
		}

		Rank[] new_rank = new Rank[_config.RankList.Length];
		for (int i = 0; i < new_rank.Length; i++)
		{
			byte rankid = _config.RankList[i].id;
			Rank rank = SearchRank(rankid);
			if (rank != null)
			{
				new_rank[i] = rank;
			}
			else
			{
				new_rank[i] = new Rank();
				new_rank[i].Id = rankid;
				new_rank[i].ResetRank(true);
			}
		}
		this.RankList = new_rank;
	}


	/// <summary>
	/// Builds a single-rank, single-course dungeon and makes it current. The course is forced to
	/// Boss and its route rebuilt. RandomSeed is overwritten with _seed only after that rebuild, so
	/// the points come from the drawn seed while later course-seeded draws use _seed.
	/// </summary>
	public void SetupHaunt(int _seed)
	{
		this.RankList = new Rank[1];

		this.RankList[0] = new Rank();
		this.RankList[0].Id = 1;
		this.RankList[0].CreateCourse(1);
		this.RankList[0].ResetRank(true);

		this.CurrentRankId = this.RankList[0].Id;
		this.CurrentCourseId = this.RankList[0].CourseList[0].Id;
		this.CurrentScreen = Screen.Search;

		this.CurrentCourse.CourseType = DungeonCourseType.Boss;
		this.CurrentCourse.ResetRoute();
		this.CurrentCourse.PickType = GameDataCommon.PickingType.None;
		this.CurrentCourse.RandomSeed = _seed;
	}

	/// <summary>
	/// Keeps rank 0's PerfClearCount and IsClearedOnce across the rebuild. Without a list, a fresh
	/// Boss route is drawn. With a list, its routes are kept as given, so its first rank must have
	/// a course with at least one point.
	/// </summary>
	public void SetupStoryHaunt(Rank[] _rank_list = null)
	{
		byte cnt = 0;
		bool clear = false;
		if (this.RankList != null)
		{
			cnt = this.RankList[0].PerfClearCount;
			clear = this.RankList[0].IsClearedOnce;
		}

		if (_rank_list == null)
		{
			this.RankList = new Rank[1];

			this.RankList[0] = new Rank();
			this.RankList[0].Id = 1;
			this.RankList[0].CreateCourse(1);
			this.RankList[0].ResetRank(true);
			this.RankList[0].PerfClearCount = cnt;
			this.RankList[0].IsClearedOnce = clear;
			
			this.CurrentRankId = this.RankList[0].Id;
			this.CurrentCourseId = this.RankList[0].CourseList[0].Id;
			this.CurrentPointId = this.RankList[0].CourseList[0].PointList[0].Id;
			this.CurrentScreen = Screen.Search;
			
			this.CurrentCourse.CourseType = DungeonCourseType.Boss;
			this.CurrentCourse.ResetRoute();
			this.CurrentCourse.PickType = GameDataCommon.PickingType.None;
		}
		else
		{
			this.RankList = _rank_list;
			this.RankList[0].PerfClearCount = cnt;
			this.RankList[0].IsClearedOnce = clear;
			this.CurrentRankId = this.RankList[0].Id;
			this.CurrentCourseId = this.RankList[0].CourseList[0].Id;
			this.CurrentPointId = this.RankList[0].CourseList[0].PointList[0].Id;
			this.CurrentScreen = Screen.Search;
			
			this.CurrentCourse.CourseType = DungeonCourseType.Boss;
			this.CurrentCourse.PickType = GameDataCommon.PickingType.None;
		}
	}

	/// <summary>
	/// Returns each point's lane in route order, or null when the rank, course or point list is
	/// missing.
	/// </summary>
	public int[] GetPlaceSubIndexList(byte _rank_id, byte _course_id)
	{
		int[] result = null;
		Rank rank = this.SearchRank(_rank_id);
		if (rank != null)
		{
			Course course = rank.SearchCourse(_course_id);
			if (course != null && course.PointList != null)
			{
				result = new int[course.PointList.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = course.PointList[i].PlaceSubIndex;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// True once the rank with id 1 has been cleared; false if that rank does not exist.
	/// </summary>
	public bool IsOpenLot()
	{
		DungeonState.Rank state = this.SearchRank(1);
		return (state==null ? false : state.IsClearedOnce);
	}

	#endregion
}
