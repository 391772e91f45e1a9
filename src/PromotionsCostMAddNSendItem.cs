/*
 * Adds gift lines to the sale list for a spend-over promotion that gives extra items.
 * AccountCompute turns each selected gift into a new sale line of type T and marks it as a
 * rule-sent gift. It spreads the plan's WelfareValue evenly over the total gift quantity as each
 * gift's price, then appends the line to lstSale. It returns true whether or not any gifts were
 * added.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 买满M赠送N(追加赠送)
    /// </summary>
    public class PromotionsCostMAddNSendItem : PromotionsCostOverBase
    {
        /// <summary>
        /// 促销
        /// </summary>
        public PromotionsCostMAddNSendItem(IPromotionWorkingSelect promotionSelected)
            : base((PosDiscountType)0x3e, promotionSelected)
        {
        }
        public override bool AccountCompute<T>(List<T> lstSale, PromotionCostOver<T> costOverPlan,
            List<PromotionGift> selectedGifts)
        {
            var plan = costOverPlan.Plan;
            if ((selectedGifts != null) && selectedGifts.Any())
            {
                // Uses BaseQty when MaxSatisfyRate is non-negative and BaseQty is positive,
                // otherwise Qty. For example, WelfareValue 30 over gifts with BaseQty 1 and 2
                // gives a total of 3, so each gift unit is priced at 10.
                decimal totalGiftQty = selectedGifts.Sum(f => (((plan.MaxSatisfyRate >= 0) &&
                    (f.BaseQty > 0)) ? f.BaseQty : f.Qty));
                //01、构造单据添加赠送单据
                foreach (PromotionGift gift in selectedGifts)
                {
                    // FromItem may yield null, and such gifts are skipped.
                    ISale giftSale = Activator.CreateInstance<T>().FromItem(gift, gift.Qty);
                    if (giftSale != null)
                    {
                        giftSale.Qty = gift.Qty;
                        giftSale.GiftType = GiftType.RuleSend;
                        // A zero total gift quantity prices the gift at 0 instead of dividing by
                        // zero.
                        decimal giftPrice = (totalGiftQty > 0)
                            ? (plan.WelfareValue / totalGiftQty) : 0;
                        ComputeFilished(giftSale, giftPrice, plan.SheetNo);
                        // Expects lstSale to already hold at least one line, because the salesman
                        // is copied from the first one.
                        giftSale.SalesmanId = lstSale[0].SalesmanId;
                        // A plan with a zero SatisfyLimit marks the gift with PosDiscountType.Null
                        // instead of the plan's mode.
                        giftSale.DiscountType = (plan.SatisfyLimit == 0) ? PosDiscountType.Null : plan.ModeType;
                        giftSale.Memo = string.Format("通过促销[{0}]赠送", plan.Name);
                        lstSale.Add((T)giftSale);
                    }
                }
            }
            return true;
        }

    }
}
