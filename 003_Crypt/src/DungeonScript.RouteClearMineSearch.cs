using UnityEngine;

public partial class DungeonScript : MenuManagerBase
{
	/// <summary>
	/// ルートクリア後の採掘 (RouteClearMineSearch の列挙子 aip の進行).
	/// サーバーに経路クリアの採集情報を問い合わせ, 採集できるなら採掘の探索・選択画面を出して,
	/// 選ばれた採掘へシーンを移す. 戻るボタンならそのまま終わる.
	/// </summary>
	private sealed partial class aip
	{
		public bool MoveNext()
		{
			switch (ojv)
			{
			case 0:
				ojp = new Net.GatherStoredAction.DungeonGatherInfo();
				ojp.dungeon_id = (int)ojx.MapId;
				ojp.rank = ojx.State.CurrentRank.Id;
				ojp.dungeon_type = ojx.State.CurrentRank.IsEvent ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
				ojp.picking_type = (Net.ApiCommonData.PickingType)ojx.State.CurrentCourse.PickType;
				ojn = true;
				ojw = ojx.StartCoroutine(PickingManager.RequestPreparePickDungeonClearOnNetwork(ojp, okf));
				ojv = 1;
				return true;
			case 1:
				// okf clears ojn when the server has answered.
				if (ojn) { ojw = null; return true; }
				oiu = (PickingManager.PickingType)PlayDataManager.DungeonStatus.PopupGatherType;
				if (!ojo || oiu == PickingManager.PickingType.None)
				{
					GameManager.EnableUIControl();
					ojv = -1;
					return false;
				}
				// 採掘の選択肢: 種類ごとのエンカウントと目標レベル (PickingType の値で引く)
				oim = new ulong[4];
				oio = new uint[4];
				oiq = new QuestIcon.IconType[4];
				for (oin = 0; oin < oim.Length; ++oin)
				{
					oim[oin] = ojx.GetPickEncountId((PickingManager.PickingType)oin);
					oio[oin] = ojx.GetPickPointLv(oim[oin]);
					oiq[oin] = QuestIcon.IconType.None;
				}
				oik = ojx.GetPickPointLv(oiu);
				ojd = ojx.m_item_table_win;
				ojx.m_DungeonMineSelect.Setup(oim, oio, oiq);
				ojx.m_DungeonMineSelect.OnMineButtonClick = okc;
				ojx.m_DungeonMineSearch.Setup(oiu, ojd, oik);
				ojx.m_DungeonMineSearch.OnSearchPointEvent = okd;
				ojx.m_DungeonMineSearch.OnBackButtonEvent = oke;
				ojx.m_DungeonMineSearch.Show(0.25f);
				// okc (a mine chosen) sets oig to 1, oke (back) to 2.
				oig = -1;
				GameManager.EnableUIControl();
				ojw = null;
				ojv = 2;
				return true;
			case 2:
				if (oig == -1) { ojw = null; return true; }
				GameManager.DisableUIControl();
				ojx.m_DungeonMineSearch.Hide(0.25f);
				ojx.m_DungeonMineSelect.Hide(0.25f);
				if (oig == 1)
				{
					ojw = ojx.StartCoroutine(ojx.ChangeSceneToMine(oil));
					ojv = 3;
					return true;
				}
				GameManager.EnableUIControl();
				ojv = -1;
				return false;
			default:
				ojv = -1;
				return false;
			}
		}
	}
}
