using MellaFen.WebApi.Client.Common.Models;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MellaFen.Promotion.Pro.Models
{
    /// <summary>
    /// The cashier's selection dialog, handed in by the till (a Form implements it).
    /// </summary>
    public interface IPromotionWorkingSelect
    {
        /// <summary>
        /// The plans offered.
        /// </summary>
        List<PromotionWorking> Lst { get; set; }
        List<PromotionWorking> SelectedLst { get; }
        List<PromotionGift> SelectedGiftLst { get; }
        DialogResult ShowDialog();
    }
}
