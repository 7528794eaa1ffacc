/*
 * Keeps its own record of shown fragments so that back navigation works separately for each
 * bottom-navigation tab. Fragments hosted by the main view model go onto a stack for the current
 * tab. Fullscreen fragments and search-hosted fragments go onto one shared overlay stack above the
 * tabs. Each show passes through PerformShowFragmentTransaction, which replaces the container
 * content and pushes a wrapper. Back steps go through PopFromFragmentStack, which unwinds the
 * overlay first, then the tab stack, then earlier tabs in the order they were chosen, and finally
 * moves the app to the background. ResetFragmentStacks clears this record when the main activity
 * is shown or when a request carries "ResetStack".
 */
using Android.Content;
using Android.OS;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Droid.Fragments.QuickOrder;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Jalnotec.Commerce.Droid.Presenters
{
    public class TabbedAppCompatViewPresenter : MvxAndroidViewPresenter
    {
        /// <summary>
        /// Fragments shown for each tab id, with the newest on top. A stack is only ever added here
        /// together with a push, and pops always leave the bottom fragment in place, so every
        /// stored stack holds at least one entry.
        /// </summary>
        private Dictionary<int, Stack<JalnotecFragment>> tabStacks;
        /// <summary>
        /// Overlay fragments drawn above the current tab. While this stack is non-empty, back steps
        /// take from it before touching any tab stack.
        /// </summary>
        private Stack<JalnotecFragment> fullscreenStack;
        /// <summary>
        /// The tab whose stack receives new main-hosted fragments. It starts at the default 0 and
        /// becomes MenuOptions.NONE after a reset that keeps no fragment.
        /// </summary>
        private int currentTabId;
        /// <summary>
        /// Tabs in the order they were last shown, with the most recent last and each id at most
        /// once. Back navigation walks this list from its end.
        /// </summary>
        private LinkedList<int> tabClickOrder;
        /// <summary>
        /// Resolved from the IoC container on first use, in SwitchToPreviousTab.
        /// </summary>
        private IPlatformService platformService;

        public TabbedAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
            this.tabStacks = new Dictionary<int, Stack<JalnotecFragment>>();
            this.fullscreenStack = new Stack<JalnotecFragment>();
            this.tabClickOrder = new LinkedList<int>();
        }

        protected override async Task<bool> ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // Showing the main activity starts tab navigation afresh, so the stacks are cleared
            // before the base presenter opens it.
            if (request.ViewModelType == typeof(MainViewModel))
                this.ResetFragmentStacks();

            return await base.ShowActivity(view, attribute, request);
        }

        /// <summary>
        /// A view model shown as the root (the "Root" presenter value) starts a new task, so the
        /// activities before it are closed.
        /// </summary>
        protected override Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            var intent = base.CreateIntentForRequest(request);
            if (request.GetDesiredPresentationMode() == PresentationMode.Root)
                intent.SetFlags(intent.Flags | ActivityFlags.NewTask | ActivityFlags.ClearTask);

            return intent;
        }

        public override async Task<bool> Show(MvxViewModelRequest request)
        {
            // Only the presence of the "ResetStack" key matters; its value is ignored. The reset
            // happens before the base presenter dispatches the request.
            if (request.PresentationValues?.ContainsKey("ResetStack") == true)
                this.ResetFragmentStacks();

            return await base.Show(request);
        }

        protected override async Task<bool> CloseActivity(IMvxViewModel viewModel, MvxActivityPresentationAttribute attribute)
        {
            // Closing the main view model never finishes its activity. Instead it acts as one back
            // step through the fragment stacks, which may switch tab or move the app to the
            // background.
            if (viewModel is MainViewModel)
            {
                this.PopFromFragmentStack();
                return await Task.FromResult(true);
            }

            // While overlays exist, closing search removes the top overlay instead of the
            // activity. When the overlay stack is empty, the search activity is closed normally.
            if (viewModel is SearchViewModel && this.fullscreenStack.Count > 0)
            {
                this.PopFromFragmentStack();
                return await Task.FromResult(true);
            }

            return await base.CloseActivity(viewModel, attribute);
        }

        private int GetTabId(MvxViewModelRequest request)
        {
            // The "Tab" value must be an integer string; for example, "3" gives tab 3. int.Parse
            // throws FormatException on anything else, and requests without the key map to tab 0.
            if (request.PresentationValues?.ContainsKey("Tab") == true)
                return int.Parse(request.PresentationValues["Tab"]);

            return 0;
        }

        public override void RegisterAttributeTypes()
        {
            // The base registration runs first so that the standard attribute actions exist. The
            // two custom attribute types are then added and routed to this class's own show and
            // close methods.
            base.RegisterAttributeTypes();
            this.AttributeTypesToActionsDictionary.Add(
                typeof(BottomNavigationFragmentPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (Type view, IMvxPresentationAttribute attribute, MvxViewModelRequest request) =>
                    {
                        return this.ShowBottomNavigationFragment(view, (BottomNavigationFragmentPresentationAttribute)attribute, request);
                    },
                    CloseAction = (IMvxViewModel viewModel, IMvxPresentationAttribute attribute) =>
                    {
                        return this.CloseBottomNavigationFragment(viewModel, (BottomNavigationFragmentPresentationAttribute)attribute);
                    }
                });

            this.AttributeTypesToActionsDictionary.Add(
                typeof(FullscreenFragmentPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (Type viewType, IMvxPresentationAttribute attribute, MvxViewModelRequest request) =>
                    {
                        return this.ShowFullscreenFragment(viewType, (FullscreenFragmentPresentationAttribute)attribute, request);
                    },
                    CloseAction = (IMvxViewModel viewModel, IMvxPresentationAttribute attribute) =>
                    {
                        return this.CloseFullscreenFragment(viewModel, (FullscreenFragmentPresentationAttribute)attribute);
                    }
                });
        }

        protected override Task<bool> CloseFragment(IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            // The tracked stack is popped before the base presenter closes the fragment, so the
            // record matches the container for plain fragment attributes.
            this.PopFromFragmentStack();
            return base.CloseFragment(viewModel, attribute);
        }

        private Task<bool> CloseFullscreenFragment(IMvxViewModel viewModel, FullscreenFragmentPresentationAttribute attribute)
        {
            // For this view model with this flag set, all overlays are dropped at once rather than
            // one step, so the tab underneath shows directly.
            if (viewModel is BillToShipToViewModel billToShipToViewModel && billToShipToViewModel.WillNotReloadMainViewModelAfterSignIn)
            {
                this.ResetFullscreenStack();
                return Task.FromResult(true);
            }

            // Fullscreen closes never call the base close; the pop's own transaction removes the
            // fragment.
            this.PopFromFragmentStack();
            return Task.FromResult(true);
        }

        private Task<bool> CloseBottomNavigationFragment(IMvxViewModel viewModel, BottomNavigationFragmentPresentationAttribute attribute)
        {
            // This calls the base close directly, bypassing the CloseFragment override, so tab
            // stacks are not popped here.
            return base.CloseFragment(viewModel, attribute);
        }

        private Task<bool> ShowFullscreenFragment(Type view, FullscreenFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // A quick order screen that is already in the overlay stack is not shown a second
            // time; returning false reports the show as not handled.
            if (request != null && request.ViewModelType == typeof(QuickOrderViewModel) && this.fullscreenStack.FirstOrDefault(fr => fr.Fragment is QuickOrderFragment) != null)
                return Task.FromResult(false);

            // A fresh attribute replaces the incoming one, so every fullscreen fragment goes into
            // the same container. Because it is not cacheable, a new fragment is always created
            // rather than looked up by tag.
            var fullscreenAttribute = new FullscreenFragmentPresentationAttribute
            {
                ViewType = view,
                FragmentContentId = 2131296509,
                IsCacheableFragment = false
            };

            return this.ShowFragment(view, fullscreenAttribute, request);
        }

        private Task<bool> ShowBottomNavigationFragment(Type view, BottomNavigationFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // Re-selecting the current tab pops it to its root instead of showing anything; for
            // example, with currentTabId 2, a request with Tab "2" calls GoToRootOfFragmentStack.
            var tabId = this.GetTabId(request);
            if (this.currentTabId == tabId)
            {
                this.GoToRootOfFragmentStack();
                return Task.FromResult(true);
            }

            // This is set before ShowFragment because AddFragmentToStack pushes onto the stack of
            // currentTabId.
            this.currentTabId = tabId;

            // Show last fragment in the stack, if there is one.
            if (this.tabStacks.ContainsKey(this.currentTabId))
                this.ShowTopOfFragmentStack(request);
            else if (view != null && attribute != null && request != null)
                return this.ShowFragment(view, attribute, request);

            // If the tab has no stack and one of the arguments is null, the tab still becomes
            // current but nothing is shown.
            return Task.FromResult(true);
        }
        
        protected override void PerformShowFragmentTransaction(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            try
            {
                // The fragment's Java class name serves as the default tag and as the back-stack
                // entry name.
                var fragmentJavaName = attribute.ViewType.FragmentJavaName();
                var fragmentTag = attribute.Tag ?? fragmentJavaName;

                IMvxFragmentView fragmentView = null;
                // Only cacheable fragments are looked up by tag. A match reuses the existing
                // instance; otherwise a new fragment is created.
                if (attribute.IsCacheableFragment)
                    fragmentView = (IMvxFragmentView)fragmentManager.FindFragmentByTag(fragmentTag);

                if (fragmentView == null)
                    fragmentView = CreateFragment(fragmentManager, attribute, attribute.ViewType);

                var fragment = fragmentView.ToFragment();

                // The view model is assigned before the wrapper is built, because JalnotecFragment
                // copies ViewModel in its constructor.
                if (request is MvxViewModelInstanceRequest instanceRequest)
                    fragmentView.ViewModel = instanceRequest.ViewModelInstance;

                var arguments = new Bundle();
                // The serialized request goes into the fragment's arguments under a fixed key.
                var serializednavrequest = this.NavigationSerializer.Serializer.SerializeObject(request);
                arguments.PutString("__mvxViewModelRequest", serializednavrequest);
                if (fragment != null)
                {
                    // A reused fragment may already hold a bundle. Its contents are replaced in
                    // place, because Android's setArguments throws once the fragment's state has
                    // been saved.
                    if ((fragment.Arguments) == null)
                        fragment.Arguments = arguments;
                    else
                    {
                        fragment.Arguments.Clear();
                        fragment.Arguments.PutAll(arguments);
                    }
                }

                var content = new JalnotecFragment(fragmentView);
                var ft = fragmentManager.BeginTransaction();
                // The hooks run in this order: before-changing, the optional back-stack entry,
                // changing, replace, commit, then changed.
                this.OnBeforeFragmentChanging(ft, fragment, attribute, request);

                if (attribute.AddToBackStack)
                    ft.AddToBackStack(fragmentJavaName);

                this.OnFragmentChanging(ft, fragment, attribute, request);
                ft.Replace(attribute.FragmentContentId, content.Fragment, fragmentTag);
                // CommitAllowingStateLoss commits even after the activity has saved its state,
                // where Commit would throw. The cost is that this transaction can be lost on
                // restore.
                ft.CommitAllowingStateLoss();

                this.OnFragmentChanged(ft, fragment, attribute, request);

                // The container id is stored so that later pops and re-shows replace into the same
                // container.
                content.FragmentContentId = attribute.FragmentContentId;
                this.AddFragmentToStack(content, attribute);
            }
            catch (Exception ex)
            {
                // Failures are reported to the tracking service and rethrown. The stacks stay
                // unchanged in that case, because the push comes last.
                Mvx.IoCProvider.Resolve<ITrackingService>().TrackException(ex);
                throw;
            }
        }

        private void AddFragmentToStack(JalnotecFragment fragment, MvxFragmentPresentationAttribute attribute)
        {
            // Fullscreen attributes and search-hosted fragments share the overlay stack, and
            // main-hosted fragments go to the current tab. Any other fragment is not tracked at
            // all.
            if (attribute is FullscreenFragmentPresentationAttribute)
                this.fullscreenStack.Push(fragment);
            else if (attribute.ActivityHostViewModelType == typeof(SearchViewModel))
                this.fullscreenStack.Push(fragment);
            else if (attribute.ActivityHostViewModelType == typeof(MainViewModel))
            {
                var tabId = this.currentTabId;
                // With no current tab there is no stack to push to, so the tab order is left
                // unchanged too.
                if (tabId == (int)MenuOptions.NONE)
                    return;

                this.UpdateTabClickOrder(tabId);

                if (!this.tabStacks.ContainsKey(tabId))
                    this.tabStacks.Add(tabId, new Stack<JalnotecFragment>());

                this.tabStacks[tabId].Push(fragment);
            }
        }

        private void ShowTopOfFragmentStack(MvxViewModelRequest request)
        {
            var tabId = this.currentTabId;
            // The incoming view model is marked to skip loading, because the fragment shown is the
            // stored one, which keeps its own state.
            this.PreventViewModelLoading(request);
            this.UpdateTabClickOrder(tabId);

            // Peek cannot fail here because stored stacks are never empty. The stored fragment is
            // put back under its own tag, and nothing new is created.
            var fragment = this.tabStacks[tabId].Peek();
            var ft = CurrentFragmentManager.BeginTransaction();
            ft.Replace(fragment.FragmentContentId, fragment.Fragment, fragment.Fragment.Tag);
            ft.CommitAllowingStateLoss();
        }

        private void PreventViewModelLoading(MvxViewModelRequest request)
        {
            var vm = (request as MvxViewModelInstanceRequest)?.ViewModelInstance as ViewModelBase;
            if (vm != null)
                vm.SkipLoad = true;
        }

        private void PopFromFragmentStack()
        {
            var tabId = this.currentTabId;
            if (this.fullscreenStack.Count > 0)
            {
                var fragmentToRemove = this.fullscreenStack.Pop();
                JalnotecFragment fragmentToReplace = null;

                // If another overlay remains, it is replaced back into its container in the same
                // transaction that removes the top one.
                if (this.fullscreenStack.Count > 0)
                {
                    fragmentToReplace = this.fullscreenStack.Peek();
                }

                var ft = CurrentFragmentManager.BeginTransaction();
                ft.Remove(fragmentToRemove.Fragment);

                if (fragmentToReplace != null)
                {
                    ft.Replace(fragmentToReplace.FragmentContentId, fragmentToReplace.Fragment, fragmentToReplace.Fragment.Tag);
                }
                else if (tabId != (int)MenuOptions.NONE && this.tabStacks.ContainsKey(tabId) && this.tabStacks[tabId].Count > 0)
                {
                    // When the last overlay goes, the tab's top fragment has stayed in its
                    // container underneath, so it is only resumed rather than replaced. For
                    // example, with tab 1 holding [A,B] and overlay [F], F is removed and
                    // B.OnResume is called.
                    fragmentToReplace = this.tabStacks[tabId].Peek();
                    fragmentToReplace?.Fragment?.OnResume();
                }

                ft.CommitAllowingStateLoss();
                return;
            }

            if (tabId == (int)MenuOptions.NONE)
                return;

            if (!this.tabStacks.ContainsKey(tabId))
                return;

            // For example, [A,B,C] becomes [A,B] with B shown. A single-entry stack is never
            // popped, so the root fragment always stays.
            if (this.tabStacks[tabId].Count > 1)
            {
                var fragmentToRemove = this.tabStacks[tabId].Pop();
                var fragmentToReplace = this.tabStacks[tabId].Peek();

                var ft = CurrentFragmentManager.BeginTransaction();
                ft.Remove(fragmentToRemove.Fragment);
                ft.Replace(fragmentToReplace.FragmentContentId, fragmentToReplace.Fragment, fragmentToReplace.Fragment.Tag);
                ft.CommitAllowingStateLoss();
            }
            else if (this.tabClickOrder.Count > 1)
            {
                this.SwitchToPreviousTab();
            }
            else
                this.MinimizeApp();
        }

        private void GoToRootOfFragmentStack()
        {
            var tabId = this.currentTabId;
            if (tabId == (int)MenuOptions.NONE)
                return;

            if (!this.tabStacks.ContainsKey(tabId))
                return;

            // All fragments above the root are removed and the root is shown in one transaction. A
            // stack of one entry is left untouched.
            if (this.tabStacks[tabId].Count > 1)
            {
                var ft = CurrentFragmentManager.BeginTransaction();
                while (this.tabStacks[tabId].Count > 1)
                {
                    var lastFragment = this.tabStacks[tabId].Pop();
                    ft.Remove(lastFragment.Fragment);
                }

                var firstFragment = this.tabStacks[tabId].Peek();
                ft.Replace(firstFragment.FragmentContentId, firstFragment.Fragment, firstFragment.Fragment.Tag);
                ft.CommitAllowingStateLoss();
            }
        }
        
        private void MinimizeApp()
        {
            // MoveTaskToBack(true) sends the whole task to the background whether or not this
            // activity is its root; nothing is finished.
            this.CurrentActivity.MoveTaskToBack(true);
        }

        private void UpdateTabClickOrder(int tabId)
        {
            // For example, [1,2,3] with tab 2 becomes [1,3,2]. If the tab is already last, nothing
            // changes.
            if (this.tabClickOrder.Count == 0 || this.tabClickOrder.Last() != tabId)
            {
                this.tabClickOrder.Remove(tabId);
                this.tabClickOrder.AddLast(tabId);
            }
        }

        private void SwitchToPreviousTab()
        {
            if (this.platformService == null)
                this.platformService = Mvx.IoCProvider.Resolve<IPlatformService>();

            // This drops the current tab from the order. The caller only arrives here with at
            // least two entries, so a previous tab remains. The dropped tab's stack stays in
            // tabStacks.
            this.tabClickOrder.RemoveLast();
            var tabId = this.tabClickOrder.Last();

            // Stack.ToArray lists the top first, so Last() is the tab's root fragment. Its view
            // model type tells the platform service which tab to show.
            var stackFragmentToShow = this.tabStacks[tabId].ToArray().Last();
            this.platformService.ShowTab(stackFragmentToShow.ViewModel.GetType());
        }

        private void ResetFragmentStacks()
        {
            JalnotecFragment mainAppFragment = null;
            // The current tab's root fragment is kept only when it is the sole entry and its
            // activity is the one on top, which single top reuses (not one destroyed, or left
            // beneath a new one); deeper stacks are discarded entirely, and then no tab is current,
            // so the next tab request builds its root again.
            if (this.currentTabId != (int)MenuOptions.NONE && this.tabStacks.ContainsKey(this.currentTabId) && this.tabStacks[this.currentTabId].Count == 1 && this.tabStacks[this.currentTabId].Peek().Fragment.Activity == this.CurrentActivity && this.CurrentActivity != null)
                mainAppFragment = this.tabStacks[this.currentTabId].First();

            this.ResetFullscreenStack();

            this.tabStacks = new Dictionary<int, Stack<JalnotecFragment>>();
            this.tabClickOrder = new LinkedList<int>();

            if (mainAppFragment != null)
            {
                this.tabStacks.Add(this.currentTabId, new Stack<JalnotecFragment>());
                this.tabStacks[this.currentTabId].Push(mainAppFragment);
                // The kept fragment's view model is initialized and told it is appearing again, as
                // it would be after a fresh show.
                mainAppFragment.ViewModel.Initialize();
                mainAppFragment.ViewModel.ViewAppearing();
            }
            else
                this.currentTabId = (int)MenuOptions.NONE;
        }

        private void ResetFullscreenStack()
        {
            if (this.fullscreenStack != null && this.fullscreenStack.Count > 0)
            {
                // Without a fragment manager, the overlays are dropped from the record without a
                // removal transaction.
                var ft = this.CurrentFragmentManager?.BeginTransaction();
                if (ft != null)
                {
                    while (this.fullscreenStack.Count > 0)
                    {
                        var lastFragment = this.fullscreenStack.Pop();
                        if (lastFragment?.Fragment != null)
                            ft.Remove(lastFragment.Fragment);
                    }

                    ft.CommitAllowingStateLoss();
                }
            }

            this.fullscreenStack = new Stack<JalnotecFragment>();
        }
    }

    /// <summary>
    /// Wraps a shown fragment together with its container id and the view model it had when
    /// wrapped. ViewModel is a snapshot and does not follow later reassignments on the fragment
    /// view.
    /// </summary>
    public class JalnotecFragment
    {
        public int FragmentContentId;
        public IMvxFragmentView MvxFragmentView;
        public IMvxViewModel ViewModel;

        public JalnotecFragment(IMvxFragmentView fragmentView)
        {
            this.MvxFragmentView = fragmentView;
            this.ViewModel = fragmentView.ViewModel;
        }

        /// <summary>
        /// FragmentContentId stays 0 for wrappers built this way until a caller sets it.
        /// </summary>
        public JalnotecFragment(Fragment fragment, IMvxViewModel viewModel)
        {
            this.fragment = fragment;
            this.ViewModel = viewModel;
        }

        private Fragment fragment;
        public Fragment Fragment
        {
            // When the wrapper was built from an MvvmCross fragment view, the fragment comes from
            // that view and the setter's backing field is ignored.
            get { return this.MvxFragmentView != null ? this.MvxFragmentView.ToFragment() : this.fragment; }
            set { this.fragment = value; }
        }
    }
}
