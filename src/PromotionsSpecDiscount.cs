/*
 * Applies percentage discounts in four passes: whole-order plans, brand plans matching the current
 * line's brand, category plans whose code prefixes the current line's category, and single-item
 * plans for the current item. Each pass picks the plan with the smallest WelfareValue, read as a
 * percentage of OriginalPrice. It then reprices the allowed lines in that pass's scope through
 * ComputeFilished, but only when the result is below the line's present price, so later passes can
 * only lower prices further. It returns false when there is no current sale, or when the current
 * sale disallows promotions once the first three passes have run.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PromotionsSpecDiscount : PromotionBase
    {
        public PromotionsSpecDiscount() : base(PosDiscountType.Discount)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlanAll, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            if (currentSale == null)
            {
                return false;
            }
            // Every pass draws only from plans of this discount type that ExcludeBeforePlan keeps.
            var lstPlan = ExcludeBeforePlan(lstPlanAll.Where(f => (f.ModeType == _discountType)));

            decimal discountPrice = 0;
            decimal? maxDiscountRate;
            var discountPlans = lstPlan.Where(f => (f.RangeFlag == PromotionSheetRangeFlag.All && f.ModeType == _discountType && f.WelfareValue > 0));
            if (discountPlans.Any())
            {
                // The smallest percentage is the deepest discount: between plans at 80 and 90, 80
                // wins, so an original price of 50 becomes 40.
                maxDiscountRate = discountPlans.Min(f => f.WelfareValue);
                // Min over a non-empty sequence always yields a value, so the HasValue test here
                // always passes.
                var discountPlan = (maxDiscountRate.HasValue ? discountPlans.FirstOrDefault(f => (f.RangeFlag == PromotionSheetRangeFlag.All && f.WelfareValue == maxDiscountRate.Value)) : null);
                if (discountPlan != null)
                {
                    foreach (var sale in lstSale)
                    {
                        if (!sale.AllowPromotion)
                            continue;
                        discountPrice = sale.OriginalPrice * (discountPlan.WelfareValue / 100m);
                        // A line already priced at or below the discounted price keeps its current
                        // price and sheet.
                        if (discountPrice < sale.Price)
                            ComputeFilished(sale,
                                        discountPrice,
                                        discountPlan.SheetNo);
                    }
                }
            }

            // Brand plans are chosen by the current line's brand, and then every allowed line of
            // that same brand is repriced.
            var brandDiscountPlans = lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Brand
                && f.ModeType == _discountType
                && f.BrandId == currentSale.BrandId
                && f.WelfareValue > 0);
            if (brandDiscountPlans.Any())
            {
                maxDiscountRate = brandDiscountPlans.Min(f => f.WelfareValue);
                var discountPlan = (maxDiscountRate.HasValue ? brandDiscountPlans.FirstOrDefault(f => f.WelfareValue == maxDiscountRate.Value) : null);
                if (discountPlan != null)
                {
                    foreach (var sale in lstSale)
                    {
                        if (!sale.AllowPromotion)
                            continue;

                        if (sale.BrandId != currentSale.BrandId)
                            continue;

                        discountPrice = sale.OriginalPrice * (maxDiscountRate.Value / 100m);
                        if (discountPrice < sale.Price)
                            ComputeFilished(sale,
                                        discountPrice,
                                        discountPlan.SheetNo);
                    }
                }
            }

            var categoryDiscountPlans = lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Category
                && f.ModeType == _discountType
                && !string.IsNullOrEmpty(f.CategoryCode)
                && !string.IsNullOrEmpty(currentSale.CategoryCode)
                && (currentSale.CategoryCode.StartsWith(f.CategoryCode))
                && f.WelfareValue > 0);
            if (categoryDiscountPlans.Any())
            {
                // The most specific category wins before the rate is compared. With current
                // category 010203, a plan on 0102 at 95 beats a plan on 01 at 90.
                var maxCategoryLen = categoryDiscountPlans.Max(f => f.CategoryCode.Length);
                maxDiscountRate = categoryDiscountPlans.Where(f => f.CategoryCode.Length == maxCategoryLen)
                    .Min(f => f.WelfareValue);

                var discountPlan = (maxDiscountRate.HasValue ? categoryDiscountPlans.FirstOrDefault(f => f.CategoryCode.Length == maxCategoryLen
                    && f.WelfareValue == maxDiscountRate.Value) : null);
                if (discountPlan != null)
                {
                    foreach (var sale in lstSale)
                    {
                        if (!sale.AllowPromotion)
                            continue;

                        // Any allowed line whose category starts with the chosen plan's code is
                        // repriced, including lines in sibling subcategories of the current one.
                        if (string.IsNullOrEmpty(sale.CategoryCode) || !sale.CategoryCode.StartsWith(discountPlan.CategoryCode))
                            continue;

                        discountPrice = sale.OriginalPrice * (maxDiscountRate.Value / 100m);
                        if (discountPrice < sale.Price)
                            ComputeFilished(sale,
                                        discountPrice,
                                        discountPlan.SheetNo);
                    }
                }
            }

            // The whole-order, brand and category passes above run even when the current line
            // disallows promotions, and only the single-item pass is skipped.
            if (!currentSale.AllowPromotion)
                return false;

            discountPrice = 0;
            var currItemDiscountPlans = lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Single
                && f.ModeType == _discountType
                && f.ItemId == currentSale.ItemId
                && f.WelfareValue > 0);
            if (currItemDiscountPlans.Any())
            {
                maxDiscountRate = currItemDiscountPlans.Min(f => f.WelfareValue);
                // Ties on the lowest percentage resolve to the first matching plan.
                var discountPlan = currItemDiscountPlans.FirstOrDefault(f => f.WelfareValue == maxDiscountRate);
                if (discountPlan != null)
                {
                    foreach (var sale in lstSale)
                    {
                        // Every allowed line for the current item is repriced, not only the
                        // current line.
                        if (!sale.AllowPromotion || sale.ItemId != currentSale.ItemId)
                            continue;
                        discountPrice = sale.OriginalPrice * (discountPlan.WelfareValue / 100m);
                        if (discountPrice < sale.Price)
                            ComputeFilished(sale,
                                        discountPrice,
                                        discountPlan.SheetNo);
                    }
                }
            }
            return true;
        }
    }
}
