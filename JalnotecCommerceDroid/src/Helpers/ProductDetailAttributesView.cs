using System;
using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The product's attributes row: first a few attributes, and a see-more button
    /// (see_more_button) that shows all of them or the few again; each tap raises
    /// OnSeeMoreButtonClick with whether all are now shown.
    /// </summary>
    public class ProductDetailAttributesView : MvxFrameControl
    {
        private bool isExpanded;

        public ProductDetailAttributesView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public event EventHandler<bool> OnSeeMoreButtonClick;

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            var seeMoreButton = this.FindViewById(Resource.Id.see_more_button);
            if (seeMoreButton != null)
            {
                seeMoreButton.Click += this.SeeMoreButtonClick;
            }
        }

        private void SeeMoreButtonClick(object sender, EventArgs e)
        {
            this.isExpanded = !this.isExpanded;
            this.OnSeeMoreButtonClick?.Invoke(this, this.isExpanded);
        }
    }
}
