// Stands in for Mono.Android: Android.Content.PM (package manager, permissions, manifest enums).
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

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo();
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string LoadLabel(PackageManager pm)
        {
            return null;
        }
    }
}
