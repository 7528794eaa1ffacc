// Stands in for the Material Components binding (Xamarin.Google.Android.Material): Google.Android.Material.BottomNavigation, .TextField, .BottomSheet.
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>
    /// The bottom tabs. Inflated from a layout, its menu is the menu resource its "menu" attribute names (items with
    /// id and title) and the first item is selected. Setting SelectedItemId to an item's id, as a tap on that tab
    /// does, raises NavigationItemSelected with the item, then selects it.
    /// </summary>
    public class BottomNavigationView : FrameLayout
    {
        private readonly PlainMenu menu = new PlainMenu();
        private int selectedItemId;

        public BottomNavigationView(Context context)
            : base(context)
        {
        }

        public BottomNavigationView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var menuReference = (attrs as XmlAttributeSet)?.GetValue("menu");
            if (menuReference == null)
            {
                return;
            }

            var menuId = ResourceTable.IdOf("Menu", menuReference.Substring(menuReference.IndexOf('/') + 1));
            foreach (var item in ResourceTable.LoadXml("Menu", "menu", menuId).Elements().Where(element => element.Name.LocalName == "item"))
            {
                var id = item.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == "id")?.Value ?? string.Empty;
                var title = item.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == "title")?.Value;
                this.menu.Add(0, ResourceTable.IdOf("Id", id.Substring(id.IndexOf('/') + 1)), this.menu.Items.Count, title);
            }

            this.selectedItemId = this.menu.Items.FirstOrDefault()?.ItemId ?? 0;
        }

        /// <summary>
        /// Unlike the two-argument constructor, this one leaves the menu empty, while Material
        /// reads the menu attribute in every inflating constructor.
        /// </summary>
        public BottomNavigationView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected BottomNavigationView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu => this.menu;

        public int SelectedItemId
        {
            get => this.selectedItemId;
            set
            {
                var item = this.menu.FindItem(value);
                if (item == null)
                {
                    return;
                }

                // The stub raises the event and then always selects the item; in Material the
                // listener's answer decides whether the selection changes.
                this.NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));
                this.selectedItemId = value;
            }
        }

        /// <summary>
        /// These are only stored here; Material applies these tints, colours and label mode to the
        /// tab views.
        /// </summary>
        public ColorStateList ItemIconTintList { get; set; }

        public ColorStateList ItemTextColor { get; set; }

        public int LabelVisibilityMode { get; set; }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem item)
            {
                this.Item = item;
            }

            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public sealed class LabelVisibilityMode : Java.Lang.Object
    {
        public const int LabelVisibilityLabeled = 1;
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context)
            : base(context)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public ColorStateList DefaultHintTextColor { get; set; }
    }

    public class TextInputEditText : AndroidX.AppCompat.Widget.AppCompatEditText
    {
        public TextInputEditText(Context context)
            : base(context)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    /// <summary>
    /// Derives from Fragment here; the Material class is a dialog fragment shown as a bottom sheet.
    /// </summary>
    public class BottomSheetDialogFragment : AndroidX.Fragment.App.Fragment
    {
        public BottomSheetDialogFragment()
        {
        }

        protected BottomSheetDialogFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
