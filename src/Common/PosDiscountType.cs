namespace MellaFen.WebApi.Client.Common
{
    /// <summary>
    /// Discount type stamped on a sale line. Default and Null mean no discount and are not above
    /// 0. The threshold types 0x3c to 0x41 and 80 are cast from their numbers by the promotion
    /// classes and have no name here.
    /// </summary>
    public enum PosDiscountType
    {
        Null = -1,
        Default = 0,
        SpecPrice = 1,
        Discount = 2,
        QntySpecPrice = 3,
        QuantityTime = 4,
        EvenPrice = 5,
        AmountNoLessThan = 6,
        CostOverSpecPrice = 7
    }
}
