namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// The session's fulfillment method (ship or pick up) changed. (In this namespace because its
    /// subscriber, the product list, finds it here.)
    /// </summary>
    public class SessionFulfillmentMethodUpdatedMessage : MvxMessage
    {
        public SessionFulfillmentMethodUpdatedMessage(object sender)
            : base(sender)
        {
        }
    }
}
