namespace Jalnotec.Commerce.Core.Extensions
{
    using System;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;

    public static class UrlStringExtensions
    {
        public static string MakeValidUrl(this string urlString)
        {
            if (!string.IsNullOrEmpty(urlString))
            {
                if (!urlString.StartsWith("http", StringComparison.Ordinal))
                {
                    urlString = "https://" + urlString;
                }

                urlString = Uri.EscapeUriString(urlString);
            }

            if (Uri.IsWellFormedUriString(urlString, UriKind.Absolute))
            {
                return urlString;
            }

            return null;
        }

        public static string MakeSimpleUrl(this string urlString)
        {
            if (!string.IsNullOrEmpty(urlString))
            {
                if (urlString.Contains("https://"))
                {
                    urlString = urlString.Replace("https://", string.Empty);
                }
                else if (urlString.Contains("http://"))
                {
                    urlString = urlString.Replace("http://", string.Empty);
                }

                if (urlString.StartsWith("www."))
                {
                    urlString = urlString.Remove(0, "www.".Length);
                }

                urlString = Uri.EscapeUriString(urlString);
            }

            return urlString;
        }

        /// <summary>
        /// Empty input gives the platform's not-found image path, or empty text when
        /// useNotImageImage is false.
        /// </summary>
        public static string MakeImageUrl(this string imagePath, bool useNotImageImage = true)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                return useNotImageImage ? Mvx.IoCProvider.Resolve<IPlatformService>().ImageNotFoundImagePath : string.Empty;
            }

            if (imagePath.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
            {
                return imagePath;
            }

            if (imagePath.StartsWith("/", StringComparison.CurrentCultureIgnoreCase))
            {
                imagePath = imagePath.Substring(startIndex: 1, imagePath.Length - 1);
            }

            return Mvx.IoCProvider.Resolve<IClientService>().Url.AbsoluteUri + imagePath;
        }

        public static string MakeAbsoluteUrl(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            if (path.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) || path.StartsWith("www.", StringComparison.CurrentCultureIgnoreCase))
            {
                return path;
            }

            if (path.StartsWith("/", StringComparison.CurrentCultureIgnoreCase))
            {
                path = path.Substring(startIndex: 1, path.Length - 1);
            }

            return Mvx.IoCProvider.Resolve<IClientService>().Url.AbsoluteUri + path;
        }
    }
}
