// Stands in for MvvmCross's presentation attributes (MvvmCross.Presenters.Attributes, MvvmCross.Presenters, MvvmCross.Platforms.Android.Presenters.Attributes): how a view wants to be shown.
using System;
using System.Threading.Tasks;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Attributes
{
    public interface IMvxPresentationAttribute
    {
        Type ViewType { get; set; }

        Type ViewModelType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public abstract class MvxBasePresentationAttribute : Attribute, IMvxPresentationAttribute
    {
        public Type ViewType { get; set; }

        public Type ViewModelType { get; set; }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>
    /// What the presenter does for one kind of presentation attribute.
    /// </summary>
    public class MvxPresentationAttributeAction
    {
        public Func<Type, IMvxPresentationAttribute, MvxViewModelRequest, Task<bool>> ShowAction { get; set; }

        public Func<IMvxViewModel, IMvxPresentationAttribute, Task<bool>> CloseAction { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// The view is an activity. Also the presentation of an activity type that carries no
    /// attribute.
    /// </summary>
    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute
    {
    }

    public enum MvxPopBackStack
    {
        None,
        Inclusive
    }

    /// <summary>
    /// The view is a fragment placed in the container FragmentContentId of the activity that
    /// shows ActivityHostViewModelType (null: the current activity). Also the presentation of a
    /// fragment type that carries no attribute.
    /// </summary>
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        /// <summary>
        /// Android's own id for an activity's whole content (android.R.id.content).
        /// </summary>
        public const int DefaultFragmentContentId = 16908290;

        public MvxFragmentPresentationAttribute(
            Type activityHostViewModelType = null,
            int fragmentContentId = DefaultFragmentContentId,
            bool addToBackStack = false,
            MvxPopBackStack popBackStackImmediateFlag = MvxPopBackStack.None)
        {
            this.ActivityHostViewModelType = activityHostViewModelType;
            this.FragmentContentId = fragmentContentId;
            this.AddToBackStack = addToBackStack;
            this.PopBackStackImmediateFlag = popBackStackImmediateFlag;
        }

        public Type ActivityHostViewModelType { get; set; }

        public int FragmentContentId { get; set; }

        public bool AddToBackStack { get; set; }

        public MvxPopBackStack PopBackStackImmediateFlag { get; set; }

        /// <summary>
        /// A cacheable fragment is looked up by its tag before a new one is made.
        /// </summary>
        public bool IsCacheableFragment { get; set; } = true;

        /// <summary>
        /// The fragment's tag; null means the fragment's Java name.
        /// </summary>
        public string Tag { get; set; }
    }
}
