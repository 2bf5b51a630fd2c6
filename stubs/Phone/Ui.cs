// Stands in for the phone platform (Android/iOS can't be had here): no renderer, no window.
// The screen as text, and a finger: what a platform does between frames (marks elements
// platform-enabled, lays out pages, sends Appearing/Disappearing, gives focus), the numbered
// lines of the visible elements, and the commands that act on them. Everything here runs on the
// main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Phone;

static class Ui
{
    /// <summary>One numbered line: an element, or a list row (El null), with the row it lies in.</summary>
    sealed class Item
    {
        public Element El;
        public ListView List;
        public int Row;
        public Cell Cell;
    }

    /// <summary>
    /// Every root page is laid out to this fixed 360x640 area, whereas a device uses its own
    /// display size and lays out again on rotation.
    /// </summary>
    static readonly Rectangle Screen = new Rectangle(0, 0, 360, 640);
    static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
        .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
    static readonly HashSet<string> Framework = new HashSet<string>
        { "Xamarin.Forms.Core", "Forms9Patch", "Rg.Plugins.Popup", "MR.Gestures", "SkiaSharp.Views.Forms" };
    static readonly ConditionalWeakTable<VisualElement, object> Hooked = new ConditionalWeakTable<VisualElement, object>();
    static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();
    static readonly ConditionalWeakTable<ListView, List<Cell>> Rows = new ConditionalWeakTable<ListView, List<Cell>>();
    static readonly Dictionary<Element, string> Names = new Dictionary<Element, string>();
    static List<Item> _items = new List<Item>();
    static bool _rendered;
    static List<Page> _shown = new List<Page>();
    static VisualElement _focused;

    static Page MainPage => Application.Current?.MainPage;

    internal static void Reset()
    {
        _items = new List<Item>();
        _rendered = false;
        _shown = new List<Page>();
        _focused = null;
    }

