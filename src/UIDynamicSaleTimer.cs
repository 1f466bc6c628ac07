/*
 * Redraws a sale countdown label every frame from the sale passed to Setup, and shows nothing
 * before Setup. An expired sale shows a last-chance text. When the sale asks for a simplified
 * timer and the hours left exceed its threshold, a day count is shown; otherwise an HH:MM:SS clock
 * is shown.
 */
using UnityEngine;

public class UIDynamicSaleTimer : MonoBehaviour
{
    public UILabel m_TimerLabel;
    /// <summary>
    /// When true, only the bare time or day count is shown. When false, the longer localized
    /// phrasings are used.
    /// </summary>
    public bool m_ShowTimeOnly = true;

    private DynamicSaleSystem.Sale m_SaleProduct;

    public void Setup(DynamicSaleSystem.Sale oSale)
    {
        m_SaleProduct = oSale;
    }

    void Update()
    {
        if (m_SaleProduct != null)
        {
            System.TimeSpan TimeRemaining = m_SaleProduct.TimeRemaining;
            if (TimeRemaining.Ticks <= 0)
            {
                UIGlobal.setLabelTextSafe(m_TimerLabel, Localization.Get("#Sale_Ending_Last_Chance"));
            }
            else
            {
                // Counts days as hours so the clock does not wrap at 24. For example, 1 day 3 h 5
                // min gives 27, and the clock reads 27:05:ss.
                int nHoursRemaining = 24 * TimeRemaining.Days + TimeRemaining.Hours;
                string sDaysRemaining = string.Empty;
                // With SimplifiedTimeMin 48, 49 hours left (Days = 2) shows the two-day text,
                // while 48 hours falls through to the clock.
                if (m_SaleProduct.ShowSimplifiedTimer && nHoursRemaining > m_SaleProduct.SimplifiedTimeMin)
                {
                    if (m_ShowTimeOnly)
                    {
                        // Days counts whole days only, so 1 day 23 h still takes the singular
                        // text.
                        if (TimeRemaining.Days == 1)
                        {
                            sDaysRemaining = UIGlobal.Localize("#Sale_Days_Remaining_Simple_Single");
                        }
                        else
                        {
                            sDaysRemaining = UIGlobal.Localize("#Sale_Days_Remaining_Simple_Multiple", TimeRemaining.Days.ToString());
                        }
                    }
                    else
                    {
                        if (TimeRemaining.Days == 1)
                        {
                            sDaysRemaining = UIGlobal.Localize("#Sale_Days_Remaining_Single");
                        }
                        else
                        {
                            sDaysRemaining = UIGlobal.Localize("#Sale_Days_Remaining_Multiple", TimeRemaining.Days.ToString());
                        }
                    }
                }
                else
                {
                    sDaysRemaining = nHoursRemaining.ToString("00") + ":" + TimeRemaining.Minutes.ToString("00") + ":" + TimeRemaining.Seconds.ToString("00");
                    if (!m_ShowTimeOnly)
                    {
                        sDaysRemaining = UIGlobal.Localize("#Sale_Ends", sDaysRemaining);
                    }
                }
                UIGlobal.setLabelTextSafe(m_TimerLabel, sDaysRemaining);
            }
        }
    }
}
