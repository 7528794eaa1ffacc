/*
 * Describes a titled menu of items with a selected item and a dismiss callback, displayed through
 * IPlatformService.DisplayToolMenu.
 */
namespace Jalnotec.Commerce.Core.Helpers
{
    using System;
    using System.Collections.Generic;

    public interface IToolMenu
    {
        string Title { get; set; }

        IList<IToolMenuItem> Items { get; set; }

        void Select(int index);

        IToolMenuItem Selected { get; set; }

        Action OnDismissHandler { get; set; }
    }
}
