// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Plugin.Visibility
{
    /// <summary>
    /// Converts a value to an MvxVisibility; the platform's binding turns that into its own
    /// visibility.
    /// </summary>
    public abstract class MvxVisibilityValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(value, parameter, culture);
        }

        protected abstract MvxVisibility Convert(object value, object parameter, CultureInfo culture);
    }
}
