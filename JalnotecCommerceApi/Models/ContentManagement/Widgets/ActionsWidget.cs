namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// A set of actions (links to app screens and account tasks) shown as a list or a grid.
    /// </summary>
    public class ActionsWidget : Widget
    {
        public string Title { get; set; }

        public ActionsWidgetLayout Layout { get; set; }

        public List<Action> Actions { get; set; }

        /// <summary>
        /// The actions are this widget's child widgets: the same list as Actions.
        /// </summary>
        [JsonIgnore]
        public List<Action> ChildWidgets
        {
            get => Actions;
            set => Actions = value;
        }

        /// <summary>
        /// One action. Title and Icon are optional; the app has a title for every type.
        /// </summary>
        public class Action : Widget
        {
            public ActionType Type { get; set; }

            public string Title { get; set; }

            public string Icon { get; set; }
        }
    }
}
