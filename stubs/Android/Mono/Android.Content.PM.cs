// Stands in for Mono.Android: Android.Content.PM (package manager, permissions, manifest enums); the package's
// version and label come from the app's AndroidManifest.xml.
using Android.Content.Res;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }

    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera";

        /// <summary>The stand-in device reports no hardware features (camera scanning is a plain stand-in).</summary>
        public bool HasSystemFeature(string name)
        {
            return false;
        }

        /// <summary>The app's package: its version name as the manifest gives it.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = ResourceTable.ManifestAttribute(null, "versionName") };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>The application's label from the manifest, a @string/ label read from the app's strings.</summary>
        public string LoadLabel(PackageManager pm)
        {
            var label = ResourceTable.ManifestAttribute("application", "label");
            return label != null && label.StartsWith("@string/") ? ResourceTable.GetString(ResourceTable.IdOf("String", label.Substring(8))) : label;
        }
    }
}
