namespace Jalnotec.Commerce.Droid.Adapters
{
    using System.Windows.Input;
    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.Views;

    /// <summary>
    /// List of the places searched before on a location finder screen; a tap on a row hands
    /// that row's item (the search text) to OnItemClickCommand.
    /// </summary>
    public class LocationSearchHistorySectionListAdapter : MvxAdapter, AdapterView.IOnItemClickListener
    {
        public LocationSearchHistorySectionListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        public ICommand OnItemClickCommand { get; set; }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            this.OnItemClickCommand?.Execute(this.GetRawItem(position));
        }
    }
}
