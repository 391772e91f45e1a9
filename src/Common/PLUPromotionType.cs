namespace MellaFen.WebApi.Client.Common
{
    /// <summary>
    /// The item-level promotions, in the order they run. Each member is the name of a class in
    /// MellaFen.Promotion.Pro that PromotionFactory.MachiningAfterPLU creates.
    /// </summary>
    public enum PLUPromotionType
    {
        PromotionsSpecPrice,
        PromotionsQntySpecPrice,
        PromotionsEvenPrice,
        PromotionsSpecDiscount,
        PromotionsQntySpecDiscount,
        PromotionsCostOverSpecDiscount,
        PromotionsDiffQutyDiffDiscount,
        PromotionsOverMQutyMinusN,
        PromotionsCostMSendN,
        PromotionsCostMSendNCoupon
    }
}
