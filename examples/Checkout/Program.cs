/*
 * Runs a small till session end to end. Three plans are set up, and three lines are entered one at
 * a time, with the item-level promotions run after each line. The spend-based promotions then run
 * once at checkout, through a dialog that accepts every plan offered. One sale list is shared by
 * every call and changed in place, and the lines and running total are printed after each step.
 */
using MellaFen.Promotion.Pro;
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Checkout
{
    /// <summary>
    /// The till's selection dialog: takes every plan offered and answers OK.
    /// </summary>
    class SelectAll : IPromotionWorkingSelect
    {
        public List<PromotionWorking> Lst { get; set; }
        public List<PromotionWorking> SelectedLst { get; set; }
        public List<PromotionGift> SelectedGiftLst { get; set; }

        public DialogResult ShowDialog()
        {
            // Every offered plan is selected. SelectedGiftLst is never set here, so it stays null
            // and no present is chosen.
            SelectedLst = Lst;
            return DialogResult.OK;
        }
    }

    class Program
    {
        static void Main()
        {
            // EnumHelper.PromotionTransNo codes the third plan's mode 0x3d as FR, an amount
            // threshold that reduces: spend 100, get 20 off.
            var lstPlan = new List<PromotionWorking>
            {
                new PromotionWorking { Id = 1, MasterId = 1, SheetNo = "SP01", Name = "Milk at 8", ModeType = PosDiscountType.SpecPrice, RangeFlag = PromotionSheetRangeFlag.Item, ItemId = 1001, SpecialPrice = 8 },
                new PromotionWorking { Id = 2, MasterId = 2, SheetNo = "EV01", Name = "Second bread at 5", ModeType = PosDiscountType.EvenPrice, RangeFlag = PromotionSheetRangeFlag.Single, ItemId = 1002, SpecialPrice = 5 },
                new PromotionWorking { Id = 3, MasterId = 3, SheetNo = "MN01", Name = "Spend 100, 20 off", ModeType = (PosDiscountType)0x3d, RangeFlag = PromotionSheetRangeFlag.All, SatisfyLimit = 100, WelfareValue = 20 }
            };
            var lstSale = new List<Sale>();
            var affect = new PromotionAffect();
            foreach (var sale in new[] { new Sale(1001, 10m, 3), new Sale(1002, 10m, 2), new Sale(1003, 100m, 1) })
            {
                // RowNo counts from 1 and is set before the line joins the list.
                sale.RowNo = (short)(lstSale.Count + 1);
                lstSale.Add(sale);
                // The new line is already in lstSale, so the plans see the whole order together
                // with the line just entered. The one affect object, with HasMember false, serves
                // every call.
                PromotionFactory.MachiningAfterPLU(lstPlan, lstSale, sale, affect);
                Print("After item " + sale.ItemId, lstSale);
            }

            PromotionFactory.MachiningBeforeAccount(lstPlan, lstSale, new SelectAll());
            Print("At checkout", lstSale);
        }

        /// <summary>
        /// The total is the sum of the lines' Amount, so any line added at checkout counts with its
        /// own Amount.
        /// </summary>
        static void Print(string title, List<Sale> lstSale)
        {
            Console.WriteLine(title);
            decimal total = 0;
            foreach (var sale in lstSale)
            {
                Console.WriteLine("  " + sale);
                total += sale.Amount;
            }
            Console.WriteLine("  total {0:0.00}", total);
        }
    }
}
