using System;

namespace MellaFen.WebApi.Client.Common.Models
{
    /// <summary>
    /// The till's sale line. The till implements it.
    /// </summary>
    public interface ISale : ICloneable
    {
        long ItemId { get; set; }
        long BrandId { get; set; }
        long SalesmanId { get; set; }
        string CategoryCode { get; set; }
        string DiscountSheetNo { get; set; }
        string Memo { get; set; }
        short RowNo { get; set; }
        decimal Qty { get; set; }
        decimal Price { get; set; }
        decimal OriginalPrice { get; set; }
        decimal Amount { get; set; }
        PosDiscountType DiscountType { get; set; }
        PosDiscountType DiscountType1 { get; set; }
        bool AllowPromotion { get; set; }
        GiftType GiftType { get; set; }

        /// <summary>
        /// A new line for a gift item.
        /// </summary>
        ISale FromItem(PromotionGift gift, decimal qty);
    }
}
