// The phone's screen and touch: prints what is in view as numbered lines (the top popup, else the top modal page,
// else the current page or the side menu when it is presented; title, toolbar, views, list and table items made
// from their templates; then the open dialogs and the toasts) and carries out the typed commands on the UI thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    public class Phone
    {
        /// <summary>One line of the screen and what the user can do with it.</summary>
        public class Line
        {
            public string Text;
            public Action Tap;
            public Action Hold;
            public Action<string> Type;
            public Action Toggle;
            public Action<string> Pick;
        }

        readonly TextWriter output;
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        List<Line> lines = new List<Line>();
        Activity activity;

        public Phone(TextWriter output)
        {
            this.output = output;
        }

        public bool Running { get; private set; }

        /// <summary>Starts the UI thread, then creates, starts and resumes the activity; prints the first screen.</summary>
        public void Start(Type activityType)
        {
            HostDevice.Output = output;
            HostDevice.AppAssembly = activityType.Assembly;
            if (Looper.MainLooper == null)
            {
                using (var ready = new ManualResetEventSlim())
                {
                    new Thread(() =>
                    {
                        Looper.PrepareMainLooper();
                        ready.Set();
                        Looper.Loop();
                    }) { IsBackground = true, Name = "main" }.Start();
                    ready.Wait();
                }
            }
            OnUi(() =>
            {
                activity = (Activity)Activator.CreateInstance(activityType);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            Running = true;
            Show();
        }

        /// <summary>Pauses, stops and destroys the activity (the app goes to sleep), then ends the UI thread.</summary>
        public void Stop()
        {
            if (activity == null)
                return;
            OnUi(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformDestroy();
            });
            WaitIdle();
            activity = null;
            Running = false;
            output.WriteLine("[os] app closed");
        }

        /// <summary>Carries out one command; the screen is printed after it.</summary>
        public void Run(string command)
        {
            command = command.Trim();
            if (command.Length == 0 || command.StartsWith("#"))
                return;
            output.WriteLine("> " + command);
            var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0].ToLowerInvariant();
            string rest = command.Substring(parts[0].Length).Trim();
            try
            {
                switch (verb)
                {
                    case "quit":
                        Stop();
                        return;
                    case "screen":
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                        break;
                    case "back":
                        OnUi(Back);
                        break;
                    case "menu":
                        OnUi(() =>
                        {
                            var flyout = Chain(Top()).OfType<FlyoutPage>().FirstOrDefault() ?? throw new InvalidOperationException("no side menu on this page");
                            flyout.IsPresented = !flyout.IsPresented;
                        });
                        break;
                    case "answer":
                        string button = Unquote(rest);
                        var dialog = HostDevice.OpenDialogs.LastOrDefault(d => d.Buttons.Any(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)))
                                     ?? throw new InvalidOperationException("no open dialog has \"" + button + "\"");
                        OnUi(() => dialog.Answer(button));
                        break;
                    case "tap":
                        var line = Find(rest);
                        Do(line.Tap ?? line.Toggle, "nothing to tap on line");
                        break;
                    case "hold":
                        Do(Find(rest).Hold, "nothing to hold on line");
                        break;
                    case "type":
                        var target = Find(parts.Length > 1 ? parts[1] : "");
                        string text = parts.Length > 2 ? Unquote(parts[2]) : "";
                        Do(target.Type == null ? null : () => target.Type(text), "no text field on line");
                        break;
                    case "toggle":
                        Do(Find(rest).Toggle, "nothing to switch on line");
                        break;
                    case "pick":
                        var picker = Find(parts.Length > 1 ? parts[1] : "");
                        string item = parts.Length > 2 ? Unquote(parts[2]) : "";
                        Do(picker.Pick == null ? null : () => picker.Pick(item), "no picker on line");
                        break;
                    default:
                        throw new InvalidOperationException("unknown command; use tap, hold, type, toggle, pick, answer, back, menu, wait, screen, quit");
                }
            }
            catch (Exception exception)
            {
                output.WriteLine("! " + exception.Message);
            }
            if (activity != null && activity.IsFinishing)
            {
                Stop();
                return;
            }
            Show();
        }

        /// <summary>Waits until the UI thread has been idle for a moment, then prints the screen.</summary>
        public void Show()
        {
            WaitIdle();
            output.WriteLine(Screen());
            output.Flush();
        }

        /// <summary>The screen as numbered lines (built on the UI thread).</summary>
        public string Screen()
        {
            List<Line> built = null;
            OnUi(() => built = Build());
            lines = built;
            return string.Join(System.Environment.NewLine, lines.Select((l, i) => string.Format("{0,3} {1}", i + 1, l.Text)));
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do for settleMillis. While it is blocked in one piece of work
        /// (waiting for input typed for a picker, say) the wait goes on; messages that keep coming (animations) stop
        /// it after maxMillis.
        /// </summary>
        public void WaitIdle(int settleMillis = 300, int maxMillis = 20000)
        {
            var queue = Looper.MainLooper.Queue;
            int idleFor = 0;
            for (int waited = 0; idleFor < settleMillis && waited < maxMillis; Thread.Sleep(20))
            {
                idleFor = queue.IsIdle ? idleFor + 20 : 0;
                if (!queue.IsRunning)
                    waited += 20;
            }
        }

        void Do(Action action, string missing)
        {
            if (action == null)
                throw new InvalidOperationException(missing);
            OnUi(action);
        }

        Line Find(string reference)
        {
            if (int.TryParse(reference, out int number))
            {
                if (number < 1 || number > lines.Count)
                    throw new InvalidOperationException("no line " + number);
                return lines[number - 1];
            }
            string text = Unquote(reference);
            return lines.FirstOrDefault(l => Strip(l.Text) == text)
                   ?? lines.FirstOrDefault(l => l.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException("no line shows \"" + text + "\"");
        }

        static string Strip(string text) => text.Trim().Trim('[', ']').Trim();

        static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        static void OnUi(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
                return;
            }
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try { action(); }
                    catch (Exception exception) { failure = exception; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (failure != null)
                throw failure;
        }

        #region Navigation

        /// <summary>The top popup (Rg.Plugins.Popup, when the app has it), else the top modal page, else the main page.</summary>
        static Page Top() => TopPopup() ?? ModalOrMain();

        static Page ModalOrMain()
        {
            var main = Application.Current?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        static object PopupNavigation()
        {
            var type = System.Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup", false);
            return type?.GetProperty("Instance")?.GetValue(null);
        }

        static Page TopPopup()
        {
            var navigation = PopupNavigation();
            var stack = navigation?.GetType().GetProperty("PopupStack")?.GetValue(navigation) as IEnumerable;
            return stack?.Cast<Page>().LastOrDefault();
        }

        /// <summary>The page and the pages shown inside it, down to the one in view (the side menu when presented).</summary>
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page is FlyoutPage flyout ? (flyout.IsPresented ? flyout.Flyout : flyout.Detail)
                    : page is IPageContainer<Page> container ? container.CurrentPage : null;
            }
            return chain;
        }

        /// <summary>The back key goes to the activity, as on a phone (it hands it on to popups and pages).</summary>
        void Back() => activity.OnBackPressed();

        #endregion

        #region Screen

        List<Line> Build()
        {
            var screen = new List<Line>();
            var page = Top();
            if (page == null)
            {
                screen.Add(new Line { Text = "(no page)" });
            }
            else
            {
                var chain = Chain(page);
                var shown = chain.Last();
                string title = chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
                screen.Add(new Line { Text = "== " + (title ?? shown.GetType().Name) + (chain.OfType<FlyoutPage>().Any(f => f.IsPresented) ? " (menu)" : "") + " ==" });
                foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct())
                    screen.Add(item.IsEnabled ? new Line { Text = "[toolbar] " + item.Text, Tap = () => ((IMenuItemController)item).Activate() } : new Line { Text = "[toolbar] " + item.Text + " (disabled)" });
                if (chain.LastOrDefault(p => p is TabbedPage) is TabbedPage tabs)
                    foreach (var child in tabs.Children)
                        screen.Add(new Line { Text = "[tab" + (child == tabs.CurrentPage ? "*" : "") + "] " + child.Title, Tap = () => tabs.CurrentPage = child });
                new Walker(screen, this).Element(shown, 0, null);
            }
            foreach (var dialog in HostDevice.OpenDialogs)
            {
                screen.Add(new Line { Text = "== dialog: " + dialog.Title + (string.IsNullOrEmpty(dialog.Message) ? "" : " - " + dialog.Message) });
                foreach (var button in dialog.Buttons)
                    screen.Add(new Line { Text = "[answer] " + button, Tap = () => dialog.Answer(button) });
            }
            foreach (var toast in HostDevice.TakeToasts())
                screen.Add(new Line { Text = "(toast) " + toast });
            return screen;
        }

        class Walker
        {
            readonly List<Line> screen;
            readonly Phone phone;

            public Walker(List<Line> screen, Phone phone)
            {
                this.screen = screen;
                this.phone = phone;
            }

            readonly HashSet<TapGestureRecognizer> seenTaps = new HashSet<TapGestureRecognizer>();

            /// <summary>A disabled element is shown as such and does nothing when touched.</summary>
            bool disabled;

            /// <summary>What a long press on the element does (the nearest native long-click listener).</summary>
            Action hold;

            void Add(int depth, string text, Action tap, Action<string> type = null, Action toggle = null, Action<string> pick = null)
            {
                if (disabled)
                    screen.Add(new Line { Text = new string(' ', depth * 2) + text + " (disabled)" });
                else
                    screen.Add(new Line { Text = new string(' ', depth * 2) + text, Tap = tap, Hold = hold, Type = type, Toggle = toggle, Pick = pick });
            }

            /// <summary>Prints the element and what it holds; tap is what a touch on it does (the nearest tap handler).</summary>
            public void Element(Element element, int depth, Action tap)
            {
                if (element == null || element is VisualElement visual && !visual.IsVisible)
                    return;
                bool wasDisabled = disabled;
                var wasHold = hold;
                disabled |= element is VisualElement control && !control.IsEnabled;
                try
                {
                    Shown(element, depth, tap);
                }
                finally
                {
                    disabled = wasDisabled;
                    hold = wasHold;
                }
            }

            void Shown(Element element, int depth, Action tap)
            {
                bool ownTap = false;
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
                {
                    // (not an area that only repeats a tap already listed, as a wider touch area of a back button)
                    ownTap = !taps.All(seenTaps.Contains);
                    seenTaps.UnionWith(taps);
                    tap = () => taps.ForEach(t => t.SendTapped(view));
                    depth++;
                }
                // Drawn on the platform: a platform effect listening for clicks (long clicks) on the element's native view
                // takes the touch (the long press).
                var native = element is View drawn ? Xamarin.Forms.Platform.Android.NativeViews.For(drawn) : null;
                if (native?.Clickable == true)
                    tap = () => native.PerformClick();
                if (native?.LongClickable == true)
                    hold = () => native.PerformLongClick();
                switch (element)
                {
                    case Label label:
                        string text = label.FormattedText?.ToString() ?? label.Text;
                        if (!string.IsNullOrWhiteSpace(text))
                            Add(depth, text, tap);
                        return;
                    case Button button:
                        Add(depth, "[" + (button.Text ?? Source(button.ImageSource)) + "]", button.SendClicked);
                        return;
                    case ImageButton imageButton:
                        Add(depth, "[image button " + Source(imageButton.Source) + "]", imageButton.SendClicked);
                        return;
                    case Entry entry:
                        Add(depth, "[entry] " + entry.Placeholder + ": " + Masked(entry.Text, entry.IsPassword), tap, entry.IsReadOnly ? null : t =>
                        {
                            entry.Text = t;
                            entry.SendCompleted();
                        });
                        return;
                    case Editor editor:
                        Add(depth, "[editor] " + editor.Placeholder + ": " + editor.Text, tap, editor.IsReadOnly ? null : t =>
                        {
                            editor.Text = t;
                            ((IEditorController)editor).SendCompleted();
                        });
                        return;
                    case SearchBar search:
                        Add(depth, "[search] " + search.Placeholder + ": " + search.Text, tap, t =>
                        {
                            search.Text = t;
                            ((ISearchBarController)search).OnSearchButtonPressed();
                        });
                        return;
                    case Switch toggle:
                        Add(depth, "[switch " + (toggle.IsToggled ? "on" : "off") + "]", null, toggle: () => toggle.IsToggled = !toggle.IsToggled);
                        return;
                    case CheckBox check:
                        Add(depth, check.IsChecked ? "[x]" : "[ ]", null, toggle: () => check.IsChecked = !check.IsChecked);
                        return;
                    case RadioButton radio:
                        Add(depth, (radio.IsChecked ? "(o) " : "( ) ") + radio.Content, null, toggle: () => radio.IsChecked = true);
                        return;
                    case Picker picker:
                        var items = picker.Items.ToList();
                        Add(depth, "[picker " + picker.Title + "] " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "") + " (" + string.Join(" | ", items) + ")", tap,
                            pick: p => picker.SelectedIndex = IndexOf(items, p));
                        return;
                    case DatePicker date:
                        Add(depth, "[date] " + date.Date.ToString(date.Format), tap, pick: p => date.Date = DateTime.Parse(p, CultureInfo.CurrentCulture));
                        return;
                    case TimePicker time:
                        Add(depth, "[time] " + DateTime.Today.Add(time.Time).ToString(time.Format), tap, pick: p => time.Time = TimeSpan.Parse(p, CultureInfo.CurrentCulture));
                        return;
                    case Image image:
                        Add(depth, "[image " + Source(image.Source) + "]", tap);
                        return;
                    case WebView web:
                        // The page's title as the native web view that its renderer loaded it in reads it.
                        var page = (native as WebViewRenderer)?.Control.Title;
                        Add(depth, "[web " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "html " + html.BaseUrl : "") + "]" + (page != null ? " " + page : ""), tap);
                        return;
                    case ActivityIndicator busy:
                        if (busy.IsRunning)
                            Add(depth, "[busy]", tap);
                        return;
                    case ProgressBar progress:
                        Add(depth, "[progress " + progress.Progress.ToString("P0", CultureInfo.InvariantCulture) + "]", tap);
                        return;
                    case ListView list:
                        if (!NativeRows(native, depth))
                            ListItems(list, depth);
                        return;
                    case TableView table:
                        TableItems(table, depth);
                        return;
                    case ItemsView items2:
                        CollectionItems(items2, depth);
                        return;
                }
                // The apps' own radio buttons (a View with Text and Checked that their renderers draw as a radio button):
                // "(o) text" when checked; toggle checks it, as a touch on it does.
                if (element is View && element.GetType().GetProperty("Checked") is var checkedProperty && checkedProperty?.PropertyType == typeof(bool)
                    && element.GetType().GetProperty("Text") is var textProperty && textProperty?.PropertyType == typeof(string))
                {
                    Add(depth, ((bool)checkedProperty.GetValue(element) ? "(o) " : "( ) ") + textProperty.GetValue(element), null, toggle: () => checkedProperty.SetValue(element, true));
                    return;
                }
                // An empty tap area of its own (a Layout or ContentView with a tap and nothing in it) is listed too.
                if (tap != null && (ownTap || !(element is Layout) && !(element is ContentView)) && !(element is Page) && element is View && !((IElementController)element).LogicalChildren.Any())
                    Add(depth, "[" + element.GetType().Name + "]", tap);
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                    Element(child, depth, tap);
            }

            void ListItems(ListView list, int depth)
            {
                HeaderOrFooter(list.Header, depth);
                if (list.IsRefreshing)
                    Add(depth, "[refreshing]", null);
                var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                if (list.IsGroupingEnabled)
                {
                    for (int g = 0; g < templated.Count; g++)
                    {
                        var group = templated.GetGroup(g);
                        Cell(group.HeaderContent, depth, null);
                        for (int i = 0; i < group.Count; i++)
                        {
                            int groupIndex = g, index = i;
                            var cell = group[i];
                            Cell(cell, depth + 1, () => list.NotifyRowTapped(groupIndex, index, cell));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < templated.Count; i++)
                    {
                        int index = i, before = screen.Count;
                        var cell = templated[i];
                        Cell(cell, depth + 1, () => list.NotifyRowTapped(index, cell));
                        MarkSelected(before, list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext));
                    }
                }
                HeaderOrFooter(list.Footer, depth);
            }

            /// <summary>
            /// A list its renderer draws as a recycler view: its rows are the cells the recycler's item views hold;
            /// a touch or a long press on a row reaches the row's native view.
            /// </summary>
            bool NativeRows(Android.Views.ViewGroup renderer, int depth)
            {
                var rows = Enumerable.Range(0, renderer?.ChildCount ?? 0).Select(renderer.GetChildAt).OfType<AndroidX.RecyclerView.Widget.RecyclerView>().FirstOrDefault();
                if (rows == null)
                    return false;
                for (int i = 0; i < rows.ChildCount; i++)
                {
                    var item = rows.GetChildAt(i) as Android.Views.ViewGroup;
                    for (int j = 0; j < (item?.ChildCount ?? 0); j++)
                    {
                        if (!(item.GetChildAt(j) is Xamarin.Forms.Platform.Android.CellFactory.CellContainer row))
                            continue;
                        var wasHold = hold;
                        hold = row.LongClickable ? () => row.PerformLongClick() : null;
                        Cell(row.Cell, depth + 1, row.Clickable ? () => row.PerformClick() : null);
                        hold = wasHold;
                    }
                }
                return true;
            }

            void HeaderOrFooter(object content, int depth)
            {
                if (content is View view)
                    Element(view, depth, null);
                else if (content != null)
                    Add(depth, content.ToString(), null);
            }

            void TableItems(TableView table, int depth)
            {
                var model = ((ITableViewController)table).Model;
                for (int s = 0; s < table.Root.Count; s++)
                {
                    var section = table.Root[s];
                    if (!string.IsNullOrEmpty(section.Title))
                        Add(depth, "-- " + section.Title, null);
                    for (int r = 0; r < section.Count; r++)
                    {
                        int sectionIndex = s, row = r;
                        Cell(section[r], depth + 1, () => model.RowSelected(sectionIndex, row));
                    }
                }
            }

            void Cell(Cell cell, int depth, Action rowTap)
            {
                if (cell == null)
                    return;
                if (!cell.IsEnabled)
                    rowTap = null;
                switch (cell)
                {
                    case SwitchCell switchCell:
                        Add(depth, "[switch " + (switchCell.On ? "on" : "off") + "] " + switchCell.Text, rowTap, toggle: () => switchCell.On = !switchCell.On);
                        break;
                    case EntryCell entryCell:
                        Add(depth, "[entry] " + entryCell.Label + " " + entryCell.Placeholder + ": " + entryCell.Text, rowTap, t =>
                        {
                            entryCell.Text = t;
                            ((IEntryCellController)entryCell).SendCompleted();
                        });
                        break;
                    case ImageCell imageCell:
                        Add(depth, "[image " + Source(imageCell.ImageSource) + "] " + imageCell.Text + (string.IsNullOrEmpty(imageCell.Detail) ? "" : " - " + imageCell.Detail), rowTap);
                        break;
                    case TextCell textCell:
                        Add(depth, textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " - " + textCell.Detail), rowTap);
                        break;
                    case ViewCell viewCell:
                        int before = screen.Count;
                        Element(viewCell.View, depth, rowTap);
                        if (screen.Count == before && rowTap != null && viewCell.View?.IsVisible == true)
                            Add(depth, "[item]", rowTap);
                        break;
                }
                foreach (var action in cell.ContextActions)
                    Add(depth + 1, "[action] " + action.Text, () => ((IMenuItemController)action).Activate());
            }

            void CollectionItems(ItemsView view, int depth)
            {
                var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                if (source.Count == 0)
                {
                    HeaderOrFooter(view.EmptyView, depth);
                    return;
                }
                var made = phone.itemViews.GetOrCreateValue(view);
                bool grouped = view is GroupableItemsView groupable && groupable.IsGrouped;
                foreach (var entry in source)
                {
                    if (!grouped)
                    {
                        Item(view, made, entry, depth + 1);
                        continue;
                    }
                    Add(depth, "-- " + entry, null);
                    foreach (var item in ((IEnumerable)entry).Cast<object>())
                        Item(view, made, item, depth + 1);
                }
            }

            /// <summary>An item of a collection view, made once from its template; a tap selects it.</summary>
            void Item(ItemsView view, Dictionary<object, View> made, object item, int depth)
            {
                Action select = null;
                if (view is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                    select = () =>
                    {
                        if (selectable.SelectionMode == SelectionMode.Single)
                            selectable.SelectedItem = item;
                        else if (!selectable.SelectedItems.Remove(item))
                            selectable.SelectedItems.Add(item);
                    };
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                if (template == null)
                {
                    Add(depth, item?.ToString(), select);
                    return;
                }
                if (!made.TryGetValue(item, out var content))
                {
                    content = (View)template.CreateContent();
                    content.BindingContext = item;
                    content.Parent = view;
                    made[item] = content;
                }
                int before = screen.Count;
                Element(content, depth, select);
                if (screen.Count == before && select != null)
                    Add(depth, "[item]", select);
                MarkSelected(before, view is SelectableItemsView chosen && (Equals(chosen.SelectedItem, item) || chosen.SelectedItems?.Contains(item) == true));
            }

            /// <summary>A selected list item is marked with a star at the start of its first line.</summary>
            void MarkSelected(int firstLine, bool selected)
            {
                if (selected && firstLine < screen.Count)
                    screen[firstLine].Text = "*" + screen[firstLine].Text.Substring(1);
            }

            static int IndexOf(List<string> items, string item)
            {
                int index = items.FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
                return index >= 0 ? index : throw new InvalidOperationException("the picker has no \"" + item + "\"");
            }

            static string Masked(string text, bool password) => password && !string.IsNullOrEmpty(text) ? new string('*', text.Length) : text;

            static string Source(ImageSource source)
            {
                switch (source)
                {
                    case FileImageSource file: return file.File;
                    case UriImageSource uri: return uri.Uri?.ToString();
                    case null: return "";
                    default: return source.GetType().Name;
                }
            }
        }

        #endregion
    }
}
