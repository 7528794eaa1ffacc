// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverterLookup
    {
        /// <summary>
        /// The converter registered under the name, or null.
        /// </summary>
        IMvxValueConverter Find(string converterName);
    }

    /// <summary>
    /// Named value converters, as bindings name them in WithConversion("Name"): each concrete
    /// converter type of an added assembly with a parameterless constructor, named by its type
    /// name less an "Mvx" prefix and a "ValueConverter" or "Converter" suffix
    /// (NotConverter: "Not", MvxVisibilityValueConverter: "Visibility").
    /// </summary>
    public class MvxValueConverterRegistry : IMvxValueConverterLookup
    {
        private readonly Dictionary<string, IMvxValueConverter> converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwriteFrom(Assembly assembly)
        {
            var types = assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && typeof(IMvxValueConverter).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in types)
            {
                var name = type.Name.StartsWith("Mvx", StringComparison.Ordinal) ? type.Name.Substring(3) : type.Name;
                foreach (var suffix in new[] { "ValueConverter", "Converter" })
                {
                    if (name.EndsWith(suffix, StringComparison.Ordinal))
                    {
                        name = name.Substring(0, name.Length - suffix.Length);
                        break;
                    }
                }

                this.converters[name] = (IMvxValueConverter)Activator.CreateInstance(type);
            }
        }

        public IMvxValueConverter Find(string converterName)
        {
            return this.converters.TryGetValue(converterName, out var converter) ? converter : null;
        }
    }
}
