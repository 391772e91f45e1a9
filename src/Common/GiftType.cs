namespace MellaFen.WebApi.Client.Common
{
    /// <summary>
    /// A bought line, or a gift added by a plan.
    /// </summary>
    public enum GiftType
    {
        Normal = 0,
        RuleSend = 1
    }
}
