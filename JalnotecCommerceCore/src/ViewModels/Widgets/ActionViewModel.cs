namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using System.Windows.Input;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using MvvmCross.ViewModels;

    /// <summary>
    /// One action of an actions widget: its title, optional icon and the command that runs it.
    /// </summary>
    public class ActionViewModel : MvxViewModel
    {
        private string title;

        public ActionViewModel(ActionsWidget.Action action)
        {
            this.Action = action;
        }

        public ActionsWidget.Action Action { get; }

        public ActionType Type => this.Action.Type;

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        /// <summary>
        /// Image path or URL from the content; null when the content gives none.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Set by the actions widget; runs this action.
        /// </summary>
        public ICommand SelectCommand { get; set; }
    }
}
