/*
 * Registers the spend-over voucher promotion under discount type 0x40. Its Compute always returns
 * false and never touches the sale lines or the plans.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System.Collections.Generic;

    /// <summary>
    /// 满额送代金劵
    /// </summary>
    public class PromotionsCostMSendNCoupon : PromotionBase
    {
        public PromotionsCostMSendNCoupon()
            : base((PosDiscountType)0x40)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            return false;
        }
    }
}
