// Stand-in of the Android host: the device's screen as text and the commands a person (or a job test) gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Xamarin.Forms;

namespace StockRF.Device
{
    /// <summary>Launches the app's MainLauncher activity and drives it. Call every member from one thread: it becomes the main thread.</summary>
    public class Terminal
    {
        readonly Assembly app;
        readonly List<Element> shown = new List<Element>();
        readonly List<string> lines = new List<string>();
        int records, errors;
        Activity activity;
        public int QuietMs = 200, MaxMs = 15000;

        /// <summary>The app's head assembly; the device data folder, if given, replaces $STOCKRF_DEVICE_DIR.</summary>
        public Terminal(Assembly app, string dataFolder = null)
        {
            this.app = app;
            if (dataFolder != null) Environment.SetEnvironmentVariable("STOCKRF_DEVICE_DIR", dataFolder);
            // Android gives every thread the device's locale (a French terminal); Mono here would leave worker threads invariant.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("fr-FR");
        }

        public bool Quit => DevicePlatform.Quit;

        /// <summary>OnCreate(null), OnStart, OnResume on the MainLauncher activity; returns the first screen.</summary>
        public string Start()
        {
            MainLoop.Reset();
            records = DevicePlatform.Records.Count;
            errors = MainLoop.Errors.Count;
            var type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            activity = (Activity)Activator.CreateInstance(type);
            // Each lifecycle step is posted and called by reflection, OnCreate with a null bundle
            // as on a launch without saved state. Unlike Android, this device never follows with
            // OnPause, OnStop or OnDestroy.
            foreach (var step in new[] { "OnCreate", "OnStart", "OnResume" })
                MainLoop.Post(() =>
                {
                    var method = type.GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    try { method.Invoke(activity, method.GetParameters().Length == 0 ? null : new object[] { null }); }
                    catch (TargetInvocationException e) { throw e.InnerException; }
                });
            MainLoop.RunUntilIdle(QuietMs, MaxMs, UserTurn);
            return Screen();
        }

        static bool UserTurn() => DevicePlatform.Dialogs.Count > 0 || Xamarin.Forms.Application.Current?.MainPage?.Navigation.ModalStack.Count > 0;

        /// <summary>Runs one command line, lets the UI settle, and returns the screen.</summary>
        public string Run(string command)
        {
            var words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return Screen();
            if (shown.Count == 0) Screen();
            string rest = command.Trim().Substring(words[0].Length).Trim();
            string problem = null;
            MainLoop.Post(() =>
            {
                try { Do(words, rest); }
                catch (Exception e) { problem = "? " + (e.InnerException ?? e).Message + "\n"; }
            });
            MainLoop.RunUntilIdle(QuietMs, MaxMs, UserTurn);
            return problem + Screen();
        }

