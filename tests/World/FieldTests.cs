using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The field: map points and lines read from the map data, the route the player walks between them
// (searched as the field screen searches it, each line costing its length), and the field events
// that run when the player arrives.
[Collection("EngineLoop")]
public class FieldTests
{
	// Points A-B-C in a row and D off to the side; the line A-B bends through route r1, and A-D is
	// a direct line.
	static GDSMapPoint LoadMap()
	{
		var map = new GDSMapPoint();
		map.Build(ParamBin.Make(
			new object[] { "POINT_NUM", 4 },
			new object[] { "POINT_DATA", "A", 0f, 0f },
			new object[] { "POINT_DATA", "B", 100f, 0f },
			new object[] { "POINT_DATA", "C", 200f, 0f },
			new object[] { "POINT_DATA", "D", 300f, 100f },
			new object[] { "LINE_NUM", 4 },
			new object[] { "LINE_DATA", "AB", "A", "B", "r1" },
			new object[] { "LINE_DATA", "BC", "B", "C" },
			new object[] { "LINE_DATA", "CD", "D", "C" },
			new object[] { "LINE_DATA", "AD", "A", "D" },
			new object[] { "ROUTE_NUM", 1 },
			new object[] { "ROUTE_DATA", "r1", 50f, 40f }));
		return map;
	}

	static RouteSearch<string> Search(GDSMapPoint _map, HashSet<string> _closed)
	{
		var search = new RouteSearch<string>(new[] { "A", "B", "C", "D" });
		search.CheckEnableFunc = k => !_closed.Contains(k);
		search.CheckConnectFunc = (string a, string b, out float cost) =>
		{
			GDSMapPoint.Line line = _map.SearchLine(_map.SearchPoint(a), _map.SearchPoint(b));
			cost = line != null ? line.Length : -1f;
			return line != null;
		};
		return search;
	}

	class Arrival : FieldEvent
	{
		readonly List<string> m_log;
		readonly string m_name;
		public Arrival(TYPE _type, string _name, List<string> _log, float _play) : base(_type)
		{
			m_name = _name; m_log = _log; playTime = _play;
		}
		protected override bool Begin() { m_log.Add("begin " + m_name); return true; }
		protected override bool End() { m_log.Add("end " + m_name); return true; }
	}

	[Fact]
	public void PlayerWalksTheRouteAndArrivalEventsRun()
	{
		GDSMapPoint map = LoadMap();
		string[] route = Search(map, new HashSet<string>()).Search("A", "D");
		// the direct line is shorter than the walk through B and C
		Assert.Equal(new[] { "A", "D" }, route);
		// to C the walk goes point by point; with C closed it cannot be reached
		Assert.Equal(new[] { "A", "B", "C" }, Search(map, new HashSet<string>()).Search("A", "C"));
		Assert.Null(Search(map, new HashSet<string> { "C" }).Search("A", "C"));

		// the first step passes through the line's route point; lines are walked either way round
		GDSMapPoint.Line ab = map.SearchLine(map.SearchPoint("A"), map.SearchPoint("B"));
		Assert.Equal(3, ab.PointNum);
		Assert.Equal(new Vector2(50f, 40f), ab.GetPointIndex(map.SearchPoint("A"), 1));
		Assert.Equal(new Vector2(100f, 0f), ab.GetPointIndex(map.SearchPoint("A"), 2));
		Assert.Equal(new Vector2(0f, 0f), ab.GetPointIndex(map.SearchPoint("B"), 2));

		// on arrival the queued field events run one after the other, the higher kind first
		FieldEvent.DeleteEventAll(true);
		var log = new List<string>();
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.AUTO_MOVE, "move", log, 0f));
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.STONE, "stone", log, 0f));
		Assert.Equal(2u, FieldEvent.eventNum);
		Assert.True(FieldEvent.Update());
		Assert.Equal(new[] { "begin stone", "end stone", "begin move", "end move" }, log.ToArray());
		Assert.False(FieldEvent.IsExistStackEvent());
	}

	[Fact]
	public void AnEventStillPlayingHoldsBackTheRest()
	{
		FieldEvent.DeleteEventAll(true);
		var log = new List<string>();
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.MENU_EVENT, "menu", log, 10f));
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.RANKING, "ranking", log, 0f));
		Assert.False(FieldEvent.Update());
		Assert.Equal(new[] { "begin menu" }, log.ToArray());
		Assert.True(FieldEvent.IsStackEvent(FieldEvent.TYPE.RANKING));

		// clearing keeps the running event and drops the waiting ones
		FieldEvent.DeleteEventAll(false);
		Assert.Equal(1u, FieldEvent.eventNum);
		Assert.False(FieldEvent.IsStackEvent(FieldEvent.TYPE.RANKING));
		FieldEvent.DeleteEventAll(true);
	}
}
