/*
 * Tells item promotions whether a member is present; tests expect MemberLimited then.
 */
namespace MellaFen.Promotion.Pro.Models
{
    public class PromotionAffect
    {
        public bool HasMember { get; set; }
    }
}
