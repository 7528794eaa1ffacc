// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Plugin.Visibility
{
    /// <summary>
    /// Converts a value to an MvxVisibility; the platform's binding turns that into its own
    /// visibility. Registered as "Visibility": visible for true, a non-empty text, a number
    /// other than 0 or any other object; collapsed for false, null, "" and 0.
    /// </summary>
    public class MvxVisibilityValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(value, parameter, culture);
        }

        protected virtual MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return IsTrue(value) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }

        protected static bool IsTrue(object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool flag:
                    return flag;
                case string text:
                    return text.Length > 0;
                case IConvertible number when number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal:
                    return number.ToDecimal(CultureInfo.InvariantCulture) != 0m;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Registered as "InvertedVisibility": collapsed where "Visibility" shows, visible where it
    /// collapses.
    /// </summary>
    public class MvxInvertedVisibilityValueConverter : MvxVisibilityValueConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return IsTrue(value) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }
    }
}
