using UnityEngine;


/// <summary>
/// おてがみ共通処理.
/// A letter from the game data (GDS) is read once its read phase, kept in the letter status by
/// its read_index, has left 0 (the letter screen sets 1 on first open and 3 on delete).
/// </summary>
public static class LetterUtil
{
	/// <summary>
	/// GDSレターを読んだか.
	/// </summary>
	public static bool GetGDSLetterItemRead(GDSLetterConfig.Item _item)
	{
		return PlayDataManager.LetterStatus.GetReadPhase(_item.read_index) != 0;
	}

	/// <summary>
	/// 表示条件を満たす未読のGDSレターがあるか.
	/// </summary>
	public static bool HasGDSLetterNotRead()
	{
		for (int i = 0; i < GameDataManager.LetterConfig.GetItemListCount(); i++)
		{
			GDSLetterConfig.Item item = GameDataManager.LetterConfig.ItemList[i];
			// 条件を満たさないレターは一覧に出ないので数えない.
			if (GameDataManager.Expression.Calc(item.valid_cond) && !GameDataManager.Expression.GetResult(0))
			{
				continue;
			}
			if (!GetGDSLetterItemRead(item))
			{
				return true;
			}
		}
		return false;
	}
}
