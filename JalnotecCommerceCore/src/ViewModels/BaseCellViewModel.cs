/*
 * Minimal MvvmCross view model with one settable text property, TestLabel, that does not raise
 * change notifications.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
    public class BaseCellViewModel : MvxViewModel
    {
        public string TestLabel { get; set; }
    }
}
