/*
 * Sort picker over the values of struct T, grouped by the group title SortOrderAttribute reports,
 * with one menu item per group. Each item toggles between two orders of its group. A selection
 * picks the item's primary order, or its opposite if the primary is already current. It then
 * raises SortSelected and rebuilds Items around the new current order. GetDisplayOptions builds
 * the items and also sets currentDisplayOption as a side effect, so Selected follows each rebuild.
 */
using Jalnotec.Commerce.API.Services.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalnotec.Commerce.Core.Helpers
{
    public class SortToolMenu<T> : IToolMenu where T : struct
    {
        /// <summary>
        /// Raised on each accepted selection with the chosen order. The value is null when a group
        /// with only one order is tapped again.
        /// </summary>
        public event SortSelectEventHandler<T> SortSelected;

        /// <summary>
        /// Full set of orders the groups are built from, kept so Items can be rebuilt after every
        /// selection.
        /// </summary>
        private readonly List<T> sortOrders;
        /// <summary>
        /// Backs Selected. GetDisplayOptions points it at the item holding the selected order, then
        /// the constructors reset it to Items[0].
        /// </summary>
        private IToolMenuItem currentDisplayOption;

        public Action OnDismissHandler { get; set; }

        public SortToolMenu(T selectedSortOrder)
        {
            // The constraint only requires a struct, so Enum.GetValues throws ArgumentException if
            // T is not an enum.
            sortOrders = Enum.GetValues(typeof(T)).Cast<T>().ToList();
            CurrentSortOrder = selectedSortOrder;
            Items = GetDisplayOptions(sortOrders, selectedSortOrder);
            // This overrides the option GetDisplayOptions marked as current, so Selected starts at
            // the first group. With no orders, Items is empty and this index throws.
            currentDisplayOption = Items[0];
        }

        public SortToolMenu(List<T> sortOrders, T selectedSortOrder)
        {
            this.sortOrders = sortOrders;
            CurrentSortOrder = selectedSortOrder;
            Items = GetDisplayOptions(this.sortOrders, selectedSortOrder);
            currentDisplayOption = Items[0];
        }

        /// <summary>
        /// Nullable although both constructors set it; SelectSort only ever replaces it with a
        /// non-null order.
        /// </summary>
        public T? CurrentSortOrder { get; protected set; }

        public string Title { get; set; }

        public IList<IToolMenuItem> Items { get; set; }

        public IToolMenuItem Selected
        {
            get => currentDisplayOption;
            // Anything that is not a DisplayOption<T>, including null, becomes null here and is
            // ignored by SelectSort.
            set => SelectSort(value as DisplayOption<T>);
        }

        public void Select(int index)
        {
            if (index < 0 || index >= Items.Count)
            {
                return;
            }

            var selectedDisplayOption = Items[index] as DisplayOption<T>;
            SelectSort(selectedDisplayOption);
        }

        private void SelectSort(DisplayOption<T> displayOption)
        {
            if (displayOption == null)
            {
                return;
            }

            if (displayOption.SortOrder == null)
            {
                return;
            }

            T? sortOrderToSelect;

            // Nullable Equals compares the underlying values. Example: a group holds A and B with
            // A current, so tapping chooses B. After the rebuild that group's primary is B and its
            // opposite is A, so the next tap returns to A.
            if (CurrentSortOrder.Equals(displayOption.SortOrder))
            {
                // For a group with only one order the opposite is null, so CurrentSortOrder stays
                // as it is while subscribers still receive null.
                sortOrderToSelect = displayOption.OppositeSortOrder;
            }
            else
            {
                sortOrderToSelect = displayOption.SortOrder;
            }

            displayOption.IsSelected = true;

            // Handlers run before CurrentSortOrder and Items change, so during the event the menu
            // still shows its previous state.
            SortSelected?.Invoke(this, sortOrderToSelect);

            if (Selected != null)
            {
                Selected.IsSelected = false;
            }

            if (sortOrderToSelect != null)
            {
                CurrentSortOrder = sortOrderToSelect;
            }

            if (CurrentSortOrder != null)
            {
                // Rebuilding replaces Items and, through GetDisplayOptions, currentDisplayOption,
                // so earlier item references go stale.
                Items = GetDisplayOptions(sortOrders, CurrentSortOrder.Value);
            }
        }

        private List<IToolMenuItem> GetDisplayOptions(List<T> availableSortOrders, T selectedSortOrder)
        {
            // One menu item is made per distinct group title among the available orders.
            var groupTitles = availableSortOrders.Select(SortOrderAttribute.GetSortOrderGroupTitle).Distinct().ToList();
            var displayOptions = new List<IToolMenuItem>();

            foreach (var groupTitle in groupTitles)
            {
                var displayOption = new DisplayOption<T>
                {
                    Title = groupTitle,
                    IsSelected = false
                };

                var sortOrders = availableSortOrders.Where(o => SortOrderAttribute.GetSortOrderGroupTitle(o).Equals(groupTitle)).ToList();

                foreach (var sortOrder in sortOrders)
                {
                    // First pass: if this group contains the selected order, the item takes that
                    // order's own title, is marked selected and uses it as primary.
                    if (!sortOrder.Equals(selectedSortOrder))
                    {
                        continue;
                    }

                    var displayTitle = SortOrderAttribute.GetSortOrderTitle(sortOrder);

                    displayOption.Title = displayTitle;
                    displayOption.IsSelected = true;
                    displayOption.SortOrder = sortOrder;
                    currentDisplayOption = displayOption;

                    break;
                }

                // Second pass fills in what is missing. A group without the selected order takes
                // its first member as primary, and the first member different from the primary
                // becomes the opposite. Example: for [Asc, Desc] with Desc selected, primary is
                // Desc and opposite is Asc. With neither selected, primary is Asc and opposite is
                // Desc. A single-member group keeps a null opposite.
                foreach (var sortOrder in sortOrders)
                {
                    if (displayOption.SortOrder == null)
                    {
                        displayOption.SortOrder = sortOrder;
                        continue;
                    }

                    if (displayOption.SortOrder.Equals(sortOrder))
                    {
                        continue;
                    }

                    displayOption.OppositeSortOrder = sortOrder;

                    break;
                }

                displayOptions.Add(displayOption);
            }

            return displayOptions;
        }
    }
}
