/*
 * Implements ISale for the example till and the tests as a plain set of properties that the
 * promotion classes read and rewrite. One constructor fills a full-price line, and FromItem builds
 * gift lines.
 */
using MellaFen.WebApi.Client.Common;
using MellaFen.WebApi.Client.Common.Models;

namespace Checkout
{
    /// <summary>
    /// The till's sale line.
    /// </summary>
    public class Sale : ISale
    {
        public long ItemId { get; set; }
        public long BrandId { get; set; }
        public long SalesmanId { get; set; }
        public string CategoryCode { get; set; }
        public string DiscountSheetNo { get; set; }
        public string Memo { get; set; }
        public short RowNo { get; set; }
        public decimal Qty { get; set; }
        public decimal Price { get; set; }
        public decimal OriginalPrice { get; set; }
        public decimal Amount { get; set; }
        public PosDiscountType DiscountType { get; set; }
        public PosDiscountType DiscountType1 { get; set; }
        public bool AllowPromotion { get; set; }
        public GiftType GiftType { get; set; }

        /// <summary>
        /// Leaves AllowPromotion false and every number at 0.
        /// </summary>
        public Sale()
        {
        }

        /// <summary>
        /// OriginalPrice starts equal to Price, so a new line counts as not below its original
        /// price. Amount is price times qty, e.g. 10 × 3 gives 30.
        /// </summary>
        public Sale(long itemId, decimal price, decimal qty)
        {
            ItemId = itemId;
            Price = price;
            OriginalPrice = price;
            Qty = qty;
            Amount = price * qty;
            AllowPromotion = true;
        }

        /// <summary>
        /// A gift line. This till keeps no price list, so a gift's own price is 0.
        /// </summary>
        public ISale FromItem(PromotionGift gift, decimal qty)
        {
            return new Sale(gift.ItemId, 0m, qty);
        }

        public object Clone()
        {
            // A shallow copy; every property is a value type or a string.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("item {0,-4} qty {1,-3} price {2,-7:0.00} amount {3,-7:0.00} {4} {5} {6}",
                ItemId, Qty, Price, Amount, DiscountType, DiscountSheetNo, GiftType);
        }
    }
}
