/*
 * Holds the preformatted display texts for one recent bin note row, namely bin number, content,
 * update date, author and view label, each raising a property change when set, plus a command for
 * viewing the note.
 */
using System.Windows.Input;
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    public class RecentBinNoteItemWidgetViewModel : BaseCellViewModel
    {
        private string binNumber;
        private string content;
        private string updatedDate;
        private string updatedBy;
        private string viewNote;

        public string BinNumber
        {
            get => binNumber;
            set
            {
                binNumber = value;
                RaisePropertyChanged(() => BinNumber);
            }
        }

        public string Content
        {
            get => content;
            set
            {
                content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public string UpdatedDate
        {
            get => updatedDate;
            set
            {
                updatedDate = value;
                RaisePropertyChanged(() => UpdatedDate);
            }
        }

        public string UpdatedBy
        {
            get => updatedBy;
            set
            {
                updatedBy = value;
                RaisePropertyChanged(() => UpdatedBy);
            }
        }
        
        public string ViewNote
        {
            get => viewNote;
            set
            {
                viewNote = value;
                RaisePropertyChanged(() => ViewNote);
            }
        }

        /// <summary>
        /// Assigned by whoever creates the row and raises no change notification, so it has to be
        /// set before a cell binds to it.
        /// </summary>
        public ICommand ViewNoteCommand { get; set; }
    }
}
