/*
 * Applies a quantity-threshold special price: once the promoted quantity of an item reaches a
 * plan's SatisfyLimit, each promotion-allowed line of that item priced above the plan's special
 * price is lowered to it. Compute first reverts plans whose threshold the total no longer meets,
 * then picks the cheapest plan the total does meet, so a call after a quantity change both undoes
 * and redoes pricing.
 */
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace MellaFen.Promotion.Pro
{
    /// <summary>
    /// [购物满数量-商品指定价格]
    /// </summary>
    public class PromotionsQntySpecPrice : PromotionBase
    {
        public PromotionsQntySpecPrice()
            : base(PosDiscountType.QntySpecPrice)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlanAll, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            if (currentSale == null || !currentSale.AllowPromotion)
            {
                return false;
            }

            // SatisfyLimit is part of the key, so plans for one item at different thresholds all
            // survive; only an earlier plan with the same threshold is dropped.
            var lstPlan = ExcludeBeforePlan(lstPlanAll.Where(f => f.ModeType == _discountType), f => new { f.ItemId, f.CategoryId, f.BrandId, f.ModeType, f.RangeFlag, f.MemberCategoryId, f.SatisfyLimit });

            // The threshold is checked against the total quantity of this item across all lines
            // that allow promotion, not just the current line. Example: lines of 2 and 3 make a
            // total of 5, which meets a threshold of 5.
            var saleQty = lstSale.Where(f => f.AllowPromotion && f.ItemId == currentSale.ItemId).Sum(f => f.Qty);
            if (saleQty <= 0)
            {
                return false;
            }

            // A plan counts as applied when some line carries this discount type in either slot
            // and its sheet numbers contain the plan's SheetNo. It is reverted when its threshold
            // now exceeds the total.
            var hasComputedPlans = lstPlan.Where(f => lstSale.Any(g => (g.DiscountType == _discountType||g.DiscountType1==_discountType) && !string.IsNullOrEmpty(g.DiscountSheetNo) && g.DiscountSheetNo.Contains(f.SheetNo)) && f.RangeFlag == PromotionSheetRangeFlag.Item && f.ModeType == _discountType && f.ItemId == currentSale.ItemId && f.SatisfyLimit > 0 && f.SatisfyLimit > saleQty);
            if (hasComputedPlans.Any())
            {
                foreach (var hasComputedPlanI in hasComputedPlans)
                {
                    foreach (var f in lstSale.Where(f => (f.DiscountType == _discountType||f.DiscountType1==_discountType) && !string.IsNullOrEmpty(f.DiscountSheetNo) && f.DiscountSheetNo.Contains(hasComputedPlanI.SheetNo)))
                    {
                        if (hasComputedPlanI.ItemId == f.ItemId && (f.DiscountType == hasComputedPlanI.ModeType || f.DiscountType1==hasComputedPlanI.ModeType) && (f.DiscountSheetNo ?? "").Contains(hasComputedPlanI.SheetNo))
                        {
                            // Two arguments select the static rollback overload, which restores
                            // the original price and clears the discount. Example: with plans of 3
                            // for 8 and 5 for 6, a total falling from 5 to 4 reverts the 5-piece
                            // lines, and the step below then prices them at 8 if their original
                            // price is above 8.
                            ComputeFilished(f, true);
                        }
                    }
                }
            }

            var specPrice = 0m;
            var acceptPlans = lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Item && f.ModeType == _discountType && f.ItemId == currentSale.ItemId && f.SatisfyLimit <= saleQty);
            decimal? minSpecPrice = null;
            if (acceptPlans.Any())
            {
                minSpecPrice = acceptPlans.Min(f => f.SpecialPrice);
            }
            PromotionWorking plan = null;
            if (minSpecPrice.HasValue)
            {
                specPrice = minSpecPrice.Value;
                // Among plans tied at the lowest special price, the first in list order is used.
                plan = lstPlan.FirstOrDefault(f => f.RangeFlag == PromotionSheetRangeFlag.Item && f.ModeType == _discountType && f.ItemId == currentSale.ItemId && f.SatisfyLimit <= saleQty && f.SpecialPrice == specPrice);
            }

            if (specPrice > 0 && plan != null)
            {
                foreach (var f in lstSale.Where(f => f.AllowPromotion && f.ItemId == currentSale.ItemId))
                {
                    // A line already priced at or below the special price, or one that does not
                    // allow promotion, keeps its price.
                    if (f.Price > specPrice)
                    {
                        ComputeFilished(f, plan.SpecialPrice, plan.SheetNo);
                    }
                }
                // Returns true once a plan qualifies, even if every line was already at or below
                // its price.
                return true;
            }

            return false;
        }
    }
}
