/*
 * Holds the dungeon's saved progress as a tree of ranks, each holding courses, each holding a list
 * of points, and generates that tree from seeded random draws. The rank list lives on the
 * instance. The current screen and the current rank, course and point ids live in
 * PlayDataManager.DungeonStatus, so every Current* property resolves through those shared ids:
 * rank by id, then course within that rank, then point within that course. Generation runs
 * top-down: a rank draws a new seed and shuffles its course types, then each flagged course
 * rebuilds its points, lays out branches and rolls each point's encounters. Rank, Course and Point
 * each swap their own stored seed into UnityEngine.Random for a draw and write the previous seed
 * back. Save and Load walk the same tree through SaveData base tags, writing each list's length
 * before its children so Load can size the arrays.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 保存用ステート
/// </summary>
public class DungeonState
{
	// ダンジョン画面です
	[System.Serializable]
	public enum Screen : sbyte
	{
		/// <summary>
		/// Stored as sbyte by Save. Load turns a saved Select back into Rank, so the
		/// course-selection screen is never restored directly.
		/// </summary>
		Rank,	// 階層選択
		Select, // 廊下選択
		Search,	// 探索
		ModeChange,		// モードチェンジ
	};

	// 同期リザルト
	[System.Serializable]
	public enum SyncResult : sbyte
	{
		Waiting,
		Success,
		Failture,
	};

	/// <summary>
	/// The only state kept on this instance. The current screen and ids are read and written
	/// through PlayDataManager.DungeonStatus instead.
	/// </summary>
	private	DungeonState.Rank[]	m_rank_state;	//!< ランクステート

	/// <summary>
	/// ランクリスト
	/// </summary>
	public Rank[] RankList
	{
		get { return this.m_rank_state; }
		set { this.m_rank_state = value; }
	}

	/// <summary>
	/// 現在の画面
	/// </summary>
	public Screen CurrentScreen
	{
		// Shared storage: every DungeonState and every Course reading the current screen or
		// current ids sees the same values.
		get { return PlayDataManager.DungeonStatus.CurrentScreen; }
		set { PlayDataManager.DungeonStatus.CurrentScreen = value; }
	}

	/// <summary>
	/// 現在のランク
	/// </summary>
	public DungeonState.Rank CurrentRank
	{
		// Gives null when RankList is null or no rank has CurrentRankId. CurrentCourse and
		// CurrentPoint chain through this, so they need the id to name an existing rank.
		get { return this.SearchRank(this.CurrentRankId); }
	}

	/// <summary>
	/// 現在のランクID
	/// </summary>
	public byte CurrentRankId
	{
		get { return PlayDataManager.DungeonStatus.CurrentRankId; }
		set { PlayDataManager.DungeonStatus.CurrentRankId = value; }
	}

	/// <summary>
	/// ランクを探索
	/// </summary>
	/// <param name="_id"></param>
	/// <returns></returns>
	public DungeonState.Rank SearchRank(byte _id)
	{
		// Linear search that returns the first match, so with duplicate ids the earlier rank wins.
		if (this.RankList == null) return null;
		foreach (Rank rank in this.RankList)
		{
			if (rank.Id == _id) return rank;
		}
		return null;
	}

	/// <summary>
	/// 配列index番目を探索
	/// </summary>
	/// <param name="_id"></param>
	/// <returns></returns>
	public int GetRankIndex(byte _id)
	{
		// -1 means no list or no rank with that id; otherwise this is the array position, which
		// need not equal the id.
		if (this.RankList == null) return -1;
		for (int i = 0; i < this.RankList.Length; ++i)
		{
			if (this.RankList[i].Id == _id) return i;
		}
		return -1;
	}

	/// <summary>
	/// 次のランクを取得します。
	/// </summary>
	/// <returns></returns>
	public DungeonState.Rank GetNextRank()
	{
		// Next means id + 1, not the next array element. The byte cast turns 255 + 1 into 0.
		return this.SearchRank((byte)(this.CurrentRankId + 1));
	}

	/// <summary>
	/// ランクのロック状態を更新します。
	/// </summary>
	public void UpdateRankLock()
	{
		// Recomputes IsLock for every rank from the dungeon config. A rank starts locked and NONE
		// unlocks it. An event rank whose open condition holds is unlocked. CLEAR unlocks when the
		// previous id was cleared once. Any other type unlocks when the lock item is held and the
		// previous id is absent or cleared once. Ranks with no config entry keep their current
		// flag.
		GDSDungeonConfig config = GameDataManager.DungeonConfig;
		if (config == null) return;

		foreach (Rank rank in this.RankList)
		{
			GDSDungeonConfig.Rank rank_config = config.SearchRank(rank.Id);
			if (rank_config == null) continue;

			rank.IsLock = true;
			// A NONE rank also falls into the final else below, since it is neither an event nor
			// CLEAR. That branch only ever unlocks, so NONE stays unlocked.
			if (rank_config.LockType == GDSDungeonCommon.RANK_LOCK_TYPE.NONE)
			{
				rank.IsLock = false;
			}

			if (rank_config.is_event && rank_config.GetOpenCond())
			{
				// イベントランク
				rank.IsLock = false;
			}
			else if (rank_config.LockType == GDSDungeonCommon.RANK_LOCK_TYPE.CLEAR)
			{
				// 前のランクをクリアしていれば解除
				if (rank.Id <= 1)
				{
					rank.IsLock = false;
				}
				else
				{
					Rank prev_rank = this.SearchRank((byte)(rank.Id - 1));
					if (prev_rank != null && prev_rank.IsClearedOnce)
					{
						rank.IsLock = false;
					}
				}
			}
			else
			{
				// アイテムを所持していれば解除
				GDDInventoryStatus inventory = PlayDataManager.InventoryStatus;
				// Without an inventory the rank keeps whatever the NONE check above decided.
				if (inventory == null) continue;
				if (inventory.GetItemNum(rank_config.LockItemID) > 0)
				{
					// Unlike the CLEAR branch, a missing previous rank counts as satisfied here,
					// so the lowest item-locked rank opens on the item alone.
					Rank prev_rank = this.SearchRank((byte)(rank.Id - 1));
					if (prev_rank == null || prev_rank.IsClearedOnce)
					{
						rank.IsLock = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// 現在の廊下
	/// </summary>
	public DungeonState.Course CurrentCourse
	{
		// Needs CurrentRankId and CurrentCourseId both set. The course is looked up inside the
		// current rank only.
		get { return this.CurrentRank.SearchCourse(this.CurrentCourseId); }
	}

	/// <summary>
	/// 現在の廊下ID
	/// </summary>
	public byte CurrentCourseId
	{
		get { return PlayDataManager.DungeonStatus.CurrentCourseId; }
		set { PlayDataManager.DungeonStatus.CurrentCourseId = value; }
	}

	/// <summary>
	/// 現在の点
	/// </summary>
	public DungeonState.Point CurrentPoint
	{
		// Resolves through the rank, then the course, then the shared point id.
		get { return this.CurrentCourse.CurrentPoint; }
	}

	/// <summary>
	/// 現在の点ID
	/// </summary>
	public byte CurrentPointId
	{
		get { return PlayDataManager.DungeonStatus.CurrentPointId; }
		set { PlayDataManager.DungeonStatus.CurrentPointId = value; }
	}

	/// <summary>
	/// ステートを設定から作成します。
	/// </summary>
	/// <param name="_config"></param>
	public void SetupState(GDSDungeonConfig _config)
	{
		// One fresh rank per config entry. ResetRank(true) here only draws a new RankSeed, because
		// CourseList is still null and so no routes exist yet.
		this.RankList = new DungeonState.Rank[_config.RankNum];
		for (int i = 0; i < this.RankList.Length; ++i)
		{
			this.RankList[i] = new DungeonState.Rank();
			this.RankList[i].Id = _config.RankList[i].id;
			this.RankList[i].ResetRank(true);
		}
	}

	/// <summary>
	/// 設定に合わせてランクを作り直します。
	/// </summary>
	/// <param name="_config"></param>
	public void CheckBuildRank(GDSDungeonConfig _config)
	{
		// Keeps existing rank objects, with their progress, whose ids still appear in the config,
		// creates fresh ones for new ids and drops ranks whose ids are gone. The new array follows
		// config order. Example: state ids {1, 2} and config ids {1, 2, 3} give the old ranks 1
		// and 2 plus a new rank 3.
		if (!_config.IsBuilt()) return;

		DungeonState.Rank[] rank_list = new DungeonState.Rank[_config.RankList.Length];
		for (int i = 0; i < rank_list.Length; ++i)
		{
			byte id = _config.RankList[i].id;
			DungeonState.Rank rank = this.SearchRank(id);
			if (rank != null)
			{
				rank_list[i] = rank;
			}
			else
			{
				rank_list[i] = new DungeonState.Rank();
				rank_list[i].Id = id;
				rank_list[i].ResetRank(true);
			}
		}
		this.RankList = rank_list;
	}

	/// <summary>
	/// ボス戦用のステートを作成します。
	/// </summary>
	public void SetupHaunt()
	{
		// CreateCourse(1) already resets the rank, and its single course becomes Boss through
		// ShuffleCourseType. The ResetRank(true) below draws yet another rank seed and rebuilds
		// the route again.
		this.RankList = new DungeonState.Rank[] { new DungeonState.Rank() };
		this.RankList[0].Id = 1;
		this.RankList[0].CreateCourse(1);
		this.RankList[0].ResetRank(true);

		// The rank and course ids must be written before CurrentCourse is read below, because it
		// resolves through them.
		this.CurrentRankId = this.RankList[0].Id;
		this.CurrentCourseId = this.RankList[0].CourseList[0].Id;
		this.CurrentScreen = Screen.Search;

		// Boss must be set before ResetRoute. Route length, gold entry and the fix-up of the final
		// point's branch all read CourseType, and a Boss course never gets a gold entry.
		this.CurrentCourse.CourseType = DungeonCourseType.Boss;
		this.CurrentCourse.ResetRoute();
		this.CurrentCourse.PickType = PickingManager.PickingType.None;
	}

	/// <summary>
	/// ストーリーのボス戦用のステートを作成します。
	/// </summary>
	/// <param name="_rank_list"></param>
	public void SetupStoryHaunt(DungeonState.Rank[] _rank_list = null)
	{
		// Clear progress of the first existing rank is carried over, so rebuilding the story boss
		// state keeps PerfClearCount and IsClearedOnce.
		byte perf_clear_count = 0;
		bool is_cleared_once = false;
		if (this.RankList != null)
		{
			perf_clear_count = this.RankList[0].PerfClearCount;
			is_cleared_once = this.RankList[0].IsClearedOnce;
		}

		if (_rank_list == null)
		{
			this.RankList = new DungeonState.Rank[] { new DungeonState.Rank() };
			this.RankList[0].Id = 1;
			this.RankList[0].CreateCourse(1);
			this.RankList[0].ResetRank(true);
			this.RankList[0].PerfClearCount = perf_clear_count;
			this.RankList[0].IsClearedOnce = is_cleared_once;

			this.CurrentRankId = this.RankList[0].Id;
			this.CurrentCourseId = this.RankList[0].CourseList[0].Id;
			// Points are created with ids counting up from 0, so this is the first point of the
			// new route.
			this.CurrentPointId = this.RankList[0].CourseList[0].PointList[0].Id;
			this.CurrentScreen = Screen.Search;

			this.CurrentCourse.CourseType = DungeonCourseType.Boss;
			this.CurrentCourse.ResetRoute();
			this.CurrentCourse.PickType = PickingManager.PickingType.None;
		}
		else
		{
			// A supplied list is used as it is and its routes are not rebuilt. Only the first
			// rank's clear progress, the current ids and screen, and the course and pick types are
			// overwritten.
			this.RankList = _rank_list;
			this.RankList[0].PerfClearCount = perf_clear_count;
			this.RankList[0].IsClearedOnce = is_cleared_once;

			this.CurrentRankId = this.RankList[0].Id;
			this.CurrentCourseId = this.RankList[0].CourseList[0].Id;
			this.CurrentPointId = this.RankList[0].CourseList[0].PointList[0].Id;
			this.CurrentScreen = Screen.Search;

			this.CurrentCourse.CourseType = DungeonCourseType.Boss;
			this.CurrentCourse.PickType = PickingManager.PickingType.None;
		}
	}

	/// <summary>
	/// セーブ
	/// </summary>
	public void Save(string _block_name)
	{
		// Writes the screen and the current ids, then the rank count and each rank under a name
		// made of _block_name, [Rank] and the index. Load reads the same keys.
		SaveData.PushBaseTag(_block_name);

		SaveData.SaveValueSByte("[Screen]", (sbyte)CurrentScreen);
		SaveData.SaveValueByte("[CurRank]", CurrentRankId);
		SaveData.SaveValueByte("[CurCourse]", CurrentCourseId);
		SaveData.SaveValueByte("[CurPoint]", CurrentPointId);

		// With no ranks the whole rank block, count included, is left out.
		if (m_rank_state != null)
		{
			SaveData.PushBaseTag(_block_name + "[Rank]");
			SaveData.SaveValueInt("[RankLength]", RankList.Length);
			for (int i = 0; i < RankList.Length; i++)
			{
				Rank l_state = RankList[i];
				l_state.Save(this, _block_name + "[Rank][" + i + "]");
			}
			SaveData.PopBaseTag();
		}

		SaveData.PopBaseTag();
	}

	/// <summary>
	/// ロード
	/// </summary>
	public void Load(string _block_name, string _version, bool _is_cur)
	{
		SaveData.PushBaseTag(_block_name);

		// The current ids and screen are restored only when _is_cur is set; otherwise only the
		// rank tree is read.
		if (_is_cur)
		{
			CurrentRankId = SaveData.LoadValueByte("[CurRank]");
			CurrentCourseId = SaveData.LoadValueByte("[CurCourse]");
			CurrentPointId = SaveData.LoadValueByte("[CurPoint]");
			CurrentScreen = (Screen)SaveData.LoadValueSByte("[Screen]");

			// 廊下選択からは階層選択に戻す
			if (CurrentScreen == Screen.Select)
			{
				CurrentScreen = Screen.Rank;
			}
		}

		SaveData.PopBaseTag();

		SaveData.PushBaseTag(_block_name + "[Rank]");
		int l_rank_length = SaveData.LoadValueInt("[RankLength]");
		// A count of zero or less leaves RankList as it was rather than replacing it.
		if (l_rank_length > 0)
		{
			RankList = new DungeonState.Rank[l_rank_length];
			for (int i = 0; i < RankList.Length; i++)
			{
				RankList[i] = new DungeonState.Rank();
				RankList[i].Load(this, _block_name + "[Rank][" + i + "]", _version, _is_cur);
			}
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// 点情報
	/// </summary>
	[System.Serializable]
	public class Point
	{
		/// <summary>
		/// Every field sits in a Crypt wrapper and is reached through a private property of the
		/// plain type, so the rest of Point works with plain values.
		/// </summary>
		private	Crypt.cbyte				c_id			= new Crypt.cbyte(0);
		/// <summary>
		/// The encounter list and the opened list are parallel: entry i of each describes the same
		/// slot. EncountIndex picks the slot that Encount and IsEncountOpened use.
		/// </summary>
		private	Crypt.cArray<Crypt.csbyte, sbyte>	c_encount_list			= new Crypt.cArray<Crypt.csbyte, sbyte>(1);
		private	Crypt.cArray<Crypt.cbool, bool>		c_encount_opened_list	= new Crypt.cArray<Crypt.cbool, bool>(1);
		private	Crypt.cbyte				c_encount_idx				= new Crypt.cbyte(0);
		private	Crypt.csbyte			c_branches		= new Crypt.csbyte(0);
		/// <summary>
		/// Only ever 0 or 1 in this class. SetupPlaceSubIndex and CalcPlaceSubIndex set one of
		/// these two lanes or copy the previous point's value.
		/// </summary>
		private	Crypt.cbyte				c_place_sub_idx	= new Crypt.cbyte(0);	// 床のバリエーション
		private Crypt.cint				c_point_seed			= new Crypt.cint(0);

		private byte	m_id				{ get { return c_id.Value;								} set { c_id.Value				= value; } }
		private Crypt.cArray<Crypt.csbyte, sbyte>	m_encount_list			{ get { return c_encount_list;							} set { c_encount_list			= value; } }
		private Crypt.cArray<Crypt.cbool, bool>		m_encount_opened_list	{ get { return c_encount_opened_list;					} set { c_encount_opened_list	= value; } }
		private byte	m_encount_idx		{ get { return c_encount_idx.Value;						} set { c_encount_idx.Value	= value; } }
		private DungeonBranches	m_branches			{ get { return (DungeonBranches)c_branches.Value;		} set { c_branches.Value		= (sbyte)value;	} }
		private byte	m_place_sub_idx		{ get { return c_place_sub_idx.Value;					} set { c_place_sub_idx.Value	= value; } }
		private int		m_point_seed		{ get { return c_point_seed.Value;						} set { c_point_seed.Value		= value; } }

		/// <summary>
		/// ID
		/// </summary>
		public byte Id
		{
			get { return this.m_id; }
			set { this.m_id = value; }
		}
		/// <summary>
		/// エンカウント
		/// </summary>
		public DungeonEncountType Encount
		{
			// Indexes with EncountIndex directly, so EncountIndex must stay below the list length.
			// ResetPoint and RevertPrevPoint put it back to 0.
			get { return (DungeonEncountType)m_encount_list[m_encount_idx]; }
			set { m_encount_list[m_encount_idx] = (sbyte)value;}
		}
		/// <summary>
		/// エンカウントリスト
		/// </summary>
		public Crypt.cArray<Crypt.csbyte, sbyte> EncountList
		{
			get { return this.m_encount_list; }
			set { this.m_encount_list = value; }
		}
		/// <summary>
		/// エンカウント開放フラグ
		/// </summary>
		public bool IsEncountOpened
		{
			get { return m_encount_opened_list[m_encount_idx]; }
			set { m_encount_opened_list[m_encount_idx] = value;}
		}
		/// <summary>
		/// エンカウント開放フラグリスト
		/// </summary>
		public Crypt.cArray<Crypt.cbool, bool> EncountOpenedList
		{
			get { return this.m_encount_opened_list; }
			set { this.m_encount_opened_list = value; }
		}
		/// <summary>
		/// 表示エンカウント
		/// </summary>
		public byte EncountIndex
		{
			get { return this.m_encount_idx; }
			set { this.m_encount_idx = value; }
		}
		/// <summary>
		/// 全ての戦闘エンカウントリスト
		/// </summary>
		public int[] BattleEncountIndexList
		{
			get
			{
				// Collects the indices, not the values, of slots that DungeonUtility.IsMoveEncount
				// accepts. The count decides whether SetBattleEncount and SetBossEncount lay one
				// entry or two.
				List<int> list = new List<int>();
				for (int i = 0; i < EncountList.Length; i++)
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
		/// エンカウント分岐
		/// </summary>
		public DungeonBranches Branches
		{
			get { return this.m_branches; }
			set { this.m_branches = value; }
		}
		/// <summary>
		/// エンカウントで挟んで２階かどうか
		/// </summary>
		public int FloorNum
		{
			get
			{
				// Two floors for any branch state that DungeonUtility.IsBranchesRoute accepts.
				// ConvertPlaceDirs builds one row of directions per floor.
				if (DungeonUtility.IsBranchesRoute(m_branches)) return 2;
				return 1;
			}
		}
		/// <summary>
		/// 配置サブインデックス
		/// </summary>
		public byte PlaceSubIndex
		{
			get { return this.m_place_sub_idx; }
			set { this.m_place_sub_idx = value; }
		}
		/// <summary>
		/// 点乱数
		/// </summary>
		public int PointSeed
		{
			get { return this.m_point_seed; }
			set { this.m_point_seed = value; }
		}

		/// <summary>
		/// 点をリセットします。
		/// </summary>
		/// <param name="_is_enable_treasure"></param>
		public void ResetPoint(bool _is_enable_treasure)
		{
			// Clears the chosen slot and lane, then draws a new point seed from the shared
			// generator. Treasure and picking are offered as candidates only when the caller
			// enables treasure, and picking only if PickingManager reports it enabled.
			EncountIndex = 0;
			PlaceSubIndex = 0;

			// 点乱数
			PointSeed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);

			// エンカウント生成
			List<DungeonEncountType> encount_list = new List<DungeonEncountType>();
			if (_is_enable_treasure)
			{
				encount_list.Add(DungeonEncountType.Treasure);
				if (PickingManager.IsEnablePicking())
				{
					// 採取ポイント設定済み
					encount_list.Add(DungeonEncountType.Pick);
				}
			}

			// Branches must already be set before this call, because ResetEncount adds a second
			// battle at a Begin point.
			this.ResetEncount(this.PointSeed, encount_list.ToArray());
		}

		/// <summary>
		/// エンカウントをリセットします
		/// </summary>
		/// <param name="_seed"></param>
		/// <param name="_encount_list"></param>
		public void ResetEncount(int _seed, params DungeonEncountType[] _encount_list)
		{
			// 乱数設定
			int org = UnityEngine.Random.seed;
			// Seeding with _seed ties the whole layout to the point seed. The previous seed is
			// written back at the end.
			UnityEngine.Random.seed = _seed;

			// 配置チェック
			List<DungeonEncountType> encount_list = new List<DungeonEncountType>();
			foreach (DungeonEncountType encount in _encount_list)
			{
				encount_list.Add(encount);
			}
			// Total number of slots wanted. The first slot always goes to a battle and the rest to
			// drawn candidates.
			int encount_cnt = DungeonUtility.GetRandom("OfflineOnly", 1, 4);
			{
				int place_cnt = 0;
				List<sbyte> tmp_list = new List<sbyte>();
				tmp_list.Add((sbyte)DungeonEncountType.Battle);
				place_cnt++;

				// A Begin point gets a battle on each lane and gives up one optional slot for it.
				// Example: encount_cnt 3 at a Begin point gives Battle, Battle and one candidate
				// drawn from encount_list.
				if (m_branches == DungeonBranches.Begin)
				{
					tmp_list.Add((sbyte)DungeonEncountType.Battle);
					place_cnt++;
					encount_cnt--;
				}

				// Each candidate is drawn at random and removed, so no type is placed twice. With
				// an empty candidate list, as on routes under six points, only battles remain.
				if (encount_cnt >= 2 && encount_list.Count > 0)
				{
					// 2つ目の配置
					int idx = DungeonUtility.GetRandom("OfflineOnly", 0, encount_list.Count);
					tmp_list.Add((sbyte)encount_list[idx]);
					encount_list.RemoveAt(idx);
				}
				if (encount_cnt >= 3 && encount_list.Count > 0)
				{
					// 3つ目の配置
					int idx = DungeonUtility.GetRandom("OfflineOnly", 0, encount_list.Count);
					tmp_list.Add((sbyte)encount_list[idx]);
					encount_list.RemoveAt(idx);
				}

				// Sorted by enum value, so slot order does not depend on draw order. The opened
				// list is then sized to match and set all false.
				tmp_list.Sort();
				EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(tmp_list.ToArray());
				EncountOpenedList = new Crypt.cArray<Crypt.cbool, bool>(new bool[EncountList.Length]);
				for (int i = 0; i < this.EncountOpenedList.Length; i++)
				{
					EncountOpenedList[i] = false;
				}
			}

			// 元の乱数に戻す
			UnityEngine.Random.seed = org;
		}

		/// <summary>
		/// エンカウントなし
		/// </summary>
		public void SetNotEncount()
		{
			// Used on the first point of a route, which __ResetRoute also marks as opened.
			EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(new sbyte[]{ (sbyte)DungeonEncountType.Not });
			return;
		}
		/// <summary>
		/// エンカウント戦闘
		/// </summary>
		public void SetBattleEncount()
		{
			// Keeps the lane count: a point that already had more than one moving encounter, such
			// as a Begin point with two battles, gets two battles again; otherwise it gets one.
			if (this.BattleEncountIndexList.Length > 1)
			{
				EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(new sbyte[]{ (sbyte)DungeonEncountType.Battle, (sbyte)DungeonEncountType.Battle });
			}
			else
			{
				EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(new sbyte[]{ (sbyte)DungeonEncountType.Battle });
			}
		}
		/// <summary>
		/// エンカウントボス
		/// </summary>
		public void SetBossEncount()
		{
			// Same lane rule as SetBattleEncount. __ResetRoute calls this for the last point of
			// every route it builds.
			if (this.BattleEncountIndexList.Length > 1)
			{
				EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(new sbyte[]{ (sbyte)DungeonEncountType.Boss, (sbyte)DungeonEncountType.Boss });
			}
			else
			{
				EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(new sbyte[]{ (sbyte)DungeonEncountType.Boss });
			}
		}

		/// <summary>
		/// 指定数の出現番号を抽出
		/// </summary>
		/// <param name="_pop_max"></param>
		/// <returns></returns>
		public int[] GetPopPointIndex(int _pop_max)
		{
			// Offers the indices 0 to _pop_max - 1 to Common.Utility.GetRandomParamTable together
			// with PointSeed and the encounter count, so the result is tied to this point's seed.
			List<int> defult_idx = new List<int>();
			for (int i = 0; i < _pop_max; i++)
			{
				defult_idx.Add(i);
			}
			return Common.Utility.GetRandomParamTable(PointSeed, EncountList.Length, _pop_max, 0, defult_idx.ToArray());
		}

		/// <summary>
		/// 外部参照用の点用のランダム関数を呼び出します。
		/// </summary>
		/// <param name="_min"></param>
		/// <param name="_max"></param>
		/// <returns></returns>
		public int GetRandom(int _min, int _max)
		{
			// 乱数設定
			int org = UnityEngine.Random.seed;
			// PointSeed is swapped in for this one draw, so the result depends on the point's
			// stored seed rather than on earlier draws. The previous seed is written back
			// afterwards.
			UnityEngine.Random.seed = PointSeed;
			int ran = DungeonUtility.GetRandom("Point", _min, _max);
			UnityEngine.Random.seed = org;
			return ran;
		}


		/// <summary>
		/// セーブ
		/// </summary>
		public void Save(DungeonState _state, DungeonState.Rank _rank, DungeonState.Course _course, string _block_name)
		{
			SaveData.PushBaseTag(_block_name);

			// The arrays are written through their conversions to plain sbyte[] and bool[]. Load
			// reads them back with the same keys.
			SaveData.SaveValueByte("[ID]", Id);
			SaveData.SaveValueSByteArray("[EncountList]", (sbyte[])EncountList);
			SaveData.SaveValueBoolArray("[EncountOpenedList]", (bool[])EncountOpenedList);
			SaveData.SaveValueByte("[EncountIndex]", EncountIndex);
			SaveData.SaveValueSByte("[Branches]", (sbyte)Branches);
			SaveData.SaveValueByte("[PlaceSubIndex]", PlaceSubIndex);

			SaveData.SaveValueInt("[PointSeed]", PointSeed);

			SaveData.PopBaseTag();
		}

		/// <summary>
		/// ロード
		/// </summary>
		public void Load(DungeonState _state, DungeonState.Rank _rank, DungeonState.Course _course, string _block_name, string _version)
		{
			SaveData.PushBaseTag(_block_name);

			Id = SaveData.LoadValueByte("[ID]");
			// CopyFrom with Resize keeps the existing wrapper objects and lets the saved arrays
			// decide the lengths.
			EncountList.CopyFrom(SaveData.LoadValueSByteArray("[EncountList]"), Crypt.CArrayCopyMode.Resize);
			EncountOpenedList.CopyFrom(SaveData.LoadValueBoolArray("[EncountOpenedList]"), Crypt.CArrayCopyMode.Resize);
			EncountIndex = SaveData.LoadValueByte("[EncountIndex]");
			Branches = (DungeonBranches)SaveData.LoadValueSByte("[Branches]");
			PlaceSubIndex = SaveData.LoadValueByte("[PlaceSubIndex]");

			PointSeed = SaveData.LoadValueInt("[PointSeed]");

			SaveData.PopBaseTag();
		}


	}

	/// <summary>
	/// 廊下情報
	/// </summary>
	[System.Serializable]
	public class Course
	{
		/// <summary>
		/// 廊下ヘッダ情報
		/// </summary>
		public class Header
		{
			/// <summary>
			/// Header holds the id, flags and course type; Data holds the seeds, points and pick
			/// state. Course.Save writes them under [Header] and [Data].
			/// </summary>
			private	Crypt.cbyte				c_id	= new Crypt.cbyte(0);
			private	Crypt.cbool				c_is_route_reset	= new Crypt.cbool(false);
			private	Crypt.cbool				c_is_cleared		= new Crypt.cbool(false);
			private	Crypt.cbool				c_is_opened			= new Crypt.cbool(false);
			private	Crypt.cbool				c_is_completed		= new Crypt.cbool(false);
			private	Crypt.csbyte			c_course_type	= new Crypt.csbyte(0);

			public byte	m_id				{ get { return c_id.Value;							} set { c_id.Value				= value; } }
			public bool	m_is_route_reset	{ get { return c_is_route_reset.Value;				} set { c_is_route_reset.Value	= value; } }
			public bool	m_is_cleared		{ get { return c_is_cleared.Value;					} set { c_is_cleared.Value		= value; } }
			public bool	m_is_opened			{ get { return c_is_opened.Value;					} set { c_is_opened.Value		= value; } }
			public bool	m_is_completed		{ get { return c_is_completed.Value;				} set { c_is_completed.Value	= value; } }
			public DungeonCourseType	m_course_type	{ get { return (DungeonCourseType)c_course_type.Value;	} set { c_course_type.Value		= (sbyte)value;	} }
		};

		/// <summary>
		/// 廊下データ情報
		/// </summary>
		public class Data
		{
			/// <summary>
			/// The points are held directly; only the scalar and pick fields use Crypt wrappers.
			/// </summary>
			public	DungeonState.Point[]	m_point_state;	//!< 点ステート
			private	Crypt.cint				c_battle_encount_seed	= new Crypt.cint(0);
			private	Crypt.cint				c_dungeon_seed			= new Crypt.cint(0);
			private	Crypt.cint				c_route_name_seed		= new Crypt.cint(0);
			/// <summary>
			/// One entry per pick spot. IsPickPopup treats a value above zero as still available,
			/// and IsPickComplete needs every entry to be zero.
			/// </summary>
			private	Crypt.cArray<Crypt.cbyte, byte>	c_pick_list		= new Crypt.cArray<Crypt.cbyte, byte>(0);		//!< 採取したかリスト
			private	Crypt.csbyte			c_pick_type				= new Crypt.csbyte(0);
			/// <summary>
			/// -1 means no gold entry. Any other value is the array index of the point where the
			/// gold path begins.
			/// </summary>
			private	Crypt.csbyte			c_enter_gold_idx		= new Crypt.csbyte(0);	// 金の道に入った時のインデックス

			public int		m_battle_encount_seed	{ get { return c_battle_encount_seed.Value;	} set { c_battle_encount_seed.Value	= value; } }
			public	int		m_dungeon_seed			{ get { return c_dungeon_seed.Value;		} set { c_dungeon_seed.Value			= value; } }	
			public int		m_route_name_seed		{ get { return c_route_name_seed.Value;		} set { c_route_name_seed.Value		= value; } }
			public Crypt.cArray<Crypt.cbyte, byte>	m_pick_list	{ get { return c_pick_list;				} set { c_pick_list			= value; } }
			public PickingManager.PickingType	m_pick_type		{ get { return (PickingManager.PickingType)c_pick_type.Value;	} set { c_pick_type.Value	= (sbyte)value; } }
			public sbyte			m_enter_gold_idx		{ get { return c_enter_gold_idx.Value;		} set { c_enter_gold_idx.Value		= value; } }
		};

		/// <summary>
		/// Created with every Course, so a new course has zero values and an empty pick list until
		/// a route is built.
		/// </summary>
		private Header	m_header	= new Header();
		private	Data	m_data		= new Data();

		/// <summary>
		/// 廊下ヘッダ情報
		/// </summary>
		public Header CourseHeader
		{
			get { return this.m_header; }
			set { this.m_header = value; }
		}

		/// <summary>
		/// 廊下データ情報
		/// </summary>
		public Data CourseData
		{
			get { return this.m_data; }
			set { this.m_data = value; }
		}

		/// <summary>
		/// ID
		/// </summary>
		public byte Id
		{
			get { return this.m_header.m_id; }
			set { this.m_header.m_id = value; }
		}

		/// <summary>
		/// クリア済みかどうか
		/// </summary>
		public bool IsCleared
		{
			get { return this.m_header.m_is_cleared; }
			set { this.m_header.m_is_cleared = value; }
		}

		/// <summary>
		/// １度でも開放したかどうか
		/// </summary>
		public bool IsOpened
		{
			get { return this.m_header.m_is_opened; }
			set { this.m_header.m_is_opened = value; }
		}

		/// <summary>
		/// 廊下ポイントを回収済みかどうか
		/// </summary>
		public bool IsCompleted
		{
			// True only when IsCleared holds and every pick entry is zero. An empty pick list
			// counts as fully picked.
			get { return IsCleared && IsPickComplete; }
		}

		/// <summary>
		/// 現在の位置を取得します。
		/// </summary>
		public DungeonState.Point CurrentPoint
		{
			// Reads the single shared point id, so this is meaningful only for the course the
			// player is currently in.
			get { return SearchPoint(PlayDataManager.DungeonStatus.CurrentPointId); }
		}
		/// <summary>
		/// 現在いる順路の点
		/// </summary>
		public byte CurrentPointId
		{
			get { return PlayDataManager.DungeonStatus.CurrentPointId; }
			// Same storage as DungeonState.CurrentPointId. __ResetRoute writes it, so rebuilding
			// any course moves the shared point id to that course's first point.
			set { PlayDataManager.DungeonStatus.CurrentPointId = value; }
		}

		/// <summary>
		/// 廊下タイプ
		/// </summary>
		public DungeonCourseType CourseType
		{
			get { return this.m_header.m_course_type; }
			set { this.m_header.m_course_type = value; }
		}

		/// <summary>
		/// 接敵(魔物)用の乱数
		/// </summary>
		public int EncountSeed
		{
			get { return this.m_data.m_battle_encount_seed; }
			set { this.m_data.m_battle_encount_seed = value; }
		}

		/// <summary>
		/// ダンジョン用の乱数値です
		/// </summary>
		public int RandomSeed
		{
			get { return this.m_data.m_dungeon_seed; }
			set { this.m_data.m_dungeon_seed = value; }
		}

		/// <summary>
		/// 通路の種類です。
		/// </summary>
		public DungeonNormalRouteType NormalRouteType
		{
			// Not stored: it is recomputed from the course seed on each read, so it stays fixed
			// while RandomSeed and the gold entry index stay the same.
			get { return this.DecideNormalRouteType(this.IsEnterGoldCourse()); }
		}

		/// <summary>
		/// 点ステートリスト
		/// </summary>
		public Point[] PointList
		{
			get { return this.m_data.m_point_state; }
			set { this.m_data.m_point_state = value; }
		}

		/// <summary>
		/// 採取リスト
		/// </summary>
		public Crypt.cArray<Crypt.cbyte, byte> PickList
		{
			get { return this.m_data.m_pick_list; }
			set { this.m_data.m_pick_list = value; }
		}

		/// <summary>
		/// 採取リストを現在の数に更新します
		/// </summary>
		public void PickupPickList()
		{
			// Rebuilds the list to the current gather count with values 1 to n, marking every spot
			// available again. Example: PopupGatherNum 3 gives {1, 2, 3}.
			byte gather_num = (byte)PlayDataManager.DungeonStatus.PopupGatherNum;
			this.PickList = new Crypt.cArray<Crypt.cbyte, byte>((int)gather_num);
			for (int i = 0; i < this.PickList.Length; i++)
			{
				this.PickList[i] = (byte)(i + 1);
			}
		}

		/// <summary>
		/// 指定したindexの採取物フラグ情報を設定します
		/// </summary>
		/// <param name="_idx"></param>
		/// <param name="_val"></param>
		public void SetPickIdx(int _idx, byte _val)
		{
			// _idx must be below PickList.Length.
			this.m_data.m_pick_list[_idx] = _val;
		}

		/// <summary>
		/// ピックアップされている場合はtrueを返します
		/// </summary>
		/// <param name="_idx"></param>
		/// <returns></returns>
		public bool IsPickPopup(int _idx)
		{
			// An index past the end reads as not available instead of failing.
			if (_idx >= this.m_data.m_pick_list.Length) return false;
			return this.m_data.m_pick_list[_idx] > 0;
		}

		/// <summary>
		/// 採取ポイントの種類
		/// </summary>
		public PickingManager.PickingType PickType
		{
			// Kept in PlayDataManager.DungeonStatus like the current ids, so the value is shared
			// by all courses.
			get { return PlayDataManager.DungeonStatus.PopupGatherType; }
			set { PlayDataManager.DungeonStatus.PopupGatherType = value; }
		}

		/// <summary>
		/// 採取物をエンカウントとして登場させる場合の設定を取得します。
		/// </summary>
		public PickingManager.PickingType EncountPickType
		{
			get
			{
				// Chooses among the enabled picking types with the course seed, so the same course
				// keeps the same choice. Mine is returned when none are enabled.
				PickingManager.PickingType[] picking_type = PickingManager.GetEnablePickingType();
				if ( picking_type != null && picking_type.Length > 0 )
				{
					return picking_type[this.GetRandom(0, picking_type.Length)];
				}

				return PickingManager.PickingType.Mine;
			}
		}

		/// <summary>
		/// 金の道に入ったインデックスを取得します。
		/// </summary>
		public int EnterGoldIndex
		{
			get { return this.m_data.m_enter_gold_idx; }
			set { this.m_data.m_enter_gold_idx = (sbyte)value; }
		}

		/// <summary>
		/// リセットフラグ
		/// </summary>
		public bool IsRouteReset
		{
			get { return this.m_header.m_is_route_reset; }
			set { this.m_header.m_is_route_reset = value; }
		}

		/// <summary>
		/// 採取ポイントを全て回収したらtrue
		/// </summary>
		public bool IsPickComplete
		{
			get
			{
				// Starts true so that an empty list counts as complete. Any entry above zero means
				// a spot is still uncollected.
				bool flag = true;
				foreach (byte piccked in this.PickList)
				{
					if ( piccked > 0 )
					{
						flag = false;
						break;
					}
				}
				return flag;
			}
		}

		/// <summary>
		/// 点を探索
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public DungeonState.Point SearchPoint(byte _id)
		{
			// First match wins. An unknown id gives null.
			foreach (Point point in this.PointList)
			{
				if (point.Id == _id) return point;
			}
			return null;
		}

		/// <summary>
		/// 次の点の要素を返します。<br />
		/// 見つからない場合は null が返ります。
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public DungeonState.Point SearchNextPoint(byte _id)
		{
			// Stops one short of the end so that i + 1 is always valid. The last point and an
			// unknown id both give null.
			for (int i = 0; i < this.PointList.Length - 1; ++i)
			{
				if (this.PointList[i].Id == _id) return this.PointList[i + 1];
			}
			return null;
		}

		/// <summary>
		/// 欲しい要素のindex番目を探索
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public int GetPlaceIndex(byte _id)
		{
			for ( int i = 0; i < this.PointList.Length; ++i )
			{
				if (this.PointList[i].Id == _id) return i;
			}
			return -1;
		}

		/// <summary>
		/// 金の道
		/// </summary>
		/// <returns></returns>
		public bool IsEnterGoldCourse()
		{
			// Example: EnterGoldIndex -1 gives false, and 3 gives true.
			return this.EnterGoldIndex >= 0;
		}

		public bool IsEnterGoldPoint(byte _point_id)
		{
			// Compares the point's array position, not its id, with the stored entry index.
			int index = this.GetPlaceIndex( _point_id );
			return index == this.EnterGoldIndex;
		}
		public bool IsInGoldRoot()
		{
			// A Gold course counts as gold throughout. Otherwise the player is on the gold path
			// once at or past the entry index. Example: with entry 3, a current point at index 4
			// gives true and one at index 2 gives false.
			if ( this.CourseType == DungeonCourseType.Gold ) return true;

			int idx = this.GetPlaceIndex(this.CurrentPointId);
			if (this.IsEnterGoldCourse() && idx >= this.EnterGoldIndex)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 一つ前の床点に移動する
		/// </summary>
		public void RevertPrevPoint()
		{
			// Clears the current point's choice state (opened flag, encounter slot and lane) and
			// steps the shared point id back by one. At the first point only the clearing happens.
			Debug.Log("Revert Floor Point");

			for (int i = 0; i < this.PointList.Length; ++i )
			{
				if (this.PointList[i].Id != this.CurrentPointId) continue;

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
		/// 廊下を作成する
		/// </summary>
		/// <param name="_id"></param>
		/// <param name="_is_random"></param>
		public void Setup(byte _id, bool _is_random = true)
		{
			// Only sets the id and flags the route for a rebuild. The points are created later,
			// when CheckRouteReset runs.
			Id = _id;
			IsRouteReset = true;
		}

		/// <summary>
		/// 廊下リセットチェック
		/// </summary>
		public void CheckRouteReset()
		{
			// The flag makes the rebuild happen once. ResetRank sets it and calls this at once,
			// and it is cleared after the rebuild.
			if (IsRouteReset)
			{
				// リセット解除
				ResetRoute();
				IsRouteReset = false;
			}
		}
		
		/// <summary>
		/// __ResetRoute
		/// </summary>
		/// <param name="_seed"></param>
		/// <param name="_room_num"></param>
		public void __ResetRoute( int _seed ,byte _room_num)
		{
			// Builds the whole route from _seed. It clears the progress flags, stores the seed,
			// decides the gold entry and draws one to three pick spots from the course seed. It
			// then creates _room_num points with ids from 0, lays out branches and rolls each
			// point's encounters. Last, it makes the first point empty and the last point the
			// boss.
			Debug.Log(Id + " : " + _seed);

			this.IsCleared = false; //!< クリアフラグをリセット
			this.IsOpened = false;	//!< 開放フラグをリセット
			this.CurrentPointId = 0;

			// 乱数無効
			this.EncountSeed = GDSEncountConfig.INVALID_RAND_SEED;

			int num = _room_num;
			// RandomSeed must be stored before the course-seeded draws below: the pick count here
			// and the branch flips in SetupBranches. The gold index comes from the shared
			// generator but must exist before SetupBranches. Example: a pick count of 2 gives
			// PickList {1, 2}.
			this.RandomSeed = _seed;
			this.EnterGoldIndex = this.DecideEnterGoldIndex(num);

			// 採取物をランダムに抽出
			int pick_num = this.GetRandom(1, 4);
			this.PickList = new Crypt.cArray<Crypt.cbyte, byte>(pick_num);
			for (int i = 0; i < pick_num; i++)
			{
				this.PickList[i] = (byte)(i + 1);
			}

			// 点作成
			this.PointList = new DungeonState.Point[num];
			for (int i = 0; i < num; ++i)
			{
				this.PointList[i] = new DungeonState.Point();
				this.PointList[i].Id = (byte)i;
			}

			this.CurrentPointId = this.m_data.m_point_state[0].Id;

			if (this.PointList != null)
			{
				// Branches are laid before the points are rolled, because the encounter roll adds
				// a second battle at Begin points.
				this.SetupBranches(true);

				for (int i = 0; i < this.PointList.Length; ++i)
				{
					// Routes of six or more points allow treasure and picking candidates; shorter
					// routes get battles only.
					this.PointList[i].ResetPoint(num >= 6);
				}

				// 最初の１つはエンカウントなし
				this.PointList[0].SetNotEncount();
				this.PointList[0].IsEncountOpened = true;

				// 最後はボス
				this.PointList[this.PointList.Length - 1].SetBossEncount();

				this.CurrentPointId = this.PointList[0].Id;
			}
		}

		/// <summary>
		/// 廊下をリセットします。
		/// </summary>
		public void ResetRoute()
		{
			// Chooses the route length from the shared generator, reading upper bounds as
			// exclusive as the array-index draws in this class do. The tutorial branch always uses
			// 4 points. Non-Normal, non-Tutorial courses outside the tutorial get a long route
			// when the 0 to 7 roll is 5 or more, three chances in eight. Everything else gets 4 or
			// 5 points.
			if (DungeonScript.IsVronTutorial())
			{
				// チュートリアル
				int seed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);
				this.__ResetRoute(seed, 4);
			}
			else if (!DungeonScript.IsProgressingTutorial() && 
				(this.CourseType != DungeonCourseType.Normal && this.CourseType != DungeonCourseType.Tutorial) && 
				DungeonUtility.GetRandom("OfflineOnly", 0, 8) >= 5)
			{
				// 6 to 10 points. Since that is six or more, these routes can hold treasure and
				// picking encounters.
				byte room_num = (byte)DungeonUtility.GetRandom("OfflineOnly", 6, 11);

				int seed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);
				this.__ResetRoute(seed, room_num);
			}
			else 
			{
				byte room_num = (byte)DungeonUtility.GetRandom("OfflineOnly", 4, 6);

				int seed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);
				this.__ResetRoute(seed, room_num);
			}
		}

		/// <summary>
		/// 金の道に入る場合のエンカウントインデックスを決めます。
		/// </summary>
		/// <returns></returns>
		private int DecideEnterGoldIndex(int _root_num)
		{
			// Only Normal courses can branch into gold. The roll passes for 0, 10, ..., 90, ten
			// values out of 0 to 99, so about one course in ten. The entry index is then drawn
			// from 1 upward, so the first point is never the entry.
			int entGoldIdx = -1;

			// 通常の通路のみ設定
			if (this.CourseType != DungeonCourseType.Normal) return entGoldIdx;

			// 金の道に入るかどうか
			bool flag = DungeonUtility.GetRandom("OfflineOnly", 0, 100) % 10 == 0;
			if (flag == false) return entGoldIdx;

			// 入るインデックス
			return DungeonUtility.GetRandom("OfflineOnly", 1, _root_num);
		}

		/// <summary>
		/// 分岐の作成
		/// </summary>
		public void SetupBranches(bool _is_new_route = false)
		{
			// preBranches carries the state decided at the previous point, so point i gets the
			// result of the flips up to i - 1 and point 0 is always None. The global seed is
			// swapped for RandomSeed during the loop.
			DungeonBranches preBranches = DungeonBranches.None;
			int org = UnityEngine.Random.seed;
			UnityEngine.Random.seed = this.RandomSeed;
			for (int i = 0; i < this.PointList.Length; ++i)
			{
				this.PointList[i].Branches = preBranches;

				// During the first tutorial step the state never leaves None, so every point is
				// unbranched.
				if ( DungeonScript.IsProgressingTutorial_1() )
				{
					continue;
				}

				// One course-seeded coin flip per point drives the state machine None -> Begin ->
				// (Continue) -> End -> None/Begin, so every Begin is later closed by an End. A route built
				// here draws a new flip for each point; a route laid from the server's data keeps the one
				// course-seeded flip that its saved lanes (place sub indices) match.
				bool isBranches = !((_is_new_route ? DungeonUtility.GetRandom("Course", 0, 2) : this.GetRandom(0, 2)) == 0);

				// Example: flips yes, no, yes give points None, Begin, Continue, End. The branch
				// opens at point 1, holds at point 2 and closes at point 3.
				switch (preBranches)
				{
					case DungeonBranches.None:
						// 分岐にする場合は開始を立てる
						if (isBranches) preBranches = DungeonBranches.Begin;	
						break;

					case DungeonBranches.Begin:	
						// 前がBeginの場合は終了を立てるか、続ける
						if (isBranches) preBranches = DungeonBranches.End;
						else preBranches = DungeonBranches.Continue;			
						break;

					case DungeonBranches.End:
						// 前が終了の場合は開始を立てるか、何もしない
						if (isBranches) preBranches = DungeonBranches.Begin;
						else preBranches = DungeonBranches.None;				
						break;

					// A no here keeps Continue, so a branch can stay open across several points.
					case DungeonBranches.Continue:
						// 終了を立てる
						if (isBranches) preBranches = DungeonBranches.End;		
						break;
				}
			}

			// The seed is restored before the fix-ups below, which draw nothing.
			UnityEngine.Random.seed = org;

			// 金の道に入る場合の整合性を保障する
			if (this.EnterGoldIndex >= 0 && this.PointList[this.EnterGoldIndex].Branches != DungeonBranches.Begin)
			{
				this.PointList[this.EnterGoldIndex].Branches = DungeonBranches.Begin;

				// 分岐する直前も整合性を保つ
				int entGoldIdx_SubOne = this.EnterGoldIndex - 1;
				if ( 0 <= entGoldIdx_SubOne )
				{
					switch ( this.PointList[ entGoldIdx_SubOne ].Branches)
					{
						// Two Begins in a row are not allowed, and an open Continue is closed
						// before the new branch opens.
						case DungeonBranches.Begin:
							this.PointList[entGoldIdx_SubOne].Branches = DungeonBranches.None;
							break;
						case DungeonBranches.Continue:
							this.PointList[entGoldIdx_SubOne].Branches = DungeonBranches.End;
							break;
					}
				}

				// 分岐したポイントの次も整合性を保つ
				int entGoldIdx_AddOne = this.EnterGoldIndex + 1;
				if (entGoldIdx_AddOne < this.PointList.Length)
				{
					switch ( this.PointList[ entGoldIdx_AddOne ].Branches)
					{
						// After the forced Begin, the next point has to continue or end that
						// branch.
						case DungeonBranches.None:
							this.PointList[ entGoldIdx_AddOne ].Branches = DungeonBranches.End;
							break;
						case DungeonBranches.Begin:
							this.PointList[ entGoldIdx_AddOne ].Branches = DungeonBranches.Continue;
							break;
					}
				}
			}

			// 最後のポイントは分岐させない
			if ( this.CourseType == DungeonCourseType.Boss )
			{
				// A boss route cannot leave a branch open at its last point: a Begin there is
				// dropped and a Continue is closed.
				DungeonState.Point point = this.PointList[ this.PointList.Length - 1 ];
				if (point.Branches == DungeonBranches.Begin) point.Branches = DungeonBranches.None;
				if (point.Branches == DungeonBranches.Continue) point.Branches = DungeonBranches.End;
			}
		}

		/// <summary>
		/// 廊下点の床配置順を設定します。
		/// </summary>
		public void SetupPlaceSubIndex()
		{
			// Only the current point is updated. It takes the previous point's lane, moves to lane
			// 1 at a Begin when a slot above 0 was chosen, and returns to lane 0 at an End.
			// Example: previous lane 0, current Begin with EncountIndex 1 gives 1.
			for (int i = 0; i < this.PointList.Length; ++i)
			{
				if (this.CurrentPointId != this.PointList[i].Id) continue;

				// 初期値は前回値
				if (i > 0)
				{
					this.PointList[i].PlaceSubIndex = this.PointList[i - 1].PlaceSubIndex;
				}

				// 分岐開始
				if (this.PointList[i].Branches == DungeonBranches.Begin)
				{
					// Encounto index >= 1
					if (this.PointList[i].EncountIndex > 0)
					{
						this.PointList[i].PlaceSubIndex = 1;
					}
				}
				// 合流
				else if (this.PointList[i].Branches == DungeonBranches.End)
				{
					this.PointList[i].PlaceSubIndex = 0;
				}
			}
		}

		/// <summary>
		/// 選択されたエンカウントから次の床配置サブインデックスを取得します。
		/// </summary>
		/// <param name="_encount_id"></param>
		/// <returns></returns>
		public int CalcPlaceSubIndex( int _encount_id )
		{
			// Same rule as SetupPlaceSubIndex, applied ahead of time to the next point using the
			// encounter the player chose, so it needs a next point to exist. Example: current lane
			// 0, next point Begin and _encount_id 1 give 1; a next point End gives 0 whatever was
			// chosen.
			DungeonState.Point nextPoint = this.SearchNextPoint(this.CurrentPointId);
			int currentPlaceSubIndex = this.CurrentPoint.PlaceSubIndex;

			if ( nextPoint.Branches == DungeonBranches.Begin )
			{
				if (_encount_id > 0) currentPlaceSubIndex = 1;
			}
			else if ( nextPoint.Branches == DungeonBranches.End )
			{
				currentPlaceSubIndex = 0;
			}

			return currentPlaceSubIndex;
		}

		/// <summary>
		/// 廊下点をもとに床製作用の配列データを作成する
		/// </summary>
		/// <returns></returns>
		public DungeonPlace.Dir[][][] ConvertPlaceDirs()
		{
			// Returns, for each point and each of its floors, the directions that floor links to.
			// Example with floor counts [1, 2, 1]: point 0 gets [Right, Top|Right]. Point 1 gets
			// [Left, Right] on floor 0 and [Left|Bottom, Right|Bottom] on floor 1. Point 2 gets
			// [Left, Top|Left].
			int maxFloor = 1;
			int[] floorNums = new int[this.PointList.Length];			
			for (int i = 0; i < this.PointList.Length; ++i)
			{
				DungeonState.Point point = this.PointList[i];
				floorNums[i] = point.FloorNum;
				maxFloor = Mathf.Max(maxFloor, floorNums[i]);
			}

			DungeonPlace.Dir[][][] placeDirs = new DungeonPlace.Dir[floorNums.Length][][];
			for (int i = 0; i < floorNums.Length; ++i)
			{
				DungeonPlace.Dir[][] dir = new DungeonPlace.Dir[floorNums[i]][];
				for (int j = 0; j < dir.Length; ++j)
				{
					List<DungeonPlace.Dir> dirs = new List<DungeonPlace.Dir>();

					// Floor 0 always links straight left and right. Upper floors and single-floor
					// points also get a diagonal where the floor count changes. An upper floor
					// gets a plain side link when the counts match.
					if (i > 0)
					{
						// 左
						if ( j == 0 ) dirs.Add(DungeonPlace.Dir.Left);
						if ( j > 0 || dir.Length == 1 )
						{
							if (floorNums[i] > floorNums[i - 1]) dirs.Add(DungeonPlace.Dir.Left | DungeonPlace.Dir.Bottom);
							else if (floorNums[i] < floorNums[i - 1]) dirs.Add(DungeonPlace.Dir.Top | DungeonPlace.Dir.Left);
							else if (j > 0){
								if ( !dirs.Exists( x=> x == DungeonPlace.Dir.Left ) )	dirs.Add(DungeonPlace.Dir.Left );
							}
						}
					}

					if (i < floorNums.Length - 1)
					{
						// 右
						if ( j == 0 ) dirs.Add(DungeonPlace.Dir.Right);
						if ( j > 0 || dir.Length == 1 )
						{
							if (floorNums[i] > floorNums[i + 1]) dirs.Add(DungeonPlace.Dir.Right | DungeonPlace.Dir.Bottom);
							else if (floorNums[i] < floorNums[i + 1]) dirs.Add(DungeonPlace.Dir.Top | DungeonPlace.Dir.Right);
							else if (j > 0) {
								if ( !dirs.Exists( x=> x == DungeonPlace.Dir.Right ) ) dirs.Add(DungeonPlace.Dir.Right);
							}
						}
					}

					dir[j] = dirs.ToArray();
				}

				placeDirs[i] = dir;
			}

			return placeDirs;
		}

		/// <summary>
		/// 通路の種類を決める方法
		/// </summary>
		/// <param name="_exist_gold_point"></param>
		/// <returns></returns>
		public DungeonNormalRouteType DecideNormalRouteType( bool _exist_gold_point )
		{
			// 割合通り
			uint[] values = new uint[] { 4, 6, 10, 12, 14, 16, 18, 20 };
			// The weights sum to 100. The course-seeded roll from 0 to 99 is walked through the
			// running totals 4, 10, 20, 32, 46, 62, 80 and 100. Example: 15 falls below 20 and
			// gives index 2; without a gold point it is mirrored to 7 - 2 = 5. The heaviest weight
			// therefore lands on index 7 with a gold point and on index 0 without.
			uint allValue = 0;
			foreach (uint value in values) allValue += value;

			int ran = this.GetRandom(0, (int)allValue);
			uint tmp = 0;
			int idx = 0;
			for (idx = 0; idx < values.Length; ++idx)
			{
				tmp += values[idx];
				if (ran < tmp) break;
			}

			if (_exist_gold_point == false)	idx = 8 - idx - 1;

			return (DungeonNormalRouteType)idx;
		}


		/// <summary>
		/// 廊下のタイプ名取得
		/// </summary>
		/// <returns></returns>
		public string GetCourseName(DungeonType _dug_type)
		{
			// Only the Normal dungeon type names Boss and Gold courses specially. Other dungeon
			// types and other course types use the normal text with NormalRouteType as its
			// parameter.
			if (_dug_type == DungeonType.Normal)
			{
				switch (this.CourseType)
				{
					case DungeonCourseType.Boss: return GameDataManager.SystemText.SearchTextString("dug_menu_route_boss");
					case DungeonCourseType.Gold: return GameDataManager.SystemText.SearchTextString("dug_menu_route_gold");
					default: return GameDataManager.SystemText.SearchTextString("dug_menu_route_normal", (int)this.NormalRouteType);
				}
			}
			else
			{
				return GameDataManager.SystemText.SearchTextString("dug_menu_route_normal", (int)this.NormalRouteType);
			}
		}

		/// <summary>
		/// 外部参照用の廊下用のランダム関数を呼び出します。
		/// </summary>
		/// <param name="_min"></param>
		/// <param name="_max"></param>
		/// <returns></returns>
		public int GetRandom(int _min, int _max)
		{
			// 乱数設定
			int org = UnityEngine.Random.seed;
			// RandomSeed is swapped in for this one draw, so course-level choices repeat for the
			// same seed. The previous seed is written back afterwards.
			UnityEngine.Random.seed = this.RandomSeed;
			int ran = DungeonUtility.GetRandom("Course", _min, _max);
			UnityEngine.Random.seed = org;
			return ran;
		}

		/// <summary>
		/// 点光源の取得を行います。
		/// </summary>
		/// <param name="_point_id"></param>
		/// <returns></returns>
		public string GetPointLightName(byte _point_id)
		{
			if (this.CourseType == DungeonCourseType.Gold)
			{
				// A Gold course always uses the gold light. A cleared course draws one light for
				// all its points from the course seed. Otherwise each point draws its own light, 1
				// to 3, from its point seed, and an unknown point gives an empty name.
				return "Directional light_g";
			}
			else if (this.IsCleared)
			{
				return "Directional light_" + this.GetRandom(1, 4);
			}
			else
			{
				DungeonState.Point point = this.SearchPoint(_point_id);
				if ( point == null ) return string.Empty;
				return "Directional light_" + point.GetRandom(1, 4);
			}
		}

		/// <summary>
		/// セーブ
		/// </summary>
		public void Save(DungeonState _state, DungeonState.Rank _rank, string _block_name)
		{
			// IsCompleted and the pick type are not written: IsCompleted is derived, and the pick
			// type lives in PlayDataManager.DungeonStatus.
			SaveData.PushBaseTag(_block_name);

			{
				string l_block_name = "[Header]";
				SaveData.SaveValueByte(l_block_name + "[ID]", Id);
				SaveData.SaveValueBool(l_block_name + "[RouteReset]", IsRouteReset);
				SaveData.SaveValueBool(l_block_name + "[Cleared]", IsCleared);
				SaveData.SaveValueBool(l_block_name + "[Opened]", IsOpened);
				SaveData.SaveValueSByte(l_block_name + "[CourseType]", (sbyte)CourseType);
			}

			{
				string l_block_name = "[Data]";
				SaveData.SaveValueInt(l_block_name + "[EncountSeed]", EncountSeed);
				SaveData.SaveValueInt(l_block_name + "[RandomSeed]", RandomSeed);
				SaveData.SaveValueByteArray(l_block_name + "[PickList]", (byte[])PickList);
				// The cast keeps the -1 that means no gold entry.
				SaveData.SaveValueSByte(l_block_name + "[EnterGoldIndex]", (sbyte)EnterGoldIndex);
			}

			if (PointList != null)
			{
				SaveData.PushBaseTag(_block_name + "[Point]");
				SaveData.SaveValueInt("[PointLength]", PointList.Length);
				for (int i = 0; i < PointList.Length; i++)
				{
					Point l_state = PointList[i];
					l_state.Save(_state, _rank, this, _block_name + "[Point][" + i + "]");
				}
				SaveData.PopBaseTag();
			}

			SaveData.PopBaseTag();
		}

		public void Load(DungeonState _state, DungeonState.Rank _rank, string _block_name, string _version, bool _is_cur)
		{
			// Reads the keys Save wrote, in the same order. As with ranks, a point count of zero
			// or less leaves PointList unchanged.
			SaveData.PushBaseTag(_block_name);

			{
				string l_block_name = "[Header]";
				Id = SaveData.LoadValueByte(l_block_name + "[ID]");
				IsRouteReset = SaveData.LoadValueBool(l_block_name + "[RouteReset]");
				IsCleared = SaveData.LoadValueBool(l_block_name + "[Cleared]");
				IsOpened = SaveData.LoadValueBool(l_block_name + "[Opened]");
				CourseType = (DungeonCourseType)SaveData.LoadValueSByte(l_block_name + "[CourseType]");
			}
			{
				string l_block_name = "[Data]";
				EncountSeed = SaveData.LoadValueInt(l_block_name + "[EncountSeed]");
				RandomSeed = SaveData.LoadValueInt(l_block_name + "[RandomSeed]");
				PickList.CopyFrom(SaveData.LoadValueByteArray(l_block_name + "[PickList]"), Crypt.CArrayCopyMode.Resize);
				EnterGoldIndex = SaveData.LoadValueSByte(l_block_name + "[EnterGoldIndex]");
			}

			SaveData.PopBaseTag();

			SaveData.PushBaseTag(_block_name + "[Point]");
			int l_point_length = SaveData.LoadValueInt("[PointLength]");
			if (l_point_length > 0)
			{
				PointList = new DungeonState.Point[l_point_length];
				for (int i = 0; i < PointList.Length; i++)
				{
					PointList[i] = new DungeonState.Point();
					PointList[i].Load(_state, _rank, this, _block_name + "[Point][" + i + "]", _version);
				}
			}
			SaveData.PopBaseTag();
		}
	}

	/// <summary>
	/// ランク情報
	/// </summary>
	[System.Serializable]
	public class Rank
	{
		/// <summary>
		/// PerfClearCount is capped at MaxClearCount by its setter. Example: id 101 (EventRankId)
		/// gives Lv 1 and IsEvent true; id 5 gives Lv 5 and IsEvent false.
		/// </summary>
		public const byte MaxClearCount = 8;
		public const byte	EventRankId = 101;
		public const int DefaultCourseNum = 8;

		private	Crypt.cbyte				c_id					= new Crypt.cbyte(0);			//!< ID
		private	Crypt.cint				c_rank_seed				= new Crypt.cint(0);			//!< ランクの乱数用の値
		/// <summary>
		/// A new rank starts locked until UpdateRankLock clears the flag.
		/// </summary>
		private	Crypt.cbool				c_is_lock				= new Crypt.cbool(true);		//!< ロックされているかどうか
		private	Crypt.cbyte				c_perf_clear_count		= new Crypt.cbyte(0);			//!< 完全制覇済み回数
		private	Crypt.cuint				c_clear_count			= new Crypt.cuint(0);			//!< クリアした回数
		private	Crypt.cbool				c_is_cleared			= new Crypt.cbool(false);		//!< 解放しているかどうか

		private	DungeonState.Course[]	m_course_state;	//!< 廊下ステート

		
		private byte m_id					{ get { return c_id.Value;						} set { c_id.Value				= value; } }
		private int	m_rank_seed				{ get { return c_rank_seed.Value;				} set { c_rank_seed.Value		= value; } }
		private	bool	m_is_lock			{ get { return c_is_lock.Value;					} set { c_is_lock.Value			= value; } }
		private	byte	m_perf_clear_count	{ get { return c_perf_clear_count.Value;		} set { c_perf_clear_count.Value= value; } }
		private	uint	m_clear_count		{ get { return c_clear_count.Value;				} set { c_clear_count.Value		= value; } }
		private		bool m_is_cleared		{ get { return c_is_cleared.Value;				} set { c_is_cleared.Value		= value; } }


		/// <summary>
		/// ID
		/// </summary>
		public byte Id
		{
			get { return this.m_id; }
			set { this.m_id = value; }
		}

		/// <summary>
		/// ランク階級値
		/// </summary>
		public byte Lv
		{
			get { return( (byte)( this.Id % 100 ) ); }
		}

		/// <summary>
		/// イベントランクならtrue
		/// </summary>
		public bool IsEvent
		{
			get { return ( this.Id / 100 ) > 0; }
		}

		/// <summary>
		/// 廊下リスト
		/// </summary>
		public Course[] CourseList
		{
			get { return this.m_course_state; }
			set { this.m_course_state = value; }
		}

		/// <summary>
		/// ランク用乱数
		/// </summary>
		public int RankSeed
		{
			get { return this.m_rank_seed; }
			set { this.m_rank_seed = value; }
		}

		/// <summary>
		/// ロック状態
		/// </summary>
		public bool IsLock
		{
			get { return this.m_is_lock; }
			set { this.m_is_lock = value; }
		}

		/// <summary>
		/// クリア状態
		/// </summary>
		public bool IsClearedOnce
		{
			get { return this.m_is_cleared; }
			set { this.m_is_cleared = value; }
		}

		/// <summary>
		/// 現在クリアしているかどうか
		/// </summary>
		public bool IsClearedNow
		{
			get
			{
				// Only the first Boss course is checked. No courses, or no Boss course, means not
				// cleared.
				if (CourseList == null) return false;

				foreach (Course course_state in CourseList)
				{
					if (course_state.CourseType == DungeonCourseType.Boss)
					{
						return course_state.IsCleared;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// 完全制覇回数
		/// </summary>
		public byte PerfClearCount
		{
			get { return this.m_perf_clear_count; }
			// Clamped, so the increment in AddClearCount stops at 8: 8 + 1 = 9 is stored as 8.
			set { this.m_perf_clear_count = (byte)Mathf.Min( value, Rank.MaxClearCount ); }
		}

		/// <summary>
		/// クリア回数
		/// </summary>
		public uint ClearCount
		{
			get { return this.m_clear_count; }
			set { this.m_clear_count = value; }
		}

		/// <summary>
		/// クリアカウントを更新します。
		/// </summary>
		public void AddClearCount()
		{
			// Marks the rank as cleared once, which UpdateRankLock uses to unlock the next id,
			// then bumps both counters. Only PerfClearCount is capped.
			this.IsClearedOnce = true;

			// Perfct
			this.PerfClearCount++;

			// クリア回数
			this.ClearCount++;
		}

		/// <summary>
		/// 廊下を探索
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public DungeonState.Course SearchCourse(byte _id)
		{
			// Null when there are no courses or no course has that id; with duplicates the first
			// wins.
			if (this.CourseList == null) return null;
			foreach (Course course in this.CourseList)
			{
				if (course.Id == _id) return course;
			}
			return null;
		}

		/// <summary>
		/// 配列index番目を探索
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public int GetCourseIndex(byte _id)
		{
			if (this.CourseList == null) return -1;
			for ( int i = 0; i < this.CourseList.Length; ++i )
			{
				if (this.CourseList[i].Id == _id) return i;
			}
			return -1;
		}

		/// <summary>
		/// 廊下を作成する
		/// </summary>
		public void CreateCourse(int _num)
		{
			// Course ids follow the array positions 0 to _num - 1. ResetRank(true) then shuffles
			// the types and builds every route, since all new courses are flagged for a rebuild.
			this.CourseList = new DungeonState.Course[ _num ];
			for( int i = 0; i < this.CourseList.Length; ++i )
			{
				this.CourseList[i] = new DungeonState.Course();
				CourseList[i].Setup((byte)i);
				CourseList[i].IsRouteReset = true;
			}

			this.ResetRank( true );

			return;
		}

		/// <summary>
		/// ランクをリセットする
		/// </summary>
		public void ResetRank(bool _is_fourse_reset)
		{
			// ランク用の乱数値
			this.RankSeed = DungeonUtility.GetRandom("OfflineOnly", int.MinValue, int.MaxValue);

			// A new RankSeed is drawn first because ShuffleCourseType seeds its table with it.
			// Cleared courses are left alone unless _is_fourse_reset is true. Types are shuffled
			// before routes are rebuilt because route building reads CourseType.
			if (this.CourseList != null)
			{
				foreach (Course course_state in this.CourseList)
				{
					if (course_state == null) continue;
					// IsCleared is reset only later, inside __ResetRoute. During a forced reset,
					// ShuffleCourseType therefore still treats cleared courses as cleared and
					// keeps their types.
					if (!course_state.IsCleared || _is_fourse_reset == true)
					{
						course_state.IsOpened = false;
					}
				}

				// 廊下タイプをシャッフル
				this.ShuffleCourseType();

				// 廊下を作成
				foreach (Course course_state in this.CourseList)
				{
					if (course_state == null) continue;
					if (!course_state.IsCleared || _is_fourse_reset == true)
					{
						course_state.IsRouteReset = true;
						course_state.CheckRouteReset();
					}
				}
			}
		}

		/// <summary>
		/// 廊下タイプの配置を決める
		/// </summary>
		public void ShuffleCourseType()
		{
			// A lone course is always the boss course. With more courses, the pool starts as Gold
			// and Boss. Example: four courses, one of them a cleared Boss course, leave only Gold
			// to be placed among the three uncleared ones.
			if (this.CourseList.Length == 0) return;
			if (this.CourseList.Length == 1)
			{
				this.CourseList[0].CourseType = DungeonCourseType.Boss;
				return;
			}

			// 抽出用のステータスインスタンス作成
			List<DungeonCourseType> courseTypeList = new List<DungeonCourseType>() { DungeonCourseType.Gold, DungeonCourseType.Boss };
			List<Course> shortList = new List<Course>();

			// 初期を決める
			int shortedNum = 0;
			foreach (Course courseState in this.CourseList)
			{
				// A cleared course keeps its type and removes it from the pool, so a cleared Gold
				// or Boss course is not duplicated.
				if (courseState.IsCleared && courseTypeList.Contains(courseState.CourseType))
				{
					courseTypeList.Remove(courseState.CourseType);
				}
				if (courseState.IsCleared == false)
				{
					shortList.Add(courseState); // 未クリアの廊下をシャッフルするため
					shortedNum++;
				}
			}

			// 残りのタイプを未クリアの廊下に割り当て、それ以外は通常にする
			DungeonCourseType[] courses = Common.Utility.GetRandomParamTable<DungeonCourseType>(this.m_rank_seed, shortList.Count, shortList.Count, DungeonCourseType.Normal, courseTypeList.ToArray());
			for (int courseIdx = 0; courseIdx < shortList.Count; ++courseIdx )
			{
				if(!shortList[courseIdx].IsCleared)
				shortList[courseIdx].CourseType = courses[courseIdx];
			}
		}

		/// <summary>
		/// ランクのロック解除タイプを取得します。
		/// </summary>
		/// <returns></returns>
		public GDSDungeonCommon.RANK_LOCK_TYPE RankLockType()
		{
			GDSDungeonConfig config = GameDataManager.DungeonConfig;
			// Falls back to NONE when there is no config or no config entry for this id.
			if (config == null) return GDSDungeonCommon.RANK_LOCK_TYPE.NONE;
			GDSDungeonConfig.Rank rank = config.SearchRank(this.Id);
			if (rank == null) return GDSDungeonCommon.RANK_LOCK_TYPE.NONE;
			return rank.LockType;
		}

		/// <summary>
		/// ランク名を取得します。
		/// </summary>
		/// <returns></returns>
		public string GetRankName()
		{
			if (this.IsEvent)
			{
				return GameDataManager.SystemText.SearchTextString("dug_menu_rank_area_event");
			}
			else
			{
				string format = GameDataManager.SystemText.SearchTextString("dug_menu_disp_cource_rank");
				// Event ranks share one fixed text. Other ranks format Lv, which equals the id for
				// ids under 100.
				return string.Format( format, this.Lv );
			}
		}

		/// <summary>
		/// 外部参照用のランク用のランダム関数を呼び出します。
		/// </summary>
		/// <param name="_min"></param>
		/// <param name="_max"></param>
		/// <returns></returns>
		public int GetRandom(int _min, int _max)
		{
			// 乱数設定
			int org = UnityEngine.Random.seed;
			// RankSeed is swapped in for this one draw. The previous seed is written back
			// afterwards.
			UnityEngine.Random.seed = this.RankSeed;
			int ran = DungeonUtility.GetRandom("Rank", _min, _max);
			UnityEngine.Random.seed = org;
			return ran;
		}

		/// <summary>
		/// セーブ
		/// </summary>
		public void Save(DungeonState _state, string _block_name)
		{
			SaveData.PushBaseTag(_block_name);

			// The course count is written before the courses so Load can size CourseList. A null
			// list writes no course block.
			SaveData.SaveValueByte("[ID]", Id);
			SaveData.SaveValueInt("[RankSeed]", RankSeed);
			SaveData.SaveValueBool("[Lock]", IsLock);
			SaveData.SaveValueByte("[PerfClearCount]", PerfClearCount);
			SaveData.SaveValueUInt("[ClearCount]", ClearCount);
			SaveData.SaveValueBool("[ClearedOnce]", IsClearedOnce);

			if (CourseList != null)
			{
				SaveData.PushBaseTag(_block_name + "[Course]");
				SaveData.SaveValueInt("[CourseLength]", CourseList.Length);
				for (int i = 0; i < CourseList.Length; i++)
				{
					Course l_state = CourseList[i];
					l_state.Save(_state, this, _block_name + "[Course][" + i + "]");
				}
				SaveData.PopBaseTag();
			}

			SaveData.PopBaseTag();
		}

		/// <summary>
		/// ロード
		/// </summary>
		public void Load(DungeonState _state, string _block_name, string _version, bool _is_cur)
		{
			SaveData.PushBaseTag(_block_name);

			Id = SaveData.LoadValueByte("[ID]");
			RankSeed = SaveData.LoadValueInt("[RankSeed]");
			IsLock = SaveData.LoadValueBool("[Lock]");
			// Goes through the capped setter, so a saved value above 8 loads as 8.
			PerfClearCount = SaveData.LoadValueByte("[PerfClearCount]");
			ClearCount = SaveData.LoadValueUInt("[ClearCount]");
			IsClearedOnce = SaveData.LoadValueBool("[ClearedOnce]");

			SaveData.PopBaseTag();

			SaveData.PushBaseTag(_block_name + "[Course]");
			// A count of zero or less leaves CourseList as it was.
			int l_course_length = SaveData.LoadValueInt("[CourseLength]");
			if (l_course_length > 0)
			{
				CourseList = new DungeonState.Course[l_course_length];
				for (int i = 0; i < CourseList.Length; i++)
				{
					CourseList[i] = new DungeonState.Course();
					CourseList[i].Load(_state, this, _block_name + "[Course][" + i + "]", _version, _is_cur);
				}
			}
			SaveData.PopBaseTag();

			return;
		}

	}

	//==============================================================//

	/// <summary>
	/// リザルト情報
	/// </summary>
	public class Result
	{
		// クリアした数
		private	Crypt.cuint c_clear_cnt				= new Crypt.cuint(0);
		// 撃破した敵の数
		private	Crypt.cuint	c_enemy_cnt				= new Crypt.cuint(0);
		// 全滅した数
		private	Crypt.cuint	c_gameover_cnt			= new Crypt.cuint(0);
		// 手に入れた経験値
		private	Crypt.cuint	c_total_exp				= new Crypt.cuint(0);
		// 手に入れたお金
		private	Crypt.cuint	c_total_money			= new Crypt.cuint(0);
		// 手に入れた通常アイテム数
		private	Crypt.cshort	c_total_nml_item_num	= new Crypt.cshort(0);
		// 手に入れた希少アイテム数
		private	Crypt.cshort	c_total_rare_item_num	= new Crypt.cshort(0);

		/// <summary>
		/// クリアした数
		/// </summary>
		public uint ClearCnt
		{
			// Each total is a plain property over a Crypt wrapper: unsigned counters for clears,
			// enemies, game overs, exp and money, and short for the two item counts.
			get { return c_clear_cnt.Value; }
			set { c_clear_cnt.Value = value; }
		}

		/// <summary>
		/// 撃破した敵の数
		/// </summary>
		public uint EnemyCnt
		{
			get { return c_enemy_cnt.Value; }
			set { c_enemy_cnt.Value = value; }
		}

		/// <summary>
		/// 全滅した数
		/// </summary>
		public uint GameOverCnt
		{
			get { return c_gameover_cnt.Value; }
			set { c_gameover_cnt.Value = value; }
		}

		/// <summary>
		/// 手に入れた経験値
		/// </summary>
		public uint TotalExp
		{
			get { return c_total_exp.Value; }
			set { c_total_exp.Value = value; }
		}

		/// <summary>
		/// 手に入れたお金
		/// </summary>
		public uint TotalMoney
		{
			get { return c_total_money.Value; }
			set { c_total_money.Value = value; }
		}

		/// <summary>
		/// 手に入れた通常アイテム数
		/// </summary>
		public short NormalItemCnt
		{
			get { return c_total_nml_item_num.Value; }
			set { c_total_nml_item_num.Value = value; }
		}

		/// <summary>
		/// 手に入れた希少アイテム数
		/// </summary>
		public short RareItemCnt
		{
			get { return c_total_rare_item_num.Value; }
			set { c_total_rare_item_num.Value = value; }
		}

		public void Save(string _block_name)
		{
			SaveData.PushBaseTag(_block_name);

			// Keys must match those in Load; each value is written through the property of the
			// matching type.
			SaveData.SaveValueUInt("[Clear]", ClearCnt);					// クリアした数

			SaveData.SaveValueUInt("[Enemy]", EnemyCnt);					// 撃破した敵の数

			SaveData.SaveValueUInt("[GameOver]", GameOverCnt);				// 全滅した数

			SaveData.SaveValueUInt("[Exp]", TotalExp);						// 手に入れた経験値

			SaveData.SaveValueUInt("[Money]", TotalMoney);					// 手に入れたお金

			SaveData.SaveValueShort("[NmlItem]", NormalItemCnt);			// 手に入れた通常アイテム数

			SaveData.SaveValueShort("[RareItem]", RareItemCnt);				// 手に入れた希少アイテム数

			SaveData.PopBaseTag();
		}

		public void Load(string _block_name, string _version)
		{
			SaveData.PushBaseTag(_block_name);

			// Reads back the seven keys that Save writes, in the same order.
			ClearCnt		= SaveData.LoadValueUInt("[Clear]");		// クリアした数

			EnemyCnt		= SaveData.LoadValueUInt("[Enemy]");		// 撃破した敵の数

			GameOverCnt		= SaveData.LoadValueUInt("[GameOver]");		// 全滅した数

			TotalExp		= SaveData.LoadValueUInt("[Exp]");			// 手に入れた経験値

			TotalMoney		= SaveData.LoadValueUInt("[Money]");		// 手に入れたお金

			NormalItemCnt	= SaveData.LoadValueShort("[NmlItem]");		// 手に入れた通常アイテム数

			RareItemCnt		= SaveData.LoadValueShort("[RareItem]");	// 手に入れた希少アイテム数

			SaveData.PopBaseTag();
		}
	}
}
