// Stand-in for the game's server: the dungeon's rank, route and floor reads
// (DungeonOpenRubyStoredScript) and a monsters' den's floor (MonstersDenRubyStoredScript), answered
// from documents of the store file as held.
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		/// <summary>Each read: the store document it answers from, then the codes naming the entry.</summary>
		static readonly Dictionary<string, string[]> DungeonReads = new Dictionary<string, string[]> {
			{ "DungeonOpenRubyStoredScript/get_rank", new[] { "dungeon_ranks", "map_cd", "area_cd", "dungeon_cd" } },
			{ "DungeonOpenRubyStoredScript/get_route", new[] { "dungeon_routes", "map_cd", "area_cd", "dungeon_cd", "rank_cd" } },
			{ "DungeonOpenRubyStoredScript/get_floor", new[] { "dungeon_floors", "map_cd", "area_cd", "dungeon_cd", "rank_cd", "route_number" } },
			{ "MonstersDenRubyStoredScript/get_floor", new[] { "den_floors", "map_cd", "area_cd", "object_id" } },
		};

		/// <summary>
		/// The store's dungeon_ranks, dungeon_routes, dungeon_floors and den_floors hold each answer
		/// under the codes sent joined by "/": a dungeon's ranks "M01/A02/D03"
		/// ({"ranks":[{"dungeon_rank_cd":"R01"}]}), a rank's routes "M01/A02/D03/R01"
		/// ({"route_array":[1,3],"route_status_array":[1,1],"route_progress":[0,0]}), a route's floor
		/// "M01/A02/D03/R01/1" ({"floor_array":[[1,0,0,0]],"floor_progress":[[0,0,0]],
		/// "route_status_array":[1,1]}), a den's floor "M01/A02/5" (map, area, object id). One not
		/// held is refused.
		/// </summary>
		JsonData Dungeon(string _call, JsonData _args)
		{
			string[] read;
			if (!DungeonReads.TryGetValue(_call, out read)) {
				return null;
			}
			var codes = new List<string>();
			for (int i = 1; i < read.Length; i++) {
				codes.Add(Has(_args, read[i]) && _args[read[i]] != null ? _args[read[i]].ToString() : string.Empty);
			}
			string name = string.Join("/", codes.ToArray());
			JsonData held = Has(m_store, read[0]) && Has(m_store[read[0]], name) ? m_store[read[0]][name] : null;
			return held != null ? Clone(held) : Error(InvalidArgs, read[0] + " " + name);
		}
	}
}
