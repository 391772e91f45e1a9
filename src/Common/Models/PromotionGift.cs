namespace MellaFen.WebApi.Client.Common.Models
{
    /// <summary>
    /// A present of a plan's master, as chosen in the selection dialog.
    /// </summary>
    public class PromotionGift
    {
        public long MasterId { get; set; }
        public long ItemId { get; set; }
        public decimal Qty { get; set; }
        public decimal BaseQty { get; set; }
    }
}
