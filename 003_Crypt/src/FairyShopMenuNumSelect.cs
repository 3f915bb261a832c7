/*
 * Extends the number selector so each SetNum also shows the source-item cost of the chosen count,
 * worked out from FromRate and ToRate, along with the stock held.
 */
using UnityEngine;

public class FairyShopMenuNumSelect : MenuNumSelect
{
    [SerializeField] public UILabel m_NeedTitleLabel = null;
    [SerializeField] public UILabel m_NeedLabel = null;
    [SerializeField] public UILabel m_StockLabel = null;
    [SerializeField] public UILabel m_WarningLabel = null;

    public UILabel WarningLabel { get { return m_WarningLabel; } }

    public int FromRate = 0;
    public int ToRate = 0;

    public override void OnActive()
    {
        base.OnActive();
    }

    public override void SetNum(int _num)
    {
        base.SetNum(_num);

        // With FromRate 1 and ToRate 5, _num 7 leaves remainder 2 and gives 7/5 + 1 = 2, while
        // _num 3 is below ToRate and gives 1.
        int price = _num * FromRate;
        if (ToRate != 0)
        {
            if (price > 0 && price < ToRate)
            {
                price = 1;
            }
            else if (price % ToRate != 0)
            {
                price = price / ToRate + FromRate;
            }
            else
            {
                price = price / ToRate;
            }
        }
        m_NeedLabel.text = price.ToString();
        m_StockLabel.text = m_Param.Stock.ToString();
    }
}
