using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;

namespace MellaFen.Promotion.Pro.Models
{
    /// <summary>
    /// A spend-based promotion, offered at checkout.
    /// </summary>
    public interface IACCPromotion
    {
        /// <summary>
        /// Gathers this type's qualifying plans.
        /// </summary>
        IEnumerable<PromotionCostOver<T>> AccountCompute<T>(List<PromotionWorking> lstPlan, List<T> lstSale)
            where T : ISale;

        /// <summary>
        /// Applies one chosen plan.
        /// </summary>
        bool AccountCompute<T>(List<T> lstSale, PromotionCostOver<T> costOverPlan, List<PromotionGift> selectedGifts)
            where T : ISale;
    }
}
