/*
 * Applies quantity-triggered percentage discounts to a sale list, using the plans of this
 * strategy's discount type, in four scopes in a fixed order: the whole basket, the current line's
 * brand, its category prefix, and then its item. In each scope it totals the quantity of
 * promotable lines. Where a plan's limit is above that total, lines already tagged with the plan's
 * sheet are passed to ComputeFilished(v, true). Otherwise each promotable line in scope is priced
 * at the plan's percentage of its original price, but only when that is below its current price.
 * When PromotionParams.Current.IsPromotionQtyNsNz is set, SplitSaleByQty first breaks lines in
 * scope into unit lines, so the first SatisfyLimit − 1 units keep their price. Lines are changed
 * in place, and lstSale can grow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using MellaFen.Promotion.Pro.Models;

namespace MellaFen.Promotion.Pro
{
    public class PromotionsQntySpecDiscount : PromotionBase
    {
        /// <summary>
        /// Passes PosDiscountType.QuantityTime to the base constructor; Compute takes its settings
        /// only from the plans and PromotionParams.Current.
        /// </summary>
        public PromotionsQntySpecDiscount()
            : base(PosDiscountType.QuantityTime)
        {
        }

        /// <summary>
        /// 商品指定数量折扣方法
        /// </summary>
        /// <param name="lstPlanAll"></param>
        /// <param name="lstSale"></param>
        /// <param name="currentSale">当前商品</param>
        /// <param name="affect"></param>
        public override bool Compute<T>(List<PromotionWorking> lstPlanAll, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            // saleQty is reused: first the whole-basket total, then overwritten by the brand,
            // category and item totals before each scope's threshold checks.
            decimal saleQty = 0;
            // Every scope assigns discountPrice from OriginalPrice right before comparing it, so
            // no value carries over between lines or plans.
            decimal discountPrice = 0;

            //清除无效促销计划
            var lstPlan = ExcludeBeforePlan(lstPlanAll
                .Where(f => f.ModeType == _discountType),
                f => new { f.ItemId, f.CategoryId, f.BrandId, f.ModeType, f.RangeFlag, f.MemberCategoryId, f.SatisfyLimit });

            //已被促销算法命中的商品可以退出不再命中。用于可能串货的类型要先重新命中
            saleQty = lstSale.Where(f => f.AllowPromotion).Sum(f => f.Qty);
            // Selects all-item plans whose limit is above the basket total and whose sheet already
            // appears on some line tagged with this discount type; lines carrying that sheet are
            // passed to ComputeFilished(v, true) before any new pricing runs. Example: a plan with
            // limit 3 and a basket now holding 2 units is handed back here.
            foreach (var hasComputedPlanA in lstPlan.Where(f => lstSale.Any(g =>
            {
                if (g.DiscountType == this._discountType || g.DiscountType1 == this._discountType)
                {
                    if (!string.IsNullOrEmpty(g.DiscountSheetNo))
                    {
                        // Containment decides the match, not equality, so any DiscountSheetNo that
                        // holds f.SheetNo as a substring counts.
                        return g.DiscountSheetNo.Contains(f.SheetNo);
                    }
                }
                return false;
            }) && f.RangeFlag == PromotionSheetRangeFlag.AllItem &&
                f.ModeType == this._discountType &&
                f.SatisfyLimit > 0 && f.SatisfyLimit > saleQty))
            {
                foreach(var v in lstSale.Where(f => f.DiscountType == this._discountType || f.DiscountType1 == this._discountType))
                {
                    if (!string.IsNullOrEmpty(v.DiscountSheetNo))
                    {
                        if (v.DiscountSheetNo.Contains(hasComputedPlanA.SheetNo))
                        {
                            ComputeFilished(v, true);
                        }
                    }
                }
            }

          #region 计划1.全场指定数量折扣，用户满足数量后购物品以 指定折扣出售。不分口径，不累加
            // The threshold is the basket-wide promotable quantity counted before this loop. Each
            // matching all-item plan is applied in turn, and each compares against the line's
            // Price at that moment.
            foreach (var planA in lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.AllItem &&
                    f.ModeType == _discountType &&
                    f.SatisfyLimit > 0 && f.SatisfyLimit <= saleQty))
            {
                int nIndex = 1;
                // With the setting on, a line of Qty 5 becomes five lines of Qty 1, so nIndex
                // counts units instead of lines. With it off, every promotable line is priced once
                // the basket reaches the limit.
                if (PromotionParams.Current.IsPromotionQtyNsNz)
                {
                    //先按数量进行拆分
                    SplitSaleByQty(lstSale);
                }
                foreach (var sale in lstSale)
                {
                    if (PromotionParams.Current.IsPromotionQtyNsNz && sale.AllowPromotion)
                    {
                        // nIndex is 1-based and counts the lines that allow promotion. With
                        // SatisfyLimit 3, the first two are skipped and the third onward are
                        // discounted.
                        if (nIndex++ < planA.SatisfyLimit)
                        {
                            continue;
                        }
                    }
                    if (sale.AllowPromotion)
                    {
                        // OriginalPrice is scaled by WelfareValue / 100, so WelfareValue 80 on
                        // OriginalPrice 25 gives 20.
                        discountPrice = sale.OriginalPrice * (planA.WelfareValue / 100);
                        // The comparison uses the current Price, not OriginalPrice, so a line
                        // already priced lower is left alone. With Price 18, the 20 above is not
                        // applied.
                        if (discountPrice < sale.Price)
                        {
                            ComputeFilished(sale, discountPrice, planA.SheetNo);
                        }
                    }
                }
            }
          #endregion

          #region 计划2.全品牌指定数量折扣，用户消费的指定品牌数量折后后以特惠价出售
            // Only brand plans for the current line's brand are taken; BrandId > 0 excludes plans
            // with no brand set.
            foreach (var planB in lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Brand &&
                f.ModeType == _discountType &&
                f.BrandId > 0 && f.BrandId == currentSale.BrandId))
            {
                // The total is reset so it counts only promotable lines of this brand. Lines of
                // other brands do not help reach the limit.
                saleQty = 0;
                foreach (var sale in lstSale)
                {
                    if (sale.AllowPromotion && sale.BrandId == currentSale.BrandId)
                    {
                        saleQty += sale.Qty;
                    }
                }

                //已被促销算法命中的商品可以退出不再命中。用于可能串货的类型要先重新命中
                foreach (var hasComputedPlanB in lstPlan.Where(f => lstSale.Any(g =>
                {
                    if (g.DiscountType == this._discountType || g.DiscountType1 == this._discountType)
                    {
                        if (!string.IsNullOrEmpty(g.DiscountSheetNo))
                        {
                            return g.DiscountSheetNo.Contains(f.SheetNo);
                        }
                    }
                    return false;
                }) && f.RangeFlag == PromotionSheetRangeFlag.Brand &&
                    f.ModeType == this._discountType &&
                    f.BrandId == currentSale.BrandId &&
                    f.SatisfyLimit > 0 && f.SatisfyLimit > saleQty))
                {
                    // As in the basket scope, tagged lines are handed back when this brand's units
                    // fall below a plan's limit.
                    foreach (var v in lstSale.Where(f => f.DiscountType == this._discountType || f.DiscountType1 == this._discountType))
                    {
                        if (!string.IsNullOrEmpty(v.DiscountSheetNo))
                        {
                            if (v.DiscountSheetNo.Contains(hasComputedPlanB.SheetNo))
                            {
                                ComputeFilished(v, true);
                            }
                        }
                    }
                }

                // saleQty > 0 stops a plan with limit 0 or below from firing on a brand that has
                // no promotable units.
                if (saleQty > 0 && saleQty >= planB.SatisfyLimit)
                {
                    int nIndex = 1;
                    // Passing "" as categoryCode turns that filter off, so the brand alone picks
                    // the lines to split.
                    if (PromotionParams.Current.IsPromotionQtyNsNz)
                    {
                        //先按数量进行拆分
                        SplitSaleByQty(lstSale, planB.BrandId, "");
                    }
                    foreach (var sale in lstSale)
                    {
                        if (sale.AllowPromotion && sale.BrandId == planB.BrandId)
                        {
                            if (PromotionParams.Current.IsPromotionQtyNsNz)
                            {
                                // nIndex advances only for promotable lines of this brand, so
                                // other lines do not use up the skipped units.
                                if (nIndex++ < planB.SatisfyLimit)
                                {
                                    continue;
                                }
                            }
                            discountPrice = sale.OriginalPrice * (planB.WelfareValue / 100);
                            if (discountPrice < sale.Price)
                            {
                                ComputeFilished(sale, discountPrice, planB.SheetNo);
                            }
                        }
                    }
                }
            }
          #endregion

          #region 计划3.全类指定数量折扣，用户消费的指定类别数量折扣后以特惠价出售
            // The current line must start with the plan's CategoryCode exactly, case included. A
            // plan with code 01 covers lines coded 01 and 0102, but not 0201.
            foreach (var planC in lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Category &&
                f.ModeType == _discountType &&
                !string.IsNullOrEmpty(f.CategoryCode) && !string.IsNullOrEmpty(currentSale.CategoryCode) && currentSale.CategoryCode.StartsWith(f.CategoryCode)))
            {
                saleQty = 0;
                foreach (var sale in lstSale)
                {
                    // Line matching upper-cases both codes, so a plan with code A1 counts a line
                    // coded a105.
                    if (sale.AllowPromotion && !string.IsNullOrEmpty(sale.CategoryCode) && sale.CategoryCode.ToUpper().StartsWith(planC.CategoryCode.ToUpper()))
                    {
                        saleQty += sale.Qty;
                    }
                }

                //已被促销算法命中的商品可以退出不再命中。用于可能串货的类型要先重新命中
                foreach (var hasComputedPlanC in lstPlan.Where(f => lstSale.Any(g =>
                {
                    if (g.DiscountType == this._discountType || g.DiscountType1 == this._discountType)
                    {
                        if (!string.IsNullOrEmpty(g.DiscountSheetNo))
                        {
                            return g.DiscountSheetNo.Contains(f.SheetNo);
                        }
                    }
                    return false;
                }) && f.RangeFlag == PromotionSheetRangeFlag.Category &&
                        f.ModeType == this._discountType &&
                        !string.IsNullOrEmpty(f.CategoryCode) && !string.IsNullOrEmpty(currentSale.CategoryCode) && currentSale.CategoryCode.StartsWith(f.CategoryCode) &&
                        f.SatisfyLimit > 0 && f.SatisfyLimit > saleQty))
                {
                    foreach (var v in lstSale.Where(f => f.DiscountType == this._discountType || f.DiscountType1 == this._discountType))
                    {
                        if (!string.IsNullOrEmpty(v.DiscountSheetNo))
                        {
                            if (v.DiscountSheetNo.Contains(hasComputedPlanC.SheetNo))
                            {
                                ComputeFilished(v, true);
                            }
                        }
                    }
                }

                // As in the brand scope, a positive total is required, and the limit is compared
                // with this category's units only.
                if (saleQty > 0 && saleQty >= planC.SatisfyLimit)
                {
                    int nIndex = 1;
                    // null brandId turns the brand filter off; only lines under the plan's
                    // category prefix are split.
                    if (PromotionParams.Current.IsPromotionQtyNsNz)
                    {
                        //先按数量进行拆分
                        SplitSaleByQty(lstSale, null, planC.CategoryCode);
                    }
                    foreach (var sale in lstSale)
                    {
                        if (sale.AllowPromotion && !string.IsNullOrEmpty(sale.CategoryCode) && sale.CategoryCode.ToUpper().StartsWith(planC.CategoryCode.ToUpper()))
                        {
                            if (PromotionParams.Current.IsPromotionQtyNsNz)
                            {
                                if (nIndex++ < planC.SatisfyLimit)
                                {
                                    continue;
                                }
                            }
                            // Same percentage rule as the other scopes: WelfareValue 90 on
                            // OriginalPrice 10 targets 9.
                            discountPrice = sale.OriginalPrice * (planC.WelfareValue / 100);
                            if (discountPrice < sale.Price)
                            {
                                ComputeFilished(sale, discountPrice, planC.SheetNo);
                            }
                        }
                    }
                }
            }
          #endregion

          #region 计划4.1单品数量满足或1件5件满足特惠价
            // Returning here skips only the item scope. Brand, category and basket discounts above
            // have already been written to lstSale, so false does not mean nothing changed.
            if (!currentSale.AllowPromotion)
            {
                return false;
            }
            // As in the other scopes, the item quantity sums only lines that allow promotion.
            saleQty = lstSale.Where(f => f.AllowPromotion && f.ItemId == currentSale.ItemId).Sum(f => f.Qty);
            // Unlike the other handbacks, a tagged line is passed back only when it is the plan's
            // own item, so an item sheet tag on a different item is kept.
            foreach (var hasComputedPlanI in lstPlan.Where(f => lstSale.Any(g =>
            {
                if (g.DiscountType == this._discountType || g.DiscountType1 == this._discountType)
                {
                    if (!string.IsNullOrEmpty(g.DiscountSheetNo))
                    {
                        return g.DiscountSheetNo.Contains(f.SheetNo);
                    }
                }
                return false;
            }) && f.RangeFlag == PromotionSheetRangeFlag.Item &&
                    f.ModeType == _discountType &&
                    f.ItemId == currentSale.ItemId &&
                    f.SatisfyLimit > 0 && f.SatisfyLimit > saleQty))
            {
                foreach (var v in lstSale.Where(f => f.DiscountType == this._discountType || f.DiscountType1 == this._discountType))
                {
                    if (!string.IsNullOrEmpty(v.DiscountSheetNo))
                    {
                        if (v.DiscountSheetNo.Contains(hasComputedPlanI.SheetNo))
                        {
                            //已被之前的促销算法命中重置标记
                            if (hasComputedPlanI.ItemId == v.ItemId)
                            {
                                ComputeFilished(v, true);
                            }
                        }
                    }
                }
            }

            // Item plans fire when this item's promotable units reach SatisfyLimit. Example: a
            // limit of 2 with two lines of Qty 1 fires.
            foreach (var planD in lstPlan.Where(f => f.RangeFlag == PromotionSheetRangeFlag.Item &&
                                                    f.ModeType == _discountType &&
                                                    f.ItemId == currentSale.ItemId &&
                                                    f.SatisfyLimit > 0 && f.SatisfyLimit <= saleQty))
            {
                int nIndex = 1;
                // Only lines of the current item are split; the brand and category filters are
                // passed as null.
                if (PromotionParams.Current.IsPromotionQtyNsNz)
                {
                    //先按数量进行拆分
                    SplitSaleByQty(lstSale, null, null, currentSale.ItemId);
                }
                foreach (var sale in lstSale)
                {
                    if (sale.AllowPromotion && sale.ItemId == planD.ItemId)
                    {
                        if (PromotionParams.Current.IsPromotionQtyNsNz)
                        {
                            // With limit 2 and three unit lines of this item, the first is skipped
                            // and the other two are priced.
                            if (nIndex++ < planD.SatisfyLimit)
                            {
                                continue;
                            }
                        }
                        discountPrice = sale.OriginalPrice * (planD.WelfareValue / 100);
                        if (discountPrice < sale.Price)
                        {
                            ComputeFilished(sale, discountPrice, planD.SheetNo);
                        }
                    }
                }
            }
            #endregion

            // true reports that the current line allowed promotion and that every scope was
            // checked, whether or not any price changed.
            return true;
        }
        /// <summary>
        /// 先按数量进行拆分
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lstSale"></param>
        /// <param name="brandId"></param>
        /// <param name="categoryCode"></param>
        /// <param name="itemId"></param>
        private void SplitSaleByQty<T>(List<T> lstSale, long? brandId = null, string categoryCode = null, long? itemId = null) where T : ISale
        {
            // A line is split only if its Qty is above 1 and it passes every filter given. A null
            // brandId or itemId, or an empty categoryCode, turns that filter off. AllowPromotion
            // is not checked, so lines in scope that cannot take a promotion are split too.
            for (int i = 0; i < lstSale.Count; i++)
            {
                var sale = lstSale[i];
                // A Qty of exactly 1 or less is not touched. A Qty of 1.5 gives one clone and
                // leaves 0.5 on the original (1.5 − 2 + 1).
                if (sale.Qty > 1)
                {
                    if (brandId != null)
                    {
                        if (brandId != sale.BrandId)
                        {
                            continue;
                        }
                    }
                    if (!string.IsNullOrEmpty(categoryCode))
                    {
                        if (string.IsNullOrEmpty(sale.CategoryCode) || !sale.CategoryCode.ToUpper().StartsWith(categoryCode.ToUpper()))
                        {
                            continue;
                        }
                    }
                    if (itemId != null)
                    {
                        if (sale.ItemId != itemId)
                        {
                            continue;
                        }
                    }
                    // A line of Qty N becomes N lines of Qty 1: N−1 clones are inserted right
                    // after it, keeping their order. A fractional Qty, such as 2.5, yields two
                    // clones, and the original keeps the 0.5 left over.
                    for (int j = 0; j < sale.Qty - 1; j++)//>1 的切分
                    {
                        // The Clone result is cast back to T, and each clone gets
                        // ComputeFilished(newSale, false), the same call the original receives
                        // after its Qty is reduced.
                        var newSale = (T)sale.Clone();
                        newSale.Qty = 1;//把NS拆开成NZ,方便查找 sale.Qty修改成1
                        ComputeFilished(newSale, false);
                        // ++i moves past each inserted clone, so when the inner loop ends, i sits
                        // on the last clone and the outer loop resumes at the next original line
                        // instead of revisiting clones.
                        lstSale.Insert(++i, newSale);
                    }
                    // For a whole Qty, Math.Ceiling makes this exactly 1 (3 − 3 + 1); otherwise
                    // the fractional part remains.
                    sale.Qty = sale.Qty - Math.Ceiling(sale.Qty) + 1;
                    // The shortened original line is passed to ComputeFilished with false, like
                    // its clones, so it is treated the same way as they are.
                    ComputeFilished(sale, false);
                }
            }
        }
    }
}
