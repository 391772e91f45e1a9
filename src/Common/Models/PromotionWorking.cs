/*
 * Plain data for one plan row. The promotion classes pick rows by ModeType and RangeFlag and read
 * the values that mode needs.
 */
namespace MellaFen.WebApi.Client.Common.Models
{
    /// <summary>
    /// One plan row as the server sends it.
    /// </summary>
    public class PromotionWorking
    {
        public long Id { get; set; }
        /// <summary>
        /// Rows sharing a MasterId form one plan, and GetOptimalPlans keeps one row per master.
        /// </summary>
        public long MasterId { get; set; }
        public long ItemId { get; set; }
        public long CategoryId { get; set; }
        public long BrandId { get; set; }
        public long MemberCategoryId { get; set; }
        public string SheetNo { get; set; }
        public string Name { get; set; }
        public string CategoryCode { get; set; }
        public PosDiscountType ModeType { get; set; }
        public PromotionSheetRangeFlag RangeFlag { get; set; }
        public decimal SpecialPrice { get; set; }
        public decimal WelfareValue { get; set; }
        /// <summary>
        /// A threshold in money or units; GetOptimalPlans skips rows where it is not above 0.
        /// </summary>
        public decimal SatisfyLimit { get; set; }
        public decimal SaleLimited { get; set; }
        public decimal MemberLimited { get; set; }
        public int MaxSatisfyRate { get; set; }
    }
}
