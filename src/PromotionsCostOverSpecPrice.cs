/*
 * Cost-over special-price promotion built on PromotionsCostOverBase, given the discount type
 * CostOverSpecPrice and the shared plan selector. Compute returns false on every path: it stops
 * early when the current line disallows promotion or GetOptimalPlans finds nothing, and otherwise
 * fills the selector with the candidate plans and shows it.
 */
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MellaFen.Promotion.Pro
{
    /// <summary>
    /// [消费返差价]
    /// </summary>
    public class PromotionsCostOverSpecPrice : PromotionsCostOverBase
    {
        public PromotionsCostOverSpecPrice(IPromotionWorkingSelect promotionSelected)
            : base(PosDiscountType.CostOverSpecPrice, promotionSelected)
        {
        }

        /// <summary>
        /// [消费返差价]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lstPlan"></param>
        /// <param name="lstSale"></param>
        /// <param name="currentSale"></param>
        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            if (!currentSale.AllowPromotion)
            {
                return false;
            }

            var costOverPlans = GetOptimalPlans<T>(lstPlan, lstSale);
            if (costOverPlans == null || !costOverPlans.Any())
            {
                return false;
            }

            if (_promotionSelected != null)
            {
                // The selector lists the plan of each optimal cost-over result, and only an OK
                // result leads to reading the selected list.
                _promotionSelected.Lst = costOverPlans.Select(f => f.Plan).ToList();
                if (_promotionSelected.ShowDialog() == DialogResult.OK)
                {
                    var lstPromotion = _promotionSelected.SelectedLst;
                    if (lstPromotion != null && lstPromotion.Any())
                    {
                        foreach (var promotion in lstPromotion)
                        {
                        }
                    }
                }
            }

            return false;
        }
    }
}
