/*
 * Applies second-unit pricing to the current item. Half of the item's total quantity, rounded
 * down, is repriced at the lowest SpecialPrice among matching single-item plans that
 * ExcludeBeforePlan keeps. A line that spans past that count is split by cloning. Afterwards the
 * discounted quantity is rebalanced so it never exceeds the full-price quantity. With fewer than
 * two units, an existing discounted line is reset to one unit at the current line's price, and the
 * method returns false.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;
    using MellaFen.WebApi.Client.Common.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PromotionsEvenPrice : PromotionBase
    {
        public PromotionsEvenPrice() : base(PosDiscountType.EvenPrice)
        {
        }

        public override bool Compute<T>(List<PromotionWorking> lstPlan, List<T> lstSale, T currentSale, PromotionAffect affect)
        {
            if ((currentSale == null) || !currentSale.AllowPromotion)
            {
                return false;
            }
            // Only single-item plans of this discount type for the current item with a positive
            // SpecialPrice qualify.
            var lstEvenPrice = ExcludeBeforePlan(lstPlan.Where(f => (((f.RangeFlag == PromotionSheetRangeFlag.Single) && (f.ModeType == _discountType)) && ((f.ItemId == currentSale.ItemId) && (f.SpecialPrice > 0)))));
            if (!lstEvenPrice.Any())
            {
                return false;
            }

            decimal evenPrice = lstEvenPrice.Min(f => f.SpecialPrice);
            var lstCurItem = lstSale.Where(f => f.ItemId == currentSale.ItemId);
            decimal totalQty = (lstCurItem.Any() ? lstCurItem.Sum(f => f.Qty) : 0M);
            // Truncation decides the discounted count: 5 units give 2, and a fractional total such
            // as 3.5 gives 1.
            decimal evenQtyLeft = (int)totalQty / 2;
            if (totalQty <= 0)
            {
                return false;
            }
            if (evenQtyLeft <= 0)
            {
                // A single remaining unit cannot keep its discount, so the first discounted line
                // for this item is restored to the current line's price and discount type.
                var evenSaleItem = lstSale.FirstOrDefault(n => (n.DiscountType == PosDiscountType.EvenPrice) && (n.ItemId == currentSale.ItemId));
                if (evenSaleItem != null)
                {
                    evenSaleItem.Qty = 1;
                    evenSaleItem.Price = currentSale.Price;
                    evenSaleItem.Amount = evenSaleItem.Price * evenSaleItem.Qty;
                    evenSaleItem.DiscountType = currentSale.DiscountType;
                }
                return false;
            }
            // The lowest special price wins, and if several plans share it, the first one found is
            // used.
            var plan = lstEvenPrice.FirstOrDefault(f => f.SpecialPrice == evenPrice);

            T modelSub = default(T);
            foreach (T sale in lstSale)
            {
                if ((sale.ItemId == currentSale.ItemId) && (evenQtyLeft > 0))
                {
                    // A line holding more units than are still due is split. For example, Qty 3
                    // with 1 due leaves 1 unit at the special price and a clone of 2 at the normal
                    // price. The count is cleared even when the special price is not lower.
                    if (sale.Qty > evenQtyLeft)
                    {
                        if (plan.SpecialPrice < sale.Price)
                        {
                            modelSub = (T)sale.Clone();
                            modelSub.Qty = sale.Qty - evenQtyLeft;
                            sale.Qty = evenQtyLeft;
                            ComputeFilished(sale, plan.SpecialPrice, plan.SheetNo);
                        }
                        evenQtyLeft = 0;
                    }
                    else
                    {
                        if (plan.SpecialPrice < sale.Price)
                        {
                            ComputeFilished(sale, evenPrice, plan.SheetNo);
                        }
                        evenQtyLeft -= sale.Qty;
                    }
                }
            }
            if (modelSub != null)
            {
                // At most one clone is created, because evenQtyLeft drops to zero after the first
                // split.
                ComputeFilished(modelSub, false);
                lstSale.Add(modelSub);
            }

            // lstCurItem is a deferred query over lstSale, so these sums include the clone added
            // just above.
            var evenItems = lstCurItem.Where(n => (n.DiscountType == PosDiscountType.EvenPrice));
            var otherItems = lstCurItem.Where(n => (n.DiscountType != PosDiscountType.EvenPrice));
            decimal evenQty = evenItems.Sum(n => n.Qty);
            decimal othersQty = otherItems.Sum(n => n.Qty);
            // The discounted units must never exceed the full-price units. The excess is taken off
            // the first discounted line and added back at full price as a clone of a
            // non-discounted line.
            if (evenQty > othersQty)
            {
                T otherItem = (T)lstCurItem.FirstOrDefault(n => (n.DiscountType != PosDiscountType.EvenPrice)).Clone();

                T evenItem = lstCurItem.FirstOrDefault(n => n.DiscountType == PosDiscountType.EvenPrice);
                // The excess is evenQty minus othersQty. For example, 3 discounted units against 1
                // full-price unit gives an excess of 2, and a discounted line holding exactly 2 is
                // removed entirely.
                if ((evenItem.Qty - (evenQty - othersQty)) == 0)
                {
                    lstSale.Remove(evenItem);
                }
                else
                {
                    evenItem.Qty = (evenItem.Qty - (evenQty - othersQty));
                }

                evenItem.Amount = evenItem.Qty * evenItem.Price;
                otherItem.Qty = evenQty - othersQty;
                otherItem.Amount = otherItem.Qty * otherItem.Price;
                lstSale.Add(otherItem);
            }
            return true;
        }
    }
}
