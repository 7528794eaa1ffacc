// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// The app-wide container. Tests may set a fresh MvxIoCContainer to start clean.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; set; } = new MvxIoCContainer();
    }
}
