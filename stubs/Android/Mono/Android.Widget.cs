// Stands in for Mono.Android: Android.Widget (the widgets the Droid code uses, adapters, popup menus, toasts).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

// Events here are raised by the Android host, which the stand-in does not run; they stay inert.
#pragma warning disable CS0067

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context)
            : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class TextView : View
    {
        private string text;
        private IOnEditorActionListener editorActionListener;

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                this.Handled = handled;
                this.ActionId = actionId;
                this.Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        /// <summary>
        /// A new text raises TextChanged and then AfterTextChanged, as a text watcher hears it.
        /// </summary>
        public string Text
        {
            get => this.text;
            set
            {
                // Setting the same text again returns here without raising any event. Android's
                // setText notifies text watchers on every call.
                if (this.text == value)
                {
                    return;
                }

                this.text = value;
                this.TextChanged?.Invoke(this, new TextChangedEventArgs());
                this.AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }

        public ImeAction ImeOptions { get; set; }

        public InputTypes InputType { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public void SetText(ICharSequence text, BufferType type)
        {
            this.Text = text?.ToString();
        }

        /// <summary>
        /// This does nothing in this stub. Android changes the color of the text.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        public void SetTextIsSelectable(bool selectable)
        {
        }

        public void SetFilters(IInputFilter[] filters)
        {
        }

        public void SetOnEditorActionListener(IOnEditorActionListener l)
        {
            this.editorActionListener = l;
        }

        /// <summary>
        /// The keyboard's action key (search, go, done): tells the editor action listener and the
        /// EditorAction handlers.
        /// </summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            // The listener's result is ignored here, so the EditorAction handlers run even when it
            // returns true. Android stops once a listener returns true.
            this.editorActionListener?.OnEditorAction(this, actionCode, null);
            this.EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// This does nothing in this stub. Android moves the cursor to this index and throws when
        /// the index lies outside the text.
        /// </summary>
        public void SetSelection(int index)
        {
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context)
            : base(context)
        {
        }

        public CheckedTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public CheckedTextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected CheckedTextView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context)
            : base(context)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// This is a plain property here, so setting it raises no CheckedChange. Android's
        /// setChecked notifies listeners when the state changes.
        /// </summary>
        public bool Checked { get; set; }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                this.IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context)
            : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context)
            : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context)
            : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Switch(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected Switch(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context)
            : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = -1;

        public void Check(int id)
        {
            // This stub only records the id. Android also checks that button, unchecks the group's
            // other buttons and raises CheckedChange.
            this.CheckedRadioButtonId = id;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                this.CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }

    public class SeekBar : View
    {
        public SeekBar(Context context)
            : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// This stores any value and raises no ProgressChanged. Android keeps the progress within
        /// its range and notifies the listener.
        /// </summary>
        public int Progress { get; set; }

        public class ProgressChangedEventArgs : EventArgs
        {
        }
    }

    public class RatingBar : View
    {
        public RatingBar(Context context)
            : base(context)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected RatingBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public float Rating { get; set; }

        public class RatingBarChangeEventArgs : EventArgs
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// This is always null in this stub. Android returns the drawable the view shows.
        /// </summary>
        public Drawable Drawable => null;

        public ColorStateList ImageTintList { get; set; }

        public void SetImageResource(int resId)
        {
        }

        public void SetColorFilter(Color color)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context)
            : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context)
            : base(context)
        {
        }

        protected DatePicker(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public long MinDate { get; set; }

        public long MaxDate { get; set; }

        internal int Year { get; set; }

        internal int Month { get; set; }

        internal int DayOfMonth { get; set; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context)
            : base(context)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public IOnItemClickListener OnItemClickListener { get; set; }

        /// <summary>
        /// This is fixed at zero in this stub. Android gives the adapter positions of the first and
        /// last rows on screen.
        /// </summary>
        public int FirstVisiblePosition => 0;

        public int LastVisiblePosition => 0;

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                this.Parent = parent;
                this.View = view;
                this.Position = position;
                this.Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                this.Parent = parent;
                this.View = view;
                this.Position = position;
                this.Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context)
            : base(context)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private IListAdapter adapter;
        private bool layoutRequested;

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        /// <summary>
        /// The rows come from the adapter: laid out after it is set and after each change of its data set.
        /// </summary>
        public IListAdapter Adapter
        {
            get => this.adapter;
            set
            {
                if (this.adapter is BaseAdapter old)
                {
                    old.Changed -= this.RequestLayout;
                }

                this.adapter = value;
                if (value is BaseAdapter added)
                {
                    added.Changed += this.RequestLayout;
                }

                this.RequestLayout();
            }
        }

        public void SmoothScrollToPosition(int position)
        {
        }

        public void InvalidateViews()
        {
        }

        /// <summary>
        /// Lays out the rows on the UI thread once what runs there now is done: a row for each of the adapter's
        /// items (the stand-in has no screen, so every row and not just the visible ones), the old rows handed
        /// back to the adapter to reuse.
        /// </summary>
        private void RequestLayout()
        {
            if (this.layoutRequested)
            {
                return;
            }

            this.layoutRequested = true;
            Android.App.Application.PostToUiThread(() =>
            {
                this.layoutRequested = false;
                var old = new List<View>();
                for (var index = 0; index < this.ChildCount; index++)
                {
                    old.Add(this.GetChildAt(index));
                }

                this.RemoveAllViews();
                for (var position = 0; position < (this.adapter?.Count ?? 0); position++)
                {
                    var row = this.adapter.GetView(position, position < old.Count ? old[position] : null, this);
                    if (row != null)
                    {
                        this.AddView(row);
                    }
                }
            });
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context)
            : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ListView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public int DividerHeight { get; set; }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context)
            : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public GridView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected GridView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public void SetNumColumns(int numColumns)
        {
        }

        public void SetColumnWidth(int columnWidth)
        {
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context)
            : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context)
            : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SearchView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public event EventHandler<FocusChangeEventArgs> QueryTextFocusChange;

        public string Query { get; private set; } = string.Empty;

        public void SetQuery(string query, bool submit)
        {
            this.Query = query ?? string.Empty;
            // This stub submits even an empty query. Android submits only a non-empty query and
            // also reports the text change.
            if (submit)
            {
                this.QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, this.Query));
            }
        }

        public void SetQueryHint(string hint)
        {
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                this.Handled = handled;
                this.Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>Tells the list views showing this adapter to lay out their rows again.</summary>
        public virtual void NotifyDataSetChanged()
        {
            this.Changed?.Invoke();
        }

        internal event Action Changed;
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.Context = context;
            this.objects = objects;
        }

        public Context Context { get; }

        public override int Count => this.objects?.Count ?? 0;

        public override Java.Lang.Object GetItem(int position)
        {
            // This is always null in this stub. Android returns the item at that position.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>Layouts are not inflated on the stand-in.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return null;
        }
    }

    /// <summary>A popup menu: Show prints its items; a driver may pick one with <see cref="Click"/>.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        private readonly PlainMenu menu = new PlainMenu();

        public PopupMenu(Context context, View anchor)
        {
        }

        public PopupMenu(Context context, View anchor, GravityFlags gravity)
        {
        }

        public event EventHandler<DismissEventArgs> DismissEvent;

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        /// <summary>The popup menu shown last and not dismissed since.</summary>
        public static PopupMenu Current { get; private set; }

        /// <summary>Raised by each Show, after the menu is printed, for a driver that watches the screen.</summary>
        public static event Action<PopupMenu> Shown;

        public IMenu Menu => this.menu;

        public void Show()
        {
            Current = this;
            var text = new System.Text.StringBuilder("[PopupMenu]");
            foreach (var item in this.menu.Items)
            {
                text.AppendLine().Append("  ").Append(item.ItemId).Append(": ").Append(item.TitleFormatted);
                if (!item.IsEnabled)
                {
                    text.Append(" (disabled)");
                }
            }

            Console.WriteLine(text.ToString());
            Shown?.Invoke(this);
        }

        public void Dismiss()
        {
            if (Current == this)
            {
                Current = null;
            }

            this.DismissEvent?.Invoke(this, new DismissEventArgs());
        }

        /// <summary>Taps the item with this id, as a user would.</summary>
        public void Click(int itemId)
        {
            var item = this.menu.FindItem(itemId);
            if (item != null)
            {
                this.MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            }
        }

        public class DismissEventArgs : EventArgs
        {
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                this.Handled = handled;
                this.Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast: Show prints its text.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>Raised by each Show with the toast's text, for a driver that watches the screen.</summary>
        public static event Action<string> Shown;

        public void Show()
        {
            Console.WriteLine("[Toast] " + this.text);
            Shown?.Invoke(this.text);
        }
    }
}
