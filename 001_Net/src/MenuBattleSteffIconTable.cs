/*
 * Lays out a grid of MenuBattleSteffIcon clones and, each frame, fills them in order with the set
 * bits of the stored flags, lowest bit first, skipping one excluded flag value and clearing the
 * slots left over. SetSteffFlg only stores the flags; the redraw happens in Update.
 */
using UnityEngine;


public class MenuBattleSteffIconTable : MonoBehaviour
{
	private const int MAX_ICON_NUM = 12;

	private MenuBattleSteffIcon[] m_icon_list;

	[SerializeField]
	private MenuBattleSteffIcon m_res_icon;

	private ulong m_steff_flg;

	public int ShowMaxIconNum
	{
		get{ return m_showIconNum; }
		set{ m_showIconNum = value; }
	}
	private int m_showIconNum = 12;


	public Vector3 OffsetTablePos
	{
		get{ return m_offsetTablePos; }
		set{ m_offsetTablePos = value; }
	}
	private Vector3 m_offsetTablePos = new Vector3( -36.0f, 0.0f, 0.0f );
	

	void Start()
	{
		// The slot count is read once here; Update loops up to ShowMaxIconNum, so that value needs
		// to match this array's length.
		m_icon_list = new MenuBattleSteffIcon[ShowMaxIconNum];

		// 横に並ぶ数
		int IconNumYoko = 6;
		for (int i = 0; i < ShowMaxIconNum; i++)
		{
			// クローン生成
			GameObject clone = Instantiate( m_res_icon.gameObject ) as GameObject;
			clone.name = "steff_icon_" + i.ToString("00");
			clone.transform.parent = this.transform;
			Common.Utility.ResetTransform( clone.transform );

			// 初期化
			m_icon_list[i] = Common.Utility.AddComponentNoDuplication<MenuBattleSteffIcon>( clone );
			// Six icons per row, spaced 36 units left and down; e.g. i = 7 gives column 1, row 1,
			// an offset of (-36, -36), and a z that steps back by 1/12 per index.
			m_icon_list[i].transform.localPosition = OffsetTablePos + new Vector3( -36.0f * (i % IconNumYoko), -36.0f * (i / IconNumYoko) , (-1f/12)*i );
			m_icon_list[i].SetSteff( BattleCharaDataBase.STEFF.NONE );
			// Each slot gets its own base depth, which its Start uses for the background and
			// sprite.
			m_icon_list[i].BaseDepth = i;
		}
	}


	void Update()
	{
		if( m_steff_flg == 0 )
		{
			for (int steff_index = 0; steff_index < ShowMaxIconNum; steff_index++)
			{
				m_icon_list [steff_index].SetSteff (BattleCharaDataBase.STEFF.NONE);
			}
			return;
		}

		int disp_search_count = 0;
		for(int now_flg = 0; now_flg < 64; now_flg++)
		{
			// ビットフラグ作成
			ulong my_flg = 1UL << now_flg;

			// 一応
			if( disp_search_count >= ShowMaxIconNum )
			{
				// Once every slot is filled, any higher flags are not shown.
				break;
			}

			// アニメ再生制御用のフラグは表示対象外
			if (my_flg == 1610613120UL)
			{
				continue;
			}

			// フラグが立っていたら表示する
			if( (m_steff_flg & my_flg) > 0 )
			{
				m_icon_list[disp_search_count].SetSteff( (BattleCharaDataBase.STEFF)my_flg );
				disp_search_count++;
			}
		}

		// STEF効果が存在しなくなった段分の表示を消す
		for( ; disp_search_count < ShowMaxIconNum; disp_search_count++ )
		{
			// Only slots still showing are cleared, which avoids repeated lookups for hidden ones.
			if( m_icon_list[disp_search_count].gameObject.activeSelf == true )
			{
				m_icon_list[disp_search_count].SetSteff( BattleCharaDataBase.STEFF.NONE );
			}
		}
	}

	// 表示するステフ設定
	public void SetSteffFlg( ulong _steff_flg)
	{
		this.m_steff_flg = _steff_flg;
	}
}
