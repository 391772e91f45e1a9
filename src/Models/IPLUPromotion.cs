using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;

namespace MellaFen.Promotion.Pro.Models
{
    /// <summary>
    /// An item-level promotion, run each time a sale line is entered.
    /// </summary>
    public interface IPLUPromotion
    {
        bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
            where T : ISale;
    }
}
