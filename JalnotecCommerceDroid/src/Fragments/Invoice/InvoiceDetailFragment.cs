/*
 * Shows one invoice's details as a single sectioned list under a white toolbar that carries a
 * title. OnViewCreated attaches a custom adapter to the layout's MvxListView and binds its
 * ItemsSource to the view model's Sections through the "ListViewGroup" converter. It then calls
 * SetupToolbar, which binds the toolbar title to Title in a separate binding set. The adapter
 * renders each FlatListCellViewModel row as either a header or a layout chosen by the type of the
 * cell's view model.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Invoice;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Invoice
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, addToBackStack: false)]
    [Register("jalnotec.commerce.droid.fragments.InvoiceDetailFragment")]
    public class InvoiceDetailFragment : BaseFragment<InvoiceDetailViewModel>
    {
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

	        MvxListView listView = View?.FindViewById<MvxListView>( Resource.Id.listView );

	        var adapter = new InvoiceDetailAdapter(Activity, BindingContext);
	        listView.Adapter = adapter;

	        var bindings = this.CreateBindingSet<InvoiceDetailFragment, InvoiceDetailViewModel>();

	        // Sections reach the adapter only through the ListViewGroup converter, and GetView
	        // gives real layouts only to FlatListCellViewModel items. Any other item falls back to
	        // the blank row.
	        bindings.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.Sections).WithConversion("ListViewGroup");

	        bindings.Apply();

            SetupToolbar();
	    }

	    private void SetupToolbar()
	    {
		    // This binding set is applied even when no toolbar is found, in which case it binds
		    // nothing.
		    var bindings = this.CreateBindingSet<InvoiceDetailFragment, InvoiceDetailViewModel>();
		    // The cast expects the toolbar id in Fragment_InvoiceDetails to be a DefaultToolbar. A
		    // missing view gives null and skips all styling.
		    var toolbar = (DefaultToolbar)View?.FindViewById( Resource.Id.toolbar );
		    if (toolbar != null)
		    {
			    var titleColor = AppColors.MediumGrayTextColor.ToNativeColor();
			    var primaryColor = AppColors.PrimaryColor.ToNativeColor();

			    toolbar.HasBackButton = HasBackButton;
			    toolbar.HasListOptions = false;
			    toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
			    toolbar.SetBackgroundColor(Color.White);
			    toolbar.SetTitleTextColor(titleColor);

			    // The binding is by property name, so renaming TitleText on DefaultToolbar
			    // silently breaks the title.
			    bindings.Bind( toolbar ).For( "TitleText" ).To( vm => vm.Title );
		    }

		    bindings.Apply();
	    }

		protected override int FragmentId => Resource.Layout.Fragment_InvoiceDetails;

		protected override bool HasBackButton => true;

	    /// <summary>
	    /// Chooses a layout for each row instead of using one item template, since invoice lines,
	    /// summary, information and headers each use their own row layout.
	    /// </summary>
	    private class InvoiceDetailAdapter : MvxAdapter
	    {
		    public InvoiceDetailAdapter(Android.Content.Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
		    {
		    }

		    protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
		    {
			    if (GetRawItem(position) is FlatListCellViewModel flatCell)
			    {
				    MvxFrameControl view;
				    // A null or empty GroupTitle marks a content row, and a non-empty one marks a
				    // section header. For example, a cell with GroupTitle "Lines" gets
				    // ListView_Header whatever its ViewModel is.
				    if (string.IsNullOrEmpty(flatCell.GroupTitle))
				    {
					    if (flatCell.ViewModel is InvoiceLinesViewModel)
					    {
						    // The cast requires each of these row layouts to inflate to an
						    // MvxFrameControl.
						    view = (MvxFrameControl)GetBindableView(convertView, flatCell.ViewModel, parent, Resource.Layout.ListView_InvoiceLine);
                        }
                        else if (flatCell.ViewModel is InvoiceSummaryViewModel)
                        {
						    view = (MvxFrameControl)GetBindableView(convertView, flatCell.ViewModel, parent, Resource.Layout.ListView_InvoiceSummary);
					    }
					    else if (flatCell.ViewModel is InvoiceInformationViewModel)
					    {
						    view = (MvxFrameControl)GetBindableView(convertView, flatCell.ViewModel, parent, Resource.Layout.ListView_InvoiceInformation);
					    }
					    else
				        {
						    // A content cell whose ViewModel is none of the three known types is
						    // shown as a blank row bound to the cell itself.
						    view = (MvxFrameControl)GetBindableView(convertView, flatCell, parent, Resource.Layout.ListView_Blank);
					    }
				    }
				    else
				    {
						view = (MvxFrameControl)GetBindableView(convertView, flatCell, parent, Resource.Layout.ListView_Header);
				    }

					view.DataContext = flatCell;
					return view;
			    }

			    // Items that are not FlatListCellViewModel go to the base adapter with the blank
			    // layout.
			    return base.GetView(position, convertView, parent, Resource.Layout.ListView_Blank);
		    }
	    }
	}
}
