/*
 * Applies a special price to a single sale line, with optional per-sale and per-member quantity
 * caps. Compute keeps the newest plan per key for the line's item, skips plans whose cap is used
 * up, and applies the lowest remaining special price to the current line when that lowers its
 * price. Member caps count only when the affect reports a member, and sale caps only when it does
 * not. When the current line would pass a cap, ComputeOutSale splits the excess into a new
 * undiscounted line, prices it through Compute again and merges it into a matching line.
 */
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace MellaFen.Promotion.Pro
{
    /// <summary>
    /// [指定商品价格]
    /// </summary>
    public class PromotionsSpecPrice : PromotionBase
    {
        public PromotionsSpecPrice()
            : base(PosDiscountType.SpecPrice)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {

            // A zero quantity passes this check; only negative quantities are rejected.
            if (currentSale == null || !currentSale.AllowPromotion|| currentSale.Qty<0)
            {
                return false;
            }

            var acceptPrice = 0m;
            var plans = ExcludeBeforePlan(lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Item && f.ItemId == currentSale.ItemId && f.ModeType == _discountType && f.SpecialPrice > 0));
            if (plans.Any())
            {
                PromotionWorking currentPlan = null;
                var minPrice = 0m;
                var outOfSaleLimitedQty = 0m;
                var outOfMemberLimitedQty = 0m;
                foreach (var plan in plans)
                {
                    var memOrOutputQty = 0m;
                    if (plan.SaleLimited > 0 || plan.MemberLimited > 0)
                    {
                        // && binds tighter than ||, so this counts lines whose DiscountType is
                        // this promotion's type, or whose DiscountType1 is and whose sheet number
                        // equals the plan's. The bracketed test further down means the same.
                        memOrOutputQty = lstSale.Where(f => f.ItemId == currentSale.ItemId && (f.DiscountType == _discountType ||f.DiscountType1==_discountType && f.DiscountSheetNo== plan.SheetNo)).Sum(f => f.Qty);

                        // A cap already reached disqualifies the plan, and the amount beyond it is
                        // kept for a possible split. Example: a sale cap of 5 with 7 counted gives
                        // an excess of 2.
                        if (plan.MemberLimited > 0 && affect != null && affect.HasMember && memOrOutputQty >= plan.MemberLimited)
                        {
                            if (memOrOutputQty > plan.MemberLimited)
                            {
                                outOfMemberLimitedQty = memOrOutputQty - plan.MemberLimited;
                            }
                            continue;
                        }
                        if ((affect == null || !affect.HasMember) && plan.SaleLimited > 0 && memOrOutputQty >= plan.SaleLimited)
                        {
                            if (memOrOutputQty > plan.SaleLimited)
                            {
                                outOfSaleLimitedQty = memOrOutputQty - plan.SaleLimited;
                            }
                            continue;
                        }
                    }

                    if (currentPlan == null)
                    {
                        minPrice = plan.SpecialPrice;
                        currentPlan = plan;
                        continue;
                    }

                    if (minPrice > 0 && minPrice > plan.SpecialPrice)
                    {
                        minPrice = plan.SpecialPrice;
                        currentPlan = plan;
                    }
                }

                if (minPrice > 0 && currentPlan != null)
                {
                    acceptPrice = minPrice;
                    // A plan within its limits was found, so the excess of plans skipped above
                    // no longer applies.
                    outOfSaleLimitedQty = outOfMemberLimitedQty = 0;
                }

                // This can be true only when no plan qualified, because a found plan clears both
                // excesses.
                var outOfSale = (outOfSaleLimitedQty > 0 && currentSale.Qty > outOfSaleLimitedQty) || (outOfMemberLimitedQty > 0 && currentSale.Qty > outOfMemberLimitedQty);
                if (acceptPrice < currentSale.Price && acceptPrice > 0 && currentPlan != null)
                {
                    if (currentPlan.MemberLimited > 0 || currentPlan.SaleLimited > 0)
                    {
                        // The cap is rechecked with the current line added. Example: sale cap 5, 3
                        // on discounted lines and a current line of 4 give a total of 7 and an
                        // excess of 2; since 4 > 2 the price is not applied and the line is split
                        // below. A total equal to the sale cap leaves no excess.
                        var totalQty = lstSale.Where(f => f.ItemId == currentSale.ItemId && (f.DiscountType == _discountType || (f.DiscountType1 == _discountType && f.DiscountSheetNo == currentPlan.SheetNo))).Sum(f => f.Qty);
                        totalQty += currentSale.Qty;
                        if (currentPlan.MemberLimited > 0 && affect != null && affect.HasMember && totalQty > currentPlan.MemberLimited)
                        {
                            outOfMemberLimitedQty = totalQty - currentPlan.MemberLimited;
                        }
                        else if ((affect == null || !affect.HasMember) && currentPlan.SaleLimited > 0 && totalQty >= currentPlan.SaleLimited)
                        {
                            outOfSaleLimitedQty = totalQty - currentPlan.SaleLimited;
                        }
                    }
                    outOfSale = (outOfSaleLimitedQty > 0 && currentSale.Qty > outOfSaleLimitedQty) || (outOfMemberLimitedQty > 0 && currentSale.Qty > outOfMemberLimitedQty);
                    if (outOfSale == false)
                    {
                        ComputeFilished(currentSale, acceptPrice, currentPlan.SheetNo);
                        return true;
                    }
                }
                if (outOfSale)
                {
                    // A line no larger than the excess is not split and keeps its price.
                    if ((outOfSaleLimitedQty > 0 && currentSale.Qty > outOfSaleLimitedQty) || (outOfMemberLimitedQty > 0 && currentSale.Qty > outOfMemberLimitedQty))
                    {
                        ComputeOutSale(lstPlan, lstSale, currentSale, affect, outOfSaleLimitedQty, outOfMemberLimitedQty);
                    }
                    return false;
                }
            }
            return false;
        }

        private void ComputeOutSale<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect, decimal outOfSaleLimitedQty, decimal outOfMemberLimitedQty)
            where T : ISale
        {
            // A sale-cap excess takes precedence when both are set.
            decimal outOfmemOrSaleQty = outOfSaleLimitedQty > 0 ? outOfSaleLimitedQty : outOfMemberLimitedQty;
            // The current line keeps its price with the excess removed. The clone carries the
            // excess at the original price, with no discount and the next RowNo.
            currentSale.Qty = currentSale.Qty - outOfmemOrSaleQty;
            currentSale.Amount = currentSale.Qty * currentSale.Price;
            var newSale = (T)currentSale.Clone();
            newSale.Qty = outOfmemOrSaleQty;
            newSale.Price = newSale.OriginalPrice;
            newSale.Amount = newSale.Qty * newSale.Price;
            newSale.DiscountSheetNo = "";
            newSale.DiscountType = PosDiscountType.Default;
            newSale.RowNo = (short)(lstSale.Max(f => f.RowNo) + 1);
            lstSale.Add(newSale);
            // Running Compute on the clone lets it take whatever price the caps still allow, and
            // the clone may itself be split again.
            this.Compute(lstPlan, lstSale, newSale, affect);

            // If another line of the item has the same price and sheet number as the clone, the
            // clone's quantity moves into that line and the clone is removed from the list.
            var matchingSale = lstSale.FirstOrDefault(f => f.ItemId == newSale.ItemId && f.Price == newSale.Price && !f.Equals(newSale) && f.DiscountSheetNo == newSale.DiscountSheetNo);
            if (matchingSale != null)
            {
                matchingSale.Qty = matchingSale.Qty + newSale.Qty;
                matchingSale.Amount = System.Math.Round(matchingSale.Price * matchingSale.Qty, 2);
                if (lstSale.Any(f => f.Equals(newSale)))
                {
                    lstSale.Remove(newSale);
                }
            }
        }
    }
}
