using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;

namespace MellaFen.Promotion.Pro.Models
{
    /// <summary>
    /// A qualifying spend-based plan and what it was measured on.
    /// </summary>
    public class PromotionCostOver<T>
    {
        public PromotionWorking Plan { get; set; }
        /// <summary>
        /// The promotion that gathered the plan and applies it.
        /// </summary>
        public IACCPromotion AccInstance { get; set; }
        /// <summary>
        /// What SatisfyLimit is measured against: money or units.
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// Money of the lines the plan may change.
        /// </summary>
        public decimal SaleAmount { get; set; }
        /// <summary>
        /// Items in the range of another row of the same master.
        /// </summary>
        public List<long> OherInPlanItemIds { get; set; }
    }
}
