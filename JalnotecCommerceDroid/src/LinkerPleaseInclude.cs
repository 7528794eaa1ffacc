/*
 * Each method takes a control, binding or collection type and touches the events and properties
 * that MvvmCross bindings reach only by reflection, so these members have static references in
 * compiled code that the Xamarin.Android linker can see. Most handlers read a property and assign
 * the same value back through string interpolation, which references both the getter and the
 * setter without changing the text.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.IoC;

namespace Jalnotec.Commerce.Droid
{
    public class LinkerPleaseInclude
    {
        public void Include(Button button)
        {
            // Reading and writing Text in one handler references both accessors of Button.Text,
            // along with the Click event's add accessor.
            button.Click += delegate { button.Text = $"{button.Text}"; };
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => { checkBox.Checked = !checkBox.Checked; };
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (sender, args) => { @switch.Checked = !@switch.Checked; };
        }

        public void Include(View view)
        {
            view.Click += delegate { view.ContentDescription = $"{view.ContentDescription}"; };
        }

        public void Include(TextView text)
        {
            text.TextChanged += (sender, args) => { text.Text = $"{text.Text}"; };
            // Hint is assigned outside any handler, so its getter and setter are referenced
            // directly rather than only inside the lambda.
            text.Hint = $"{text.Hint}";
        }

        public void Include(CheckedTextView text)
        {
            text.TextChanged += (sender, args) => { text.Text = $"{text.Text}"; };
            text.Hint = $"{text.Hint}";
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => { cb.Checked = !cb.Checked; };
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) => { sb.Progress++; };
        }

        public void Include(Activity act)
        {
            // Activity.Title is read and written back, referencing both accessors of the property
            // bound for screen titles.
            act.Title = $"{act.Title}";
        }

        public void Include(INotifyCollectionChanged changed)
        {
            // Interpolating all five NotifyCollectionChangedEventArgs properties references each
            // getter; the resulting string is discarded.
            changed.CollectionChanged +=
                (s, e) => { var x = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}"; };
        }

        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            // Assigning a new instance to the parameter references MvxPropertyInjector's
            // parameterless constructor.
            injector = new MvxPropertyInjector();
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var propertyName = e.PropertyName;
            };
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            // Disposing both the passed context and a freshly constructed one references the
            // constructor and Dispose.
            context.Dispose();
            new MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(ConsoleColor color)
        {
            Console.Write(
                "This is part of the trick to keep the env.fat.dll library from being stripped away by the linker");
            Console.WriteLine();
            // The getter is read first, then the setter is assigned six values in turn, which
            // references both ForegroundColor accessors.
            color = Console.ForegroundColor;

            Console.ForegroundColor = ConsoleColor.Red;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.ForegroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.DarkGray;
        }

        public void Include(RecyclerView.ViewHolder vh, MvxRecyclerView list)
        {
            // Empty handlers reference the Click and LongClick add accessors, and assigning null
            // to ItemsSource references that setter.
            vh.ItemView.Click += delegate { };
            vh.ItemView.LongClick += delegate { };
            list.ItemsSource = null;
            list.Click += delegate { };
        }
    }
}
