/*
 * Presents the VMI main screen as a fragment inside the main view model's content frame. It lists
 * the view model's DataSource through a dynamic-content adapter and titles a white toolbar from
 * the view model. It also defines an activity for location notes that fills a list through its
 * binding context and chooses, for each item, between a plain text cell and a note item layout.
 * That activity colours its accept and cancel buttons with the app's primary colour and routes the
 * back key to the cancel command.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.VMI;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.VMI
{
    /// <summary>
    /// Hosted by the MainViewModel activity in content_frame and not added to the back stack. The
    /// inclusive pop flag is passed for back stack popping.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Android.Runtime.Register(nameof(VmiMainFragment))]
    public class VmiMainFragment : BaseFragment<VmiMainViewModel>
    {
        private MvxListView listView;
        private BaseDynamicContentListAdapter adapter;
        private DefaultWhiteToolbar toolbar;

        private class VmiLocationAdapter : BaseDynamicContentListAdapter
        {
            public VmiLocationAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            /// <summary>
            /// The only change from the base adapter is this value of 2 for the location rows.
            /// </summary>
            public override int StandardNumberOfActionsOnScreen => 2;
        }
        
        protected override int FragmentId => Resource.Layout.fragment_vmi_main;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            listView = View?.FindViewById<MvxListView>(Resource.Id.listView);
            if (listView != null)
            {
                // Created only when the list view exists. The binding below then feeds DataSource
                // into this adapter.
                adapter = new VmiLocationAdapter(Activity, (IMvxAndroidBindingContext) BindingContext);
                listView.Adapter = adapter;
            }

            // Colour and back button are set directly because they come from the app and the
            // fragment, not from the view model. Only the title is bound.
            toolbar = (DefaultWhiteToolbar)View.FindViewById(Resource.Id.headerBar);
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
            toolbar.HasBackButton = HasBackButton;
            var set = this.CreateBindingSet<VmiMainFragment, VmiMainViewModel>();
            // Each change to DataSource replaces the adapter's items. The toolbar title is bound
            // by property name.
            set.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.DataSource);
            set.Bind(toolbar).For(nameof(toolbar.TitleText)).To(vm => vm.Title);

            set.Apply();
        }
    }

    /// <summary>
    /// NoHistory drops the activity once the user leaves it. AdjustResize shrinks the window for
    /// the soft keyboard so the list and buttons stay reachable.
    /// </summary>
    [Android.App.Activity(Label = "VmiLocationNoteActivity", MainLauncher = false, Theme = "@style/AppTheme", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, NoHistory = true, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    public class VmiLocationNoteActivity : Jalnotec.Commerce.Droid.Activities.BaseActivity<VmiLocationNoteViewModel>
    {
        private class VmiLocationNoteAdapter : MvxAdapter
        {
            public VmiLocationNoteAdapter(Android.App.Activity context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            /// <summary>
            /// The templateId passed in is ignored, and the layout is chosen from the item itself.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // Example: a FlatListCellViewModel with an empty GroupTitle that wraps a
                // DefaultTextViewCellViewModel gets list_cell_default_text. Every other item,
                // including one with a GroupTitle, gets the note item layout.
                if (dataContext is FlatListCellViewModel && string.IsNullOrEmpty(((FlatListCellViewModel)dataContext).GroupTitle))
                {
                    if (((FlatListCellViewModel)dataContext).ViewModel is DefaultTextViewCellViewModel)
                    {
                        var view = (MvxFrameControl)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.list_cell_default_text);
                        // The cell's DataContext is switched from the wrapper to the inner view
                        // model, so the text cell's bindings resolve against
                        // DefaultTextViewCellViewModel.
                        view.DataContext = ((FlatListCellViewModel) dataContext).ViewModel;
                        return view;
                    }
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.fragment_vmi_detail_item_note);
            }
        }
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_vmi_location_note);

            var listView = FindViewById<MvxListView>(Resource.Id.vmiLocationNoteListView);
            var adapter = new VmiLocationNoteAdapter(this, (IMvxAndroidBindingContext) BindingContext);
            listView.Adapter = adapter;
            
            var buttonColor = AppColors.PrimaryColor.ToNativeColor();
            var buttonAccept = FindViewById(Resource.Id.vmiNoteAcceptButton);
            var buttonCancel = FindViewById(Resource.Id.vmiNoteCancelButton);
            
            // Either button may be missing from the layout and is then skipped. Both use the same
            // primary colour.
            if(buttonAccept != null)
                ((Button)buttonAccept).SetTextColor(buttonColor);
            if (buttonCancel != null)
                ((Button)buttonCancel).SetTextColor(buttonColor);
        }

        /// <summary>
        /// Base back handling is not called. The cancel command decides how the screen closes, so
        /// back and the cancel button behave the same way.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.CancelCommand.Execute();
        }
    }
}
