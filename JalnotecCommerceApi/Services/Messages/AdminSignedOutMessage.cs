namespace Jalnotec.Commerce.API.Services.Messages
{
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// The content administrator signed out; preview content is no longer available.
    /// </summary>
    public class AdminSignedOutMessage : MvxMessage
    {
        public AdminSignedOutMessage(object sender)
            : base(sender)
        {
        }
    }
}
