/*
 * Registers the quantity-tiered discount promotion under discount type 80. Its Compute always
 * returns false and never alters the sale list or the current line.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System.Collections.Generic;

    /// <summary>
    /// 不同数量不同折扣
    /// </summary>
    public class PromotionsDiffQutyDiffDiscount : PromotionBase
    {
        public PromotionsDiffQutyDiffDiscount()
            : base((PosDiscountType)80)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            return false;
        }
    }
}
