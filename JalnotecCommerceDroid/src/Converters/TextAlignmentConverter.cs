/*
 * Maps a text-alignment string from the view model to Android gravity flags, matching the value
 * case-insensitively.
 */
using System;
using Android.Views;
using MvvmCross.Converters;

namespace Jalnotec.Commerce.Droid.Converters
{ 
    public class TextAlignmentConverter : MvxValueConverter<string, GravityFlags>
    {        
        protected override GravityFlags Convert(string value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Null, empty or unknown values fall through to Start; for example "Right" is
            // lowercased to "right" and maps to End.
            switch (value?.ToLower())
            {
                case "center":
                    return GravityFlags.Center;
                case "right":
                    return GravityFlags.End;
                default:
                    return GravityFlags.Start;
            }
        }      
    }
}
