// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
namespace MvvmCross.UI
{
    public enum MvxVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
