/*
 * Each method touches members of an Android widget, a collection, a command or an MvvmCross type,
 * by hooking events and reading or writing properties. This makes those members referenced from
 * compiled code, which is the common MvvmCross way to keep members reached only by reflection from
 * being stripped by the linker. The handler bodies only read values or write them back; they
 * matter for what they reference, not for what they compute.
 */
using System;
using System.ComponentModel;
using Android.Views;
using Android.Widget;
using System.Collections.Specialized;
using System.Windows.Input;
using MvvmCross.IoC;
using MvvmCross.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Utilities
{
    public class LinkerPleaseInclude
    {
        public void Include(Android.Widget.Button button)
        {
            // Writing Text back to itself references the Click event and both the Text getter and
            // setter.
            button.Click += (s, e) => {
                button.Text = button.Text + "";
            };
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => {
                checkBox.Checked = !checkBox.Checked;
            };
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (sender, args) => {
                @switch.Checked = !@switch.Checked;
            };
        }

        public void Include(View view)
        {
            view.Click += (s, e) => {
                view.ContentDescription = view.ContentDescription + "";
            };
        }

        public void Include(TextView text)
        {
            text.AfterTextChanged += (sender, args) => {
                text.Text = text.Text + "";
            };
            text.Hint = text.Hint + "";
        }

        public void Include(CheckedTextView text)
        {
            text.AfterTextChanged += (sender, args) => {
                text.Text = text.Text + "";
            };
            text.Hint = text.Hint + "";
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => {
                cb.Checked = !cb.Checked;
            };
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) => {
                sb.Progress = sb.Progress + 1;
            };
        }

        public void Include(RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) => {
                radioGroup.Check(args.CheckedId);
            };
        }

        public void Include(RadioButton radioButton)
        {
            radioButton.CheckedChange += (sender, args) => {
                radioButton.Checked = args.IsChecked;
            };
        }

        public void Include(RatingBar ratingBar)
        {
            ratingBar.RatingBarChange += (sender, args) => {
                ratingBar.Rating = 0 + ratingBar.Rating;
            };
        }

        public void Include(Android.App.Activity act)
        {
            act.Title = act.Title + "";
        }

        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) => {
                // The interpolated string reads each event-argument property named, so that their
                // getters are referenced.
                var test = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}";
            };
        }

        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) => {
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            // Assigning a new instance references the parameterless constructor; the argument
            // itself is simply overwritten.
            injector = new MvxPropertyInjector();
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) => {
                var value = e.PropertyName;

            };
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();
            // Both the passed context and a new one are disposed, which references the constructor
            // and Dispose.
            new MvxTaskBasedBindingContext().Dispose();
        }
    }
}
