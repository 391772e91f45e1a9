/*
 * Registers the buy-a-quantity-get-a-present promotion under discount type 0x3f with the given
 * plan selector, inheriting every computation from PromotionsCostOverBase.
 */
namespace MellaFen.Promotion.Pro
{
    using MellaFen.Promotion.Pro.Models;
    using MellaFen.WebApi.Client.Common;

    /// <summary>
    /// 买满数量送礼品
    /// </summary>
    public class PromotionsOverQntySendPresent : PromotionsCostOverBase
    {
        public PromotionsOverQntySendPresent(IPromotionWorkingSelect promotionSelected)
            : base((PosDiscountType)0x3f, promotionSelected)
        {
        }
    }
}
