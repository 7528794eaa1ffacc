/*
 * Holds the bindable state of a saved-order detail footer: two commands supplied from outside, two
 * button titles and a flag, with each title and the flag raising a change notification when set.
 */
using System.Windows.Input;

using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
    public class SavedOrdersDetailFooterViewModel : MvxViewModel
    {
        /// <summary>
        /// No command is created here, so each stays null until it is assigned from outside.
        /// </summary>
        public ICommand DeleteSavedOrderCommand { get; set; }

        public ICommand PlaceSavedOrderCommand { get; set; }

        private string deleteSavedOrderTitle;
        public string DeleteSavedOrderTitle
        {
            get => deleteSavedOrderTitle;
            // Notifies on every assignment, even when the new value equals the old one.
            set { deleteSavedOrderTitle = value; RaisePropertyChanged(() => DeleteSavedOrderTitle); }
        }

        private string placeSavedOrderTitle;
        public string PlaceSavedOrderTitle
        {
            get => placeSavedOrderTitle;
            set { placeSavedOrderTitle = value; RaisePropertyChanged(() => PlaceSavedOrderTitle); }
        }

        private bool noCartFound;
        public bool NoCartFound
        {
            get => noCartFound;
            set { noCartFound = value; RaisePropertyChanged(() => NoCartFound); }
        }
    }
}
