/*
 * MonoBehaviour for one status tab on the battle screen. It exposes its inspector-set tab number
 * read-only, and on Awake it records the parent transform's local position.
 */
using UnityEngine;

//-----------------------------------------------------------------
//	バトル画面　ステータスのタブ
//-----------------------------------------------------------------
public class BattleStatusTab : MonoBehaviour
{
	//-----------------------------------------------------------------
	//	インスペクター
	//-----------------------------------------------------------------
	[SerializeField]
	private GameObject m_sts_win;		// ステータスウィンドウのオブジェクト
				
	//-----------------------------------------------------------------
	//	宣言
	//-----------------------------------------------------------------
	Vector3 m_init_pos	= new Vector3( 0.0f, 0.0f, 0.0f );	// ウィンドウの初期位置

	/// <summary>
	/// Serialized so each tab instance gets its number in the inspector; TabNumber only reads it.
	/// </summary>
	[SerializeField] private int	TabNo	= 0;		// タブ
	
	/// <summary>
	/// タブ番号
	/// </summary>
	public int TabNumber
	{
		get{ return (TabNo);}
	}


	//----------------------
	// 起動時１回
	//----------------------
	void Awake()
	{
		// Reads the parent rather than this object, so the tab must sit under a parent transform
		// when Awake runs.
		m_init_pos	= this.transform.parent.localPosition;		// ウィンドウの初期位置
	}
}
