/*
 * Starts MvvmCross with Setup and CoreApp, opens a "Startup" profiler span, and keeps the
 * application context in a static field.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross.Platforms.Android.Views;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Utils;

namespace Jalnotec.Commerce.Droid
{
    [Application]
    public class MainApplication : MvxAndroidApplication<Setup, CoreApp>
    {
        public static Context Context;

        public MainApplication(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Profiler.Start("Startup");
            // Context stays null until Android builds this application object.
            Context = ApplicationContext;
        }
    }
}
