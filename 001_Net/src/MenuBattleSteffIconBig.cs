/*
 * Animates a large effect icon: every frame the background spins and pulses in brightness, and
 * SetSteff picks the icon sprite from the lowest set flag that has big-icon names.
 */
using UnityEngine;

public class MenuBattleSteffIconBig : MonoBehaviour
{
	[SerializeField]
	private UISprite m_SteffBG;

	[SerializeField]
	private UISprite m_SteffIcon;

	// 背景回転速度
	private const float BG_ROT_RATE = -0.31415927f;

	// 色味
	private const float BG_COLOR_TIME = 1.0f;
	private float m_ColorTime = 0.0f;

	void Update()
	{
		// 30FPS
		float delta_time_rate = Time.deltaTime / 0.033f;

		// 背景回転演出
		m_SteffBG.transform.Rotate( new Vector3( 0.0f, 0.0f, BG_ROT_RATE * delta_time_rate ) );

		// 背景色変化演出
		m_ColorTime += Time.deltaTime;
		// time_rate rises from 0 to 1 over half of BG_COLOR_TIME and then falls back; e.g.
		// m_ColorTime 0.75 gives 1.5, folded to 0.5.
		float time_rate = m_ColorTime / (BG_COLOR_TIME / 2f);
		if( time_rate >= 1.0f )
		{
			float overTime = time_rate - 1.0f;
			time_rate = 1.0f - overTime;
		}
		m_SteffBG.color = Color.Lerp( new Color(1f,1f,1f), new Color(2.5f, 2.5f, 2.5f), time_rate );

		// The pulse restarts after one second.
		if( m_ColorTime >= 1.0f )
		{
			m_ColorTime = 0.0f;
		}
	}

	// アイコン設定
	public void SetSteff( ulong _steff, uint _ver = 0 )
	{
		GDSStEffData steff_data = GameDataCommon.SteffData;

		// 立っている倍率フラグを確認する
		for (int i = 0; i < 64; i++)
		{
			ulong my_flg = 1UL << i;
			if ((_steff & my_flg) > 0UL)
			{
				GDSStEffData.IconInfo steffIconData = steff_data.SearchSteffIconData(my_flg);
				if (steffIconData.icon_big_name != null)
				{
					// A _ver beyond the available names falls back to the first name.
					uint useIndex = (_ver < steffIconData.icon_big_name.Length ) ? _ver : 0;
					string aIconName = steffIconData.icon_big_name[useIndex];
					// The pulse is restarted only when the sprite actually changes, so repeated
					// calls with the same icon keep it running smoothly.
					if (aIconName != m_SteffIcon.spriteName)
					{
						m_ColorTime = 0.0f;
						m_SteffBG.color = new Color(1f, 1f, 1f);
					}
					m_SteffIcon.spriteName = aIconName;
					// Only the lowest set bit that has big-icon names is shown.
					break;
				}
			}
		}
	}
}
