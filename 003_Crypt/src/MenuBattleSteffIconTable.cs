/*
 * Spawns twelve copies of an icon in a grid and, every frame, maps a stored flag word onto them.
 * Each set bit gets one icon, in ascending bit order. SetSteffFlg only stores the word, and Update
 * does all the display work, hiding any icons left unused.
 */
using UnityEngine;

/// <summary>
/// MenuBattleSteffIconをセットで管理するテーブル
/// </summary>
public class MenuBattleSteffIconTable : MonoBehaviour
{
	private const int MAX_ICON_NUM = 12;

	[SerializeField] private MenuBattleSteffIcon m_res_icon = null;

	private MenuBattleSteffIcon[] m_icon_list = null;

	private uint m_steff_flg = 0;			// キャラのsteff_flgが入る

	void Start()
	{
		m_icon_list = new MenuBattleSteffIcon[MAX_ICON_NUM];

		int horizon = 6;
		for( int i=0; i<MAX_ICON_NUM; i++ ) {
			var obj = Instantiate( m_res_icon.gameObject ) as GameObject;
			obj.name = "steff_icon_"+i.ToString( "00" );
			obj.transform.parent = this.transform;
			GameManager.ResetTransform( obj.transform );

			m_icon_list[i] = GameManager.AddComponentNoDuplication<MenuBattleSteffIcon>( obj );
			// Six icons per row, 36 units apart, going left from x = -36, with rows going downward
			// and z stepping -1/12 per icon. For example, i = 7 gives (-72, -36).
			m_icon_list[i].transform.localPosition = new Vector3( -36.0f-36.0f*(i%horizon), -36.0f*(i/horizon), (-1.0f/12.0f)*i );
			m_icon_list[i].SetSteff( BattleCharaData.STEFF.NONE );

			// Set after Instantiate but before the icon's Start runs, so icon i gets depth i.
			m_icon_list[i].BaseDepth = i;
		}
	}
	
	void Update()
	{
		// 情報がない場合、全て消しておく
		if( m_steff_flg == (uint)BattleCharaData.STEFF.NONE ) {
			for( int i=0; i<MAX_ICON_NUM; i++ ) {
				m_icon_list[i].SetSteff( BattleCharaData.STEFF.NONE );
			}
			return;
		}

		int num = 0;
		int steff_flg_num = 32;
		// Scans bits from lowest to highest and stops once all 12 icons are filled, so higher
		// flags beyond that are not shown. The ZENSIN bit is skipped.
		for( int i=0; i<steff_flg_num; i++ ) {
			var steff = 1u << i;
			if( num >= MAX_ICON_NUM ) { break; }
			// ゼンシン消されちゃうから
			if( steff == (uint)BattleCharaData.STEFF.ZENSIN ) { continue; }

			if( (m_steff_flg & steff) > 0 ) {
				m_icon_list[num].SetSteff( (BattleCharaData.STEFF)steff );
				num++;
			}
		}

		// Hides the slots left after the last used one, calling SetSteff only on icons that are
		// still active.
		for( ; num < MAX_ICON_NUM; num++ ) {
			if( m_icon_list[num].gameObject.activeSelf ) {
				m_icon_list[num].SetSteff( BattleCharaData.STEFF.NONE );
			}
		}
	}

	/// <summary>
	/// ステータス異常状態フラグ登録
	/// </summary>
	/// <param name="_steff_flg">Steff flg.</param>
	public void SetSteffFlg( uint _steff_flg )
	{
		m_steff_flg = _steff_flg;
	}
}