        void Do(string[] w, string rest)
        {
            Element Numbered() => shown[int.Parse(w[1]) - 1];
            switch (w[0])
            {
                case "type":
                    var typed = Numbered();
                    if (typed is Entry entry) Complete(entry, w.Length > 2 ? w[2] : "");
                    else ((Editor)typed).Text = w.Length > 2 ? w[2] : "";
                    break;
                case "tap":
                    switch (Numbered())
                    {
                        case Button b: if (b.IsEnabled) b.SendClicked(); break;
                        case ImageButton ib: if (ib.IsEnabled) ((IButtonController)ib).SendClicked(); break;
                        case Switch s: s.IsToggled = !s.IsToggled; break;
                        case CheckBox c: c.IsChecked = !c.IsChecked; break;
                        case VisualElement v: v.Focus(); break;
                    }
                    break;
                case "select":
                    var list = Numbered();
                    var row = int.Parse(w[2]) - 1;
                    if (list is Picker picker) picker.SelectedIndex = row;
                    else if (list is ListView listView) listView.NotifyRowTapped(row, listView.TemplatedItems[row]);
                    else if (list.GetType().GetMethod("TapRow") is MethodInfo tapRow) tapRow.Invoke(list, new object[] { row });
                    else list.GetType().GetProperty("SelectedItem").SetValue(list, Items(list)[row]);
                    break;
                case "answer":
                    (DevicePlatform.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog")).Answer(rest);
                    break;
                case "back":
                    // Calls OnBackPressed directly, without the key-down and key-up events Android
                    // dispatches for the hardware back key. An OnKeyDown override therefore never
                    // sees Back from this command.
                    activity.OnBackPressed();
                    break;
                case "key":
                    var key = (Keycode)Enum.Parse(typeof(Keycode), w[1], true);
                    // Only a key-down event reaches the activity, called directly. On Android the
                    // matching key-up would follow, and here it never does.
                    activity.OnKeyDown(key, new KeyEvent(KeyEventActions.Down, key));
                    break;
                case "scan":
                    var focused = DevicePlatform.Focused as Entry;
                    // A scan is simulated by typing the code into the focused entry if it is on
                    // screen, otherwise into the first enabled entry shown, and then raising
                    // Completed.
                    Complete(shown.Contains(focused) ? focused : shown.OfType<Entry>().First(e => e.IsEnabled), rest);
                    break;
                case "show": // lets due work (timers) run
                    break;
                case "quit":
                    DevicePlatform.Quit = true;
                    break;
                default:
                    throw new ArgumentException("unknown command: " + w[0]);
            }
        }

        /// <summary>The number of the first element of the last screen whose line contains text (0 if none).</summary>
        public int Find(string text) => lines.FindIndex(l => l.Contains(text)) + 1;

        static void Complete(Entry entry, string text)
        {
            entry.Focus();
            // The text arrives in one assignment and Completed follows at once. A keyboard on the
            // device would change the text character by character.
            entry.Text = text;
            entry.SendCompleted();
        }

        /// <summary>The page on top: title and class, numbered visible elements, then any alert, action sheet or dialog.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            foreach (var line in DevicePlatform.Records.Skip(records)) text.AppendLine("* " + line);
            foreach (var error in MainLoop.Errors.Skip(errors)) text.AppendLine("! " + error.Split('\n')[0]);
            records = DevicePlatform.Records.Count;
            errors = MainLoop.Errors.Count;
            shown.Clear();
            lines.Clear();
            var root = Xamarin.Forms.Application.Current?.MainPage;
            if (root == null) return text.AppendLine("(no page)").ToString();
            var modal = root.Navigation.ModalStack.LastOrDefault();
            var page = Top(modal ?? root);
            var type = page.GetType() == typeof(ContentPage) ? ((ContentPage)page).Content?.GetType() ?? page.GetType() : page.GetType();
            text.AppendLine((modal != null ? "Dialog" : "Page") + ": " + page.Title + " (" + type.Name + ")");
            DevicePlatform.Hook(page);
            Walk(page, page, text, "");
            foreach (var d in DevicePlatform.Dialogs)
            {
                text.AppendLine(d.Kind + ": " + d.Title + (d.Message == null ? "" : " - " + d.Message));
                foreach (var choice in d.Choices) text.AppendLine("   " + choice);
                if (d.Accept != null) text.AppendLine("   [accept] " + d.Accept);
                if (d.Cancel != null) text.AppendLine("   [cancel] " + d.Cancel);
            }
            return text.ToString();
        }

        static Page Top(Page page)
        {
            switch (page)
            {
                case NavigationPage n: return Top(n.CurrentPage);
                case TabbedPage t: return Top(t.CurrentPage);
                case FlyoutPage f: return Top(f.Detail);
                default: return page;
            }
        }

        string pending;

