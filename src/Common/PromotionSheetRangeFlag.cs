namespace MellaFen.WebApi.Client.Common
{
    /// <summary>
    /// A plan's scope. All and AllItem name the whole order, Single and Item one item: each pair is
    /// one value, so a plan row is seen by every promotion type.
    /// </summary>
    public enum PromotionSheetRangeFlag
    {
        All = 0,
        AllItem = All,
        Brand = 1,
        Category = 2,
        Single = 3,
        Item = Single
    }
}
