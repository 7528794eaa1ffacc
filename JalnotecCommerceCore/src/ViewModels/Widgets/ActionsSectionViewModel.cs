namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using MvvmCross.ViewModels;

    /// <summary>
    /// A group of actions shown together, as a list or as a grid, under an optional title.
    /// </summary>
    public class ActionsSectionViewModel : MvxViewModel
    {
        private string title;

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public ActionsWidgetLayout Layout { get; set; }

        public MvxObservableCollection<ActionViewModel> Actions { get; set; }
    }
}
