using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// One section of the brand list (e.g. one letter) with its brands in brand_section_list; a
    /// tap on a brand runs SelectBrandCommand with it.
    /// </summary>
    public class BrandListSectionView : MvxFrameControl, AdapterView.IOnItemClickListener
    {
        public BrandListSectionView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public MvxCommand<Brand> SelectBrandCommand { get; set; }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            if (this.FindViewById(Resource.Id.brand_section_list) is MvxListView brandsListView)
            {
                brandsListView.OnItemClickListener = this;
            }
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            var brand = ((parent as MvxListView)?.Adapter as MvxAdapter)?.GetRawItem(position) as Brand;
            if (brand != null)
            {
                this.SelectBrandCommand?.Execute(brand);
            }
        }
    }
}
