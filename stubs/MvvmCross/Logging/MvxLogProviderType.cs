// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
namespace MvvmCross.Logging
{
    /// <summary>
    /// Which logger the setup plugs in; this stand-in logs nothing, whatever is chosen.
    /// </summary>
    public enum MvxLogProviderType
    {
        None
    }
}
