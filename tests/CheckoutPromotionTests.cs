/*
 * Checks the spend-based promotions through MachiningBeforeAccount with a scripted dialog. The
 * dialog counts how often it is shown, selects either every offered plan or none, and returns a
 * set answer. Assertions read the dialog's Lst for what was offered and the lines for what was
 * applied. xUnit builds a new class instance for each test, so every test starts with a fresh
 * dialog.
 */
using Checkout;
using MellaFen.Promotion.Pro;
using MellaFen.Promotion.Pro.Models;
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MellaFen.Promotion.Pro.Tests
{
    /// <summary>
    /// Spend-based promotions, run as the till runs them: MachiningBeforeAccount with its dialog.
    /// </summary>
    public class CheckoutPromotionTests
    {
        private class Dialog : IPromotionWorkingSelect
        {
            public DialogResult Answer = DialogResult.OK;
            public bool SelectAll = true;
            public int Shown;
            public List<PromotionWorking> Lst { get; set; }
            public List<PromotionWorking> SelectedLst { get; set; }
            public List<PromotionGift> SelectedGiftLst { get; set; }

            public DialogResult ShowDialog()
            {
                Shown++;
                // Selecting none leaves SelectedLst null, which stands for the cashier declining
                // even with an OK answer.
                SelectedLst = SelectAll ? Lst : null;
                return Answer;
            }
        }

        private readonly Dialog _dialog = new Dialog();

        /// <summary>
        /// Id is masterId × 1000 + satisfyLimit, e.g. master 1 with limit 100 gives 1100, so rows
        /// of one master with different limits get distinct Ids. Every row covers the whole order.
        /// </summary>
        private static PromotionWorking Plan(int modeType, decimal satisfyLimit, decimal welfareValue, long masterId = 1)
        {
            return new PromotionWorking { Id = masterId * 1000 + (long)satisfyLimit, MasterId = masterId, SheetNo = "S" + masterId, Name = "N" + masterId, ModeType = (PosDiscountType)modeType, RangeFlag = PromotionSheetRangeFlag.All, SatisfyLimit = satisfyLimit, WelfareValue = welfareValue };
        }

        /// <summary>
        /// Mode 0x3d needs 100 and takes 20 off, and the lines total 250. With MaxSatisfyRate 0, 20
        /// comes off for each full 100, so 40 is spread by line amount: 150 loses 24 to 126 and 100
        /// loses 16 to 84. With MaxSatisfyRate 1 only 20 comes off, 12 and 8.
        /// </summary>
        [Theory]
        [InlineData(0, 126, 84)]
        [InlineData(1, 138, 92)]
        public void CostMMinusN_SpreadsReductionForEachMultiple(int maxSatisfyRate, decimal amount1, decimal amount2)
        {
            var plan = Plan(0x3d, 100, 20);
            plan.MaxSatisfyRate = maxSatisfyRate;
            var lstSale = new List<Sale> { new Sale(1, 150, 1), new Sale(2, 100, 1) };
            PromotionFactory.MachiningBeforeAccount(new List<PromotionWorking> { plan }, lstSale, _dialog);

            Assert.Same(plan, _dialog.Lst.Single());
            Assert.Equal(new[] { amount1, amount2 }, lstSale.Select(f => f.Amount));
        }

        /// <summary>
        /// Mode 0x3e is an amount threshold that gives. Only presents of the selected master 5
        /// become lines. WelfareValue 30 over their 3 units prices each unit at 10, giving amounts
        /// 10 and 20, and each gift takes the first line's salesman.
        /// </summary>
        [Fact]
        public void CostMAddNSendItem_AddsGiftsOfTheSelectedMasterPricedFromWelfareValue()
        {
            var lstSale = new List<Sale> { new Sale(1, 150, 1) { SalesmanId = 9 } };
            _dialog.SelectedGiftLst = new List<PromotionGift>
            {
                new PromotionGift { MasterId = 5, ItemId = 900, Qty = 1 },
                new PromotionGift { MasterId = 5, ItemId = 901, Qty = 2 },
                new PromotionGift { MasterId = 6, ItemId = 902, Qty = 1 }
            };
            PromotionFactory.MachiningBeforeAccount(new List<PromotionWorking> { Plan(0x3e, 100, 30, 5) }, lstSale, _dialog);

            var gifts = lstSale.Skip(1).ToList();
            Assert.Equal(new[] { 900L, 901L }, gifts.Select(f => f.ItemId));
            Assert.All(gifts, f => Assert.Equal(new object[] { 10m, GiftType.RuleSend, 9L }, new object[] { f.Price, f.GiftType, f.SalesmanId }));
            Assert.Equal(new[] { 10m, 20m }, gifts.Select(f => f.Amount));
        }

        /// <summary>
        /// Mode 0x3f counts units. 4 units worth 400 miss the threshold of 5, and the dialog is
        /// never shown. 5 units worth 2.50 meet it, and the present is added at price 0 with the
        /// plan's sheet number.
        /// </summary>
        [Fact]
        public void OverQntySendPresent_CountsUnitsNotMoney()
        {
            var lstPlan = new List<PromotionWorking> { Plan(0x3f, 5, 0) };
            _dialog.SelectedGiftLst = new List<PromotionGift> { new PromotionGift { MasterId = 1, ItemId = 900, Qty = 1 } };
            var lstRich = new List<Sale> { new Sale(1, 100, 4) };
            PromotionFactory.MachiningBeforeAccount(lstPlan, lstRich, _dialog);
            Assert.Single(lstRich);
            Assert.Equal(0, _dialog.Shown);

            var lstSale = new List<Sale> { new Sale(1, 0.5m, 5) };
            PromotionFactory.MachiningBeforeAccount(lstPlan, lstSale, _dialog);
            var gift = lstSale[1];
            Assert.Equal(new object[] { 900L, 0m, 0m, GiftType.RuleSend, "S1" }, new object[] { gift.ItemId, gift.Price, gift.Amount, gift.GiftType, gift.DiscountSheetNo });
        }

        /// <summary>
        /// Cancel with every plan selected and OK with none selected both leave the line at 150
        /// after one showing.
        /// </summary>
        [Theory]
        [InlineData(DialogResult.Cancel, true)]
        [InlineData(DialogResult.OK, false)]
        public void CashierDeclines_NoLineChanges(DialogResult answer, bool selectAll)
        {
            _dialog.Answer = answer;
            _dialog.SelectAll = selectAll;
            var lstSale = new List<Sale> { new Sale(1, 150, 1) };
            PromotionFactory.MachiningBeforeAccount(new List<PromotionWorking> { Plan(0x3d, 100, 20) }, lstSale, _dialog);

            Assert.Equal(1, _dialog.Shown);
            Assert.Equal(new[] { 150m }, lstSale.Select(f => f.Amount));
        }

        /// <summary>
        /// Both rows belong to master 1, and each row also counts the lines in the other row's
        /// brand. So both measure 120 + 130 = 250 and both qualify, while item 3 has no brand and
        /// is in neither. Only the 200 row is kept, and its 50 off spread over 250 takes 24 from
        /// 120 and 26 from 130.
        /// </summary>
        [Fact]
        public void OptimalPlans_JoinRowsOfOneMasterAndKeepItsHighestThreshold()
        {
            var brand7 = Plan(0x3d, 100, 20);
            brand7.RangeFlag = PromotionSheetRangeFlag.Brand;
            brand7.BrandId = 7;
            var brand8 = Plan(0x3d, 200, 50);
            brand8.RangeFlag = PromotionSheetRangeFlag.Brand;
            brand8.BrandId = 8;
            var lstSale = new List<Sale> { new Sale(1, 120, 1) { BrandId = 7 }, new Sale(2, 130, 1) { BrandId = 8 }, new Sale(3, 100, 1) };
            PromotionFactory.MachiningBeforeAccount(new List<PromotionWorking> { brand7, brand8 }, lstSale, _dialog);

            Assert.Same(brand8, _dialog.Lst.Single());
            Assert.Equal(new[] { 96m, 104m, 100m }, lstSale.Select(f => f.Amount));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void OptimalPlans_SpecialPricedLinesCountOnlyWhenTheyJoinFull(bool isSpePriceJoinFull, bool offered)
        {
            PromotionParams.Current.IsSpePriceJoinFull = isSpePriceJoinFull;
            try
            {
                // The first line is at 80 against an original 100. Left out, only 50 counts, which
                // is short of 100. Let in, 80 + 50 = 130 qualifies.
                var lstSale = new List<Sale> { new Sale(1, 100, 1) { Price = 80, Amount = 80 }, new Sale(2, 50, 1) };
                PromotionFactory.MachiningBeforeAccount(new List<PromotionWorking> { Plan(0x3d, 100, 20) }, lstSale, _dialog);

                Assert.Equal(offered, _dialog.Lst != null && _dialog.Lst.Any());
            }
            finally
            {
                PromotionParams.Current.IsSpePriceJoinFull = false;
            }
        }

        /// <summary>
        /// CostOverSpecPrice is also run through its item-level Compute. It offers the plan in the
        /// dialog, yet it returns false and leaves the amount at 150.
        /// </summary>
        [Fact]
        public void CostOverSpecPrice_ComputeOffersPlansAndAppliesNothing()
        {
            var plan = Plan((int)PosDiscountType.CostOverSpecPrice, 100, 20);
            var lstSale = new List<Sale> { new Sale(1, 150, 1) };
            var applied = new PromotionsCostOverSpecPrice(_dialog).Compute(new List<PromotionWorking> { plan }, lstSale, lstSale[0], new PromotionAffect());

            Assert.False(applied);
            Assert.Equal(1, _dialog.Shown);
            Assert.Same(plan, _dialog.Lst.Single());
            Assert.Equal(150m, lstSale[0].Amount);
        }
    }
}
