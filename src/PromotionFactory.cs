/*
 * Runs the promotion passes by reflection: each enum value from EnumHelper names a class in the
 * namespace of PromotionsSpecPrice, which is instantiated and run against the plan list and sale
 * lines. The per-line pass runs each IPLUPromotion's Compute in enum order, so later promotions
 * see prices written by earlier ones. The account pass gathers the cost-over results of each
 * IACCPromotion and, if there are any, hands them to the selection dialog, whose chosen plans are
 * then applied through the instance that produced each result.
 */
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MellaFen.Promotion.Pro
{
    public class PromotionFactory
    {
        public static bool MachiningAfterPLU<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
            where T : ISale
        {
            var pluPromotionTypes = EnumHelper.GetAllPLUPromotions();
            var currentAssembly = Assembly.GetExecutingAssembly();
            var nameSpace = typeof(PromotionsSpecPrice).Namespace;
            // Compute's result is ignored, so this method returns true whatever the promotions
            // did.
            for (int i = 0; i < pluPromotionTypes.Length; i++)
            {
                var promotionEnum = pluPromotionTypes[i];
                var promotion = currentAssembly.CreateInstance(string.Format("{0}.{1}", nameSpace, promotionEnum.ToString())) as IPLUPromotion;
                promotion.Compute(lstPlan, lstSale, currentSale, affect);
            }

            return true;
        }


        /// <summary>
        /// 调用满返差价 方案
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lstPlan"></param>
        /// <param name="lstSale"></param>
        /// <param name="promotionSelected"></param>
        /// <returns></returns>
        public static bool MachiningBeforeAccount<T>(List<PromotionWorking> lstPlan, List<T> lstSale, IPromotionWorkingSelect promotionSelected)
            where T : ISale
        {
            var accPromotionTypes = EnumHelper.GetAllACCPromotions();
            var currentAssembly = Assembly.GetExecutingAssembly();
            var nameSpace = typeof(PromotionsSpecPrice).Namespace;
            // Results from all ACC promotion types are pooled so that one dialog covers them.
            var allCostOverPlans = new List<PromotionCostOver<T>>();
            for (int i = 0; i < accPromotionTypes.Length; i++)
            {
                var promotionEnum = accPromotionTypes[i];
                var promName = string.Format("{0}.{1}", nameSpace, promotionEnum.ToString());
                var promType = currentAssembly.GetType(promName);
                // Only the first constructor returned is inspected. Each of its parameters typed
                // IPromotionWorkingSelect receives the shared selector, and with no such parameter
                // the null argument array selects the parameterless constructor.
                var constructorInfo = promType.GetConstructors().FirstOrDefault();

                //查询“活动选择列弹出框”
                var objPromotionSelect = new List<object>() { };
                foreach (var arg in constructorInfo.GetParameters())
                {
                    if (arg.ParameterType.Equals(typeof(IPromotionWorkingSelect)))
                    {
                        objPromotionSelect.Add(promotionSelected);
                    }
                }

                var promotion = (currentAssembly.CreateInstance(promName, false,
                   BindingFlags.Default, null, objPromotionSelect.Any() ? objPromotionSelect.ToArray() : null, null, null) as IACCPromotion);
                // Types that do not implement IACCPromotion cast to null and are skipped.
                if (promotion != null)
                {
                    var costOverPlans = promotion.AccountCompute(lstPlan, lstSale);
                    allCostOverPlans.AddRange(costOverPlans);
                }

            }

            //开始执行选择方案
            if (allCostOverPlans.Any())
            {
                ExcuteFuncSelectPromotion(promotionSelected, lstSale, allCostOverPlans);
            }

            return true;
        }



        /// <summary>
        /// 执行选择方案
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="promotionSelected"></param>
        /// <param name="lstSale"></param>
        /// <param name="costOverPlans"></param>
        private static void ExcuteFuncSelectPromotion<T>(IPromotionWorkingSelect promotionSelected, List<T> lstSale, IEnumerable<PromotionCostOver<T>> costOverPlans)
            where T : ISale
        {
            // Short-circuiting means the dialog is shown only when a selector exists and its Lst
            // is already non-empty. Cancelling or choosing nothing applies no plan.
            if (promotionSelected != null && promotionSelected.Lst != null && promotionSelected.Lst.Any() &&
                promotionSelected.ShowDialog() == System.Windows.Forms.DialogResult.OK && promotionSelected.SelectedLst != null && promotionSelected.SelectedLst.Any())
            {
                //计算优惠选择的方案
                foreach (var master in promotionSelected.SelectedLst)
                {
                    // Results are matched to each chosen plan by Plan.Equals, and only gifts with
                    // the same MasterId are passed on. A null gift list stays null.
                    var costOverPlan = costOverPlans.FirstOrDefault(f => f.Plan.Equals(master));
                    var selectGiftLst = promotionSelected.SelectedGiftLst != null ? promotionSelected.SelectedGiftLst.Where(f => f.MasterId == costOverPlan.Plan.MasterId).ToList() : null;
                    costOverPlan.AccInstance.AccountCompute(lstSale, costOverPlan, selectGiftLst);
                }
            }
        }
    }
}
