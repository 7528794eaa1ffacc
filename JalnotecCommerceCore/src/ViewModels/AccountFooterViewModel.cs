/*
 * Bindable view model for the account screen footer. It exposes privacy policy and terms-of-use
 * links, each with text, a command and an availability flag, plus app version text with a tap
 * command. Every setter stores the value and raises PropertyChanged, even when the value is
 * unchanged. Nothing here fills these values or builds the commands, so callers must set them;
 * until then, text and commands are null and both flags are false.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
    public class AccountFooterViewModel : MvxViewModel
    {
        private string privacyPolicyText;
        /// <summary>
        /// Set from outside. A bound control gets null until a command is assigned, and reassigning
        /// the command raises PropertyChanged so bindings pick up the new one.
        /// </summary>
        private MvxCommand privacyPolicyCommand;
        /// <summary>
        /// Defaults to false, so a view bound to this flag treats the privacy policy link as
        /// unavailable until a caller turns it on.
        /// </summary>
        private bool isPrivacyPolicyAvailable;

        private string termsOfUseText;
        private MvxCommand termsOfUseCommand;
        private bool isTermsOfUseAvailable;

        private string appVersionText;
        /// <summary>
        /// Assigned by the owner of this view model, like the other commands.
        /// </summary>
        private MvxCommand versionTappedCommand;

        public string PrivacyPolicyText
        {
            get => privacyPolicyText;
            set
            {
                privacyPolicyText = value;
                RaisePropertyChanged(() => PrivacyPolicyText);
            }
        }

        public MvxCommand PrivacyPolicyCommand
        {
            get => privacyPolicyCommand;
            set
            {
                privacyPolicyCommand = value;
                RaisePropertyChanged(() => PrivacyPolicyCommand);
            }
        }

        public bool IsPrivacyPolicyAvailable
        {
            get => isPrivacyPolicyAvailable;
            set
            {
                isPrivacyPolicyAvailable = value;
                RaisePropertyChanged(() => IsPrivacyPolicyAvailable);
            }
        }

        public string TermsOfUseText
        {
            get => termsOfUseText;
            set
            {
                termsOfUseText = value;
                RaisePropertyChanged(() => TermsOfUseText);
            }
        }

        public MvxCommand TermsOfUseCommand
        {
            get => termsOfUseCommand;
            set
            {
                termsOfUseCommand = value;
                RaisePropertyChanged(() => TermsOfUseCommand);
            }
        }

        public bool IsTermsOfUseAvailable
        {
            get => isTermsOfUseAvailable;
            set
            {
                isTermsOfUseAvailable = value;
                RaisePropertyChanged(() => IsTermsOfUseAvailable);
            }
        }

        public string AppVersionText
        {
            get => appVersionText;
            set
            {
                appVersionText = value;
                RaisePropertyChanged(() => AppVersionText);
            }
        }

        public MvxCommand VersionTappedCommand
        {
            get => versionTappedCommand;
            set
            {
                versionTappedCommand = value;
                RaisePropertyChanged(() => VersionTappedCommand);
            }
        }
    }
}
