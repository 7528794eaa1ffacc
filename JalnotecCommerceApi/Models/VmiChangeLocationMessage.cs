namespace Jalnotec.Commerce.API.Models
{
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// Published when the current VMI location changes, so what shows that location reloads.
    /// </summary>
    public class VmiChangeLocationMessage : MvxMessage
    {
        public VmiChangeLocationMessage(object sender, VmiLocationModel vmiLocation = null)
            : base(sender)
        {
            VmiLocation = vmiLocation;
        }

        public VmiLocationModel VmiLocation { get; }
    }
}
