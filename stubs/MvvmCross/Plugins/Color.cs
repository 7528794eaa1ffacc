// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// Converts a T to a System.Drawing.Color; the platform's binding turns that into its own
    /// colour.
    /// </summary>
    public abstract class MvxColorValueConverter<T> : MvxValueConverter<T, System.Drawing.Color>
    {
        protected override System.Drawing.Color Convert(T value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(value, parameter, culture);
        }

        /// <summary>
        /// A value that is not a T is converted as default(T).
        /// </summary>
        protected System.Drawing.Color Convert(object value, object parameter, CultureInfo culture)
        {
            return this.Convert(value is T typed ? typed : default(T), parameter, culture);
        }

        protected abstract System.Drawing.Color Convert(T value, object parameter, CultureInfo culture);
    }

    public static class MvxHexParser
    {
        /// <summary>
        /// Reads "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the '#' may be left out). Without an
        /// alpha part the colour is opaque. Null, empty or unreadable text gives black, so a missing
        /// colour from the store's content does not stop a screen.
        /// </summary>
        public static System.Drawing.Color ColorFromHexString(string hex)
        {
            var digits = (hex ?? string.Empty).Trim().TrimStart('#');
            if (digits.Length == 3 || digits.Length == 4)
            {
                var doubled = new char[digits.Length * 2];
                for (var i = 0; i < digits.Length; i++)
                {
                    doubled[2 * i] = digits[i];
                    doubled[(2 * i) + 1] = digits[i];
                }

                digits = new string(doubled);
            }

            if ((digits.Length != 6 && digits.Length != 8) ||
                !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return System.Drawing.Color.Black;
            }

            if (digits.Length == 6)
            {
                value |= 0xFF000000;
            }

            return System.Drawing.Color.FromArgb(unchecked((int)value));
        }
    }
}
