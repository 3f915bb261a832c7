using System.Collections.Generic;
using System.Linq;
using Xunit;

// The dungeon: a floor laid out by RandomDungeonGenerator and a course walked through DungeonState.
[Collection("EngineLoop")]
public class DungeonTests
{
	// The dungeon status the play data keeps; no tutorial is running.
	class Status : IGDDDungeonStatus
	{
		public GameDataCommon.PickingType[] GetEnablePickingType() { return new GameDataCommon.PickingType[0]; }
		public bool IsEnablePicking() { return false; }
		public uint PopupGatherNum { get; set; }
		public DungeonState CurrentDungeonState { get; set; }
		public uint ContinueDungeonId { get; set; }
		public DungeonState.Screen CurrentScreen { get; set; }
		public byte CurrentRankId { get; set; }
		public byte CurrentCourseId { get; set; }
		public byte CurrentPointId { get; set; }
		public GameDataCommon.PickingType PopupGatherType { get; set; }
		public DungeonHauntClearInfo GetDungeonHauntClearInfo(uint _area_id, byte _stone_lv) { return null; }
		public bool IsProgressingTutorial() { return false; }
		public bool IsProgressingTutorial_1() { return false; }
		public bool IsProgressingTutorial_2() { return false; }
		public bool IsVronTutorial() { return false; }
	}

	// Parts named as the dungeon creator names its sprites: rooms open every way, passes straight.
	static RandomDungeonGenerator.INPUT Input(int _seed)
	{
		var parts = new List<RandomDungeonGenerator.IN_PART>();
		for (int i = 0; i < 4; i++)
		{
			parts.Add(new RandomDungeonGenerator.IN_PART { m_id = "d_r_" + i, m_width = 96, m_height = 96, m_dir_bit = 510, m_cateogry = RandomDungeonGenerator.PART_CATEGORY.ROOM });
			parts.Add(new RandomDungeonGenerator.IN_PART { m_id = "d_p_" + i, m_width = 48, m_height = 48, m_dir_bit = 180, m_cateogry = RandomDungeonGenerator.PART_CATEGORY.PASS });
		}
		parts.Add(new RandomDungeonGenerator.IN_PART { m_id = "d_b_0", m_width = 128, m_height = 128, m_dir_bit = 510, m_cateogry = RandomDungeonGenerator.PART_CATEGORY.BOSS });
		return new RandomDungeonGenerator.INPUT { m_part = parts, m_region_width = 640, m_region_height = 576, m_room_count = 4, m_random_seed = _seed };
	}

	[Fact]
	public void GeneratedFloorChainsRoomsThroughPassesToTheBoss()
	{
		var output = new RandomDungeonGenerator.OUTPUT();
		Assert.True(RandomDungeonGenerator.Generate(Input(1234), ref output));
		Assert.True(output.m_is_success);

		var parts = output.m_out_part;
		Assert.Equal(7, parts.Length);
		for (int i = 0; i < parts.Length; i++)
		{
			var want = i == parts.Length - 1 ? RandomDungeonGenerator.PART_CATEGORY.BOSS
				: i % 2 == 0 ? RandomDungeonGenerator.PART_CATEGORY.ROOM : RandomDungeonGenerator.PART_CATEGORY.PASS;
			Assert.Equal(want, parts[i].m_cateogry);
			// each part is entered from the side the previous one left by
			if (i > 0) Assert.Equal((RandomDungeonGenerator.DIR)(RandomDungeonGenerator.DIR.NUM - parts[i - 1].m_out_dir), parts[i].m_in_dir);
		}
		Assert.Equal(new[] { "0>2 via 1", "2>4 via 3", "4>6 via 5" },
			output.m_out_path.Select(p => p.m_from_id + ">" + p.m_to_id + " via " + p.m_route_id));
		// the laid-out floor sits inside the region
		Assert.True(output.m_pos_l >= 0 && output.m_pos_r <= 640 && output.m_pos_t >= 0 && output.m_pos_b <= 576);
	}

	[Fact]
	public void SameSeedGivesTheSameFloor()
	{
		var a = new RandomDungeonGenerator.OUTPUT();
		var b = new RandomDungeonGenerator.OUTPUT();
		RandomDungeonGenerator.Generate(Input(99), ref a);
		RandomDungeonGenerator.Generate(Input(99), ref b);
		Assert.Equal(a.m_out_part.Select(p => p.m_tex_name + p.m_pos_x + "," + p.m_pos_y),
			b.m_out_part.Select(p => p.m_tex_name + p.m_pos_x + "," + p.m_pos_y));
		// no room or pass is used twice in a normal area
		var used = a.m_out_part.Select(p => p.m_tex_name).ToList();
		Assert.Equal(used.Count, used.Distinct().Count());
	}

	[Fact]
	public void CourseRunsFromAnEmptyStartToTheBoss()
	{
		GameDataCommon.DungeonStatus = new Status();
		var state = new DungeonState();
		state.SetupHaunt(777);

		DungeonState.Course course = state.CurrentCourse;
		Assert.Equal(DungeonCourseType.Boss, course.CourseType);
		Assert.Same(course.PointList[0], course.CurrentPoint);
		Assert.Equal(DungeonEncountType.None, course.CurrentPoint.Encount);
		Assert.True(course.CurrentPoint.IsEncountOpened);

		int steps = 0;
		DungeonState.Point next;
		while ((next = course.SearchNextPoint(course.CurrentPointId)) != null)
		{
			course.CurrentPointId = next.Id;
			steps++;
		}
		Assert.Equal(course.PointList.Length - 1, steps);
		Assert.True(course.PointList.Length >= 4);
		Assert.Equal(DungeonEncountType.BossEncount, course.CurrentPoint.Encount);

		// stepping back clears the point's progress and returns to the one before
		course.RevertPrevPoint();
		Assert.Equal(course.PointList[course.PointList.Length - 2].Id, course.CurrentPointId);
	}

	static sbyte[] Encounts(DungeonState.Point _point)
	{
		var list = new sbyte[_point.EncountList.Length];
		_point.EncountList.CopyTo(list);
		return list;
	}

	[Fact]
	public void PointEncountersFollowTheirSeedAndBranch()
	{
		var point = new DungeonState.Point();
		point.Branches = DungeonBranches.Begin;
		point.ResetEncount(42, DungeonEncountType.TrapEncount, DungeonEncountType.MineEncount);
		var first = Encounts(point);
		point.ResetEncount(42, DungeonEncountType.TrapEncount, DungeonEncountType.MineEncount);
		Assert.Equal(first, Encounts(point));

		// a branch start gets two battles, the list is sorted and each extra type comes at most once
		Assert.Equal(2, first.Count(e => e == (sbyte)DungeonEncountType.BattleEncount));
		Assert.Equal(first.OrderBy(e => e).ToArray(), first);
		Assert.Equal(first.Length, first.Distinct().Count() + 1);
		Assert.Equal(2, point.FloorNum);

		// a boss point keeps one boss per battle slot
		point.SetBossEncount();
		Assert.Equal(new sbyte[] { (sbyte)DungeonEncountType.BossEncount, (sbyte)DungeonEncountType.BossEncount }, Encounts(point));
	}
}
