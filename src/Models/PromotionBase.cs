/*
 * Base for per-line price promotions: a subclass passes its discount type to the constructor,
 * overrides Compute (which here returns false), and calls the ComputeFilished overloads to write a
 * price, discount type and sheet number onto a sale line or to restore its original price.
 * ExcludeBeforePlan trims a plan list so that, among plans sharing a key, only the one with the
 * highest Id remains.
 */
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace MellaFen.Promotion.Pro.Models
{
    public class PromotionBase : IPLUPromotion
    {
        /// <summary>
        /// Written onto sale lines as DiscountType or DiscountType1, and used by subclasses to
        /// filter plans by ModeType.
        /// </summary>
        protected PosDiscountType _discountType;

        public PromotionBase(PosDiscountType discountType)
        {
            _discountType = discountType;
        }
        public virtual bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
            where T : ISale
        {
            return false;
        }

        protected void ComputeFilished<T>(T sale, decimal price, string sheetNo)
            where T : ISale
        {
            ComputeFilished(sale, price, sheetNo, true);
        }
        protected void ComputeFilished<T>(T sale, decimal price, string sheetNo, bool isComputeByOriginalPrice)
            where T : ISale
        {
            // A line already below its original price with a non-default discount gains a second
            // sheet number, and a false flag puts the new type in DiscountType1 so DiscountType is
            // kept. Sheet numbers: "A" becomes "A,B"; once a comma follows the first character
            // only "..." is appended, and the Replace keeps "A,B..." from growing.
            if (sale.OriginalPrice > sale.Price && sale.DiscountType > PosDiscountType.Default)
            {
                if (isComputeByOriginalPrice)
                {
                    sale.DiscountType = _discountType;
                }
                else
                {
                    sale.DiscountType1 = _discountType;
                }
                sale.DiscountSheetNo = (sale.DiscountSheetNo ?? "");
                sale.DiscountSheetNo = sale.DiscountSheetNo + (sale.DiscountSheetNo.IndexOf(",") > 0 ? "..." : "," + sheetNo);
                sale.DiscountSheetNo = sale.DiscountSheetNo.Replace("......", "...");
            }
            else
            {
                sale.DiscountType = _discountType;
                sale.DiscountSheetNo = sheetNo;
            }
            sale.Price = price;
            sale.Amount = System.Math.Round(sale.Price * sale.Qty, 2);
        }

        public static void ComputeFilished<T>(T sale, bool roolBack)
            where T : ISale
        {
            if (roolBack)
            {
                sale.Price = sale.OriginalPrice;
                sale.DiscountType = PosDiscountType.Default;
                sale.DiscountSheetNo = string.Empty;
            }
            // Unlike the four-argument overload, this amount is not rounded.
            sale.Amount = sale.Price * sale.Qty;
        }

        internal static IEnumerable<PromotionWorking> ExcludeBeforePlan(IEnumerable<PromotionWorking> lstPlan)
        {
            return ExcludeBeforePlan(lstPlan, f => new { f.ItemId, f.CategoryId, f.BrandId, f.ModeType, f.RangeFlag, f.MemberCategoryId });
        }

        internal static IEnumerable<PromotionWorking> ExcludeBeforePlan<TJoin>(IEnumerable<PromotionWorking> lstPlan, System.Func<PromotionWorking, TJoin> join)
        {
            // The self-join pairs each plan with every plan sharing its key, and pairs whose other
            // Id is lower yield the superseded plans. Example: Ids 3 and 7 with one key drop 3; a
            // plan alone in its key pairs only with itself and stays.
            var hasRangeJoinPlans = lstPlan.Join(lstPlan,
                  join,
                   join,
                  (a, b) => new
                  {
                      Id = a.Id,
                      BeforePlan = b
                  }).Where(f => f.Id > f.BeforePlan.Id).Select(f => f.BeforePlan).Distinct();
            return lstPlan.Except(hasRangeJoinPlans);
        }
    }
}
