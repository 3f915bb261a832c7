/*
 * Shows one status-effect icon, a background sprite with the effect sprite drawn over it, looked
 * up from an effect flag through GameDataCommon.SteffData, and hides itself for effects that have
 * no icon.
 */
using UnityEngine;

public class MenuBattleSteffIcon : MonoBehaviour
{
	[SerializeField]
	private UISprite m_bg_sprite;

	[SerializeField]
	private UISprite m_steff_sprite;

	[SerializeField]
	private int m_base_depth;

	public int BaseDepth
	{
		get{ return m_base_depth; }
		set{ m_base_depth = value; }
	}

	private BattleCharaDataBase.STEFF m_steff;
		
	void Start()
	{
		m_bg_sprite.depth = m_base_depth;
		// The effect sprite sits one depth above the background so it draws on top.
		m_steff_sprite.depth = m_base_depth + 1;
	}

	public void SetSteff( BattleCharaDataBase.STEFF _steff )
	{
		m_steff = _steff;

		// 表示しない効果の場合、アイコンを非表示にする
		if( (m_steff & ( BattleCharaDataBase.STEFF.ENEMY_SPECIAL_ACT ) ) != 0 )
		{
			gameObject.SetActive( false );
			return;
		}

		// NONE also reaches this lookup, so whether a cleared slot hides depends on the icon data
		// returned for 0.
		GDSStEffData.IconInfo icon_info = GameDataCommon.SteffData.SearchSteffIconData((ulong)m_steff);

		// 効果が0以外、かつ、表示アイコンが指定されていない場合、アイコンを非表示にする
		if( string.IsNullOrEmpty( icon_info.icon_name ) == true )
		{
			gameObject.SetActive( false );
		}
		else
		{
			gameObject.SetActive(true);
			// An icon_bg_color of 0 picks "eff_bg_up"; any other value picks "eff_bg_dn".
			m_bg_sprite.spriteName = icon_info.icon_bg_color == 0 ? "eff_bg_up" : "eff_bg_dn";
			m_steff_sprite.spriteName = icon_info.icon_name;
		}


	}
}
