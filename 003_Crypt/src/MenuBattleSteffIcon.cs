/*
 * Shows one status-effect flag as a two-sprite icon. SetSteff sorts the flag into a group using
 * the bit mask constants. The group picks an "up" or "down" background, and the position of the
 * set bit inside the group picks the foreground sprite. STEFF.NONE hides the object. Start layers
 * the effect sprite one depth above the background, based on BaseDepth.
 */
using UnityEngine;

/// <summary>
/// ステータス異常状態をアイコンにして表示するためのコンポーネント
/// </summary>
public class MenuBattleSteffIcon : MonoBehaviour
{
	[SerializeField] private UISprite m_bg_sprite = null;
	[SerializeField] private UISprite m_steff_sprite = null;

	/// <summary>
	/// Depth is applied only in Start, so BaseDepth must be set before Start runs to take effect.
	/// </summary>
	[SerializeField] private int m_base_depth = 0;

	[SerializeField] private BattleCharaData.STEFF m_steff = 0;

	/// <summary>
	/// Bit masks that group STEFF flags; SetSteff tests the groups in a fixed order.
	/// </summary>
	private const uint STEFF_MASK_UP			= 0x183E1E00;
	private const uint STEFF_MASK_STATUS_UP		= 0x00001E00;
	private const uint STEFF_MASK_ELEMENT_UP	= 0x003E0000;
	private const uint STEFF_MASK_MULTIPLE_UP	= 0x18000000;
	private const uint STEFF_MASK_STATUS		= 0x0000001F;
	private const uint STEFF_MASK_STATUS_DN		= 0x0001E000;
	private const uint STEFF_MASK_ELEMENT_DN	= 0x07C00000;
	private const uint STEFF_MASK_MULTIPLE_DN	= 0x00000060;

	/// <summary>
	/// Entry i is used when the bit POISON &lt;&lt; i is set, so the order must follow the enum bit
	/// order and cover STATS_EFF_DATA_NUM entries.
	/// </summary>
	private readonly string[] SteffSpriteName =
	{
		"state_poison",
		"state_sleep",
		"state_paralysis",
		"state_confusion",
		"state_dark"
	};

	public int BaseDepth
	{
		get { return m_base_depth; }
		set { m_base_depth = value; }
	}
	
	void Start()
	{
		m_bg_sprite.depth = m_base_depth;
		m_steff_sprite.depth = m_base_depth + 1;
	}

	/// <summary>
	/// With several bits set, this uses the first matching group in check order and the lowest bit
	/// within that group. Any flag outside the up masks takes the down branch. If a loop finds no
	/// bit, the sprite name keeps its previous value.
	/// </summary>
	public void SetSteff( BattleCharaData.STEFF _steff )
	{
		m_steff = _steff;

		// ステータス異常がない場合非表示にする
		if( m_steff == BattleCharaData.STEFF.NONE ) {
			gameObject.SetActive( false );
			return;
		}

		// ステータス強化
		if( ((uint)m_steff & STEFF_MASK_UP) > 0 ) {
			gameObject.SetActive( true );
			m_bg_sprite.spriteName = "eff_bg_up";

			// ステータス状態
			if( ((uint)m_steff & STEFF_MASK_STATUS_UP) > 0 ) {
				// Sprite number is the bit offset plus one, written as two digits: offset i = 2
				// gives "eff_sta03_up".
				for( int i=0; i<BattleCharaData.STATUS_UP_NUM; i++ ) {
					if( (m_steff & (BattleCharaData.STEFF.STATUS_UP_0x0200 << i)) > 0 ) {
						m_steff_sprite.spriteName = "eff_sta"+(i+1).ToString( "00" )+"_up";
						break;
					}
				}
			}	// 属性強化
			else if( ((uint)m_steff & STEFF_MASK_ELEMENT_UP) > 0 ) {
				for( int i=0; i<GameDataCommon.ELEMENT_DATA_NUM; i++ ) {
					if( (m_steff & (BattleCharaData.STEFF.ELEMENT_UP_0x20000 << i)) > 0 ) {
						m_steff_sprite.spriteName = "eff_ele"+(i+1).ToString( "00" )+"_up";
						break;
					}
				}
			}
			else {	// バトル中強化中は、攻撃力 or 防御力だけ上昇しているケースしか出ないので。。
				// Attack is tested before defence, so if both are set the attack sprite wins. Up
				// flags outside every sub-mask fall back to eff_sta05_up.
				if( ((uint)m_steff & STEFF_MASK_MULTIPLE_UP) > 0 ) {
					if( (m_steff & BattleCharaData.STEFF.MULTIPLE_ATK_UP) > 0 ) {
						m_steff_sprite.spriteName = "eff_sta06_up";
					}
					else if( (m_steff & BattleCharaData.STEFF.MULTIPLE_DEF_UP) > 0 ) {
						m_steff_sprite.spriteName = "eff_sta07_up";
					}
				}
				else {
					m_steff_sprite.spriteName = "eff_sta05_up";
				}
			}
		}
		else {
			gameObject.SetActive( true );
			m_bg_sprite.spriteName = "eff_bg_dn";

			// ステータス状態
			if( ((uint)m_steff & STEFF_MASK_STATUS) > 0 ) {
				// The loop index also indexes SteffSpriteName, so the bound must not exceed its
				// five entries.
				for( int i=0; i<GameDataCommon.STATS_EFF_DATA_NUM; i++ ) {
					if( (m_steff & (BattleCharaData.STEFF.POISON << i)) > 0 ) {
						m_steff_sprite.spriteName = SteffSpriteName[i];
						break;
					}
				}
			}
			else if( ((uint)m_steff & STEFF_MASK_STATUS_DN) > 0 ) {
				// Same numbering as the up case, but with the "_dn" suffix.
				for( int i=0; i<BattleCharaData.STATUS_DN_NUM; i++ ) {
					if( (m_steff & (BattleCharaData.STEFF.STATUS_DN_0x00002000 << i)) > 0 ) {
						m_steff_sprite.spriteName = "eff_sta"+(i+1).ToString( "00" )+"_dn";
						break;
					}
				}
			}
			else if( ((uint)m_steff & STEFF_MASK_ELEMENT_DN) > 0 ) {
				for( int i=0; i<GameDataCommon.ELEMENT_DATA_NUM; i++ ) {
					if( (m_steff & (BattleCharaData.STEFF.ELEMENT_DN_0x00400000 << i)) > 0 ) {
						m_steff_sprite.spriteName = "eff_ele"+(i+1).ToString( "00" )+"_dn";
						break;
					}
				}
			}
			else {
				// バトル中強化中は、攻撃力 or 防御力だけ上昇しているケースしか出ないので。。
				if( ((uint)m_steff & STEFF_MASK_MULTIPLE_DN) > 0 ) {
					if( (m_steff & BattleCharaData.STEFF.MULTIPLE_ATK_DN) > 0 ) {
						m_steff_sprite.spriteName = "eff_sta08_dn";
					}
					else if( (m_steff & BattleCharaData.STEFF.MULTIPLE_DEF_DN) > 0 ) {
						m_steff_sprite.spriteName = "eff_sta09_dn";
					}
				}
				else {
					// Down flags outside every sub-mask fall back to eff_sta05_dn.
					m_steff_sprite.spriteName = "eff_sta05_dn";
				}
			}
		}
	}
}
