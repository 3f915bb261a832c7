/*
 * Writes rank, points and player name into a ranking header whose widgets come from
 * MenuRankingHeaderProperty. That component adds this one and assigns Property in its Awake, and
 * every setter needs Property set first.
 */
using UnityEngine;

/// <summary>
/// ランキング ヘッダー
/// </summary>
public class MenuRankingHeader : MonoBehaviour
{
	MenuRankingHeaderProperty m_rank_header_property;

	/// <summary> ヘッダーパラメータ. </summary>
	public MenuRankingHeaderProperty Property
	{
		set { m_rank_header_property = value; }
	}

	/// <summary> ランキングポイントをセットする. </summary>
	public void SetRankPoint(long _point){
		m_rank_header_property.RankPoint.text = _point.ToString();
	}
	
	/// <summary> プレイヤー名セットする. </summary>
	public void SetPlayerName( string _name ){
		m_rank_header_property.RankPlayerName.text = _name;
	}

	/// <summary> ランクをセットする. </summary>
	public void SetRank( int _rank, string _rank_format_string = ""){
		// 3位以内
		if(_rank < 4)
		{
			// Ranks 1 to 3 show a sprite instead of text; for example, rank 2 gives sprite
			// rank_2nd. _rank must be at least 1 on this path.
			string[] str_array = new string[]
			{
				"1st",
				"2nd", 
				"3rd",
			};

			m_rank_header_property.Rank.gameObject.SetActive(false);
			m_rank_header_property.RankTopSprite.gameObject.SetActive(true);

			m_rank_header_property.RankTopSprite.spriteName = "rank_" + str_array[_rank - 1];
		}
		// 4位以下
		else
		{
			m_rank_header_property.Rank.gameObject.SetActive(true);
			m_rank_header_property.RankTopSprite.gameObject.SetActive(false);
			// The rank fills {0} of the format; for example, format "{0}th" with 5 gives 5th. The
			// default empty format gives empty text.
			m_rank_header_property.Rank.text = string.Format(_rank_format_string, _rank);
		}
	}

	/// <summary> プレイヤーアイコンの親座標を取得. </summary>
	public Transform GetPlayerIconParent(){
		return m_rank_header_property.RankIconParent.transform;
	}
}
