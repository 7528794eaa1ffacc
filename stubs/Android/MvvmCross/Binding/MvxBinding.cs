// Stands in for MvvmCross's binding engine (MvvmCross.Binding.Bindings): one applied binding that keeps a view's property in step with a path of the data context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.UI;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// One live binding. It reads SourcePath from the data context (null where a part of the path
    /// is null), converts the value and sets the target; it does so again on each PropertyChanged
    /// along the path and on each new data context. The target is a property of the target object,
    /// or one of the view bindings: Click (the view's click runs the command, with the command
    /// parameter, when it can run), Visibility (an MvxVisibility), TextColor and
    /// BackgroundColor (a colour). Without a named target a command binds to Click and anything
    /// else to a TextView's Text. In the Default mode an EditText's Text goes back to the source
    /// path as it changes. Views are set on the UI thread; a fault is printed as a binding
    /// warning and stops nothing.
    /// </summary>
    public sealed class MvxBinding : IDisposable
    {
        private readonly MvxBindingDescription description;
        private readonly string[] path;
        private readonly string targetName;
        private readonly List<INotifyPropertyChanged> observed = new List<INotifyPropertyChanged>();
        private object dataContext;
        private ICommand command;
        private bool updatingSource;
        private bool disposed;

        public MvxBinding(MvxBindingDescription description, object dataContext)
        {
            this.description = description;
            this.path = string.IsNullOrEmpty(description.SourcePath) ? new string[0] : description.SourcePath.Split('.');
            this.targetName = description.TargetProperty
                ?? (typeof(ICommand).IsAssignableFrom(description.SourceType) ? "Click" : description.Target is TextView ? "Text" : null);

            if (this.targetName == "Click" && description.Target is View clicked)
            {
                clicked.Click += this.OnClick;
            }
            else if (this.targetName == "Text" && description.Mode == MvxBindingMode.Default && description.Target is EditText edited)
            {
                edited.TextChanged += this.OnTextChanged;
            }

            this.DataContext = dataContext;
        }

        public object DataContext
        {
            get => this.dataContext;
            set
            {
                this.dataContext = value;
                this.Observe();
                this.UpdateTarget();
            }
        }

        public void Dispose()
        {
            this.disposed = true;
            this.Observe();
            if (this.description.Target is View clicked)
            {
                clicked.Click -= this.OnClick;
            }

            if (this.description.Target is EditText edited)
            {
                edited.TextChanged -= this.OnTextChanged;
            }
        }

        /// <summary>
        /// The public (else non-public) instance property of that name nearest to the type.
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }

            return null;
        }

        private static ViewStates ToViewStates(MvxVisibility visibility)
        {
            return visibility == MvxVisibility.Visible ? ViewStates.Visible : visibility == MvxVisibility.Hidden ? ViewStates.Invisible : ViewStates.Gone;
        }

        private static global::Android.Graphics.Color ToColor(object value)
        {
            return value is global::Android.Graphics.Color color ? color
                : value is System.Drawing.Color drawing ? drawing.ToNativeColor() : global::Android.Graphics.Color.Transparent;
        }

        /// <summary>
        /// The value as the type wants it: null as the type's default, text through ToString,
        /// visibilities and colours as Android's, else a plain conversion.
        /// </summary>
        private static object Coerce(object value, Type type)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value))
            {
                return value == null && type.IsValueType && plain == type ? Activator.CreateInstance(type) : value;
            }

            if (plain == typeof(string))
            {
                return value.ToString();
            }

            if (value is MvxVisibility visibility && plain == typeof(ViewStates))
            {
                return ToViewStates(visibility);
            }

            if (plain == typeof(global::Android.Graphics.Color))
            {
                return ToColor(value);
            }

            return plain.IsEnum ? Enum.ToObject(plain, value) : System.Convert.ChangeType(value, plain, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Follows the path from the data context, listening to each object on it that tells of
        /// its changes (to none once disposed).
        /// </summary>
        private void Observe()
        {
            foreach (var source in this.observed)
            {
                source.PropertyChanged -= this.OnSourcePropertyChanged;
            }

            this.observed.Clear();
            var current = this.disposed ? null : this.dataContext;
            for (var index = 0; index < this.path.Length && current != null; index++)
            {
                if (current is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += this.OnSourcePropertyChanged;
                    this.observed.Add(notifying);
                }

                if (index < this.path.Length - 1)
                {
                    current = FindProperty(current.GetType(), this.path[index])?.GetValue(current);
                }
            }
        }

        /// <summary>
        /// The object that holds the last part of the path, or null.
        /// </summary>
        private object SourceOwner()
        {
            var current = this.dataContext;
            for (var index = 0; index < this.path.Length - 1 && current != null; index++)
            {
                current = FindProperty(current.GetType(), this.path[index])?.GetValue(current);
            }

            return current;
        }

        private object ReadSource()
        {
            if (this.path.Length == 0)
            {
                return this.dataContext;
            }

            var owner = this.SourceOwner();
            return owner == null ? null : FindProperty(owner.GetType(), this.path[this.path.Length - 1])?.GetValue(owner);
        }

        /// <summary>
        /// The converter given, or the one of that name that the setup registered.
        /// </summary>
        private IMvxValueConverter Converter =>
            this.description.Converter as IMvxValueConverter
            ?? (this.description.Converter is string name && Mvx.IoCProvider.TryResolve<IMvxValueConverterLookup>(out var lookup) ? lookup.Find(name) : null);

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = this.observed.IndexOf(sender as INotifyPropertyChanged);
            if (index < 0 || (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != this.path[index]))
            {
                return;
            }

            if (index < this.path.Length - 1)
            {
                this.Observe();
            }

            if (!this.updatingSource)
            {
                global::Android.App.Application.RunOnUiThread(this.UpdateTarget);
            }
        }

        private void UpdateTarget()
        {
            if (this.disposed)
            {
                return;
            }

            var target = this.description.Target;
            try
            {
                var value = this.ReadSource();
                var converter = this.Converter;
                if (this.description.Converter != null && converter == null)
                {
                    throw new InvalidOperationException($"no value converter named {this.description.Converter}");
                }

                switch (this.targetName)
                {
                    case "Click" when target is View:
                        this.command = (ICommand)this.Convert(converter, value, typeof(ICommand));
                        return;
                    case "TextColor" when target is TextView textView:
                        textView.SetTextColor(ToColor(this.Convert(converter, value, typeof(System.Drawing.Color))));
                        return;
                    case "BackgroundColor" when target is View view:
                        view.SetBackgroundColor(ToColor(this.Convert(converter, value, typeof(System.Drawing.Color))));
                        return;
                }

                var property = this.targetName == null ? null : FindProperty(target.GetType(), this.targetName);
                if (property == null || property.SetMethod == null)
                {
                    throw new InvalidOperationException($"no settable {this.targetName ?? "default"} property on {target.GetType().Name}");
                }

                property.SetValue(target, Coerce(this.Convert(converter, value, property.PropertyType), property.PropertyType));
            }
            catch (Exception e)
            {
                this.Warn(e);
            }
        }

        private object Convert(IMvxValueConverter converter, object value, Type targetType)
        {
            return converter == null ? value : converter.Convert(value, targetType, this.description.ConverterParameter, CultureInfo.CurrentUICulture);
        }

        private void OnClick(object sender, EventArgs e)
        {
            if (this.command != null && this.command.CanExecute(this.description.CommandParameter))
            {
                this.command.Execute(this.description.CommandParameter);
            }
        }

        /// <summary>
        /// Sets the last part of the path to the edited text (converted back, when a converter is
        /// named).
        /// </summary>
        private void OnTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            var owner = this.path.Length == 0 ? null : this.SourceOwner();
            var property = owner == null ? null : FindProperty(owner.GetType(), this.path[this.path.Length - 1]);
            if (property == null || property.SetMethod == null)
            {
                return;
            }

            try
            {
                object value = ((EditText)this.description.Target).Text;
                var converter = this.Converter;
                if (converter != null)
                {
                    value = converter.ConvertBack(value, property.PropertyType, this.description.ConverterParameter, CultureInfo.CurrentUICulture);
                }

                this.updatingSource = true;
                property.SetValue(owner, Coerce(value, property.PropertyType));
            }
            catch (Exception exception)
            {
                this.Warn(exception);
            }
            finally
            {
                this.updatingSource = false;
            }
        }

        private void Warn(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }

            var frame = e.StackTrace?.Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line.Length > 0);
            Console.WriteLine($"[binding] {this.description.Target?.GetType().Name}.{this.targetName} <- {this.description.SourcePath}: {e.GetType().Name}: {e.Message}{(frame == null ? string.Empty : " (" + frame + ")")}");
        }
    }
}

namespace MvvmCross.Binding.ValueConverters
{
    /// <summary>
    /// Registered as "CommandParameter": the bound command, run with the converter parameter
    /// whatever the view passes.
    /// </summary>
    public class MvxCommandParameterValueConverter : MvxValueConverter<ICommand, ICommand>
    {
        protected override ICommand Convert(ICommand value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : new ParameterCommand(value, parameter);
        }

        private sealed class ParameterCommand : ICommand
        {
            private readonly ICommand command;
            private readonly object parameter;

            public ParameterCommand(ICommand command, object parameter)
            {
                this.command = command;
                this.parameter = parameter;
            }

            public event EventHandler CanExecuteChanged
            {
                add => this.command.CanExecuteChanged += value;
                remove => this.command.CanExecuteChanged -= value;
            }

            public bool CanExecute(object ignored)
            {
                return this.command.CanExecute(this.parameter);
            }

            public void Execute(object ignored)
            {
                this.command.Execute(this.parameter);
            }
        }
    }
}