    /// <summary>The pages on screen, outermost first: the top modal or main page, then its current child.</summary>
    static List<Page> Chain()
    {
        var chain = new List<Page>();
        Page main = MainPage;
        if (main == null)
            return chain;
        IReadOnlyList<Page> modals = main.Navigation.ModalStack;
        for (Page page = modals.Count > 0 ? modals[modals.Count - 1] : main; page != null;)
        {
            chain.Add(page);
            page = page is NavigationPage n ? n.CurrentPage
                : page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail)
                : page is TabbedPage t ? t.CurrentPage : (Page)null;
        }
        return chain;
    }

    static IEnumerable<Page> Roots()
    {
        Page main = MainPage;
        if (main != null)
            return new[] { main }.Concat(main.Navigation.ModalStack).Concat(PopupNavigation.PopupStack);
        return PopupNavigation.PopupStack;
    }

    static IEnumerable<Element> Kids(Element e)
    {
        var kids = ((IElementController)e).LogicalChildren.ToList();
        if (e is ViewCell cell && cell.View != null && !kids.Contains(cell.View))
            kids.Add(cell.View);
        if (e is ListView list && !list.IsGroupingEnabled)
            for (int i = 0; i < list.TemplatedItems.Count; i++)
                kids.Add(CellAt(list, i));
        return kids.Where(k => k is VisualElement || k is Cell);
    }

    /// <summary>
    /// The row's cell. A recycling list makes a new cell at each TemplatedItems[i]; a renderer
    /// keeps one a row while the row shows the same item, and so does the phone.
    /// </summary>
    static Cell CellAt(ListView list, int i)
    {
        if (list.CachingStrategy == ListViewCachingStrategy.RetainElement)
            return list.TemplatedItems[i];
        List<Cell> cells = Rows.GetOrCreateValue(list);
        object item = ((ITemplatedItemsList<Cell>)list.TemplatedItems).ListProxy[i];
        if (i < cells.Count && Equals(cells[i].BindingContext, item))
            return cells[i];
        Cell cell = list.TemplatedItems[i];
        if (i < cells.Count)
            cells[i] = cell;
        else
            cells.Add(cell);
        return cell;
    }

    /// <summary>After every action of the loop: what the platform does before it draws.</summary>
    internal static void AfterEach()
    {
        for (int round = 0; round < 5; round++)
        {
            var seen = new HashSet<Element>();
            foreach (Page root in Roots().ToList())
            {
                Enable(root, seen);
                if (root.Bounds != Screen)
                    root.Layout(Screen);
            }
            // Appearing and Disappearing are sent by comparing the page chain after each action,
            // not as each navigation completes, so a page pushed and popped within one action gets
            // neither event.
            List<Page> chain = Chain();
            if (chain.SequenceEqual(_shown))
                return;
            List<Page> old = _shown;
            _shown = chain;
            foreach (Page page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)))
                page.SendDisappearing();
            foreach (Page page in chain.Where(p => !old.Contains(p)))
                page.SendAppearing();
        }
    }

    static void Enable(Element e, HashSet<Element> seen)
    {
        if (!seen.Add(e))
            return;
        if (e is VisualElement v)
        {
            if (!v.IsPlatformEnabled)
                v.IsPlatformEnabled = true;
            if (!Hooked.TryGetValue(v, out _))
            {
                Hooked.Add(v, null);
                v.FocusChangeRequested += OnFocusChangeRequested;
                if (v is IScrollViewController scroll)
                    scroll.ScrollToRequested += OnScrollToRequested;
                if (v is NavigationPage navigation)
                    ((INavigationPageController)navigation).PopRequested += (s, args) => args.Task = Popped();
            }
        }
        foreach (Element kid in Kids(e))
            Enable(kid, seen);
    }

    /// <summary>A renderer takes the page off after the tap that popped it has run, as this does.</summary>
    static async Task<bool> Popped()
    {
        await Task.Yield();
        return true;
    }

    static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
    {
        var v = (VisualElement)sender;
        if (args.Focus && _focused != null && _focused != v)
            SetFocused(_focused, false);
        SetFocused(v, args.Focus);
        args.Result = true;
    }

    /// <summary>Scrolls at once to where the app asked, then says it is done, as a renderer does.</summary>
    static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs args)
    {
        // ShouldAnimate is ignored and the position jumps at once, whereas an Android renderer
        // animates the scroll when asked to.
        var scroll = (IScrollViewController)sender;
        Point to = args.Mode == ScrollToMode.Element
            ? scroll.GetScrollPositionForElement((VisualElement)args.Element, args.Position)
            : new Point(args.ScrollX, args.ScrollY);
        scroll.SetScrolledPosition(to.X, to.Y);
        scroll.SendScrollFinished();
    }

    static void SetFocused(VisualElement v, bool focused)
    {
        if (focused)
            _focused = v;
        else if (_focused == v)
            _focused = null;
        ((IElementController)v).SetValueFromRenderer(IsFocusedKey, focused);
    }

    // ---- the screen ----

    internal static string Render()
    {
        _items = new List<Item>();
        _rendered = true;
        Names.Clear();
        var sb = new StringBuilder();
        List<Page> chain = Chain();
        IReadOnlyList<PopupPage> popups = PopupNavigation.PopupStack;
        if (chain.Count == 0)
            sb.Append("== no page\n");
        else
            sb.Append("== ").Append(string.Join(" > ", chain.Select(p => p.GetType().Name))).Append(' ')
                .Append(Q(chain[chain.Count - 1].Title)).Append(chain[chain.Count - 1].IsBusy ? " (busy)" : "").Append('\n');
        if (popups.Count > 0)
        {
            PopupPage popup = popups[popups.Count - 1];
            sb.Append("== popup ").Append(popup.GetType().Name).Append(popups.Count > 1 ? $" (over {popups.Count - 1} more)" : "").Append('\n');
            Walk(popup, sb, 0, null);
        }
        else if (chain.Count > 0)
        {
            Walk(chain[chain.Count - 1], sb, 0, null);
        }
        foreach (string line in Dialogs.Lines())
            sb.Append(line).Append('\n');
        return sb.ToString().TrimEnd('\n');
    }

    static void Walk(Element e, StringBuilder sb, int indent, Item row)
    {
        if (e is VisualElement v && !v.IsVisible)
            return;
        NameFields(e);
        string line = Line(e);
        if (line != null)
            Add(sb, indent, line, new Item { El = e, List = row?.List, Row = row?.Row ?? -1, Cell = row?.Cell });
        if (e is ListView list)
        {
            if (list.Header is View header)
                Walk(header, sb, indent + 1, row);
            for (int i = 0; !list.IsGroupingEnabled && i < list.TemplatedItems.Count; i++)
            {
                Cell cell = CellAt(list, i);
                NameFields(cell);
                var item = new Item { List = list, Row = i, Cell = cell };
                Add(sb, indent + 1, $"row {i}{CellText(cell)}", item);
                foreach (Element kid in Kids(cell))
                    Walk(kid, sb, indent + 2, item);
            }
            if (list.Footer is View footer)
                Walk(footer, sb, indent + 1, row);
            return;
        }
        foreach (Element kid in Kids(e))
            Walk(kid, sb, indent, row);
    }

    static void Add(StringBuilder sb, int indent, string line, Item item)
    {
        _items.Add(item);
        sb.Append($"{_items.Count,3} ").Append(' ', 2 * indent).Append(line).Append('\n');
    }

    static bool IsFramework(Type type) => Framework.Contains(type.Assembly.GetName().Name);

    /// <summary>Names the elements held in the fields (x:Name or code) of the app's page, popup, cell or control.</summary>
    static void NameFields(Element holder)
    {
        for (Type type = holder.GetType(); type != null && !IsFramework(type); type = type.BaseType)
        {
            if (!FieldCache.TryGetValue(type, out FieldInfo[] fields))
                FieldCache[type] = fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.FieldType.IsValueType && f.FieldType != typeof(string)).ToArray();
            foreach (FieldInfo field in fields)
                if (field.GetValue(holder) is Element named && named != holder && !Names.ContainsKey(named))
                    Names[named] = field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
        }
    }

    internal static string Q(string text)
    {
        text = (text ?? "").Replace("\r", "").Replace("\n", " / ");
        return "\"" + (text.Length > 60 ? text.Substring(0, 57) + "..." : text) + "\"";
    }

    internal static string LabelText(Label label) =>
        label.FormattedText != null && label.FormattedText.Spans.Count > 0
            ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

    static string Image(ImageSource source)
    {
        switch (source)
        {
            case null: return "(no image)";
            case FileImageSource f: return f.File;
            case UriImageSource u: return u.Uri?.ToString();
            case FontImageSource font: return Q(font.Glyph);
            default: return string.IsNullOrEmpty(source.AutomationId) ? source.GetType().Name : source.AutomationId;
        }
    }

    static string CellText(Cell cell) => cell is TextCell t ? " " + Q(t.Text) + " " + Q(t.Detail)
        : IsFramework(cell.GetType()) ? "" : " " + cell.GetType().Name;

    /// <summary>The line of an element: type, name, text or value, and state; null for a plain container.</summary>
    static string Line(Element e)
    {
        bool tap = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        string value;
        switch (e)
        {
            case Page _: return null;
            case Label l: value = Q(LabelText(l)); break;
            case Button b: value = string.IsNullOrEmpty(b.Text) ? Image(b.ImageSource) : Q(b.Text); break;
            case Entry en when en.IsPassword && !string.IsNullOrEmpty(en.Text): value = Q(new string('*', en.Text.Length)); break;
            case InputView i: value = Q(i.Text) + (string.IsNullOrEmpty(i.Text) && !string.IsNullOrEmpty(i.Placeholder) ? $" ({i.Placeholder})" : ""); break;
            case Switch s: value = s.IsToggled ? "on" : "off"; break;
            case CheckBox c: value = c.IsChecked ? "checked" : "unchecked"; break;
            case Picker p:
                value = (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Q(p.Items[p.SelectedIndex]) : $"(none: {p.Title})")
                    + $" [{p.Items.Count} items]";
                break;
            case DatePicker d: value = d.Date.ToString(d.Format); break;
            case TimePicker t: value = DateTime.Today.Add(t.Time).ToString(t.Format); break;
            case ProgressBar pb: value = pb.Progress.ToString("P0", CultureInfo.InvariantCulture); break;
            case ActivityIndicator a: if (!a.IsRunning) return null; value = "running"; break;
            case Image i: value = Image(i.Source); break;
            case ListView lv: value = $"({(lv.IsGroupingEnabled ? "grouped" : lv.TemplatedItems.Count + " rows")})" + (lv.IsRefreshing ? " (refreshing)" : ""); break;
            case BoxView _: if (!tap) return null; value = ""; break;
            case Layout _: if (!tap && IsFramework(e.GetType())) return null; value = ""; break;
            default: value = ""; break;
        }
        var line = new StringBuilder(e.GetType().Name);
        if (Names.TryGetValue(e, out string name))
            line.Append(' ').Append(name);
        if (value.Length > 0)
            line.Append(' ').Append(value);
        if (tap)
            line.Append(" (tap)");
        if (e is VisualElement v && !v.IsEnabled)
            line.Append(" (disabled)");
        if (e is VisualElement f && f.IsFocused)
            line.Append(" (focused)");
        return line.ToString();
    }

    // ---- the commands ----

    /// <summary>Runs tap, hold, pull, type, pick, toggle, choose or back; null when done, else one line saying why not.</summary>
    internal static string Exec(string verb, string arg)
    {
        if (verb == "choose")
            return Dialogs.Choose(arg);
        if (verb == "back")
            return Back();
        Dialog open = Dialogs.Top();
        if (open != null)
            return $"the {open.Kind} is open: choose {string.Join(" | ", open.Buttons)} (or back)";
        if (!_rendered)
            Render();
        string[] parts = arg.Split(new[] { ' ' }, 2);
        if (!int.TryParse(parts[0], out int n) || n < 1 || n > _items.Count)
            return parts[0].Length == 0 ? $"{verb} needs an element number" : $"no element {parts[0]} on the screen";
        Item item = _items[n - 1];
        string rest = parts.Length > 1 ? parts[1] : "";
        if (item.El is VisualElement disabled && !disabled.IsEnabled)
            return $"{n} is disabled";
        switch (verb)
        {
            case "tap": return Tap(item, n);
            case "hold": return Hold(item, n);
            case "pull": return Pull(item, n);
            case "type": return Type(item, rest, n);
            case "pick": return Pick(item, rest, n);
            default: return Toggle(item, n);
        }
    }

    static string Back()
    {
        Dialog dialog = Dialogs.Top();
        if (dialog != null)
        {
            Dialogs.Close(dialog);
            dialog.Dismiss();
            return null;
        }
        IReadOnlyList<PopupPage> popups = PopupNavigation.PopupStack;
        if (popups.Count > 0)
        {
            if (!popups[popups.Count - 1].SendBackButtonPressed())
                PopupNavigation.PopAsync();
            return null;
        }
        Page main = MainPage;
        if (main == null)
            return "back: no page";
        IReadOnlyList<Page> modals = main.Navigation.ModalStack;
        if (modals.Count > 0)
        {
            if (!modals[modals.Count - 1].SendBackButtonPressed())
                main.Navigation.PopModalAsync();
            return null;
        }
        return main.SendBackButtonPressed() ? null : "back: nothing to go back to (a phone would leave the app)";
    }

    static string Tap(Item item, int n)
    {
        if (item.El == null)
            return TapRow(item, n);
        switch (item.El)
        {
            // Only Clicked is raised, whereas a real touch on an Android button also raises
            // Pressed and Released.
            case Button b: b.SendClicked(); return null;
            case Switch _:
            case CheckBox _: return Toggle(item, n);
            case InputView i: i.Focus(); return null;
            case Picker p: return $"{n} Picker: {string.Join(" | ", p.Items.Select((text, i) => $"{i} {text}"))} (pick {n} INDEX)";
        }
        for (Element e = item.El; e != null && !(e is Page); e = e.Parent)
        {
            if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
            {
                // Each tap recognizer fires once whatever its NumberOfTapsRequired, whereas a
                // device fires it only after that many taps.
                foreach (TapGestureRecognizer recognizer in taps)
                    recognizer.SendTapped(v);
                return null;
            }
            if (e is Cell && item.List != null)
                return TapRow(item, n);
        }
        return $"nothing to tap at {n}";
    }

    static string TapRow(Item item, int n)
    {
        if (!item.List.IsEnabled || !item.Cell.IsEnabled)
            return $"{n} is disabled";
        item.List.NotifyRowTapped(item.Row, item.Cell);
        return null;
    }

    /// <summary>A long press on a list row: its context actions come up as a sheet, answered with choose.</summary>
    static string Hold(Item item, int n)
    {
        List<MenuItem> actions = item.Cell?.ContextActions.Where(m => m.IsEnabled).ToList();
        if (actions == null || actions.Count == 0)
            return $"no context actions at {n}";
        if (!item.List.IsEnabled || !item.Cell.IsEnabled)
            return $"{n} is disabled";
        // Android shows a row's context actions in the action bar after a long press, whereas here
        // they become an action-sheet dialog that choose answers.
        Dialogs.Add(new Dialog
        {
            Kind = "action sheet", Title = "", Buttons = actions.Select(m => m.Text).ToArray(),
            Match = t => actions.FirstOrDefault(m => Dialogs.Is(t, m.Text)) is MenuItem m ? () => ((IMenuItemController)m).Activate() : (Action)null,
            Dismiss = () => { },
        });
        return null;
    }

    /// <summary>A pull to refresh on the list at n, or the list its row lies in: what a renderer does on the pull.</summary>
    static string Pull(Item item, int n)
    {
        ListView list = item.El as ListView ?? item.List;
        if (list == null || !list.IsPullToRefreshEnabled)
            return $"no list to pull at {n}";
        if (!((IListViewController)list).RefreshAllowed)
            return $"{n} does not refresh now";
        ((IListViewController)list).SendRefreshing();
        return null;
    }

    static string Type(Item item, string text, int n)
    {
        switch (item.El)
        {
            case InputView input:
                if (input.IsReadOnly)
                    return $"{n} is read-only";
                input.Focus();
                // The whole text is set in one step, so TextChanged fires once rather than once
                // per keystroke as with a keyboard; text past MaxLength is cut off.
                input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
                input.Unfocus();
                // Completed, or the search button press, is raised after every typed text, even
                // without the Done or Return key a phone needs for it.
                if (input is Entry entry)
                    entry.SendCompleted();
                else if (input is Editor editor)
                    editor.SendCompleted();
                else if (input is SearchBar search)
                    search.OnSearchButtonPressed();
                return null;
            case DatePicker d when DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date):
                d.Date = date.Date;
                return null;
            case TimePicker t when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan time):
                t.Time = time;
                return null;
            case DatePicker _:
            case TimePicker _:
                return $"{n} does not take \"{text}\"";
            default:
                return $"{n} takes no text";
        }
    }

    static string Pick(Item item, string text, int n)
    {
        if (!(item.El is Picker picker))
            return $"{n} is no picker";
        if (!int.TryParse(text.Trim(), out int index) || index < 0 || index >= picker.Items.Count)
            return $"no item {text.Trim()} in {n} (0..{picker.Items.Count - 1})";
        picker.SelectedIndex = index;
        return null;
    }

    static string Toggle(Item item, int n)
    {
        if (item.El is Switch s)
            s.IsToggled = !s.IsToggled;
        else if (item.El is CheckBox c)
            c.IsChecked = !c.IsChecked;
        else
            return $"{n} is no switch";
        return null;
    }
}
