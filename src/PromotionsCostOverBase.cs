using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace MellaFen.Promotion.Pro
{
    /// <summary>
    /// Base of the spend-based promotions offered at checkout. It gathers the qualifying plans of
    /// its discount type for the cashier's selection dialog, and gives the selected presents.
    /// </summary>
    public class PromotionsCostOverBase : PromotionBase, IACCPromotion
    {
        protected IPromotionWorkingSelect _promotionSelected;

        public PromotionsCostOverBase(PosDiscountType discountType, IPromotionWorkingSelect promotionSelected)
            : base(discountType)
        {
            _promotionSelected = promotionSelected;
        }

        public IEnumerable<PromotionCostOver<T>> AccountCompute<T>(List<PromotionWorking> lstPlan, List<T> lstSale)
            where T : ISale
        {
            var costOverPlans = GetOptimalPlans(lstPlan, lstSale);
            // The plans of every spend-based type go into the one dialog that PromotionFactory
            // shows, each plan once.
            if (_promotionSelected != null)
            {
                _promotionSelected.Lst = _promotionSelected.Lst ?? new List<PromotionWorking>();
                _promotionSelected.Lst.AddRange(costOverPlans.Select(f => f.Plan).Where(f => !_promotionSelected.Lst.Contains(f)).ToList());
            }
            return costOverPlans;
        }

        /// <summary>
        /// Gives each selected present as a new line at price 0.
        /// </summary>
        public virtual bool AccountCompute<T>(List<T> lstSale, PromotionCostOver<T> costOverPlan, List<PromotionGift> selectedGifts)
            where T : ISale
        {
            var plan = costOverPlan.Plan;
            foreach (PromotionGift gift in selectedGifts ?? new List<PromotionGift>())
            {
                ISale giftSale = lstSale[0].FromItem(gift, gift.Qty);
                if (giftSale != null)
                {
                    giftSale.Qty = gift.Qty;
                    giftSale.GiftType = GiftType.RuleSend;
                    ComputeFilished(giftSale, 0m, plan.SheetNo);
                    giftSale.SalesmanId = lstSale[0].SalesmanId;
                    giftSale.Memo = string.Format("通过促销[{0}]赠送", plan.Name);
                    lstSale.Add((T)giftSale);
                }
            }
            return true;
        }

        /// <summary>
        /// The plans of this type that qualify, one for each master: the row with the highest
        /// threshold that is met.
        /// </summary>
        protected List<PromotionCostOver<T>> GetOptimalPlans<T>(List<PromotionWorking> lstPlan, List<T> lstSale)
            where T : ISale
        {
            var plans = ExcludeBeforePlan(lstPlan.Where(f => f.ModeType == _discountType && f.SatisfyLimit > 0),
                f => new { f.ItemId, f.CategoryId, f.BrandId, f.ModeType, f.RangeFlag, f.MemberCategoryId, f.SatisfyLimit }).ToList();
            // Quantity thresholds (买满数量) count units, amount thresholds count money.
            var isQtyLimit = EnumHelper.PromotionTransNo(_discountType).StartsWith("M");
            var costOverPlans = new List<PromotionCostOver<T>>();
            foreach (var plan in plans)
            {
                // Items in the range of another row of the same master take part in this row too.
                var otherInPlanItemIds = lstSale.Where(s => plans.Any(f => f != plan && f.MasterId == plan.MasterId && IsInRange(f, s)))
                    .Select(s => s.ItemId).Distinct().ToList();
                // The lines PromotionsCostMMinusN may change.
                var lstPlanSale = lstSale.Where(s => s.GiftType == GiftType.Normal && s.AllowPromotion
                    && (PromotionParams.Current.IsSpePriceJoinFull || s.Price >= s.OriginalPrice)
                    && (IsInRange(plan, s) || otherInPlanItemIds.Contains(s.ItemId))).ToList();
                var saleAmount = lstPlanSale.Sum(s => s.Amount);
                var amount = isQtyLimit ? lstPlanSale.Sum(s => s.Qty) : saleAmount;
                if (amount >= plan.SatisfyLimit)
                {
                    costOverPlans.Add(new PromotionCostOver<T>
                    {
                        Plan = plan,
                        AccInstance = this,
                        Amount = amount,
                        SaleAmount = saleAmount,
                        OherInPlanItemIds = otherInPlanItemIds
                    });
                }
            }
            return costOverPlans.GroupBy(f => f.Plan.MasterId).Select(g => g.OrderByDescending(f => f.Plan.SatisfyLimit).First()).ToList();
        }

        private static bool IsInRange<T>(PromotionWorking plan, T sale)
            where T : ISale
        {
            switch (plan.RangeFlag)
            {
                case PromotionSheetRangeFlag.All:
                    return true;
                case PromotionSheetRangeFlag.Brand:
                    return sale.BrandId > 0 && sale.BrandId == plan.BrandId;
                case PromotionSheetRangeFlag.Category:
                    return !string.IsNullOrEmpty(sale.CategoryCode) && !string.IsNullOrEmpty(plan.CategoryCode) && sale.CategoryCode.StartsWith(plan.CategoryCode);
                default:
                    return plan.ItemId != 0 && sale.ItemId == plan.ItemId;
            }
        }
    }
}
