// Stands in for MvvmCross's Android presenter (MvvmCross.Platforms.Android.Presenters): finds the view and presentation of each request and records which view shows which view model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>
    /// One view showing one view model, as the presenter recorded it.
    /// </summary>
    public class MvxPresentedView
    {
        public MvxPresentedView(Type viewType, IMvxPresentationAttribute attribute, MvxViewModelRequest request, Type hostViewModelType)
        {
            this.ViewType = viewType;
            this.Attribute = attribute;
            this.Request = request;
            this.HostViewModelType = hostViewModelType;
        }

        public Type ViewType { get; }

        public Type ViewModelType => this.Request.ViewModelType;

        /// <summary>
        /// The view model navigation built, or null when the request carried none.
        /// </summary>
        public IMvxViewModel ViewModel => (this.Request as MvxViewModelInstanceRequest)?.ViewModelInstance;

        public IMvxPresentationAttribute Attribute { get; }

        public MvxViewModelRequest Request { get; }

        /// <summary>
        /// For a fragment: the view model type of the activity it is placed in (the attribute's
        /// host, else the activity on top when it was shown). Null for an activity.
        /// </summary>
        public Type HostViewModelType { get; }

        /// <summary>
        /// For an activity: the intent it is started with (CreateIntentForRequest).
        /// </summary>
        public Intent Intent { get; set; }

        public bool IsActivity => this.Attribute is MvxActivityPresentationAttribute;
    }

    /// <summary>
    /// Show looks up the view type of the request's view model (IMvxViewsContainer), reads the
    /// presentation attribute on it (an activity or fragment presentation when there is none) and
    /// runs the action registered for that attribute type or its nearest registered base type.
    /// The base actions record the view in PresentedViews; a shown fragment also goes through
    /// PerformShowFragmentTransaction when the current top activity is its host (or it names no
    /// host) and has a fragment manager, else once the host activity, brought up, resumes.
    /// Starting activities and running view lifecycles is left to whoever drives the views.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        private readonly List<MvxPresentedView> presentedViews = new List<MvxPresentedView>();
        private IDictionary<Type, MvxPresentationAttributeAction> attributeTypesToActions;
        private IMvxNavigationSerializer navigationSerializer;
        private MvxPresentedView pendingFragment;

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            this.AndroidViewAssemblies = androidViewAssemblies?.ToList() ?? new List<Assembly>();
        }

        public IEnumerable<Assembly> AndroidViewAssemblies { get; }

        /// <summary>
        /// Filled by RegisterAttributeTypes on first use.
        /// </summary>
        public IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary
        {
            get
            {
                if (this.attributeTypesToActions == null)
                {
                    this.attributeTypesToActions = new Dictionary<Type, MvxPresentationAttributeAction>();
                    this.RegisterAttributeTypes();
                }

                return this.attributeTypesToActions;
            }
        }

        /// <summary>
        /// Views shown and not closed since, oldest first.
        /// </summary>
        public IReadOnlyList<MvxPresentedView> PresentedViews => this.presentedViews.ToList();

        /// <summary>
        /// The most recently shown activity that is still open, or null.
        /// </summary>
        public MvxPresentedView CurrentActivityView => this.presentedViews.LastOrDefault(view => view.IsActivity);

        protected IMvxViewsContainer ViewsContainer => Mvx.IoCProvider.Resolve<IMvxViewsContainer>();

        protected IMvxNavigationSerializer NavigationSerializer
        {
            get
            {
                if (this.navigationSerializer == null)
                {
                    this.navigationSerializer = Mvx.IoCProvider.TryResolve<IMvxNavigationSerializer>(out var serializer)
                        ? serializer
                        : new MvxNavigationSerializer();
                }

                return this.navigationSerializer;
            }
        }

        /// <summary>
        /// The activity on top, as IMvxAndroidCurrentTopActivity knows it, or null.
        /// </summary>
        protected Activity CurrentActivity =>
            Mvx.IoCProvider.TryResolve<IMvxAndroidCurrentTopActivity>(out var topActivity) ? topActivity.Activity : null;

        protected FragmentManager CurrentFragmentManager => (this.CurrentActivity as FragmentActivity)?.SupportFragmentManager;

        public virtual void RegisterAttributeTypes()
        {
            this.AttributeTypesToActionsDictionary.Add(
                typeof(MvxActivityPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (view, attribute, request) => this.ShowActivity(view, (MvxActivityPresentationAttribute)attribute, request),
                    CloseAction = (viewModel, attribute) => this.CloseActivity(viewModel, (MvxActivityPresentationAttribute)attribute)
                });

            this.AttributeTypesToActionsDictionary.Add(
                typeof(MvxFragmentPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (view, attribute, request) => this.ShowFragment(view, (MvxFragmentPresentationAttribute)attribute, request),
                    CloseAction = (viewModel, attribute) => this.CloseFragment(viewModel, (MvxFragmentPresentationAttribute)attribute)
                });
        }

        /// <summary>Raised after each Show and Close, for whoever drives the views.</summary>
        public event EventHandler Changed;

        public virtual async Task<bool> Show(MvxViewModelRequest request)
        {
            var attribute = this.GetPresentationAttribute(request.ViewModelType);
            var shown = await this.GetPresentationAttributeAction(attribute).ShowAction(attribute.ViewType, attribute, request);
            this.Changed?.Invoke(this, EventArgs.Empty);
            return shown;
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            var attribute = this.GetPresentationAttribute(viewModel.GetType());
            var closed = await this.GetPresentationAttributeAction(attribute).CloseAction(viewModel, attribute);
            this.Changed?.Invoke(this, EventArgs.Empty);
            return closed;
        }

        /// <summary>
        /// The presentation attribute on the view of the view model type, with ViewType and
        /// ViewModelType filled in.
        /// </summary>
        private IMvxPresentationAttribute GetPresentationAttribute(Type viewModelType)
        {
            var viewType = this.ViewsContainer.GetViewType(viewModelType);
            var attribute = viewType.GetCustomAttributes(true).OfType<IMvxPresentationAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                if (typeof(Activity).IsAssignableFrom(viewType))
                {
                    attribute = new MvxActivityPresentationAttribute();
                }
                else if (typeof(Fragment).IsAssignableFrom(viewType))
                {
                    attribute = new MvxFragmentPresentationAttribute();
                }
                else
                {
                    throw new InvalidOperationException($"{viewType.FullName} is neither an activity nor a fragment and has no presentation attribute.");
                }
            }

            attribute.ViewType = attribute.ViewType ?? viewType;
            attribute.ViewModelType = attribute.ViewModelType ?? viewModelType;
            return attribute;
        }

        protected virtual Task<bool> ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            this.presentedViews.Add(new MvxPresentedView(view, attribute, request, null) { Intent = this.CreateIntentForRequest(request) });
            return Task.FromResult(true);
        }

        /// <summary>
        /// An intent for the activity that shows the request's view model.
        /// </summary>
        protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            return new Intent(Application.Context, this.ViewsContainer.GetViewType(request.ViewModelType));
        }

        protected virtual Task<bool> CloseActivity(IMvxViewModel viewModel, MvxActivityPresentationAttribute attribute)
        {
            return Task.FromResult(this.Forget(viewModel));
        }

        /// <summary>
        /// A fragment whose attribute names no host activity is placed in the current activity: the
        /// attribute's ActivityHostViewModelType is set to the view model type of the activity on
        /// top (else of the activity shown last). When another activity is on top, the host
        /// activity is brought up (an intent that clears the activities over it) and the fragment
        /// waits for it (ShowPendingFragment).
        /// </summary>
        protected virtual Task<bool> ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var host = attribute.ActivityHostViewModelType
                ?? (this.CurrentActivity as IMvxView)?.ViewModel?.GetType()
                ?? this.CurrentActivityView?.ViewModelType;
            attribute.ActivityHostViewModelType = host;
            var shown = new MvxPresentedView(view, attribute, request, host);
            this.presentedViews.Add(shown);

            var hostShown = attribute.ActivityHostViewModelType == null
                || attribute.ActivityHostViewModelType.IsInstanceOfType((this.CurrentActivity as IMvxView)?.ViewModel);
            var fragmentManager = this.CurrentFragmentManager;
            if (hostShown && fragmentManager != null)
            {
                this.PerformShowFragmentTransaction(fragmentManager, attribute, request);
            }
            else if (!hostShown)
            {
                this.pendingFragment = shown;
                var hostRequest = new MvxViewModelRequest(host);
                this.presentedViews.Add(new MvxPresentedView(this.ViewsContainer.GetViewType(host), new MvxActivityPresentationAttribute(), hostRequest, null)
                {
                    Intent = this.CreateIntentForRequest(hostRequest).SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop)
                });
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Places the fragment that waits for its host activity once that activity is on top; an
        /// activity calls this when it resumes.
        /// </summary>
        public void ShowPendingFragment()
        {
            var pending = this.pendingFragment;
            var fragmentManager = this.CurrentFragmentManager;
            if (pending != null && fragmentManager != null && pending.HostViewModelType.IsInstanceOfType((this.CurrentActivity as IMvxView)?.ViewModel))
            {
                this.pendingFragment = null;
                this.PerformShowFragmentTransaction(fragmentManager, (MvxFragmentPresentationAttribute)pending.Attribute, pending.Request);
            }
        }

        protected virtual Task<bool> CloseFragment(IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            return Task.FromResult(this.Forget(viewModel));
        }

        /// <summary>
        /// Makes (or, when cacheable, finds by tag) the fragment, hands it the view model and
        /// replaces the container's content with it.
        /// </summary>
        protected virtual void PerformShowFragmentTransaction(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var fragmentName = attribute.ViewType.FragmentJavaName();
            var fragmentTag = attribute.Tag ?? fragmentName;

            IMvxFragmentView fragmentView = null;
            if (attribute.IsCacheableFragment)
            {
                fragmentView = fragmentManager.FindFragmentByTag(fragmentTag) as IMvxFragmentView;
            }

            if (fragmentView == null)
            {
                fragmentView = this.CreateFragment(fragmentManager, attribute, attribute.ViewType);
            }

            if (request is MvxViewModelInstanceRequest instanceRequest)
            {
                fragmentView.ViewModel = instanceRequest.ViewModelInstance;
            }

            var fragment = fragmentView.ToFragment();
            var transaction = fragmentManager.BeginTransaction();
            this.OnBeforeFragmentChanging(transaction, fragment, attribute, request);
            if (attribute.AddToBackStack)
            {
                transaction.AddToBackStack(fragmentName);
            }

            this.OnFragmentChanging(transaction, fragment, attribute, request);
            transaction.Replace(attribute.FragmentContentId, fragment, fragmentTag);
            transaction.CommitAllowingStateLoss();
            this.OnFragmentChanged(transaction, fragment, attribute, request);
        }

        /// <summary>
        /// A new instance of the fragment type (its parameterless constructor).
        /// </summary>
        protected virtual IMvxFragmentView CreateFragment(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, Type fragmentType)
        {
            return (IMvxFragmentView)Activator.CreateInstance(fragmentType);
        }

        protected virtual void OnBeforeFragmentChanging(FragmentTransaction ft, Fragment fragment, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
        }

        protected virtual void OnFragmentChanging(FragmentTransaction ft, Fragment fragment, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
        }

        protected virtual void OnFragmentChanged(FragmentTransaction ft, Fragment fragment, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
        }

        private MvxPresentationAttributeAction GetPresentationAttributeAction(IMvxPresentationAttribute attribute)
        {
            for (var type = attribute.GetType(); type != null; type = type.BaseType)
            {
                if (this.AttributeTypesToActionsDictionary.TryGetValue(type, out var action))
                {
                    return action;
                }
            }

            throw new InvalidOperationException($"No presentation action is registered for {attribute.GetType().FullName}.");
        }

        /// <summary>
        /// Removes the latest record of the view model; false when there was none.
        /// </summary>
        private bool Forget(IMvxViewModel viewModel)
        {
            var index = this.presentedViews.FindLastIndex(view => ReferenceEquals(view.ViewModel, viewModel));
            if (index < 0)
            {
                return false;
            }

            this.presentedViews.RemoveAt(index);
            return true;
        }
    }
}
