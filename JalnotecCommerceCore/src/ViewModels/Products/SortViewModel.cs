/*
 * Builds a sort menu from a list of sort options and forwards the user's choice. Callers set
 * AvailableSortOptions, CurrentlySelectedSortOption, SelectSortOptionCommand and OnDismissSort,
 * then call ShowSortMenu. ShowSortMenu builds a fresh ToolMenu from those current values on every
 * call and passes it to the platform service to show against the anchor view.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class SortViewModel : MvxViewModel
    {
        private readonly IPlatformService platformService;
        private List<SortOption> availableSortOptions;
        public List<SortOption> AvailableSortOptions
        {
            get => availableSortOptions;
            set
            {
                availableSortOptions = value;
                RaisePropertyChanged(() => AvailableSortOptions);
            }
        }

        private SortOption currentlySelectedSortOption;
        public SortOption CurrentlySelectedSortOption
        {
            get => currentlySelectedSortOption;
            set
            {
                currentlySelectedSortOption = value;
                RaisePropertyChanged(() => CurrentlySelectedSortOption);
            }
        }

        private MvxCommand<SortOption> selectSortOptionCommand;
        public MvxCommand<SortOption> SelectSortOptionCommand
        {
            get => selectSortOptionCommand;
            set
            {
                selectSortOptionCommand = value;
                RaisePropertyChanged(() => SelectSortOptionCommand);
            }
        }

        /// <summary>
        /// Read when the menu is built, so a handler assigned after ShowSortMenu does not reach a
        /// menu already shown.
        /// </summary>
        public Action OnDismissSort { get; set; }

        public SortViewModel(IPlatformService platformService)
        {
            this.platformService = platformService;
        }

        public void ShowSortMenu(object anchorView)
        {
            platformService.DisplayToolMenu(GenerateSortToolMenu(), anchorView);
        }

        private ToolMenu GenerateSortToolMenu()
        {
            var menu = new ToolMenu
            {
                Title = LocalizationExtensions.Localized(LocalizationConstants.Keyword.Sort),
                OnDismissHandler = OnDismissSort,
                Items = new List<IToolMenuItem>()
            };

            // A null option list yields a titled menu with no items.
            if (AvailableSortOptions != null)
            {
                for (var i = 0; i < AvailableSortOptions.Count; i++)
                {
                    var menuItem = new ToolMenuItem();
                    var option = AvailableSortOptions[i];

                    menuItem.Title = option.DisplayName;

                    // The check mark depends on equal SortType values. A current option whose
                    // SortType equals this option's gets " ✓" appended to this display name, even
                    // when it is a different SortOption instance.
                    if (currentlySelectedSortOption?.SortType != null && currentlySelectedSortOption.SortType.Equals(option.SortType))
                    {
                        menuItem.Title += " ✓";
                    }

                    // IsSelected instead compares the options themselves with ==, so it can be
                    // false while the check mark shows. If several items match, the last one
                    // becomes menu.Selected.
                    menuItem.IsSelected = currentlySelectedSortOption == option;
                    if (menuItem.IsSelected)
                    {
                        menu.Selected = menuItem;
                    }

                    // option is declared inside the loop, so each closure captures its own option.
                    // When no command is set, choosing the item does nothing.
                    menuItem.Action = () => { SelectSortOptionCommand?.Execute(option); };

                    menu.Items.Add(menuItem);
                }
            }

            return menu;
        }
    }
}
