/*
 * Patches or builds small HTML documents with HtmlAgilityPack, and tests strings for an https URL
 * or the "360" image type. StyleHtmlContent parses the given markup. It makes sure there is a head
 * holding a viewport meta tag and a body carrying fixed inline styles, then serializes the whole
 * tree. Image360HtmlContent builds a new document around a div of class Sirv pointing at the image
 * path. If anything throws, both HTML builders hand back their input unchanged.
 */
using System;
using HtmlAgilityPack;

namespace Jalnotec.Commerce.Core.Extensions
{
    public static class HttpStringExtensions
    {       
        public static string StyleHtmlContent(this string htmlContent)
        {
            // A null input gives back null, but an empty string is still parsed and wrapped.
            if (htmlContent == null)
            {
                return null;
            }

            try
            {
                var htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(htmlContent);

                // The absolute XPath only matches a head under a root html element, so for a bare
                // fragment a new head is prepended at document level, not inside any html element.
                var headNode = htmlDoc.DocumentNode.SelectSingleNode("/html/head");

                if (headNode == null)
                {
                    headNode = HtmlNode.CreateNode("<head></head>");
                    htmlDoc.DocumentNode.PrependChild(headNode);
                }

                // The relative "meta" path picks the first meta child of head, whatever its
                // purpose, and that existing tag is the one that gets the viewport attributes.
                var viewPortMetaNode = headNode.SelectSingleNode("meta");

                if (viewPortMetaNode == null)
                {
                    viewPortMetaNode = HtmlNode.CreateNode("<meta/>");
                    headNode.AppendChild(viewPortMetaNode);
                }

                viewPortMetaNode.Attributes.Add("name", "viewport");
                viewPortMetaNode.Attributes.Add("content", "width=device-width, initial-scale=1.0, shrink-to-fit=no");

                // As with head, a body not found at /html/body is appended at the document root,
                // after all existing content.
                var bodyNode = htmlDoc.DocumentNode.SelectSingleNode("/html/body");

                if (bodyNode == null)
                {
                    bodyNode = HtmlNode.CreateNode("<body></body>");
                    htmlDoc.DocumentNode.AppendChild(bodyNode);
                }

                bodyNode.Attributes.Add("style", "color: #666666; font-size:12; font-family:-apple-system, BlinkMacSystemFont, sans-serif; margin: 16px; padding: 0px;");

                // Serializing the document node emits the full modified tree, including any head
                // or body added at the root.
                return htmlDoc.DocumentNode.OuterHtml;
            }
            catch (Exception)
            {
                // If parsing or any node change throws, the untouched input is returned, so the
                // caller still gets its original markup.
                return htmlContent;
            }
        }

        public static bool CheckURLValid(this string source)
        {
            // Only an absolute URI with the https scheme passes. An absolute http address fails
            // the scheme check, and a relative path or null fails TryCreate and returns false.
            return Uri.TryCreate(source, UriKind.Absolute, out Uri uri) 
                   && uri.Scheme == Uri.UriSchemeHttps;
        }

        public static string Image360HtmlContent(this string imagePath)
        {
            // Null and empty both give an empty string, unlike StyleHtmlContent, which returns
            // null for null.
            if (string.IsNullOrEmpty(imagePath))
            {
                return string.Empty;
            }

            try
            {
                var htmlDoc = new HtmlDocument();
                var headNode = HtmlNode.CreateNode("<head><script src=\"https://scripts.sirv.com/sirv.js\"></script></head>");
                htmlDoc.DocumentNode.PrependChild(headNode);

                var viewPortMetaNode = HtmlNode.CreateNode("<meta/>");
                headNode.AppendChild(viewPortMetaNode);

                viewPortMetaNode.Attributes.Add("name", "viewport");
                viewPortMetaNode.Attributes.Add("content", "width=device-width, initial-scale=1.0, shrink-to-fit=no");

                var bodyNode = HtmlNode.CreateNode("<body></body>");
                htmlDoc.DocumentNode.AppendChild(bodyNode);

                // The path is placed verbatim inside the data-src attribute, followed by fixed
                // viewer options as a query string.
                var siveNode = HtmlNode.CreateNode("<div class=\"Sirv\" data-src=\"" + imagePath + "?fullscreen=false&spinOnAnyDrag=false\" data-mobile-options=\"spinOnAnyDrag:false;\"></div>");
                bodyNode.AppendChild(siveNode);

                return htmlDoc.DocumentNode.OuterHtml;
            }
            catch
            {
                // On failure the raw path comes back, not HTML.
                return imagePath;
            }
        }

        public static bool IsImage360(this string imageType)
        {
            // String.Equals with no comparer is an exact ordinal match, so "360" is true while "
            // 360", null and empty are false.
            return !string.IsNullOrEmpty(imageType) && imageType.Equals("360");
        }
    }
}
