/*
 * Drives the Android app from a console: it installs a UI loop as the synchronization context,
 * starts the app through Device, and prints the current view model as text built by reflection.
 * Each typed line goes to Execute, which dispatches to a helper that reads or changes the screen
 * through reflection paths (Resolve, ResolveProperty) or through simulated input (dialogs, tabs,
 * views, camera, fingerprint, pushes). Execute may return the task of a command it started. Settle
 * then pumps the loop and syncs the views until the app goes quiet, and Render prints the screen
 * again. The static device and loop are shared by every helper.
 */
namespace Jalnotec.Commerce.Example
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Android.App;
    using Android.Gms.Vision;
    using Android.Gms.Vision.Barcodes;
    using Android.Hardware.Biometrics;
    using Android.Views;
    using Android.Widget;
    using Google.Android.Material.BottomNavigation;
    using Jalnotec.Commerce.Droid;
    using Jalnotec.Commerce.Droid.Activities;
    using WindowsAzure.Messaging.NotificationHubs;

    /// <summary>
    /// Starts the app as Android would (Device) and shows the current screen as text: its view model's type, its
    /// public property values, its lists with indexes and its commands. Then it takes typed lines:
    ///   set PATH VALUE      sets a property (VALUE is text, a number, true/false, null, or a PATH on the screen)
    ///   run PATH [ARG]      runs a command or method (ARG: text or a PATH), e.g. run DataSource[4].Actions[2].SelectCommand
    ///   press positive|negative|neutral|N    presses a button or list item N of the dialog shown (or item N of a popup menu)
    ///   back                presses Back on the top activity
    ///   tab shop|search|account|cart         taps a tab of MainActivity's bottom navigation
    ///   type ID TEXT        types into the text field with that id (or the first one inside it); a closing \n presses the keyboard's action key
    ///   tap ID              taps the view with that id
    ///   scan VALUE          holds a barcode with that value in front of the camera
    ///   finger match|nomatch|none            a finger that is enrolled and matches, one that does not match, or none enrolled
    ///   pick PATH CHOICE    picks a choice of a picker (by its value or shown text, else by index)
    ///   show [PATH]         shows the screen, or the object at PATH with all its values
    ///   push TITLE | BODY   the push service sends a notification through the hub (it arrives once the app started it)
    ///   quit
    /// The app keeps its preferences under ANDROID_STANDIN_DATA (default: android-standin in the temp folder).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// AppendItems writes at most this many items and then a single "…" line, so a list of 30
        /// shows [0] to [24] followed by "…".
        /// </summary>
        private const int MaxListItems = 25;

        /// <summary>Names that say what an item is, shown first in its line (exact names, then endings).</summary>
        private static readonly string[] KeyNames = { "Name", "ShortDescription", "DisplayName", "Title", "ErpNumber", "ProductNumber", "Label", "Text", "Value", "Description" };

        /// <summary>
        /// Rank places a property whose name ends with one of these after the exact KeyNames and
        /// before all other properties; UnitPrice ranks 10 and IsActive ranks 11.
        /// </summary>
        private static readonly string[] KeyEndings = { "Name", "Number", "Description", "Value", "Price", "Amount", "Total", "Qty", "Quantity", "QtyOrdered" };

        /// <summary>
        /// Set once in Main and read by every helper; the current screen, top activity and top
        /// fragment are always read from it.
        /// </summary>
        private static Device device;
        /// <summary>
        /// UiLoop is passed to SetSynchronizationContext, so it is a SynchronizationContext; work
        /// the app posts to it runs only when Settle calls RunPending.
        /// </summary>
        private static UiLoop loop;

        private static int Main(string[] args)
        {
            loop = new UiLoop();
            // The context is installed before Device is created, so continuations the app captures
            // while starting post to this loop and not to the thread pool.
            SynchronizationContext.SetSynchronizationContext(loop);
            Console.WriteLine("Android stand-in data folder: " + Application.DataDirectory);

            device = new Device();
            device.Start();
            // Lets startup work finish before the first screen is printed.
            Settle(null);
            Console.WriteLine(Render(device.CurrentViewModel, true));

            string line;
            // ReadLine returns null at the end of piped input, so a script without "quit" still
            // ends with exit code 0.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped, so scripts can hold comments.
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                // With redirected input the typed line does not appear on the console, so it is
                // echoed to keep the transcript readable.
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }

                if (line == "quit")
                {
                    break;
                }

                // pending stays null if Execute throws; Settle still runs afterwards, so any work
                // the failed line had already posted is pumped.
                Task pending = null;
                try
                {
                    pending = Execute(line);
                }
                catch (Exception e)
                {
                    UiLoop.PrintError(line, e);
                }

                Settle(pending);
                // show prints its own output, so the automatic screen render is skipped for it.
                if (!line.StartsWith("show", StringComparison.Ordinal))
                {
                    Console.WriteLine(Render(device.CurrentViewModel, true));
                }
            }

            return 0;
        }

        /// <summary>Runs one typed line; returns the task of a command or method it started, if any.</summary>
        private static Task Execute(string line)
        {
            // The limit of 3 keeps the rest of the line whole, so "type search_box red shoes"
            // passes "red shoes" as one part; a trimmed line that is not empty always gives at
            // least one part.
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // Every path in this line is resolved against the view model that was current when the
            // line started, even if the command navigates away.
            var screen = device.CurrentViewModel;
            switch (parts[0])
            {
                // The when guards check the part count; a line with the wrong count falls through
                // to default, which prints the usage text.
                case "set" when parts.Length == 3:
                    var (owner, property) = ResolveProperty(screen, parts[1]);
                    property.SetValue(owner, ConvertArgument(parts[2], property.PropertyType, screen));
                    return null;
                case "run" when parts.Length >= 2:
                    return Run(screen, parts[1], parts.Length == 3 ? parts[2] : null);
                case "press" when parts.Length == 2:
                    Press(parts[1]);
                    return null;
                case "back":
                    device.Top?.OnBackPressed();
                    return null;
                case "tab" when parts.Length == 2:
                    Tab(parts[1]);
                    return null;
                case "type" when parts.Length == 3:
                    Type(parts[1], parts[2]);
                    return null;
                case "tap" when parts.Length == 2:
                    FindView(parts[1]).PerformClick();
                    return null;
                case "scan" when parts.Length == 2:
                    if (!CameraSource.See(new Barcode { RawValue = parts[1] }))
                    {
                        Console.WriteLine("[no camera is scanning]");
                    }

                    return null;
                // match sets enrolled and matching, nomatch sets enrolled but not matching, and
                // none clears both.
                case "finger" when parts.Length == 2 && (parts[1] == "match" || parts[1] == "nomatch" || parts[1] == "none"):
                    BiometricManager.Enrolled = parts[1] != "none";
                    BiometricPrompt.FingerMatches = parts[1] == "match";
                    return null;
                case "pick" when parts.Length == 3:
                    Pick(Resolve(screen, parts[1]), parts[2]);
                    return null;
                case "show":
                    // A path is rendered as a single object with the path in its header, and
                    // without the dialog line.
                    Console.WriteLine(parts.Length == 1 ? Render(screen, true) : Render(Resolve(screen, parts[1]), false, parts[1]));
                    return null;
                case "push" when parts.Length >= 2:
                    // Substring(5) drops "push " and Split with a limit of 2 keeps any further '|'
                    // in the body; "push Sale | 20% off" gives title "Sale" and body "20% off",
                    // and a line with no '|' gives an empty body.
                    var push = line.Substring(5).Split('|', 2);
                    if (!NotificationHub.Deliver(Application.Context, push[0].Trim(), push.Length == 2 ? push[1].Trim() : string.Empty))
                    {
                        Console.WriteLine("[no push arrives: the app has not started the notification hub]");
                    }

                    return null;
                default:
                    Console.WriteLine("commands: set PATH VALUE | run PATH [ARG] | press positive|negative|neutral|N | back | tab shop|search|account|cart | type ID TEXT | tap ID | scan VALUE | finger match|nomatch|none | pick PATH CHOICE | push TITLE | BODY | show [PATH] | quit");
                    return null;
            }
        }

        /// <summary>
        /// Splits PATH at its last dot into an owner, resolved from the screen, and a member name.
        /// A property that holds an ICommand comes first; otherwise a public method is used whose
        /// parameter count is 0 without ARG and 1 with it. Returns a Task when the command or
        /// method gives one, so Settle can wait for it and report its failure.
        /// </summary>
        private static Task Run(object screen, string path, string argument)
        {
            var dot = path.LastIndexOf('.');
            var owner = dot < 0 ? screen : Resolve(screen, path.Substring(0, dot));
            var name = dot < 0 ? path : path.Substring(dot + 1);
            var member = owner?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (member != null && member.GetValue(owner) is ICommand command)
            {
                var parameterType = CommandParameterType(command);
                // ARG is converted to the command's generic parameter type, or to text when the
                // command type is not generic.
                var parameter = argument == null ? null : ConvertArgument(argument, parameterType ?? typeof(string), screen);
                if (!command.CanExecute(parameter))
                {
                    Console.WriteLine($"[{path} cannot run now]");
                    return null;
                }

                // The ExecuteAsync method is found by reflection, so any command type that has one
                // with a single parameter returns its task; other commands run through Execute and
                // give no task.
                var executeAsync = command.GetType().GetMethods().FirstOrDefault(method => method.Name == "ExecuteAsync" && method.GetParameters().Length == 1);
                if (executeAsync != null)
                {
                    return (Task)executeAsync.Invoke(command, new[] { parameter });
                }

                command.Execute(parameter);
                return null;
            }

            // Among overloads with the same parameter count, the first one reflection returns is
            // taken.
            var method = owner?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(candidate => candidate.Name == name && candidate.GetParameters().Length == (argument == null ? 0 : 1));
            if (method == null)
            {
                throw new ArgumentException($"no command or method {path}");
            }

            var arguments = argument == null ? new object[0] : new[] { ConvertArgument(argument, method.GetParameters()[0].ParameterType, screen) };
            // A method that does not return a Task yields null, so Settle treats it like a
            // synchronous call.
            return method.Invoke(owner, arguments) as Task;
        }

        /// <summary>
        /// Walks the command's type and its base types and returns the first type argument of the
        /// first generic type it meets, so a command built on a type generic over int gives int. If
        /// no type in the chain is generic it returns null.
        /// </summary>
        private static Type CommandParameterType(ICommand command)
        {
            for (var type = command.GetType(); type != null; type = type.BaseType)
            {
                if (type.IsGenericType)
                {
                    return type.GetGenericArguments()[0];
                }
            }

            return null;
        }

        private static void Press(string which)
        {
            // An open dialog takes priority: while one is shown, a number presses its list item
            // and the popup menu is not reached.
            var dialog = AlertDialog.Current;
            int index;
            if (dialog != null)
            {
                switch (which)
                {
                    case "positive":
                        dialog.Press(Android.Content.DialogButtonType.Positive);
                        return;
                    case "negative":
                        dialog.Press(Android.Content.DialogButtonType.Negative);
                        return;
                    case "neutral":
                        dialog.Press(Android.Content.DialogButtonType.Neutral);
                        return;
                }

                // Text that is neither a button name nor a number falls through to the "no dialog
                // or menu" message even when a dialog is open.
                if (int.TryParse(which, out index))
                {
                    dialog.Press(index);
                    return;
                }
            }
            else if (PopupMenu.Current != null && int.TryParse(which, out index))
            {
                PopupMenu.Current.Click(index);
                return;
            }

            Console.WriteLine("[no dialog or menu to press " + which + "]");
        }

        /// <summary>
        /// Picks a choice of a picker cell (AvailableValues) as its spinner does: the choice whose value or shown
        /// text is CHOICE, else the choice at index CHOICE.
        /// </summary>
        private static void Pick(object picker, string choice)
        {
            var type = picker.GetType();
            var values = (IList)type.GetProperty("AvailableValues").GetValue(picker);
            var descriptions = type.GetProperty("AvailableValueDescriptions")?.GetValue(picker) as IList;
            // A match on value or shown text beats an index, so with values [1, 2, 3] the choice
            // "1" picks the value 1 and not index 1. FirstOrDefault returns -1 when nothing
            // matches.
            var index = Enumerable.Range(0, values.Count).FirstOrDefault(
                i => Convert.ToString(values[i], CultureInfo.InvariantCulture) == choice || (descriptions?[i] as string) == choice, -1);
            // With no text match the choice is parsed as an index; with values [10, 20, 30] the
            // choice "2" gives 30, and "5" or "x" prints the choices and changes nothing.
            if (index < 0 && !(int.TryParse(choice, out index) && index >= 0 && index < values.Count))
            {
                Console.WriteLine("[no choice " + choice + " among: " + string.Join(", ", (descriptions ?? values).Cast<object>()) + "]");
                return;
            }

            // SelectedValue is set before Value, which receives the shown text, as a spinner
            // selection would when the picker has descriptions.
            type.GetProperty("SelectedValue").SetValue(picker, values[index]);
            if (descriptions != null)
            {
                type.GetProperty("Value").SetValue(picker, descriptions[index]);
            }
        }

        private static void Tab(string name)
        {
            var ids = new Dictionary<string, int>
            {
                ["shop"] = Resource.Id.bottom_nav_shop,
                ["search"] = Resource.Id.bottom_nav_search,
                ["account"] = Resource.Id.bottom_nav_account,
                ["cart"] = Resource.Id.bottom_nav_cart,
            };
            // Only MainActivity has the bottom navigation; on any other top activity the tab is
            // reported as missing.
            var navigation = (device.Top as MainActivity)?.FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
            if (navigation == null || !ids.TryGetValue(name, out var id))
            {
                Console.WriteLine("[no such tab on this screen: " + name + "]");
                return;
            }

            // Selecting the item id selects that tab in the navigation view; any work it posts
            // runs in the following Settle.
            navigation.SelectedItemId = id;
        }

        /// <summary>The view with that id name (Resource.Id) on the current screen: in the top fragment, else in the top activity.</summary>
        private static View FindView(string idName)
        {
            // The id name is read as a static field of Resource.Id; a missing field or one that is
            // not an int both give the "no view id" error.
            var id = typeof(Resource.Id).GetField(idName)?.GetValue(null) as int?
                ?? throw new ArgumentException("no view id " + idName);
            // The top fragment's view is searched first, so if the activity holds the same id
            // outside that fragment, the fragment's view wins.
            return device.TopFragment?.View?.FindViewById(id) ?? device.Top?.FindViewById(id)
                ?? throw new ArgumentException("no view " + idName + " on this screen");
        }

        /// <summary>Types the text into the field (a view that is not one: the first field inside it); a closing \n is the action key.</summary>
        private static void Type(string idName, string text)
        {
            var field = FirstField(FindView(idName))
                ?? throw new ArgumentException(idName + " is no text field and holds none");
            // The closing \n is the two typed characters backslash and n, not a newline; "type
            // search_box shoes\n" sets "shoes" and then runs the editor action.
            var enter = text.EndsWith("\\n", StringComparison.Ordinal);
            field.Text = enter ? text.Substring(0, text.Length - 2) : text;
            if (enter)
            {
                // The action passed is the field's own ImeOptions, so the field's listener
                // receives the action its keyboard key would send.
                field.OnEditorAction(field.ImeOptions);
            }
        }

        /// <summary>
        /// Searches depth-first in child order and returns the view itself if it is an EditText,
        /// else the first EditText inside it, else null.
        /// </summary>
        private static EditText FirstField(View view)
        {
            if (view is EditText field)
            {
                return field;
            }

            var group = view as ViewGroup;
            for (var index = 0; group != null && index < group.ChildCount; index++)
            {
                if (FirstField(group.GetChildAt(index)) is EditText found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Pumps the UI thread and keeps the views in line with the presenter until the app is quiet: nothing ran
        /// and the screen did not change for a while (longer while the started task runs), at most 30 seconds.
        /// </summary>
        private static void Settle(Task pending)
        {
            var started = DateTime.UtcNow;
            var quietSince = started;
            var lastRender = Snapshot();
            var lastCheck = started;
            while (DateTime.UtcNow - started < TimeSpan.FromSeconds(30))
            {
                var busy = loop.RunPending(50);
                busy |= device.Sync();
                var now = DateTime.UtcNow;
                if (now - lastCheck > TimeSpan.FromMilliseconds(200))
                {
                    lastCheck = now;
                    var render = Snapshot();
                    busy |= render != lastRender;
                    lastRender = render;
                }

                if (busy)
                {
                    quietSince = now;
                }

                // The longer quiet window only applies during the first 5 seconds; a task still
                // running after that is judged by the 800 ms window like any other.
                var running = pending != null && !pending.IsCompleted && now - started < TimeSpan.FromSeconds(5);
                if (now - quietSince > TimeSpan.FromMilliseconds(running ? 2000 : 800))
                {
                    break;
                }
            }

            // Only a task that failed by the time the app is quiet is reported; one still running
            // is not waited for.
            if (pending != null && pending.IsFaulted)
            {
                UiLoop.PrintError("command", pending.Exception);
            }
        }

        private static string Snapshot()
        {
            try
            {
                // The view name is included so that moving to a screen whose values render the
                // same still counts as a change.
                return device.CurrentViewName + "\n" + Render(device.CurrentViewModel, true);
            }
            catch (Exception)
            {
                // A list changed while it was read: the screen is changing.
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>The screen (all values, lists with an item line each, commands) or one object at a path.</summary>
        private static string Render(object target, bool asScreen, string path = null)
        {
            var text = new StringBuilder();
            if (asScreen)
            {
                text.Append("== ").Append(target?.GetType().Name ?? "(no view model)").Append(" on ").AppendLine(device.CurrentViewName);
            }
            else
            {
                text.Append("== ").Append(path).Append(": ").AppendLine(target?.GetType().Name ?? "null");
            }

            if (target == null)
            {
                return text.ToString();
            }

            // A collection is printed as its items and nothing else; a string is excluded here and
            // rendered through its properties.
            if (target is IEnumerable items && !(target is string))
            {
                AppendItems(text, items, "  ");
                return text.ToString();
            }

            var commands = new List<string>();
            foreach (var property in Properties(target))
            {
                var value = Read(property, target);
                if (value is ICommand command)
                {
                    // CanExecute is asked with a null parameter, so a command that only accepts a
                    // given argument may show as disabled.
                    commands.Add(property.Name + (command.CanExecute(null) ? string.Empty : " (disabled)"));
                }
                else if (IsScalar(property.PropertyType) || value == null)
                {
                    text.Append("  ").Append(property.Name).Append(" = ").AppendLine(Format(value));
                }
                else if (value is IEnumerable list)
                {
                    text.Append("  ").Append(property.Name).Append(" [").Append(Count(list)).AppendLine("]");
                    AppendItems(text, list, "    ");
                }
                else
                {
                    text.Append("  ").Append(property.Name).Append(": ").AppendLine(Summary(value));
                }
            }

            if (commands.Count > 0)
            {
                text.Append("  commands: ").AppendLine(string.Join(", ", commands));
            }

            // The dialog line is added only to a full screen render, listing each button as its
            // lower-case type and its text.
            if (AlertDialog.Current != null && asScreen)
            {
                var dialog = AlertDialog.Current;
                text.Append("  dialog: ").Append(dialog.Title).Append(' ').Append(dialog.Message).Append(" | buttons: ")
                    .AppendLine(string.Join(", ", dialog.ButtonTexts.Select(button => button.Key.ToString().ToLowerInvariant() + "=" + button.Value)));
            }

            // Only this path trims the trailing newline; the null and collection returns above
            // keep theirs.
            return text.ToString().TrimEnd();
        }

        private static void AppendItems(StringBuilder text, IEnumerable items, string indent)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (index == MaxListItems)
                {
                    text.Append(indent).AppendLine("…");
                    break;
                }

                // Each item is printed as a one-line Summary, numbered from 0 so the index can be
                // used in a path.
                text.Append(indent).Append('[').Append(index++).Append("] ").AppendLine(Summary(item));
            }
        }

        /// <summary>One line: the type, its named scalar values first, its lists with their sizes, its commands.</summary>
        private static string Summary(object value)
        {
            // Scalars and null are formatted directly; any other object is described by its
            // properties.
            if (value == null || IsScalar(value.GetType()))
            {
                return Format(value);
            }

            var parts = new List<string>();
            var lists = new List<string>();
            var commands = new List<string>();
            // OrderBy is stable, so properties of equal rank keep the order reflection returns
            // them in.
            foreach (var property in Properties(value).OrderBy(property => Rank(property.Name)))
            {
                var propertyValue = Read(property, value);
                if (propertyValue is ICommand)
                {
                    commands.Add(property.Name);
                }
                else if (propertyValue is IEnumerable list && !(propertyValue is string))
                {
                    lists.Add(property.Name + "[" + Count(list) + "]");
                }
                else if (IsScalar(property.PropertyType) && propertyValue != null && !IsDefault(propertyValue))
                {
                    parts.Add(property.Name + "=" + Format(propertyValue));
                }
                else if (propertyValue != null && !(propertyValue is Delegate) && !IsScalar(propertyValue.GetType()) && KeyValue(propertyValue) is string key)
                {
                    parts.Add(property.Name + "=" + key);
                }
            }

            // At most six values are shown, then "…"; lists and commands follow, and the whole
            // line is cut at 400 characters.
            var line = value.GetType().Name + " { " + string.Join(", ", parts.Take(6)) + (parts.Count > 6 ? ", …" : string.Empty) + " }";
            if (lists.Count > 0)
            {
                line += " lists: " + string.Join(", ", lists);
            }

            if (commands.Count > 0)
            {
                line += " commands: " + string.Join(", ", commands);
            }

            return line.Length > 400 ? line.Substring(0, 400) + "…" : line;
        }

        private static int Rank(string name)
        {
            // Exact key names rank by their place in KeyNames (Name 0, Title 3); any other name
            // ranks 10 if it has a key ending and 11 if not.
            var exact = Array.IndexOf(KeyNames, name);
            if (exact >= 0)
            {
                return exact;
            }

            return KeyNames.Length + (KeyEndings.Any(ending => name.EndsWith(ending, StringComparison.Ordinal)) ? 0 : 1);
        }

        /// <summary>The first non-empty value of a key name (Name, ShortDescription…) on a nested object, formatted.</summary>
        private static string KeyValue(object value)
        {
            // KeyNames are tried in order and the first non-empty scalar is returned, so Name
            // beats Title when both are set; null means no key was found.
            foreach (var name in KeyNames)
            {
                var property = value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetIndexParameters().Length == 0 && IsScalar(property.PropertyType)
                    && Read(property, value) is object key && !IsDefault(key))
                {
                    return Format(key);
                }
            }

            return null;
        }

        /// <summary>The public instance properties a view could bind, less MvvmCross's own and indexers.</summary>
        private static IEnumerable<PropertyInfo> Properties(object target)
        {
            // Only readable, non-indexer properties are kept. Properties declared in the assembly
            // that holds MvxViewModel and Task-typed properties are dropped.
            return target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.GetIndexParameters().Length == 0
                    && property.DeclaringType.Assembly != typeof(MvvmCross.ViewModels.MvxViewModel).Assembly
                    && !typeof(Task).IsAssignableFrom(property.PropertyType))
                .GroupBy(property => property.Name)
                .Select(group => group.First());
        }

        private static object Read(PropertyInfo property, object target)
        {
            try
            {
                return property.GetValue(target);
            }
            catch (Exception e)
            {
                // PropertyInfo.GetValue wraps a getter's exception in a TargetInvocationException,
                // so the inner exception's type name is shown as the value instead of stopping the
                // render.
                return "(" + (e.InnerException ?? e).GetType().Name + ")";
            }
        }

        private static bool IsScalar(Type type)
        {
            // Nullable types are unwrapped, so int? and decimal? count as scalars.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static bool IsDefault(object value)
        {
            var type = value.GetType();
            // Strings are default when empty and value types when equal to a new instance; any
            // other reference type is never default.
            return value is string text ? text.Length == 0 : type.IsValueType && value.Equals(Activator.CreateInstance(type));
        }

        private static int Count(IEnumerable list)
        {
            // ICollection reports its Count directly; other sequences are enumerated once to count
            // them.
            return list is ICollection collection ? collection.Count : list.Cast<object>().Count();
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string text:
                    // Text is cut at 120 characters and newlines are written as \n, so each value
                    // stays on one line.
                    return "\"" + (text.Length > 120 ? text.Substring(0, 120) + "…" : text).Replace("\n", "\\n") + "\"";
                case IFormattable formattable:
                    // Numbers and dates use the invariant culture, so 1.5m prints "1.5" on any
                    // machine.
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>Follows a path such as DataSource[4].ActionsSectionList[0].Actions from the screen.</summary>
        private static object Resolve(object screen, string path)
        {
            // Each dot-separated segment reads its property, if it has a name, and then applies
            // each [n] in turn, so "DataSource[4].Actions" reads DataSource, takes element 4 and
            // reads Actions. "Rows[1][2]" indexes twice, and a segment such as "[0]" only indexes.
            var current = screen;
            foreach (var segment in path.Split('.'))
            {
                var bracket = segment.IndexOf('[');
                var name = bracket < 0 ? segment : segment.Substring(0, bracket);
                if (name.Length > 0)
                {
                    // A null value partway along the path makes the next lookup throw "no X on
                    // null".
                    var property = current?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
                        ?? throw new ArgumentException($"no {name} on {current?.GetType().Name ?? "null"}");
                    current = property.GetValue(current);
                }

                while (bracket >= 0)
                {
                    var close = segment.IndexOf(']', bracket);
                    // The index must be a plain integer; anything else throws from int.Parse.
                    var index = int.Parse(segment.Substring(bracket + 1, close - bracket - 1), CultureInfo.InvariantCulture);
                    // IList is indexed directly; other sequences are enumerated up to the index
                    // with ElementAt.
                    current = current is IList list ? list[index] : ((IEnumerable)current).Cast<object>().ElementAt(index);
                    bracket = segment.IndexOf('[', close);
                }
            }

            return current;
        }

        private static (object Owner, PropertyInfo Property) ResolveProperty(object screen, string path)
        {
            // Splits the path at its last dot the same way Run does, so only the final segment
            // names the property to set.
            var dot = path.LastIndexOf('.');
            var owner = dot < 0 ? screen : Resolve(screen, path.Substring(0, dot));
            var name = dot < 0 ? path : path.Substring(dot + 1);
            var property = owner?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            // Read-only or missing properties are rejected before any value is converted.
            if (property == null || !property.CanWrite)
            {
                throw new ArgumentException($"no settable {name} on {owner?.GetType().Name ?? "null"}");
            }

            return (owner, property);
        }

        /// <summary>Typed text as the type wants it: null, text, a converted value, or else the object at a path.</summary>
        private static object ConvertArgument(string text, Type type, object screen)
        {
            // The literal text null always gives null, even for a string property, so the word
            // itself cannot be set as text.
            if (text == "null")
            {
                return null;
            }

            // Strings and object-typed targets receive the typed text unchanged.
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }

            if (IsScalar(type))
            {
                // The converter parses with the invariant culture, so "12.5" becomes a decimal,
                // "true" a bool and an enum member name its enum value.
                return TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(type) ?? type).ConvertFromInvariantString(text);
            }

            // Any other type is read as a path on the screen, so "set SelectedItem DataSource[2]"
            // assigns the third item of DataSource.
            return Resolve(screen, text);
        }
    }
}
