/*
 * Shows a single-choice dialog of radio rows and returns the picked index through a callback. An
 * adapter holds the selected index and draws each row's check state, enabled state and text colour
 * from it. Tapping a row checks its radio, unchecks the previously selected row and stores the new
 * index. OK passes the stored index to the completion when it is zero or more, and Cancel just
 * closes. Rows for positions not currently on screen are rebuilt from the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.Base;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Object = Java.Lang.Object;

namespace Jalnotec.Commerce.Droid.Helpers
{
    public class ProductDetailOptionsValueHelper
    {
        public static void ShowSelectOptionValueDialog(
            Context context,
            string title,
            List<OptionsValue> values,
            int selectedIndex,
            Action<int> completion = null)
        {
            var alertDialogBuilder = new AlertDialog.Builder(context, Resource.Style.Theme_AlertDialog);
            alertDialogBuilder.SetTitle(title);
            
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Inflated without a parent, so its layout comes from the dialog once SetView attaches
            // it.
            var listView = (ListView)inflater.Inflate(Droid.Resource.Layout.Popup_ProductDetailOptionValues, null);
            // The caller's selectedIndex overrides the field's default of 0, so the matching row
            // is drawn checked when the list first appears.
            var optionValuesListViewAdapter = new OptionValuesListViewArrayAdapter(context, 1, values) { SelectedItemIndex = selectedIndex };
            listView.Adapter = optionValuesListViewAdapter;
            listView.ItemClick += (sender, e) =>
            {
                // For a visible position this is the live child. Otherwise it is a newly built,
                // detached row whose changes never reach the screen.
                var currentSelectedItem = GetViewByPosition(e.Position, listView);
                if (currentSelectedItem != null)
                {
                    var radioButton = (RadioButton)currentSelectedItem.FindViewById(Droid.Resource.Id.radiobutton);

                    // Rows with IsAvailable false have a disabled radio. Taps on them are ignored
                    // and the current selection is kept.
                    if (!radioButton.Enabled)
                    {
                        return;
                    }

                    radioButton.Checked = true;
                }

                // With index -1 the adapter still returns a blank row, so this is normally
                // non-null. A visible row is the same child object as the tapped one when the same
                // position is tapped again.
                var previousSelectedItem = GetViewByPosition(optionValuesListViewAdapter.SelectedItemIndex, listView);
                if (previousSelectedItem.Equals(currentSelectedItem))
                {
                    return;
                }

                // If the old row is off screen, this unchecks only a detached copy. The real row
                // is redrawn correctly later because GetView compares against SelectedItemIndex,
                // which is updated next.
                if (previousSelectedItem != null)
                {
                    ((RadioButton)previousSelectedItem.FindViewById(Droid.Resource.Id.radiobutton)).Checked = false;
                }

                // Rows built afterwards, for example while scrolling, read this value to decide
                // which radio is checked.
                optionValuesListViewAdapter.SelectedItemIndex = e.Position;
            };

            alertDialogBuilder.SetView(listView);
            // The empty delegate only closes the dialog, and completion is never called.
            alertDialogBuilder.SetNegativeButton(LocalizationConstants.Keyword.Cancel.Localized(), delegate { });
            alertDialogBuilder.SetPositiveButton(
                LocalizationConstants.Keyword.OK.Localized(),
                delegate {
                    // If OK is pressed without any click, the starting selectedIndex stays, and
                    // -1 (the current value is not in the list) picks nothing.
                    if (optionValuesListViewAdapter.SelectedItemIndex >= 0)
                    {
                        completion?.Invoke(optionValuesListViewAdapter.SelectedItemIndex);
                    }
                });
            alertDialogBuilder.Show();
        }

        /// <summary>
        /// Example: with FirstVisiblePosition 4 and 5 children, positions 4 to 8 are on screen.
        /// Position 6 gives child 2, and position 10 falls back to Adapter.GetView.
        /// </summary>
        private static View GetViewByPosition(int position, ListView listView)
        {
            var firstListItemPosition = listView.FirstVisiblePosition;
            var lastListItemPosition = firstListItemPosition + listView.ChildCount - 1;

            if (position < firstListItemPosition || position > lastListItemPosition)
            {
                return listView.Adapter?.GetView(position, null, listView);
            }

            var childIndex = position - firstListItemPosition;
            return listView.GetChildAt(childIndex);
        }

        /// <summary>
        /// Title is the row text. IsAvailable enables the radio and picks the light or dimmed text
        /// colour.
        /// </summary>
        public class OptionsValue
        {
            public string Title;
            public bool IsAvailable;
        }

        private class OptionValuesListViewArrayAdapter : ArrayAdapter<OptionsValue>
        {
            private readonly List<OptionsValue> items;
            private readonly LayoutInflater inflater;

            public int SelectedItemIndex = 0;

            public OptionValuesListViewArrayAdapter(Context context, int textViewResourceId, List<OptionsValue> items)
                : base(context, textViewResourceId, items)
            {
                this.items = items;
                this.inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            }

            /// <summary>
            /// Inflates a fresh row on every call and does not use convertView. A position outside
            /// the item list, such as -1, yields a row with no data filled in.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var row = this.inflater.Inflate(Droid.Resource.Layout.ProductDetailOptionValuesPopupItem, null);

                if (this.items != null && position >= 0 && position < this.items.Count)
                {
                    var item = this.items[position];

                    if (row.FindViewById(Droid.Resource.Id.radiobutton) is RadioButton radio)
                    {
                        radio.Checked = position == this.SelectedItemIndex;
                        radio.Enabled = item.IsAvailable;
                    }

                    if (row.FindViewById(Droid.Resource.Id.radiobutton_title) is TextView title)
                    {
                        title.Text = item.Title;
                        // Available items use brightgray1 and unavailable ones dustygray1.
                        title.SetTextColor(new Color(ContextCompat.GetColor(Context, (item.IsAvailable ? Droid.Resource.Color.brightgray1 : Droid.Resource.Color.dustygray1))));
                    }
                }

                if (row.LayoutParameters == null)
                {
                    // The row was inflated without a parent, so it gets match-parent width and
                    // wrap-content height for the list to lay it out.
                    row.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                }

                return row;
            }
        }
    }
}
