namespace Jalnotec.Commerce.API.Services.Messages
{
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// The user was signed out: by their own choice, or because the server no longer accepts the
    /// token (IsRefreshTokenExpired).
    /// </summary>
    public class UserSignedOutMessage : MvxMessage
    {
        public UserSignedOutMessage(object sender, bool isRefreshTokenExpired)
            : base(sender)
        {
            IsRefreshTokenExpired = isRefreshTokenExpired;
        }

        public bool IsRefreshTokenExpired { get; }
    }
}
