/*
 * Holds the dungeon creator's background and parts atlases, set in the editor or through the
 * properties, plus a fixed background sprite name.
 */
using UnityEngine;

// ダンジョンクリエーター：基本情報
public class DungeonCreatorInfo : MonoBehaviour
{
	[SerializeField] private UIAtlas m_AtlasBackground;	// バックグラウンド情報
	[SerializeField] private UIAtlas m_AtlasParts;		// パーツ情報

	// エディタ用プロパティ出力
	public UIAtlas AtlasBackground
	{
		get	{ return m_AtlasBackground;	}
		set { m_AtlasBackground = value; }
	}
	public UIAtlas AtlasParts
	{
		get	{ return m_AtlasParts;	}
		set { m_AtlasParts = value; }
	}
	public string BackgroundName
	{
		get { return "dug001_bg"; }
	}
}
