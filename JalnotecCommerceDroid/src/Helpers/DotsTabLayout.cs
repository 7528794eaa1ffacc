using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// A row of dots, one per page; the dot of the shown page is in the primary colour. A tap on
    /// a dot selects it and raises DotTabSelected with its index.
    /// </summary>
    public class DotsTabLayout : LinearLayout
    {
        private int tabsCount;
        private int selectedTab;
        private ViewPager viewPager;

        public DotsTabLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public event EventHandler<int> DotTabSelected;

        /// <summary>
        /// Setting it rebuilds the dots, the first one selected.
        /// </summary>
        public int TabsCount
        {
            get => this.tabsCount;
            set
            {
                this.tabsCount = value;
                this.selectedTab = 0;
                this.RemoveAllViews();
                for (var i = 0; i < value; i++)
                {
                    var index = i;
                    var dot = new View(this.Context) { ContentDescription = $"Page {i + 1}" };
                    dot.Click += (sender, e) =>
                    {
                        this.SelectTab(index);
                        this.viewPager?.SetCurrentItem(index, true);
                        this.DotTabSelected?.Invoke(this, index);
                    };
                    this.AddView(dot);
                }

                this.ColorDots();
            }
        }

        /// <summary>
        /// Marks the dot of the given page; an index outside the dots is ignored.
        /// </summary>
        public void SelectTab(int position)
        {
            if (position < 0 || position >= this.tabsCount)
            {
                return;
            }

            this.selectedTab = position;
            this.ColorDots();
        }

        /// <summary>
        /// A tap on a dot turns the pager to that page.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            this.viewPager = viewPager;
        }

        private void ColorDots()
        {
            for (var i = 0; i < this.ChildCount; i++)
            {
                var color = i == this.selectedTab ? AppColors.PrimaryColor : AppColors.NavIconUncheckedColor;
                this.GetChildAt(i).SetBackgroundColor(color.ToNativeColor());
            }
        }
    }
}
