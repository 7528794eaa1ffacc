using Android.Content;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Base
{
    /// <summary>
    /// List adapter for a page of CMS widgets; each row binds to one widget view model.
    /// </summary>
    public class BaseDynamicContentListAdapter : MvxAdapter
    {
        public BaseDynamicContentListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        /// <summary>
        /// How many action tiles one row shows on screen; a subclass sets its own.
        /// </summary>
        public virtual int StandardNumberOfActionsOnScreen => 3;
    }
}
