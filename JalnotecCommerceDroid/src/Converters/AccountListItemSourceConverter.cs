/*
 * Builds the item list for an account screen's list binding. It returns a fresh observable
 * collection that holds every widget view model in its original order, followed by the footer view
 * model when the binding parameter is an AccountViewModel whose footer is not null.
 */
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using System;
using System.Globalization;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Widgets;

namespace Jalnotec.Commerce.Droid.Converters
{
    public class AccountListItemSourceConverter : MvxValueConverter<MvxObservableCollection<WidgetViewModel>, MvxObservableCollection<MvxViewModel>>
    {
        protected override MvxObservableCollection<MvxViewModel> Convert(MvxObservableCollection<WidgetViewModel> value, Type targetType, object parameter, CultureInfo culture)
        {
            var itemCollection = new MvxObservableCollection<MvxViewModel>();

            // A null source yields an empty collection with no footer, even when the parameter
            // carries one.
            if (value == null)
            {
                return itemCollection;
            }

            if (value != null)
            {
                itemCollection.AddRange(value);
            }

            if (parameter is AccountViewModel accountViewModel && accountViewModel.FooterViewModel != null)
            {
                itemCollection.Add(accountViewModel.FooterViewModel);
            }

            return itemCollection;
        }
    }
}
