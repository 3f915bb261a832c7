/*
 * Resolves achievement titles for display. An instance looks up one title ID in the title config
 * and copies its text, special flag and color, or marks itself as error data when the ID has no
 * entry. CreateTitleListSortedID builds the ID list for a picker: for conjunctions it takes the
 * config's conjunction list in its given order; for words it gathers the titles of achievement
 * details whose reward was received, plus word titles flagged IsAlreadyExists, then sorts them by
 * SortID.
 */
using UnityEngine;
using System.Collections.Generic;

public class TitleChangeData
{
	public enum MarkColor
	{
		None = 0,
		White,
		Red,
		Orange,
		Yellow,
		Green,
		Blue,
		Azure,
		Purple,
	};

	bool m_is_error;
	string m_text;
	bool m_is_special;
	MarkColor m_color;
	public bool IsErrorData { get { return m_is_error; } } // エラーデータです。表示しないでください。
	public string Text		{ get { return m_text; } }
	public bool IsSpecial	{ get { return m_is_special; } }
	public MarkColor Color	{ get { return m_color; } }

	public TitleChangeData(int _title_id)
	{
		m_text = string.Empty;
		GDSAchieveTitleConfig.AchieveTitleInfo data = GameDataManager.AchieveTitleConfig.GetData(_title_id);
		if (data != null)
		{
			m_text		= data.GetText();
			m_is_special= data.IsSpecial;
			// The config's numeric color is cast directly; MarkColor uses the same order and
			// values as the button controller's ButtonColor.
			m_color		= (MarkColor)data.Color;
		}
		else
		{
			// An error instance keeps empty text, a false special flag and the None color.
			m_is_error = true;
		}
	}

	// タイトルリストを作成します。(ID).
	public static int[] CreateTitleListSortedID(bool _is_conjunct)
	{
		//　文章.
		if (_is_conjunct)
		{
			GDSAchieveTitleConfig.AchieveTitleInfo[] list = GameDataManager.AchieveTitleConfig.GetConjunctList(true);
			if (list != null)
			{
				List<int> a_list = new List<int>();
				foreach (var data in list)
				{
					a_list.Add(data.ID);
				}
				return a_list.ToArray();
			}
		}
		// 形容詞.
		// 有効な称号を取得する.
		else
		{
			List<GDSAchieveTitleConfig.AchieveTitleInfo> use_list = new List<GDSAchieveTitleConfig.AchieveTitleInfo>();
			GDSAchieveConfig.Achievement[] achieve_list = GameDataManager.AchieveConfig.AchievementList;
			if (achieve_list != null)
			{
				foreach(var achieve in achieve_list)
				{
					GDSAchieveConfig.AchieveDetail[] detail_list = achieve.detail_list;
					if(detail_list != null)
					{
						foreach (var detail in detail_list)
						{
							// Each detail whose reward was received adds its title, and duplicates
							// are not removed, so a title reached several ways appears several
							// times.
							if (PlayDataManager.AchieveStatus.IsReciveRewardItem(achieve.id, detail.id))
							{
								GDSAchieveTitleConfig.AchieveTitleInfo info = GameDataManager.AchieveTitleConfig.GetData((int)detail.title_id);
								if (info != null)
								{
									use_list.Add(info);
								}
							}
						}
					}
				}
			}
			GDSAchieveTitleConfig.AchieveTitleInfo[] list = GameDataManager.AchieveTitleConfig.GetWordList(true);
			foreach (var data in list)
			{
				// 達成条件を満たしているか確認する.
				if (data.IsAlreadyExists)
				{
					use_list.Add(data);
				}
			}
			// List.Sort is unstable, so titles with equal SortID may come out in any order.
			use_list.Sort(TitleComparer);
			List<int> a_list = new List<int>();
			foreach(var data in use_list)
			{
				a_list.Add(data.ID);
			}
			return a_list.ToArray();
		}
		// Reached only when the conjunction list is null; the result is a single element holding
		// 0.
		return new int[1];
	}

	// タイトルリストを作成します。(特殊プレイヤー名).
	public static int[] CreateTitleListSortedSpecial(bool _is_conjunct)
	{
		return new int[1];
	}

	// タイトルリストを作成します。(AIUEO).
	public static int[] CreateTitleListSortedAIUEO(bool _is_conjunct)
	{
		return new int[1];
	}

	/// <summary>
	/// Sorts ascending by SortID: for SortIDs 5 and 12 it returns -1, so 5 comes first.
	/// </summary>
	private static int TitleComparer(GDSAchieveTitleConfig.AchieveTitleInfo _a, GDSAchieveTitleConfig.AchieveTitleInfo _b)
	{
		int a = _a.SortID;
		int b = _b.SortID;
		if (a < b) { return -1; }
		else if (a == b) { return 0; }
		else if (a > b) { return 1; }
		return 0;
	}

}
