/*
 * Registers a promotion strategy under PosDiscountType.AmountNoLessThan whose Compute applies no
 * discount and returns false for any plans and sale lines passed in.
 */
using System.Collections.Generic;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using MellaFen.Promotion.Pro.Models;

namespace MellaFen.Promotion.Pro
{
    /// <summary>
    /// 指定金额折扣类
    /// </summary>
    public class PromotionsCostOverSpecDiscount : PromotionBase
    {
        public PromotionsCostOverSpecDiscount()
            : base(PosDiscountType.AmountNoLessThan)
        {
        }

        /// <summary>
        /// 商品指定金额折扣方法
        /// </summary>
        /// <param name="lstPlan"></param>
        /// <param name="lstSale"></param>
        /// <param name="currentSale">当前商品</param>
        /// <param name="affect"></param>
        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            // No line in lstSale is read or changed here, so the amount-threshold type never
            // prices anything through this class.
            return false;
        }
    }
}
