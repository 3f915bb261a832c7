/*
 * Draws a progress gauge by setting a UISprite's fill amount to the ratio of a current value to a
 * maximum, capped at full.
 */
using UnityEngine;

public class MenuAchieveBar : MonoBehaviour
{
  [SerializeField] private UISprite m_gauge;

  // 変数
  private int m_value;
  private int m_max_value;

  public int Value { set { m_value = value; } }
  public int MaxValue { set { m_max_value = value; } }

  // 割合を取得
  private float GetValueRate()
  {
    return m_value / (float)m_max_value;
  }

  // ゲージ描画
  public void SetValue(int value, int max_value)
  {
    m_value = value;
    m_max_value = max_value;

    // 割合を計算
    float value_rate = GetValueRate();
    // A value above its maximum is capped: 7 of 5 gives 1.4, which is drawn as a full gauge.
    if (value_rate > 1.0f) value_rate = 1.0f;
    m_gauge.fillAmount = value_rate;
  }
}
