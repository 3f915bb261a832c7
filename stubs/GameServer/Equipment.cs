// Stand-in for the game's server: the equipment it keeps for each player, where the client's
// PouchEquipment sync reads it (GameData common_item.pouch.equipment), in the shape
// ApiCommonData.ParseItemEquip reads: [{"equip_cd":40300123,"id":"<own id>"}]. Weapons and
// armour are the server's to hand out; the calls that hand or take them go through these.
using System;
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		/// <summary>An equipment code, by the client's rule (ApiCommonData.DataUtil.ToItemKind): 4xxxxxxx or 5xxxxxxx.</summary>
		static bool IsEquipment(long _item_cd) { return _item_cd / 10000000 == 4 || _item_cd / 10000000 == 5; }

		static JsonData EquipmentList(JsonData _gameData)
		{
			JsonData list = GetPath(_gameData, "common_item.pouch.equipment");
			if (list == null || !list.IsArray) {
				list = Arr();
				SetPath(_gameData, "common_item.pouch.equipment", list);
			}
			return list;
		}

		/// <summary>The held piece of that own id, or null.</summary>
		static JsonData HeldEquipment(JsonData _gameData, string _id)
		{
			foreach (JsonData piece in EquipmentList(_gameData)) {
				if (Str(piece, "id") == _id) {
					return piece;
				}
			}
			return null;
		}

		/// <summary>Holds a new piece of that code under a new own id, a GUID as the client keeps it (GDDInventoryStatus.ServerID), and gives a copy of it.</summary>
		static JsonData HoldEquipment(JsonData _gameData, int _equip_cd)
		{
			var piece = Obj();
			piece["equip_cd"] = _equip_cd;
			piece["id"] = Guid.NewGuid().ToString();
			EquipmentList(_gameData).Add(piece);
			return Clone(piece);
		}

		/// <summary>Holds _count new pieces of that code if it is equipment; other items are not held here.</summary>
		static void HoldEquipment(JsonData _gameData, long _item_cd, int _count)
		{
			for (int i = IsEquipment(_item_cd) ? _count : 0; i > 0; i--) {
				HoldEquipment(_gameData, (int)_item_cd);
			}
		}

		/// <summary>Drops the held piece of that own id; false if none is held.</summary>
		static bool TakeEquipment(JsonData _gameData, string _id)
		{
			JsonData list = EquipmentList(_gameData);
			var kept = Arr();
			foreach (JsonData piece in list) {
				if (Str(piece, "id") != _id) {
					kept.Add(piece);
				}
			}
			SetPath(_gameData, "common_item.pouch.equipment", kept);
			return kept.Count < list.Count;
		}
	}
}
