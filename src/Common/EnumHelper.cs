using System;

namespace MellaFen.WebApi.Client.Common
{
    public static class EnumHelper
    {
        public static PLUPromotionType[] GetAllPLUPromotions()
        {
            return (PLUPromotionType[])Enum.GetValues(typeof(PLUPromotionType));
        }

        public static ACCPromotionType[] GetAllACCPromotions()
        {
            return (ACCPromotionType[])Enum.GetValues(typeof(ACCPromotionType));
        }

        /// <summary>
        /// Code of a threshold type. The first letter is F when the threshold is an amount (满额)
        /// and M when it is a quantity (买满数量); the second is S when the plan gives something
        /// (送) and R when it reduces (减). Any other type gives "".
        /// </summary>
        public static string PromotionTransNo(PosDiscountType discountType)
        {
            switch ((int)discountType)
            {
                case 0x3c:
                case 0x3e:
                case 0x40:
                    return "FS";
                case 0x3d:
                    return "FR";
                case 0x3f:
                    return "MS";
                case 0x41:
                    return "MR";
                default:
                    return "";
            }
        }
    }
}
