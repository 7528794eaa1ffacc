/*
 * Flattens a grouped list view model into one ordered list of cell models for a flat list. The
 * order is the optional header, then for each section a title row, its cells and an optional
 * footer row, then the optional overall footer. Each entry wraps a view model, a group title or a
 * footer flag.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Jalnotec.Commerce.Core.ViewModels;
    using MvvmCross.Converters;

    public class ListViewGroupValueConverter : MvxValueConverter<ListViewGroupViewModel, List<FlatListCellViewModel>>
    {
        protected override List<FlatListCellViewModel> Convert(ListViewGroupViewModel value, Type targetType, object parameter, CultureInfo culture)
        {
            var viewModels = new List<FlatListCellViewModel>();

            // A null input yields an empty list rather than null, so the binding always receives a
            // collection.
            if (value == null)
            {
                return viewModels;
            }

            if (value.HeaderViewModel != null)
            {
                viewModels.Add(new FlatListCellViewModel { ViewModel = value.HeaderViewModel });
            }

            if (value.SectionViewModels != null)
            {
                foreach (var group in value.SectionViewModels)
                {
                    // Each section's title row is added even when the section has no cells. Such a
                    // section then skips both its cells and its footer row.
                    viewModels.Add(new FlatListCellViewModel { GroupTitle = group.GroupTitle });

                    if (group?.Cells == null)
                    {
                        continue;
                    }

                    foreach (var viewModel in group.Cells)
                    {
                        viewModels.Add(new FlatListCellViewModel { ViewModel = viewModel });
                    }

                    // The footer entry carries no view model, only the IsFooter flag.
                    if (group.HasFooter)
                    {
                        viewModels.Add(new FlatListCellViewModel { IsFooter = true });
                    }
                }
            }

            if (value.FooterViewModel != null)
            {
                viewModels.Add(new FlatListCellViewModel { ViewModel = value.FooterViewModel });
            }

            return viewModels;
        }
    }
}
