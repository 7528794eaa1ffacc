/*
 * Bindable view model for the account screen header. It holds the title, sign-in button text,
 * signed-out info text, greeting, signed-in image, authentication flag and sign-in command. All
 * setters raise PropertyChanged. Setting IsAuthenticated also rebuilds the greeting from the
 * current session's first name, or clears it, so the greeting follows the signed-in state without
 * a separate call.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{   
    public class AccountHeaderViewModel : MvxViewModel
    {
        public AccountHeaderViewModel(ISessionService sessionService)
        {
            this.sessionService = sessionService;
        }

        /// <summary>
        /// Read only when IsAuthenticated is set to true, to get the user's first name.
        /// </summary>
        private readonly ISessionService sessionService;
        private string accountTitle;
        private string signInButtonText;
        private string notSignedInfoText;
        private string greetingText;
        private string signedInImage;
        private bool isAuthenticated;
        private MvxAsyncCommand signInCommand;

        public string AccountTitle
        {
            get => accountTitle;
            set
            {
                accountTitle = value;
                RaisePropertyChanged(() => AccountTitle);
            }
        }

        public string SignInButtonText
        {
            get => signInButtonText;
            set 
            {
                signInButtonText = value;
                RaisePropertyChanged(() => SignInButtonText);
            }
        }

        public string NotSignedInfoText
        {
            get => notSignedInfoText;
            set
            {
                notSignedInfoText = value;
                RaisePropertyChanged(() => NotSignedInfoText);
            }
        }

        public string GreetingText
        {
            get => greetingText;
            set
            {
                greetingText = value;
                RaisePropertyChanged(() => GreetingText);
            }
        }

        public string SignedInImage
        {
            get => signedInImage;
            set
            {
                signedInImage = value;
                RaisePropertyChanged(() => SignedInImage);
            }
        }

        /// <summary>
        /// Writes the greeting's backing field directly, not through the GreetingText setter, so
        /// this setter raises GreetingText's change event itself before IsAuthenticated's. The
        /// greeting is built from whatever session exists at the moment of the set; it does not
        /// update if the session changes later.
        /// </summary>
        public bool IsAuthenticated
        {
            get => isAuthenticated;
            set
            {
                isAuthenticated = value;
                if (value)
                {
                    var session = sessionService.CurrentSession;
                    // Joins the localized welcome word and the first name with ", ". If
                    // CurrentSession is null, the name part is empty and the text ends after the
                    // comma and space.
                    greetingText = $"{LocalizationExtensions.Localized(LocalizationConstants.Keyword.Welcome)}, {session?.FirstName}";
                }
                else
                {
                    // Signing out clears the greeting instead of leaving the old name in place.
                    greetingText = string.Empty;
                }
                RaisePropertyChanged(() => GreetingText);
                RaisePropertyChanged(() => IsAuthenticated);
            }
        }

        public MvxAsyncCommand SignInCommand
        {
            get => signInCommand;
            set
            {
                signInCommand = value;
                RaisePropertyChanged(() => SignInCommand);
            }
        }
    }
}