        void Walk(Element element, Page page, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            string line = null;
            switch (element)
            {
                case Label l: line = "Label: " + (l.Text ?? l.FormattedText?.ToString()); break;
                case Entry e: line = "Entry" + Name(e, page) + " \"" + e.Placeholder + "\": " + (e.IsPassword && !string.IsNullOrEmpty(e.Text) ? new string('*', e.Text.Length) : e.Text) + (e.IsFocused ? " [focused]" : ""); break;
                case Editor ed: line = "Editor" + Name(ed, page) + ": " + ed.Text; break;
                case Button b: line = "Button: " + (string.IsNullOrEmpty(b.Text) ? Name(b, page).Trim() : b.Text); break;
                case ImageButton ib: line = "ImageButton:" + Name(ib, page); break;
                case Switch s: line = "Switch" + Name(s, page) + ": " + (s.IsToggled ? "on" : "off"); break;
                case CheckBox c: line = "CheckBox" + Name(c, page) + ": " + (c.IsChecked ? "on" : "off"); break;
                case Picker p:
                    line = "Picker" + (p.Title == null ? Name(p, page) : " " + p.Title) + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")
                        + string.Concat(p.Items.Select((item, i) => "\n     " + (i + 1) + ". " + item));
                    break;
            }
            var items = element.GetType().GetProperty("ItemsSource");
            if (element is ListView)
                line = "ListView" + Name(element, page) + ": " + Items(element).Count + " rows";
            else if (line == null && items != null && element is View)
            {
                var selected = element.GetType().GetProperty("SelectedItem")?.GetValue(element);
                var rows = Items(element);
                line = element.GetType().Name + Name(element, page) + ": " + rows.Count + " rows (" + Cells(element, element) + ")"
                    + string.Concat(rows.Select((item, i) => "\n   " + (Equals(item, selected) ? "*" : " ") + (i + 1) + ". " + Cells(element, item)));
            }
            if (line != null)
            {
                shown.Add(element);
                lines.Add(line);
                var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
                text.AppendLine((pending ?? indent) + "[" + shown.Count + "] " + line.Replace("\n", disabled + "\n") + (line.Contains("\n") ? "" : disabled));
                pending = null;
                if (element is ListView listView) Rows(listView, page, text, indent + "    ");
                if (!(element is Layout) && !(element is ContentView)) return;
                if (items != null) return;
            }
            foreach (var child in element.LogicalChildren.ToList()) Walk(child, page, text, indent);
        }

        // A list's rows as the platform makes them from its template, their elements numbered like the page's.
        void Rows(ListView list, Page page, StringBuilder text, string indent)
        {
            for (var i = 0; i < list.TemplatedItems.Count; i++)
            {
                var cell = list.TemplatedItems[i];
                pending = indent + (Equals(cell.BindingContext, list.SelectedItem) ? "*" : " ") + (i + 1) + ". ";
                if (cell is ViewCell viewCell)
                {
                    DevicePlatform.Hook(viewCell.View);
                    Walk(viewCell.View, page, text, indent + "    ");
                }
                if (pending != null) text.AppendLine(pending + (cell as TextCell)?.Text);
                pending = null;
            }
        }

        static List<object> Items(Element list) => ((IEnumerable)list.GetType().GetProperty("ItemsSource").GetValue(list))?.Cast<object>().ToList() ?? new List<object>();

        // A grid's row: the values of its visible columns (MappingName), or the header texts when item is the grid itself.
        static string Cells(Element list, object item)
        {
            if (!(list.GetType().GetProperty("Columns")?.GetValue(list) is IEnumerable columns)) return item?.ToString();
            return string.Join(" | ", columns.Cast<object>()
                .Where(c => !(bool)(c.GetType().GetProperty("IsHidden")?.GetValue(c) ?? false))
                .Select(c => item == list ? Value(c, "HeaderText") : Value(item, Value(c, "MappingName"))));
        }

        static string Value(object item, string path)
        {
            foreach (var part in (path ?? "").Split('.'))
                item = item?.GetType().GetProperty(part)?.GetValue(item);
            return Convert.ToString(item);
        }

        static string Name(Element element, Page page)
        {
            var field = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(f => f.GetValue(page) == element);
            var style = (element as VisualElement)?.Style;
            var name = field?.Name ?? element.AutomationId ?? element.StyleId ?? (style == null ? null : StyleKey(page.Resources, style) ?? StyleKey(Xamarin.Forms.Application.Current.Resources, style));
            return name == null ? "" : " " + name;
        }

        static string StyleKey(ResourceDictionary resources, Style style) =>
            resources.FirstOrDefault(r => r.Value == style).Key ?? resources.MergedDictionaries.Select(m => StyleKey(m, style)).FirstOrDefault(k => k != null);
    }
}
