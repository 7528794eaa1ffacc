/*
 * Chooses the display name for a product document. The choice follows an app configuration flag,
 * which is resolved from the MvvmCross IoC container on each conversion. A null document gives an
 * empty string.
 */
namespace Jalnotec.Commerce.Core.Converters
{
    using System;
    using System.Globalization;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;
    using MvvmCross.Converters;

    public class ProductDetailDocumentsNameValueConverter : MvxValueConverter<Document, string>
    {
        protected override string Convert(Document value, Type targetType, object parameter, CultureInfo culture)
        {
            var appConfigurationService = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            if (value == null)
            {
                return string.Empty;
            }

            // With the flag on, a non-empty description wins; otherwise the file path is returned
            // as it is.
            if (appConfigurationService.CustomUseDocumentDescriptionForName)
            {
                if (!string.IsNullOrEmpty(value.Description))
                {
                    return value.Description;
                }

                return value.FilePath;
            }

            // Otherwise the name and type are combined: name "Manual" with type "PDF" gives
            // "Manual (PDF)". A missing type gives the name alone, and a missing name gives the
            // type alone.
            if (value.DocumentType == null)
            {
                return value.Name;
            }

            return value.Name == null ? value.DocumentType : $"{value.Name} ({value.DocumentType})";
        }
    }
}
