/*
 * Runs the mine search after a route clear as a hand-written iterator. The step field holds the
 * stage, and each MoveNext call does one stage, returning true to go on and false when done. Stage
 * 0 starts the server request. Stage 1 polls isRequesting until OnPrepareResponse answers, then
 * fills the mine choices and shows both panels. Stage 2 polls choice until a button callback sets
 * it, then hides the panels and either starts the scene change or ends. The current field holds
 * the coroutine started by the present stage, or null while polling.
 */
using UnityEngine;

public partial class DungeonScript : MenuManagerBase
{
	/// <summary>
	/// ルートクリア後の採掘 (RouteClearMineSearch の列挙子 RouteClearMineSearchRoutine の進行).
	/// サーバーに経路クリアの採集情報を問い合わせ, 採集できるなら採掘の探索・選択画面を出して,
	/// 選ばれた採掘へシーンを移す. 戻るボタンならそのまま終わる.
	/// </summary>
	private sealed partial class RouteClearMineSearchRoutine
	{
		public bool MoveNext()
		{
			switch (step)
			{
			// The request is built from the map id and the current rank and course; an event rank
			// asks with DungeonType.Event, any other rank with Normal.
			case 0:
				gatherInfo = new Net.GatherStoredAction.DungeonGatherInfo();
				gatherInfo.dungeon_id = (int)owner.MapId;
				gatherInfo.rank = owner.State.CurrentRank.Id;
				gatherInfo.dungeon_type = owner.State.CurrentRank.IsEvent ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
				gatherInfo.picking_type = (Net.ApiCommonData.PickingType)owner.State.CurrentCourse.PickType;
				isRequesting = true;
				current = owner.StartCoroutine(PickingManager.RequestPreparePickDungeonClearOnNetwork(gatherInfo, OnPrepareResponse));
				step = 1;
				return true;
			case 1:
				// OnPrepareResponse clears isRequesting when the server has answered.
				if (isRequesting) { current = null; return true; }
				gatherType = (PickingManager.PickingType)PlayDataManager.DungeonStatus.PopupGatherType;
				// A refused gather or no gather type ends the routine here: UI control is given
				// back, and no panel is ever set up or shown.
				if (!isGatherOk || gatherType == PickingManager.PickingType.None)
				{
					GameManager.EnableUIControl();
					step = -1;
					return false;
				}
				// 採掘の選択肢: 種類ごとのエンカウントと目標レベル (PickingType の値で引く)
				encountIds = new ulong[(int)PickingManager.PickingType.MAX_NUM];
				pickLevels = new uint[(int)PickingManager.PickingType.MAX_NUM];
				questTypes = new QuestIcon.IconType[(int)PickingManager.PickingType.MAX_NUM];
				// Each PickingType value from 0 to MAX_NUM-1 gets its encount id and that
				// encount's point level; every quest icon starts as None.
				for (typeIndex = 0; typeIndex < encountIds.Length; ++typeIndex)
				{
					encountIds[typeIndex] = owner.GetPickEncountId((PickingManager.PickingType)typeIndex);
					pickLevels[typeIndex] = owner.GetPickPointLv(encountIds[typeIndex]);
					questTypes[typeIndex] = QuestIcon.IconType.None;
				}
				targetLevel = owner.GetPickPointLv(gatherType);
				itemTable = owner.m_item_table_win;
				owner.m_DungeonMineSelect.Setup(encountIds, pickLevels, questTypes);
				owner.m_DungeonMineSelect.OnMineButtonClick = OnMineSelected;
				owner.m_DungeonMineSearch.Setup(gatherType, itemTable, targetLevel);
				owner.m_DungeonMineSearch.OnSearchPointEvent = OnSearchPoint;
				owner.m_DungeonMineSearch.OnBackButtonEvent = OnBack;
				owner.m_DungeonMineSearch.Show(0.25f);
				// OnMineSelected (a mine chosen) sets choice to 1, OnBack (back) to 2.
				choice = -1;
				GameManager.EnableUIControl();
				current = null;
				step = 2;
				return true;
			case 2:
				if (choice == -1) { current = null; return true; }
				GameManager.DisableUIControl();
				owner.m_DungeonMineSearch.Hide(0.25f);
				owner.m_DungeonMineSelect.Hide(0.25f);
				// A chosen mine waits on the scene change as step 3, and the next MoveNext falls
				// to default and ends. Back (choice 2) gives UI control back and ends at once.
				if (choice == 1)
				{
					current = owner.StartCoroutine(owner.ChangeSceneToMine(selectedType));
					step = 3;
					return true;
				}
				GameManager.EnableUIControl();
				step = -1;
				return false;
			default:
				step = -1;
				return false;
			}
		}
	}
}
