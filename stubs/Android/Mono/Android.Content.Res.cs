// Stands in for Mono.Android: Android.Content.Res (resources and colour state lists) and the app's packed resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private readonly DisplayMetrics displayMetrics = new DisplayMetrics();

        public DisplayMetrics DisplayMetrics => this.displayMetrics;

        /// <summary>The string from the app's values/*.xml with the name the Resource class gives this id; empty when none.</summary>
        public string GetString(int id)
        {
            return ResourceTable.GetString(id) ?? string.Empty;
        }
    }

    /// <summary>
    /// The app's resources as the package holds them: the generated Resource class (found among the loaded
    /// assemblies, the Application's first) names each id, and the files are the project's Resources/ folder,
    /// copied beside the app's assembly at build time (ANDROID_STANDIN_RESOURCES names another folder).
    /// </summary>
    internal static class ResourceTable
    {
        private static readonly object Gate = new object();
        private static Type resourceClass;
        private static Dictionary<string, string> strings;

        public static Type ResourceClass
        {
            get
            {
                lock (Gate)
                {
                    return resourceClass ??= FindResourceClass();
                }
            }
        }

        public static string Folder
        {
            get
            {
                var fromEnvironment = Environment.GetEnvironmentVariable("ANDROID_STANDIN_RESOURCES");
                if (!string.IsNullOrEmpty(fromEnvironment))
                {
                    return fromEnvironment;
                }

                var beside = Path.Combine(Path.GetDirectoryName(ResourceClass.Assembly.Location) ?? string.Empty, "Resources");
                return Directory.Exists(beside) ? beside : Path.Combine(AppContext.BaseDirectory, "Resources");
            }
        }

        /// <summary>The field name of this id in Resource.{kind} (Layout, Id, String, Menu…), or null.</summary>
        public static string NameOf(string kind, int id)
        {
            return Constants(kind).FirstOrDefault(field => (int)field.GetRawConstantValue() == id)?.Name;
        }

        /// <summary>The id Resource.{kind}.{name} holds; 0 when there is none.</summary>
        public static int IdOf(string kind, string name)
        {
            var field = Constants(kind).FirstOrDefault(candidate => candidate.Name == name.Replace('.', '_'));
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        /// <summary>The root element of Resources/{folder}/{name of id in Resource.{kind}}.xml; throws when there is none.</summary>
        public static XElement LoadXml(string kind, string folder, int id)
        {
            var name = NameOf(kind, id);
            var path = name == null ? null : Path.Combine(Folder, folder, name + ".xml");
            if (path == null || !File.Exists(path))
            {
                throw new InvalidOperationException($"Resources$NotFoundException: no {folder} resource 0x{id:x8} ({name ?? "unknown id"}) under {Folder}.");
            }

            return XDocument.Load(path).Root;
        }

        /// <summary>
        /// An android: attribute of the app's AndroidManifest.xml (packed beside the Resources folder), on its root
        /// element or on the named child; null when there is none.
        /// </summary>
        public static string ManifestAttribute(string element, string name)
        {
            var path = Path.Combine(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Folder)) ?? string.Empty, "AndroidManifest.xml");
            var root = File.Exists(path) ? XDocument.Load(path).Root : null;
            var owner = element == null ? root : root?.Element(element);
            return (string)owner?.Attribute(XNamespace.Get("http://schemas.android.com/apk/res/android") + name);
        }

        public static string GetString(int id)
        {
            var name = NameOf("String", id);
            if (name == null)
            {
                return null;
            }

            lock (Gate)
            {
                if (strings == null)
                {
                    strings = new Dictionary<string, string>();
                    var values = Path.Combine(Folder, "values");
                    var files = Directory.Exists(values) ? Directory.GetFiles(values, "*.xml") : new string[0];
                    foreach (var element in files.SelectMany(file => XDocument.Load(file).Root.Elements("string")))
                    {
                        strings[((string)element.Attribute("name")).Replace('.', '_')] = element.Value;
                    }
                }

                return strings.TryGetValue(name, out var value) ? value : null;
            }
        }

        private static IEnumerable<FieldInfo> Constants(string kind)
        {
            var nested = ResourceClass.GetNestedType(kind);
            return nested == null
                ? Enumerable.Empty<FieldInfo>()
                : nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(field => field.IsLiteral && field.FieldType == typeof(int));
        }

        private static Type FindResourceClass()
        {
            var application = Android.App.Application.Context.GetType().Assembly;
            var assemblies = new[] { application }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly != application));
            foreach (var assembly in assemblies)
            {
                if (assembly.IsDynamic || assembly == typeof(ResourceTable).Assembly)
                {
                    continue;
                }

                Type found = null;
                try
                {
                    found = assembly.GetExportedTypes().FirstOrDefault(type => type.Name == "Resource" && type.GetNestedType("Layout") != null);
                }
                catch (Exception)
                {
                    // An assembly whose types cannot be loaded holds no Resource class.
                }

                if (found != null)
                {
                    return found;
                }
            }

            throw new InvalidOperationException("The app's Resource class is not loaded.");
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] states;
        private readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states;
            this.colors = colors;
        }

        public static ColorStateList ValueOf(Color color)
        {
            return new ColorStateList(new[] { new int[0] }, new[] { (int)color });
        }

        public ColorStateList WithAlpha(int alpha)
        {
            var faded = new int[this.colors.Length];
            for (var i = 0; i < faded.Length; i++)
            {
                faded[i] = (this.colors[i] & 0x00FFFFFF) | ((alpha & 0xFF) << 24);
            }

            return new ColorStateList(this.states, faded);
        }
    }
}
