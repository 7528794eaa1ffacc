// Stands in for MvvmCross's Android bindable views (MvvmCross.Platforms.Android.Binding.Views): MvxAdapter, MvxListView, MvxGridView, MvxFrameControl keep their items and data context.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxAdapter
    {
        IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The layout of a row; 0 for none.
        /// </summary>
        int ItemTemplateId { get; set; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
        /// <summary>
        /// Raised after NotifyDataSetChanged.
        /// </summary>
        event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
    }

    /// <summary>
    /// A list adapter over ItemsSource. Each row is an MvxFrameControl made from the row template
    /// (the template's own root when that is one) whose DataContext is the row's item; a row view
    /// of the same template is reused. A source that raises CollectionChanged refreshes the adapter.
    /// </summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapterWithChangedEvent
    {
        private IEnumerable itemsSource;

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            this.Context = context;
            this.BindingContext = bindingContext;
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;

        protected Context Context { get; }

        protected IMvxAndroidBindingContext BindingContext { get; }

        /// <summary>
        /// The layout of a row when GetView is not told another.
        /// </summary>
        public int ItemTemplateId { get; set; }

        /// <summary>
        /// When false, setting the ItemsSource it already has does nothing; when true, it
        /// refreshes the adapter.
        /// </summary>
        public bool ReloadOnAllItemsSourceSets { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get => this.itemsSource;
            set
            {
                if (ReferenceEquals(value, this.itemsSource) && !this.ReloadOnAllItemsSourceSets)
                {
                    return;
                }

                if (this.itemsSource is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= this.OnItemsSourceCollectionChanged;
                }

                this.itemsSource = value;
                if (this.itemsSource is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += this.OnItemsSourceCollectionChanged;
                }

                this.NotifyDataSetChanged();
            }
        }

        public override int Count => this.itemsSource?.Count() ?? 0;

        public virtual object GetRawItem(int position)
        {
            return this.itemsSource?.ElementAt(position);
        }

        /// <summary>
        /// Items are .NET objects, not Java ones: read them with GetRawItem.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return this.GetView(position, convertView, parent, this.ItemTemplateId);
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
            this.DataSetChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            return this.GetBindableView(convertView, this.GetRawItem(position), parent, templateId);
        }

        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (convertView is MvxFrameControl reusable && reusable.TemplateId == templateId)
            {
                reusable.DataContext = dataContext;
                return reusable;
            }

            var row = new MvxFrameControl(templateId, this.Context, null);
            if (row.ChildCount == 1 && row.GetChildAt(0) is MvxFrameControl root)
            {
                row.RemoveView(root);
                row = root;
            }

            row.DataContext = dataContext;
            return row;
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// A view made from a layout (TemplateId) with its own binding context and data context.
    /// </summary>
    public class MvxFrameControl : FrameLayout, IMvxAndroidBindingContextOwner
    {
        public MvxFrameControl(Context context, IAttributeSet attrs)
            : this(0, context, attrs)
        {
        }

        /// <summary>
        /// Inflates the template (when not 0) into this view.
        /// </summary>
        public MvxFrameControl(int templateId, Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.TemplateId = templateId;
            this.BindingContext = new MvxAndroidBindingContext(context);
            if (templateId != 0)
            {
                this.BindingContext.BindingInflate(templateId, this);
            }
        }

        protected MvxFrameControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            this.BindingContext = new MvxAndroidBindingContext(this.Context);
        }

        public int TemplateId { get; }

        public IMvxAndroidBindingContext BindingContext { get; set; }

        IMvxBindingContext IMvxBindingContextOwner.BindingContext
        {
            get => this.BindingContext;
            set => this.BindingContext = (IMvxAndroidBindingContext)value;
        }

        public object DataContext
        {
            get => this.BindingContext.DataContext;
            set => this.BindingContext.DataContext = value;
        }
    }

    /// <summary>
    /// Starts with an MvxAdapter of its own, so ItemTemplateId can be set at once.
    /// </summary>
    public class MvxListView : ListView
    {
        private IMvxAdapter adapter;

        public MvxListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Adapter = new MvxAdapter(context, new MvxAndroidBindingContext(context));
        }

        protected MvxListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new IMvxAdapter Adapter
        {
            get => this.adapter;
            set
            {
                this.adapter = value;
                base.Adapter = value as IListAdapter;
            }
        }

        public int ItemTemplateId
        {
            get => this.adapter.ItemTemplateId;
            set => this.adapter.ItemTemplateId = value;
        }
    }

    /// <summary>
    /// Starts with an MvxAdapter of its own, so ItemsSource can be set at once. ItemClick is the
    /// command for a tapped item (kept; the stand-in taps nothing).
    /// </summary>
    public class MvxGridView : GridView
    {
        private IMvxAdapter adapter;

        public MvxGridView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Adapter = new MvxAdapter(context, new MvxAndroidBindingContext(context));
        }

        protected MvxGridView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new IMvxAdapter Adapter
        {
            get => this.adapter;
            set
            {
                this.adapter = value;
                base.Adapter = value as IListAdapter;
            }
        }

        public IEnumerable ItemsSource
        {
            get => this.adapter?.ItemsSource;
            set => this.adapter.ItemsSource = value;
        }

        public new ICommand ItemClick { get; set; }
    }
}
