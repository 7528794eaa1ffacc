namespace Jalnotec.Commerce.API.Services.Messages
{
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// The current session changed (sign-in, bill-to/ship-to, language...); content depending on it should reload.
    /// </summary>
    public class SessionChangedMessage : MvxMessage
    {
        public SessionChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
