/*
 * Shared base for sign-in screens: once the view exists it sets up the toolbar and binds four
 * fragment properties to the view model. The privacy policy and terms texts are only stored.
 * Setting a non-empty information text rebuilds a centered, non-editable text block in which the
 * first occurrence of each of those two phrases becomes a tappable link. Tapping a link runs the
 * matching view model command, and any change of the loading flag dismisses the keyboard.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Java.Lang;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using System;
using static System.String;

namespace Jalnotec.Commerce.Droid.Fragments.Account
{
    public abstract class SignInBaseFragment<TViewModel> : BaseFragment<TViewModel> where TViewModel : SignInViewModelBase
    {
        private string informationText;
        private string privacyPolicyText;
        private string termsOfUseText;

        /// <summary>
        /// Passed to the toolbar in SetupToolbar and overridable by derived screens, while the
        /// cancel button is shown regardless.
        /// </summary>
        protected override bool HasBackButton => false;

        protected override ImageButton OverflowMenuButton => null;

        /// <summary>
        /// Write-only binding target. SetupInformationText reads the stored privacy and terms
        /// phrases, so both must already be set, non-null and contained in this text when a
        /// non-empty value arrives. A null or empty value only updates the field.
        /// </summary>
        public string InformationText
        {
            set
            {
                informationText = value;
                if(!IsNullOrEmpty(value))
                {
                    SetupInformationText();
                }
            }
        }

        public string PrivacyPolicyText
        {
            set
            {
                privacyPolicyText = value;
            }
        }

        public string TermsOfUseText
        {
            set
            {
                termsOfUseText = value;
            }
        }

        /// <summary>
        /// The bound value is ignored: every change the view model pushes, whether loading starts
        /// or ends, just hides the keyboard.
        /// </summary>
        public string IsLoading
        {
            set { DismissKeyboard(); }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();

            var bindingSet = this.CreateBindingSet<SignInBaseFragment<TViewModel>, SignInViewModelBase>();
            bindingSet.Bind(this).For(nameof(IsLoading))
                      .To(vm => vm.IsLoading);
            bindingSet.Bind(this).For(nameof(PrivacyPolicyText))
                      .To(vm => vm.PrivacyPolicyText);
            bindingSet.Bind(this).For(nameof(TermsOfUseText))
                      .To(vm => vm.TermsOfUseText);
            bindingSet.Bind(this).For(nameof(InformationText))
                      .To(vm => vm.InformationText);
            bindingSet.Apply();
        }

        private void SetupToolbar()
        {
            var toolbar = (SignInToolbar)View.FindViewById(2131297195);
            toolbar.HasBackButton = HasBackButton;
            toolbar.HasCancelButton = true;

            // A second binding set targets the toolbar: tapping cancel runs CancelCommand, and the
            // title and cancel label follow the view model.
            var bindingSet = this.CreateBindingSet<SignInBaseFragment<TViewModel>, SignInViewModelBase>();
            bindingSet.Bind(toolbar.cancelButton).To(vm => vm.CancelCommand);
            bindingSet.Bind(toolbar).For(nameof(SignInToolbar.ToolBarTitle)).To(vm => vm.Title);
            bindingSet.Bind(toolbar).For(nameof(SignInToolbar.CancelButtonTitle)).To(vm => vm.CancelButtonText);
            bindingSet.Apply();
        }

        private void SetupInformationText()
        {
            var editText = (EditText)View.FindViewById(2131297086);
            editText.Visibility = ViewStates.Visible;
            // Non-focusable, clickable and non-selectable, so taps reach the link spans through
            // LinkMovementMethod instead of opening the keyboard or starting a selection.
            editText.Focusable = false;
            editText.Clickable = true;
            editText.Background = null;
            editText.SetTextIsSelectable(false);
            editText.MovementMethod = LinkMovementMethod.Instance;

            var clickSpanPrivacyPolicyText = new SignInClicableSpan();
            clickSpanPrivacyPolicyText.Click += OnPrivacyPolicySelected;
            var clickSpanTermsOfUseText = new SignInClicableSpan();
            clickSpanTermsOfUseText.Click += OnTermsOfUseSelected;

            var spanChain = new SpannableStringBuilder(informationText);
            // Only the first ordinal match gets a span. Example: in "By continuing you accept the
            // Privacy Policy" the phrase "Privacy Policy" starts at 29, so the span covers 29 to
            // 43 (length 14). Exclusive bounds keep text inserted at either edge out of the link.
            spanChain.SetSpan(clickSpanPrivacyPolicyText, informationText.IndexOf(privacyPolicyText, StringComparison.Ordinal), informationText.IndexOf(privacyPolicyText, StringComparison.Ordinal) + privacyPolicyText.Length, SpanTypes.ExclusiveExclusive);
            spanChain.SetSpan(clickSpanTermsOfUseText, informationText.IndexOf(termsOfUseText, StringComparison.Ordinal), informationText.IndexOf(termsOfUseText, StringComparison.Ordinal) + termsOfUseText.Length, SpanTypes.ExclusiveExclusive);
            // Centers the whole text with one alignment span from 0 to its length.
            spanChain.SetSpan(new AlignmentSpanStandard(Android.Text.Layout.Alignment.AlignCenter), 0, informationText.Length, SpanTypes.ExclusiveExclusive);
            editText.SetText(spanChain, TextView.BufferType.Spannable);
        }

        private void OnPrivacyPolicySelected()
        {
            ViewModel.PrivacyPolicyCommand.Execute();
        }

        private void OnTermsOfUseSelected()
        {
            ViewModel.TermsOfUseCommand.Execute();
        }

        private class SignInClicableSpan : ClickableSpan
        {
            /// <summary>
            /// Assigned once per span in SetupInformationText, before the span is attached to the
            /// text.
            /// </summary>
            public Action Click;

            public override void OnClick(View widget)
            {
                Click();
            }

            /// <summary>
            /// Keeps the base link styling but recolors it to the app primary color and removes the
            /// underline.
            /// </summary>
            public override void UpdateDrawState(TextPaint ds)
            {
                base.UpdateDrawState(ds);
                ds.Color = AppColors.PrimaryColor.ToNativeColor();
                ds.UnderlineText = false;
            }
        }
    }
}
