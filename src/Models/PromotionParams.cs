namespace MellaFen.Promotion.Pro.Models
{
    /// <summary>
    /// The settings in force. Both are false unless the till sets them.
    /// </summary>
    public class PromotionParams
    {
        public static PromotionParams Current { get; } = new PromotionParams();

        /// <summary>
        /// Lines already below their original price take part in spend-based plans.
        /// </summary>
        public bool IsSpePriceJoinFull { get; set; }
        /// <summary>
        /// Quantity discounts split lines into units and discount from the threshold's unit on.
        /// </summary>
        public bool IsPromotionQtyNsNz { get; set; }
    }
}
