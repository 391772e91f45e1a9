/*
 * Registers the spend-over gift-or-voucher promotion under discount type 0x3c. Its Compute always
 * returns false and leaves the sale list unchanged.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System.Collections.Generic;

    /// <summary>
    /// 满额赠送（赠品或礼券)
    /// </summary>
    public class PromotionsCostMSendN : PromotionBase
    {
        public PromotionsCostMSendN()
            : base((PosDiscountType)0x3c)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            return false;
        }
    }
}
