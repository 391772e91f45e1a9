/*
 * Applies a spend-M-get-N-off reduction. AccountCompute multiplies the plan's WelfareValue by the
 * number of times the threshold is met, capped by MaxSatisfyRate for the FR/MR modes. It turns
 * that total into one discount rate over the affected sales amount and reprices every eligible
 * normal line at that rate through ComputeFilished. A second pass then takes any amount still
 * missing off a single eligible line. It returns false when the plan has no threshold or value,
 * when the affected amount is not positive, or when the rate falls outside [0, 1).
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
    /// 满m减n
    /// </summary>
    public class PromotionsCostMMinusN : PromotionsCostOverBase
    {
        public PromotionsCostMMinusN(IPromotionWorkingSelect promotionSelected)
            : base((PosDiscountType)0x3d, promotionSelected)
        {
        }

        public override bool AccountCompute<T>(List<T> lstSale, PromotionCostOver<T> costOverPlan, List<PromotionGift> selectedGifts)
        {
            var plan = costOverPlan.Plan;
            // A zero SatisfyLimit would also make the divisions in the mode switch fail, so this
            // check has to come first.
            if (((plan.SatisfyLimit == 0) || (plan.WelfareValue == 0)))
            {
                return false;
            }
            decimal welfareValue = plan.WelfareValue;
            decimal reducedAmount = 0;//满足后的减免金额
            decimal amount = costOverPlan.Amount;//基础金额(判断不超限制的量让后面不做上限处理)
            decimal saleAmount = costOverPlan.SaleAmount;//计算折扣的总金额(有影响的金额总和)

            // Mode codes other than the four below leave welfareValue as a single reduction, not
            // multiplied.
            switch (EnumHelper.PromotionTransNo(plan.ModeType))
            {
                case "FS":
                case "MS":
                    {
                        // Truncating gives whole multiples of the threshold: amount 250 with limit
                        // 100 gives 2, so a WelfareValue of 20 becomes 40.
                        int limitQty = (int)(amount / plan.SatisfyLimit);
                        if (limitQty > 0)
                        {
                            welfareValue = welfareValue * limitQty;//符合的总减免金额
                        }
                    }
                    break;
                case "FR":
                case "MR":
                    {
                        // A negative MaxSatisfyRate leaves the reduction unmultiplied for these
                        // modes.
                        if ((plan.MaxSatisfyRate >= 0))
                        {
                            int  limitQty = (int)(amount / plan.SatisfyLimit);
                            // A MaxSatisfyRate of 0 means no cap. For example, amount 550 with
                            // limit 100 gives 5, and MaxSatisfyRate 3 caps it at 3.
                            if ((limitQty > 0) && (plan.MaxSatisfyRate > 0) && (plan.MaxSatisfyRate < limitQty))
                            {
                                limitQty = plan.MaxSatisfyRate;
                            }

                            if (limitQty > 0)
                            {
                                welfareValue = welfareValue * limitQty;//符合的总减免金额
                            }
                        }
                    }
                    break;
            }

            if (saleAmount <= 0)
            {
                return false;
            }
            // One rate is shared by all eligible lines: a reduction of 40 over saleAmount 400
            // gives 0.9, so every eligible price is multiplied by 0.9.
            decimal discountRate = 1 - welfareValue / saleAmount;
            // A negative rate means the reduction exceeds the affected amount, and a rate of 1 or
            // more means there is nothing to reduce.
            if ((discountRate < 0 || discountRate >= 1))
            {
                return false;
            }

            foreach (T sale in lstSale)
            {
                // Gift lines never take the reduction, and lines already below their original
                // price take part only when IsSpePriceJoinFull is set.
                if (sale.GiftType != GiftType.Normal)
                    continue;

                if (!PromotionParams.Current.IsSpePriceJoinFull && sale.Price < sale.OriginalPrice)
                    continue;


                if (!sale.AllowPromotion)
                    continue;

                // Items listed in OherInPlanItemIds bypass the brand, category and single-item
                // scope checks.
                if ((plan.RangeFlag != PromotionSheetRangeFlag.All)
                    && (costOverPlan.OherInPlanItemIds == null || !costOverPlan.OherInPlanItemIds.Contains(sale.ItemId))
                    )
                {
                    if (plan.RangeFlag == PromotionSheetRangeFlag.Brand)
                    {
                        if ((sale.BrandId <= 0) || (sale.BrandId != plan.BrandId))
                        {
                            continue;
                        }
                    }
                    else if (plan.RangeFlag == PromotionSheetRangeFlag.Category)
                    {
                        if (string.IsNullOrEmpty(sale.CategoryCode) || string.IsNullOrEmpty(plan.CategoryCode))
                            continue;
                        if (!sale.CategoryCode.StartsWith(plan.CategoryCode))
                            continue;
                    }
                    else if (plan.RangeFlag == PromotionSheetRangeFlag.Single)
                    {
                        if (plan.ItemId == 0)
                            continue;
                        if (sale.ItemId != plan.ItemId)
                        {
                            continue;
                        }
                    }
                }

                // The actual drop in Amount after ComputeFilished is summed, so any difference
                // left by ComputeFilished's result surfaces as the remainder below.
                decimal amountBefore = sale.Amount;
                decimal discountPrice = sale.Price * discountRate;
                ComputeFilished(sale, discountPrice, plan.SheetNo, false);
                decimal amountAfter = sale.Amount;
                reducedAmount += (amountBefore - amountAfter);
            }

            // The remainder is subtracted only from the first eligible line. If that line's amount
            // does not exceed the remainder, the loop stops without applying it. This pass's scope
            // check does not consult OherInPlanItemIds, and the brand branch also requires a
            // nonzero plan BrandId.
            if (welfareValue - reducedAmount > 0)
            {
                decimal remainder = welfareValue - reducedAmount;
                foreach (T sale in lstSale)
                {
                    if (sale.GiftType != GiftType.Normal)
                        continue;

                    if (!PromotionParams.Current.IsSpePriceJoinFull && sale.Price < sale.OriginalPrice)
                        continue;

                    if (!sale.AllowPromotion)
                        continue;

                    if (plan.RangeFlag != PromotionSheetRangeFlag.All)
                    {
                        if (plan.RangeFlag == PromotionSheetRangeFlag.Brand)
                        {
                            if ((sale.BrandId <= 0) || (plan.BrandId == 0))
                                continue;
                            if (sale.BrandId != plan.BrandId)
                            {
                                continue;
                            }
                        }
                        else if (plan.RangeFlag == PromotionSheetRangeFlag.Category)
                        {
                            if (string.IsNullOrEmpty(sale.CategoryCode) || string.IsNullOrEmpty(plan.CategoryCode))
                                continue;

                            if (!sale.CategoryCode.StartsWith(plan.CategoryCode))
                            {
                                continue;
                            }
                        }
                        else if (plan.RangeFlag == PromotionSheetRangeFlag.Single)
                        {
                            if (sale.ItemId != plan.ItemId)
                            {
                                continue;
                            }
                        }
                    }

                    if (sale.Amount <= remainder)
                    {
                        break;
                    }
                    sale.Amount -= remainder;
                    // Price is rederived from the adjusted amount, so the line's Qty must be
                    // nonzero.
                    sale.Price = (sale.Amount / sale.Qty);
                    break;
                }
            }
            return true;
        }
    }
}
