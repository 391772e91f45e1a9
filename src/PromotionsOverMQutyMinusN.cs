namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System.Collections.Generic;

    /// <summary>
    /// 购物满数量减免金额
    /// </summary>
    public class PromotionsOverMQutyMinusN : PromotionBase
    {
        /// <summary>
        /// Quantity-threshold reduction plan. Compute always returns false, so nothing is applied.
        /// </summary>
        public PromotionsOverMQutyMinusN()
            : base((PosDiscountType)0x41)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            return false;
        }
    }
}
