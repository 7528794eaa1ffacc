/*
 * Accumulates name=value pairs in one StringBuilder, starting with "?" for the first kept pair and
 * "&" after it. Its ToString is therefore ready to append directly to a path. Each typed overload
 * turns its value into culture-invariant text, or null when absent, and defers to the string
 * overload. That overload drops null and empty values and escapes the rest.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Builds the query string of the catalog services' GET urls; empty values are left out.
    /// </summary>
    internal class CatalogQueryString
    {
        private readonly StringBuilder builder = new StringBuilder();

        public CatalogQueryString Add(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The separator depends only on the builder's length. For example,
                // Add("a","1").Add("b",null).Add("c","2") gives "?a=1&c=2". Names are appended
                // unescaped.
                builder.Append(builder.Length == 0 ? "?" : "&")
                    .Append(name)
                    .Append('=')
                    .Append(Uri.EscapeDataString(value));
            }

            return this;
        }

        public CatalogQueryString Add(string name, int value)
        {
            return Add(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public CatalogQueryString Add(string name, int? value)
        {
            return Add(name, value?.ToString(CultureInfo.InvariantCulture));
        }

        public CatalogQueryString Add(string name, double value)
        {
            // The "R" round-trip format with the invariant culture keeps a dot decimal point and
            // full precision; for example, 0.1 stays "0.1".
            return Add(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public CatalogQueryString Add(string name, bool? value)
        {
            return Add(name, value.HasValue ? (value.Value ? "true" : "false") : null);
        }

        public CatalogQueryString Add(string name, Guid? value)
        {
            return Add(name, value?.ToString());
        }

        /// <summary>Comma separated; null entries are skipped.</summary>
        public CatalogQueryString Add(string name, IEnumerable<Guid?> values)
        {
            // Values are joined with commas before escaping, so the commas reach the url as "%2C".
            // An empty or all-null list gives "", and the pair is dropped.
            return Add(name, values == null ? null : string.Join(",", values.Where(v => v.HasValue).Select(v => v.Value.ToString())));
        }

        /// <summary>Comma separated.</summary>
        public CatalogQueryString Add(string name, IEnumerable<string> values)
        {
            return Add(name, values == null ? null : string.Join(",", values.Where(v => !string.IsNullOrEmpty(v))));
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}
