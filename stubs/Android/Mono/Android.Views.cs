// Stands in for Mono.Android: Android.Views (View, ViewGroup, LayoutInflater building views from the app's layout XML, window, menus, input events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;

// Events here are raised by the Android host, which the stand-in does not run; they stay inert.
#pragma warning disable CS0067

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        Right = 5,
        Center = 17,
        Top = 48,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
        AdjustPan = 32,
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float rawX, float rawY)
        {
            this.Action = action;
            this.RawX = rawX;
            this.RawY = rawY;
        }

        public MotionEventActions Action { get; }

        public float RawX { get; }

        public float RawY { get; }
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    /// <summary>
    /// A view. Nothing is drawn or laid out: sizes read 0, animations and listeners are kept but never run by
    /// the stand-in itself; posted work runs at once (the stand-in's UI thread is the caller's).
    /// </summary>
    public class View : Java.Lang.Object
    {
        private Dictionary<int, Java.Lang.Object> keyedTags;
        private ViewTreeObserver viewTreeObserver;
        private IOnClickListener clickListener;
        private bool enabled = true;

        public View(Context context)
        {
            this.Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnFocusChangeListener
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public Resources Resources => (this.Context ?? Android.App.Application.Context).Resources;

        public int Id { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled
        {
            get => this.enabled;
            set => this.enabled = value;
        }

        public bool Focusable { get; set; }

        public bool Clickable { get; set; }

        public string ContentDescription { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                var root = this;
                while (root.Parent is View parent)
                {
                    root = parent;
                }

                return root;
            }
        }

        public int Width { get; protected set; }

        public int Height { get; protected set; }

        public int Top { get; protected set; }

        public int Bottom { get; protected set; }

        public int MeasuredWidth { get; protected set; }

        public int MeasuredHeight { get; protected set; }

        public int PaddingTop { get; protected set; }

        public int PaddingBottom { get; protected set; }

        public float Alpha { get; set; } = 1f;

        public float TranslationY { get; set; }

        public float ScaleX { get; set; } = 1f;

        public float ScaleY { get; set; } = 1f;

        public int ScrollX { get; set; }

        public Drawable Background { get; set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public IOnFocusChangeListener OnFocusChangeListener { get; set; }

        public ViewTreeObserver ViewTreeObserver => this.viewTreeObserver ??= new ViewTreeObserver();

        public IBinder WindowToken => null;

        public View FindViewById(int id)
        {
            return this.FindViewTraversal(id);
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return this.FindViewTraversal(id) as T;
        }

        public void SetTag(int key, Java.Lang.Object tag)
        {
            (this.keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;
        }

        public Java.Lang.Object GetTag(int key)
        {
            return this.keyedTags != null && this.keyedTags.TryGetValue(key, out var tag) ? tag : null;
        }

        /// <summary>
        /// The background is left as it was. Android gives the view a ColorDrawable of this colour.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
        }

        public void SetBackgroundResource(int resid)
        {
            // resid is ignored, and a new blank drawable is set even for 0. On Android, 0 removes
            // the background and any other id loads that drawable resource.
            this.Background = new PlainDrawable();
        }

        /// <summary>
        /// The listener is dropped. Android calls it for each touch event sent to the view before
        /// the view handles the event itself.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener listener)
        {
        }

        public void SetOnClickListener(IOnClickListener listener)
        {
            this.clickListener = listener;
        }

        /// <summary>
        /// A tap: calls the click listener and the Click handlers; true when there was one.
        /// </summary>
        public bool PerformClick()
        {
            this.clickListener?.OnClick(this);
            this.Click?.Invoke(this, EventArgs.Empty);
            return this.clickListener != null || this.Click != null;
        }

        public bool Post(IRunnable action)
        {
            // The action runs before Post returns, so its effects are visible at once. Android
            // queues the action and runs it on a later turn of the UI thread's loop.
            action?.Run();
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            // delayMillis is ignored. Android waits at least that long before running the action.
            action?.Invoke();
            return true;
        }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        public void ClearAnimation()
        {
        }

        public ViewPropertyAnimator Animate()
        {
            return new ViewPropertyAnimator();
        }

        /// <summary>
        /// OnMeasure is never called, so MeasuredWidth and MeasuredHeight stay 0. Android's Measure
        /// calls OnMeasure to set them.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        /// <summary>
        /// This always returns 0, and SetX stores nothing. Android returns the view's left edge
        /// plus TranslationX.
        /// </summary>
        public float GetX()
        {
            return 0f;
        }

        public void SetX(float x)
        {
        }

        /// <summary>
        /// This always returns false, so the view never takes focus. Android returns true when
        /// focus moves to the view.
        /// </summary>
        public bool RequestFocus()
        {
            return false;
        }

        public void ClearFocus()
        {
        }

        public void BringToFront()
        {
        }

        /// <summary>
        /// This always returns false and leaves r untouched. Android fills r with the view's
        /// visible area.
        /// </summary>
        public bool GetGlobalVisibleRect(Rect r)
        {
            return false;
        }

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        public bool CanScrollVertically(int direction)
        {
            return false;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        internal virtual View FindViewTraversal(int id)
        {
            // Ids default to 0 here instead of Android's NO_ID (-1). As a result, FindViewById(0)
            // returns the searching view itself when it has no id set, whereas Android returns
            // null for NO_ID.
            return id == this.Id ? this : null;
        }

        /// <summary>Called by LayoutInflater once the view's children from the layout are added.</summary>
        internal void FinishInflate()
        {
            this.OnFinishInflate();
        }

        protected virtual void OnFinishInflate()
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                this.HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                this.Handled = handled;
                this.Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                this.Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class ScrollChangeEventArgs : EventArgs
        {
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context)
            : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public int ChildCount => this.children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < this.children.Count ? this.children[index] : null;
        }

        public void AddView(View child)
        {
            // Nothing checks for an existing parent. A child added twice, or still held by another
            // group, stays in the old list while its Parent moves to this group. Android throws
            // IllegalStateException instead.
            this.children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            if (this.children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in this.children)
            {
                child.Parent = null;
            }

            this.children.Clear();
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == this.Id)
            {
                return this;
            }

            foreach (var child in this.children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                this.LeftMargin = left;
                this.TopMargin = top;
                this.RightMargin = right;
                this.BottomMargin = bottom;
            }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();
        private readonly List<IOnScrollChangedListener> scrollChangedListeners = new List<IOnScrollChangedListener>();

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public interface IOnScrollChangedListener
        {
            void OnScrollChanged();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            this.globalLayoutListeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim)
        {
            this.globalLayoutListeners.Remove(victim);
        }

        public void AddOnScrollChangedListener(IOnScrollChangedListener listener)
        {
            this.scrollChangedListeners.Add(listener);
        }

        public void RemoveOnScrollChangedListener(IOnScrollChangedListener victim)
        {
            this.scrollChangedListeners.Remove(victim);
        }
    }

    /// <summary>A view animation; nothing moves on the stand-in.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        public ViewPropertyAnimator X(float value)
        {
            return this;
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            return this;
        }

        public ViewPropertyAnimator TranslationYBy(float value)
        {
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            return this;
        }

        public ViewPropertyAnimator SetInterpolator(ITimeInterpolator interpolator)
        {
            return this;
        }

        /// <summary>
        /// The listener is dropped here, and WithEndAction below drops its runnable the same way,
        /// so that work never happens. Android calls them as the animation runs and ends.
        /// </summary>
        public ViewPropertyAnimator SetListener(Animator.IAnimatorListener listener)
        {
            return this;
        }

        public ViewPropertyAnimator WithEndAction(IRunnable runnable)
        {
            return this;
        }

        public void Start()
        {
        }
    }

    /// <summary>
    /// Builds views from the app's layout XML (Resources/layout, found through the Resource class): each element
    /// becomes the view type it names (Android widget names in Android.Widget, Android.Views or Android.Webkit,
    /// full names as they are) made with its (Context, IAttributeSet) constructor; @+id/@id names give view ids
    /// through Resource.Id; a child gets layout params of its parent's kind; OnFinishInflate runs once the children
    /// are added; android:visibility gone/invisible is kept; android:background gives the view a drawable. A
    /// &lt;fragment&gt; element is an empty FrameLayout with its id that, in an activity's layout, holds the fragment
    /// the element names.
    /// </summary>
    public abstract class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();

        protected LayoutInflater(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }

        public virtual View Inflate(int resource, ViewGroup root)
        {
            return this.Inflate(resource, root, root != null);
        }

        /// <summary>The layout's root view; with attachToRoot, it is added to root and root is returned.</summary>
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = this.CreateView(ResourceTable.LoadXml("Layout", "layout", resource), root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        internal static LayoutInflater Create(Context context)
        {
            return new PlainLayoutInflater(context);
        }

        private View CreateView(XElement element, ViewGroup parent)
        {
            var name = element.Name.LocalName;
            var attributes = new XmlAttributeSet(element);
            var type = name == "fragment" ? typeof(FrameLayout) : ViewType(name);
            var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            View view;
            try
            {
                view = constructor != null
                    ? (View)constructor.Invoke(new object[] { this.Context, attributes })
                    : (View)Activator.CreateInstance(type, this.Context);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The constructor's own exception is rethrown with its stack trace intact. Android
                // wraps failures during inflation in InflateException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            var id = IdOf(element);
            if (id != 0)
            {
                view.Id = id;
            }

            switch (Attribute(element, "visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }

            if (Attribute(element, "background") != null)
            {
                view.Background = new PlainDrawable();
            }

            if (name == "fragment")
            {
                this.AddFragment(Attribute(element, "name") ?? Attribute(element, "class"), id);
            }

            view.LayoutParameters = LayoutParamsFor(parent, element);
            if (view is ViewGroup group)
            {
                this.AddChildren(element, group);
            }

            view.FinishInflate();
            return view;
        }

        /// <summary>
        /// A &lt;fragment&gt; in an activity's layout: the fragment class it names (matched by its simple name) is
        /// added to the activity's fragment manager with the element's id.
        /// </summary>
        private void AddFragment(string className, int id)
        {
            if (!(this.Context is AndroidX.Fragment.App.FragmentActivity activity) || className == null)
            {
                return;
            }

            // Only the simple name counts, so the first loaded non-abstract Fragment subclass with
            // that name is used, whatever its namespace. Android instantiates exactly the fully
            // qualified class the element names.
            var simpleName = className.Substring(className.LastIndexOf('.') + 1);
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(LoadableTypes)
                .FirstOrDefault(candidate => candidate.Name == simpleName && !candidate.IsAbstract && typeof(AndroidX.Fragment.App.Fragment).IsAssignableFrom(candidate));
            if (type != null)
            {
                activity.SupportFragmentManager.Replace(id, (AndroidX.Fragment.App.Fragment)Activator.CreateInstance(type), null);
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        private void AddChildren(XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                group.AddView(this.CreateView(child, group));
            }
        }

        private static string Attribute(XElement element, string name)
        {
            return element.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == name)?.Value;
        }

        /// <summary>"@+id/name", "@id/name" → name.</summary>
        private static string Reference(string value)
        {
            return value == null ? null : value.Substring(value.IndexOf('/') + 1);
        }

        private static int IdOf(XElement element)
        {
            var value = Attribute(element, "id");
            // Framework ids such as @android:id/list are dropped, and the view keeps Id 0. Android
            // gives the view the framework's id.
            if (value == null || value.StartsWith("@android:", StringComparison.Ordinal))
            {
                return 0;
            }

            return ResourceTable.IdOf("Id", Reference(value));
        }

        private static ViewGroup.LayoutParams LayoutParamsFor(ViewGroup parent, XElement element)
        {
            var width = Dimension(Attribute(element, "layout_width"));
            var height = Dimension(Attribute(element, "layout_height"));
            for (var type = parent?.GetType(); type != null && type != typeof(ViewGroup); type = type.BaseType)
            {
                var nested = type.GetNestedType("LayoutParams");
                var constructor = nested?.GetConstructor(new[] { typeof(int), typeof(int) });
                if (constructor != null && typeof(ViewGroup.LayoutParams).IsAssignableFrom(nested))
                {
                    return (ViewGroup.LayoutParams)constructor.Invoke(new object[] { width, height });
                }
            }

            // With no parent, as when Inflate gets a null root, the view still gets
            // MarginLayoutParams here. Android leaves its LayoutParameters null.
            return new ViewGroup.MarginLayoutParams(width, height);
        }

        private static int Dimension(string value)
        {
            switch (value)
            {
                // A missing layout_width or layout_height means wrap_content here, whereas
                // Android's inflater throws.
                case null:
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
            }

            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!float.TryParse(number, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var amount))
            {
                // Values with no leading number, such as @dimen/name or ?attr/name, give 0 here.
                // Android resolves the reference instead.
                return 0;
            }

            // Every unit but px is scaled by density, so 16dp, 16sp and 16mm all give (int)(16 ×
            // 2.625 + 0.5) = 42. Android scales sp by the font scale and converts mm, in and pt
            // from the screen's physical size.
            return value.EndsWith("px", StringComparison.Ordinal) ? (int)amount : (int)(amount * new DisplayMetrics().Density + 0.5f);
        }

        private static Type ViewType(string name)
        {
            lock (ViewTypes)
            {
                if (ViewTypes.TryGetValue(name, out var known))
                {
                    return known;
                }

                var own = typeof(View).Assembly;
                var type = name.Contains('.')
                    ? AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).Select(assembly => assembly.GetType(name)).FirstOrDefault(found => found != null)
                    : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(prefix => own.GetType(prefix + name)).FirstOrDefault(found => found != null);
                if (type == null || !typeof(View).IsAssignableFrom(type))
                {
                    throw new InvalidOperationException($"InflateException: no view class {name}.");
                }

                ViewTypes[name] = type;
                return type;
            }
        }

        private sealed class PlainLayoutInflater : LayoutInflater
        {
            public PlainLayoutInflater(Context context)
                : base(context)
            {
            }
        }
    }

    /// <summary>A window: its decor view holds the content frame (android.R.id.content) that SetContentView fills.</summary>
    public class Window : Java.Lang.Object
    {
        internal const int ContentId = 16908290;

        internal Window(Context context)
        {
            var decorView = new FrameLayout(context);
            this.Content = new FrameLayout(context) { Id = ContentId };
            decorView.AddView(this.Content);
            this.DecorView = decorView;
        }

        public View DecorView { get; }

        internal FrameLayout Content { get; }

        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var metrics = new DisplayMetrics();
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
            outMetrics.Density = metrics.Density;
        }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        void RemoveItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        ICharSequence TitleFormatted { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetTitle(ICharSequence title);

        IMenuItem SetIcon(Drawable icon);

        IMenuItem SetEnabled(bool enabled);
    }

    /// <summary>A menu held as a list of items (popup menus).</summary>
    internal sealed class PlainMenu : Java.Lang.Object, IMenu
    {
        private readonly List<PlainMenuItem> items = new List<PlainMenuItem>();

        public IReadOnlyList<PlainMenuItem> Items => this.items;

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // groupId and order are ignored, so items stay in the order they were added. Android
            // sorts a menu's items by order.
            var item = new PlainMenuItem(itemId);
            item.SetTitle(title);
            this.items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return this.items.Find(item => item.ItemId == id);
        }

        public void RemoveItem(int id)
        {
            this.items.RemoveAll(item => item.ItemId == id);
        }
    }

    internal sealed class PlainMenuItem : Java.Lang.Object, IMenuItem
    {
        public PlainMenuItem(int itemId)
        {
            this.ItemId = itemId;
        }

        public int ItemId { get; }

        public ICharSequence TitleFormatted { get; private set; }

        public bool IsEnabled { get; private set; } = true;

        public IMenuItem SetTitle(string title)
        {
            this.TitleFormatted = new Android.Text.SpannableString(title ?? string.Empty);
            return this;
        }

        public IMenuItem SetTitle(ICharSequence title)
        {
            this.TitleFormatted = title;
            return this;
        }

        public IMenuItem SetIcon(Drawable icon)
        {
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            this.IsEnabled = enabled;
            return this;
        }
    }
}
