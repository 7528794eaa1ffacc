// Stands in for MvvmCross's Android binding context (MvvmCross.Platforms.Android.Binding.BindingContext): BindingInflate inflates a layout; bindings apply as in MvxBindingContext.
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        /// <summary>
        /// Inflates the layout, attached to the view group when there is one.
        /// </summary>
        View BindingInflate(int resourceId, ViewGroup viewGroup);

        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public interface IMvxAndroidBindingContextOwner : IMvxBindingContextOwner
    {
        new IMvxAndroidBindingContext BindingContext { get; set; }
    }

    /// <summary>
    /// Inflates with LayoutInflater when one is set (a fragment sets the inflater it is handed in
    /// OnCreateView), else with the context's layout inflater service; null when there is neither.
    /// </summary>
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context context;

        public MvxAndroidBindingContext(Context context, object dataContext = null)
            : base(dataContext)
        {
            this.context = context;
        }

        public LayoutInflater LayoutInflater { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup)
        {
            return this.BindingInflate(resourceId, viewGroup, viewGroup != null);
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = this.LayoutInflater ?? this.context?.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            return inflater?.Inflate(resourceId, viewGroup, attachToRoot);
        }
    }

    public static class MvxAndroidBindingContextOwnerExtensions
    {
        /// <summary>
        /// The same binding set as MvvmCross.Binding.BindingContext's CreateBindingSet, for files
        /// that import only this namespace (where both are imported, that one is chosen).
        /// </summary>
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this IMvxAndroidBindingContextOwner owner)
            where TOwner : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwner, TSource>((TOwner)owner);
        }

        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return owner.BindingContext.BindingInflate(resourceId, viewGroup);
        }

        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            return owner.BindingContext.BindingInflate(resourceId, viewGroup, attachToRoot);
        }
    }
}
