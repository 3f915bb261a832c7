using UnityEngine;

/// <summary>
/// ランキング ヘッダープロパティ
/// </summary>
public class MenuRankingHeaderProperty : MonoBehaviour
{
	/// <summary> プレイヤー名 </summary>
	public UILabelGradation RankPlayerName {
		get { return m_rank_palyer_name; }
	}

	/// <summary> ランキングポイント </summary>
	public UILabelGradation RankPoint {
		get { return m_rank_pts; }
	}

	/// <summary> ランク </summary>
	public UILabelGradation Rank {
		get { return m_rank; }
	}

	/// <summary> ランクトップ用の親 </summary>
	public UISprite RankTopSprite {
		get { return m_rank_top_sprite; }
	}

	/// <summary> プレイヤーアイコンプレハブの親</summary>
	public GameObject RankIconParent {
		get { return m_rank_player_parent; }
	}

	/// <summary> プレイヤー名 </summary>
	[SerializeField]
	private UILabelGradation m_rank_palyer_name;

	/// <summary> ランキングポイント </summary>
	[SerializeField]
	private UILabelGradation m_rank_pts;

	/// <summary> ランク </summary>
	[SerializeField]
	private UILabelGradation m_rank;

	/// <summary> ランクトップ用の親 </summary>
	[SerializeField]
    private UISprite m_rank_top_sprite;

	/// <summary> プレイヤーアイコンプレハブの親</summary>
	[SerializeField]
	private GameObject m_rank_player_parent;

	private void Awake(){
		// Adds a new header component each time Awake runs, and binds this property object to it.
		gameObject.AddComponent<MenuRankingHeader>().Property = this;
		this.enabled = true;
	}
}
