namespace MellaFen.WebApi.Client.Common
{
    /// <summary>
    /// The spend-based promotions offered at checkout, in the order they run. Each member is the
    /// name of a class in MellaFen.Promotion.Pro that PromotionFactory.MachiningBeforeAccount
    /// creates.
    /// </summary>
    public enum ACCPromotionType
    {
        PromotionsCostOverSpecPrice,
        PromotionsCostMMinusN,
        PromotionsCostMAddNSendItem,
        PromotionsOverQntySendPresent
    }
}
