/*
 * Checks the item-level promotions the way the till runs them: each line is added to one shared
 * list, and MachiningAfterPLU is called with that line. Some tests then change or remove a line
 * and call the factory again by hand, since nothing reruns it otherwise. These check that
 * discounts roll back or lines split again. Tests that turn on a PromotionParams flag turn it off
 * in finally.
 */
using Checkout;
using MellaFen.Promotion.Pro;
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// PromotionParams.Current is shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MellaFen.Promotion.Pro.Tests
{
    /// <summary>
    /// Item-level promotions, run as the till runs them: MachiningAfterPLU after each line.
    /// </summary>
    public class ItemPromotionTests
    {
        /// <summary>
        /// A new list for every test, since xUnit builds a new instance per test.
        /// </summary>
        private readonly List<Sale> _lstSale = new List<Sale>();

        /// <summary>
        /// The line joins the list before the factory runs, so the plans count it along with the
        /// lines already entered. Each call gets a new PromotionAffect.
        /// </summary>
        private void Enter(List<PromotionWorking> lstPlan, Sale sale, bool hasMember = false)
        {
            _lstSale.Add(sale);
            PromotionFactory.MachiningAfterPLU(lstPlan, _lstSale, sale, new PromotionAffect { HasMember = hasMember });
        }

        /// <summary>
        /// Every plan built here is for item 1, with Id 1, master 1 and sheet P1.
        /// </summary>
        private static PromotionWorking ItemPlan(PosDiscountType modeType, decimal specialPrice)
        {
            return new PromotionWorking { Id = 1, MasterId = 1, SheetNo = "P1", ModeType = modeType, RangeFlag = PromotionSheetRangeFlag.Item, ItemId = 1, SpecialPrice = specialPrice };
        }

        /// <summary>
        /// Special price 8 on two units at 10 gives price 8 and amount 16, with the plan's type and
        /// sheet stamped on the line.
        /// </summary>
        [Fact]
        public void SpecPrice_SetsPriceAmountTypeAndSheet()
        {
            Enter(new List<PromotionWorking> { ItemPlan(PosDiscountType.SpecPrice, 8) }, new Sale(1, 10, 2));

            var sale = _lstSale.Single();
            Assert.Equal(new object[] { 8m, 16m, PosDiscountType.SpecPrice, "P1" }, new object[] { sale.Price, sale.Amount, sale.DiscountType, sale.DiscountSheetNo });
        }

        /// <summary>
        /// Six one-unit lines run under one plan. Without a member, SaleLimited 5 lets five units
        /// through at 8; with a member, MemberLimited 2 lets two through.
        /// </summary>
        [Theory]
        [InlineData(false, 5)]
        [InlineData(true, 2)]
        public void SpecPrice_StopsAtSaleLimitOrMemberLimit(bool hasMember, int discountedUnits)
        {
            var plan = ItemPlan(PosDiscountType.SpecPrice, 8);
            plan.SaleLimited = 5;
            plan.MemberLimited = 2;
            for (int i = 0; i < 6; i++)
            {
                Enter(new List<PromotionWorking> { plan }, new Sale(1, 10, 1), hasMember);
            }

            Assert.Equal(discountedUnits, _lstSale.Count(f => f.Price == 8));
            Assert.Equal(6 - discountedUnits, _lstSale.Count(f => f.Price == 10));
        }

        /// <summary>
        /// The first plan, at 5, stops after 2 units, so the third line falls to the second plan at
        /// 8. The 2-unit fourth line is taken whole at 8 and not split.
        /// </summary>
        [Fact]
        public void SpecPrice_PlanOverItsLimitLeavesTheOtherPlanWhole()
        {
            var lstPlan = new List<PromotionWorking> { ItemPlan(PosDiscountType.SpecPrice, 5), ItemPlan(PosDiscountType.SpecPrice, 8) };
            lstPlan[0].SaleLimited = 2;
            lstPlan[1].Id = 2;
            lstPlan[1].SheetNo = "P2";
            lstPlan[1].MemberCategoryId = 1;
            foreach (var qty in new[] { 1, 1, 1, 2 })
            {
                Enter(lstPlan, new Sale(1, 10, qty));
            }

            Assert.Equal(new[] { "1 5", "1 5", "1 8", "2 8" }, _lstSale.Select(f => string.Format("{0:0.##} {1:0.##}", f.Qty, f.Price)));
        }

        /// <summary>
        /// The threshold is 3 units. Two lines stay at 10, and the third brings all three to 7.
        /// After the third line is removed, rerunning with the first line puts both back at 10 with
        /// type Default.
        /// </summary>
        [Fact]
        public void QntySpecPrice_AppliesAtThresholdAndRollsBackBelowIt()
        {
            var plan = ItemPlan(PosDiscountType.QntySpecPrice, 7);
            plan.SatisfyLimit = 3;
            var lstPlan = new List<PromotionWorking> { plan };
            Enter(lstPlan, new Sale(1, 10, 1));
            Enter(lstPlan, new Sale(1, 10, 1));
            Assert.All(_lstSale, f => Assert.Equal(10m, f.Price));

            Enter(lstPlan, new Sale(1, 10, 1));
            Assert.All(_lstSale, f => Assert.Equal(new[] { 7m, 7m }, new[] { f.Price, f.Amount }));

            _lstSale.RemoveAt(2);
            PromotionFactory.MachiningAfterPLU(lstPlan, _lstSale, _lstSale[0], new PromotionAffect());
            Assert.All(_lstSale, f => Assert.Equal(new object[] { 10m, 10m, PosDiscountType.Default }, new object[] { f.Price, f.Amount, f.DiscountType }));
        }

        /// <summary>
        /// The first line forbids promotion and keeps 10. The 3-unit line gets 7 under
        /// QntySpecPrice, or 80% of 10, which is 8, under QuantityTime.
        /// </summary>
        [Theory]
        [InlineData(PosDiscountType.QntySpecPrice, 7)]
        [InlineData(PosDiscountType.QuantityTime, 8)]
        public void QuantityPlans_LineThatForbidsPromotionKeepsItsPrice(PosDiscountType modeType, int price)
        {
            var plan = ItemPlan(modeType, 7);
            plan.SatisfyLimit = 3;
            plan.WelfareValue = 80;
            Enter(new List<PromotionWorking> { plan }, new Sale(1, 10, 1) { AllowPromotion = false });
            Enter(new List<PromotionWorking> { plan }, new Sale(1, 10, 3));

            Assert.Equal(new[] { 10m, price }, _lstSale.Select(f => f.Price));
        }

        /// <summary>
        /// Even price 5 on two units: the entered line keeps one unit at 5, and a new line carries
        /// the other unit at 10.
        /// </summary>
        [Fact]
        public void EvenPrice_SplitsSecondUnitOntoItsOwnLine()
        {
            var plan = ItemPlan(PosDiscountType.EvenPrice, 5);
            Enter(new List<PromotionWorking> { plan }, new Sale(1, 10, 2));

            Assert.Equal(new[] { "1 5 5", "1 10 10" }, _lstSale.Select(f => string.Format("{0:0.##} {1:0.##} {2:0.##}", f.Qty, f.Price, f.Amount)));

            // The cashier raises the discounted line to 3: the 2 units over the full-price ones go back at full price.
            _lstSale[0].Qty = 3;
            PromotionFactory.MachiningAfterPLU(new List<PromotionWorking> { plan }, _lstSale, _lstSale[0], new PromotionAffect());
            Assert.Equal(new[] { "1 5 5", "1 10 10", "2 10 20" }, _lstSale.Select(f => string.Format("{0:0.##} {1:0.##} {2:0.##}", f.Qty, f.Price, f.Amount)));
        }

        /// <summary>
        /// WelfareValue is a percentage of the price, and each line ends at the lowest price its
        /// matching plans give. Item 1 matches All 90 and Brand 80, so it gets 80 and amount 160
        /// for two units. Item 2 matches All 90 and both category prefixes, 01 at 70 and 0102 at
        /// 60, so it gets 60. The second item 3 line matches All 90 and Item 50, so it gets 50.
        /// Lines that forbid promotion stay at 100.
        /// </summary>
        [Fact]
        public void SpecDiscount_AppliesEachScopeAndOnlyLowersPrice()
        {
            var lstPlan = new List<PromotionWorking>
            {
                new PromotionWorking { Id = 1, SheetNo = "A", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.All, WelfareValue = 90 },
                new PromotionWorking { Id = 2, SheetNo = "B", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.Brand, BrandId = 7, WelfareValue = 80 },
                new PromotionWorking { Id = 3, SheetNo = "C1", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.Category, CategoryCode = "01", WelfareValue = 70 },
                new PromotionWorking { Id = 4, SheetNo = "C2", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.Category, CategoryCode = "0102", WelfareValue = 60 },
                new PromotionWorking { Id = 5, SheetNo = "I", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.Single, ItemId = 3, WelfareValue = 50 },
                // Plans with no percentage set take no part.
                new PromotionWorking { Id = 6, SheetNo = "B0", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.Brand, BrandId = 7, MemberCategoryId = 1 },
                new PromotionWorking { Id = 7, SheetNo = "C0", ModeType = PosDiscountType.Discount, RangeFlag = PromotionSheetRangeFlag.Category, CategoryCode = "0102", MemberCategoryId = 1 }
            };
            Enter(lstPlan, new Sale(1, 100, 2) { BrandId = 7, CategoryCode = "09" });
            Enter(lstPlan, new Sale(2, 100, 1) { BrandId = 8, CategoryCode = "0102" });
            Enter(lstPlan, new Sale(3, 100, 1) { AllowPromotion = false });
            Enter(lstPlan, new Sale(3, 100, 1) { BrandId = 9, CategoryCode = "09" });
            Enter(lstPlan, new Sale(4, 100, 1) { AllowPromotion = false });

            Assert.Equal(new[] { 80m, 60m, 100m, 50m, 100m }, _lstSale.Select(f => f.Price));
            Assert.Equal(160m, _lstSale[0].Amount);
        }

        /// <summary>
        /// QuantityTime over the whole order needs 3 units at 80%. The third line brings every line
        /// to 8, and removing it and rerunning returns both lines to 10 with type Default.
        /// </summary>
        [Fact]
        public void QntySpecDiscount_WholeOrderAtThresholdAndClearedBelowIt()
        {
            var lstPlan = new List<PromotionWorking> { new PromotionWorking { Id = 1, SheetNo = "Q", ModeType = PosDiscountType.QuantityTime, RangeFlag = PromotionSheetRangeFlag.AllItem, SatisfyLimit = 3, WelfareValue = 80 } };
            Enter(lstPlan, new Sale(1, 10, 1));
            Enter(lstPlan, new Sale(2, 10, 1));
            Assert.All(_lstSale, f => Assert.Equal(10m, f.Price));

            Enter(lstPlan, new Sale(3, 10, 1));
            Assert.All(_lstSale, f => Assert.Equal(new[] { 8m, 8m }, new[] { f.Price, f.Amount }));

            _lstSale.RemoveAt(2);
            PromotionFactory.MachiningAfterPLU(lstPlan, _lstSale, _lstSale[0], new PromotionAffect());
            Assert.All(_lstSale, f => Assert.Equal(new object[] { 10m, PosDiscountType.Default }, new object[] { f.Price, f.DiscountType }));
        }

        /// <summary>
        /// Brand 7 covers items 1 and 2, two units, so 90% gives 9. Category 01 covers items 2 and
        /// 3 by prefix, two units, so 70% gives 7. Item 2 meets both and ends at 7.
        /// </summary>
        [Fact]
        public void QntySpecDiscount_BrandAndCategoryCountTheirOwnUnits()
        {
            var lstPlan = new List<PromotionWorking>
            {
                new PromotionWorking { Id = 1, SheetNo = "B", ModeType = PosDiscountType.QuantityTime, RangeFlag = PromotionSheetRangeFlag.Brand, BrandId = 7, SatisfyLimit = 2, WelfareValue = 90 },
                new PromotionWorking { Id = 2, SheetNo = "C", ModeType = PosDiscountType.QuantityTime, RangeFlag = PromotionSheetRangeFlag.Category, CategoryCode = "01", SatisfyLimit = 2, WelfareValue = 70 }
            };
            Enter(lstPlan, new Sale(1, 10, 1) { BrandId = 7, CategoryCode = "09" });
            Enter(lstPlan, new Sale(2, 10, 1) { BrandId = 7, CategoryCode = "0101" });
            Enter(lstPlan, new Sale(3, 10, 1) { BrandId = 8, CategoryCode = "0102" });

            Assert.Equal(new[] { 9m, 7m, 7m }, _lstSale.Select(f => f.Price));
        }

        /// <summary>
        /// With IsPromotionQtyNsNz the line is split into unit lines, and the discount starts at
        /// the threshold's unit: 3 units give two at 10 and one at 8. 3.5 units split into a 0.5
        /// remainder first and three whole units, the last two at 8. Under AllItem the forbidding
        /// item 2 line keeps 10 and does not count toward the threshold, since only item 1's third
        /// unit is discounted.
        /// </summary>
        [Theory]
        [InlineData(PromotionSheetRangeFlag.Item, 3, false, "1 10 10|1 10 10|1 8 8")]
        [InlineData(PromotionSheetRangeFlag.Item, 3.5, false, "0.5 10 5|1 10 10|1 8 8|1 8 8")]
        [InlineData(PromotionSheetRangeFlag.AllItem, 3, true, "1 10 10|1 10 10|1 10 10|1 8 8")]
        public void QntySpecDiscount_SplitIntoUnitsKeepsFirstUnitsAtFullPrice(PromotionSheetRangeFlag rangeFlag, double qty, bool lineForbiddingPromotionFirst, string lines)
        {
            PromotionParams.Current.IsPromotionQtyNsNz = true;
            try
            {
                var lstPlan = new List<PromotionWorking> { new PromotionWorking { Id = 1, SheetNo = "Q", ModeType = PosDiscountType.QuantityTime, RangeFlag = rangeFlag, ItemId = 1, SatisfyLimit = 3, WelfareValue = 80 } };
                if (lineForbiddingPromotionFirst)
                {
                    Enter(lstPlan, new Sale(2, 10, 1) { AllowPromotion = false });
                }
                Enter(lstPlan, new Sale(1, 10, (decimal)qty));

                Assert.Equal(lines, string.Join("|", _lstSale.Select(f => string.Format("{0:0.##} {1:0.##} {2:0.##}", f.Qty, f.Price, f.Amount))));
            }
            finally
            {
                PromotionParams.Current.IsPromotionQtyNsNz = false;
            }
        }

        /// <summary>
        /// The threshold types and AmountNoLessThan, each over the whole order with limit 1, leave
        /// the line as entered in item-level runs: price 10, amount 20, type Default.
        /// </summary>
        [Fact]
        public void TypesThatComputeNothing_RunAndChangeNothing()
        {
            var lstPlan = new[] { 0x3c, 0x3d, 0x3e, 0x3f, 0x40, 0x41, 80, (int)PosDiscountType.AmountNoLessThan }
                .Select(f => new PromotionWorking { Id = f, SheetNo = "X", ModeType = (PosDiscountType)f, RangeFlag = PromotionSheetRangeFlag.All, SatisfyLimit = 1, WelfareValue = 50 }).ToList();
            Enter(lstPlan, new Sale(1, 10, 2));

            var sale = _lstSale.Single();
            Assert.Equal(new object[] { 10m, 20m, PosDiscountType.Default }, new object[] { sale.Price, sale.Amount, sale.DiscountType });
        }

        /// <summary>
        /// With false, only Amount is recomputed, 8 × 2 = 16, and the type and sheet stay. With
        /// true, the line goes back to OriginalPrice 10, amount 20, type Default and a cleared
        /// sheet number.
        /// </summary>
        [Fact]
        public void ComputeFilished_RollsBackOrOnlyRecomputesAmount()
        {
            var sale = new Sale(1, 10, 2) { Price = 8, Amount = 0, DiscountType = PosDiscountType.SpecPrice, DiscountSheetNo = "P1" };
            PromotionBase.ComputeFilished(sale, false);
            Assert.Equal(new object[] { 8m, 16m, PosDiscountType.SpecPrice, "P1" }, new object[] { sale.Price, sale.Amount, sale.DiscountType, sale.DiscountSheetNo });

            PromotionBase.ComputeFilished(sale, true);
            Assert.Equal(new object[] { 10m, 20m, PosDiscountType.Default, "" }, new object[] { sale.Price, sale.Amount, sale.DiscountType, sale.DiscountSheetNo });
        }
    }
}
