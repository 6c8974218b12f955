// Part of the phone stand-in: the text screen. Lists what a person sees on the app's visible page (title, tabs,
// toolbar, each visible element with its name and text or value, list rows, open dialogs) and finds the element a
// command names, by its x:Name (StyleId, AutomationId or the page's field name) or by its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Host;
using Xamarin.Forms;

namespace Handset
{
    /// <summary>One thing on screen a command can name: an element, a toolbar item, a tab, a list row.</summary>
    sealed class Item
    {
        public object Target;
        public string Kind, Name, Text, Extra;
        public int Depth;
        public override string ToString() =>
            new string(' ', 2 * Depth) + Kind + (Name != null ? " " + Name : "") + (!string.IsNullOrEmpty(Text) ? ": " + Text : "") + (Extra != null ? " " + Extra : "");
    }

    static class TextScreen
    {
        /// <summary>The pages shown, from the top popup or the top page through navigation, tabs and flyout (main thread).</summary>
        static List<Page> Chain()
        {
            var chain = new List<Page>();
            for (Page p = Screen.Popups.LastOrDefault() ?? Screen.TopPage; p != null; p = p is FlyoutPage f ? f.Detail : (p as IPageContainer<Page>)?.CurrentPage)
                chain.Add(p);
            return chain;
        }

        /// <summary>Everything on screen, in reading order (main thread).</summary>
        public static List<Item> Items()
        {
            var items = new List<Item>();
            var chain = Chain();
            var page = chain.LastOrDefault();
            if (page == null) return items;
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            foreach (var p in chain)
                for (var t = p.GetType(); t != null && t != typeof(Page); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(p) is BindableObject b && !names.ContainsKey(b)) names[b] = f.Name;
            string Name(Element e) => e.StyleId ?? e.AutomationId ?? (names.TryGetValue(e, out var n) ? n : null);

            items.Add(new Item { Target = page, Kind = "page", Name = page.GetType().Name, Text = Title(chain) });
            foreach (var tabs in chain.OfType<MultiPage<Page>>())
                foreach (var child in tabs.Children)
                    items.Add(new Item { Target = child, Kind = "tab", Text = child.Title, Extra = child == tabs.CurrentPage ? "(selected)" : null });
            if (chain.OfType<NavigationPage>().LastOrDefault() is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage))
                items.Add(new Item { Target = nav, Kind = "toolbar", Name = "up", Text = "\u2190" });
            foreach (var ti in chain.SelectMany(p => p.ToolbarItems).OrderBy(t => t.Order == ToolbarItemOrder.Secondary))
                items.Add(new Item { Target = ti, Kind = ti.Order == ToolbarItemOrder.Secondary ? "menu" : "toolbar", Name = Name(ti), Text = ti.Text, Extra = ti.IsEnabled ? null : "(disabled)" });
            if (page is ContentPage cp && cp.Content != null) Walk(cp.Content, 1, items, Name);
            return items;
        }

        static string Title(List<Page> chain) => chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));

        static void Walk(Element e, int depth, List<Item> items, Func<Element, string> name)
        {
            if (e is VisualElement v && !v.IsVisible) return;
            var item = Describe(e, name(e));
            if (item != null)
            {
                item.Depth = depth;
                items.Add(item);
                if (e is ListView lv) Rows(lv, depth + 1, items);
                if (e is ListView || e is Picker) return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Walk(child, depth, items, name);
        }

        static Item Describe(Element e, string name)
        {
            var item = new Item { Target = e, Name = name, Kind = e.GetType().Name };
            bool tappable = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            switch (e)
            {
                case Label l: item.Text = l.FormattedText?.ToString() ?? l.Text; if (string.IsNullOrEmpty(item.Text) && name == null && !tappable) return null; break;
                case Button b: item.Text = b.Text; break;
                case Entry en: item.Text = en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text; item.Extra = Hint(en.Placeholder); break;
                case Editor ed: item.Text = ed.Text; item.Extra = Hint(ed.Placeholder); break;
                case SearchBar sb: item.Text = sb.Text; item.Extra = Hint(sb.Placeholder); break;
                case Picker pk: item.Text = pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : null; item.Extra = Hint(pk.Title) + " [" + string.Join(" | ", pk.Items) + "]"; break;
                case DatePicker dp: item.Text = dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format); break;
                case TimePicker tp: item.Text = DateTime.Today.Add(tp.Time).ToString(string.IsNullOrEmpty(tp.Format) ? "t" : tp.Format); break;
                case Switch sw: item.Text = sw.IsToggled ? "on" : "off"; break;
                case CheckBox cb: item.Text = cb.IsChecked ? "checked" : "unchecked"; break;
                case ActivityIndicator ai: if (!ai.IsRunning) return null; item.Text = "working..."; break;
                case ProgressBar pb: item.Text = Math.Round(pb.Progress * 100) + "%"; break;
                case ListView lv: item.Extra = RowCount(lv) + " rows"; break;
                case WebView wv: item.Text = (Screen.NativeView(wv) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.Control?.Url ?? (wv.Source as UrlWebViewSource)?.Url; break;
                case ImageButton _: break;
                case Image img: if (name == null && !tappable) return null; item.Text = Source(img.Source); break;
                case Layout _ when e.GetType().Namespace == "Xamarin.Forms":
                    if (!tappable) return null; break;
                default:
                    if (!(e is View) || (name == null && !tappable && e.GetType().Namespace == "Xamarin.Forms")) return null;
                    if (e.GetType().GetProperty("IsBlank")?.GetValue(e) is bool blank) item.Text = blank ? "blank" : "signed";
                    if (e.GetType().GetProperty("Pins")?.GetValue(e) is IList pins) item.Text = pins.Count + " pins" + string.Concat(pins.Cast<object>().Select(p => " | " + p.GetType().GetProperty("Label")?.GetValue(p)));
                    break;
            }
            if (e is VisualElement ve && !ve.IsEnabled) item.Extra = (item.Extra + " (disabled)").Trim();
            if (tappable) item.Extra = (item.Extra + " (tap)").Trim();
            return item;
        }

        static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? null : "(" + placeholder + ")";
        static string Source(ImageSource s) => s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : s != null ? "[image]" : null;

        static int RowCount(ListView lv) => Groups(lv).Sum(g => g.Rows.Count);

        /// <summary>The list's rows as shown: the cells the list made for its items, by group.</summary>
        static List<(string Header, List<Cell> Rows)> Groups(ListView lv)
        {
            var result = new List<(string, List<Cell>)>();
            if (lv.GetType().GetProperty("FlowItemsSource")?.GetValue(lv) is IList flow)
            {
                var template = (DataTemplate)lv.GetType().GetProperty("FlowColumnTemplate").GetValue(lv);
                result.Add((null, flow.Cast<object>().Select(o => { var c = new ViewCell { View = template?.CreateContent() as View ?? new Label { Text = o?.ToString() } }; c.BindingContext = o; return (Cell)c; }).ToList()));
                return result;
            }
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (!lv.IsGroupingEnabled) { result.Add((null, Enumerable.Range(0, items.Count).Select(i => items[i]).ToList())); return result; }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                result.Add((CellText(group.HeaderContent), Enumerable.Range(0, group.Count).Select(i => group[i]).ToList()));
            }
            return result;
        }

        static void Rows(ListView lv, int depth, List<Item> items)
        {
            int index = 0;
            foreach (var (header, rows) in Groups(lv))
            {
                if (header != null) items.Add(new Item { Kind = "group", Text = header, Depth = depth });
                foreach (var cell in rows)
                    items.Add(new Item { Target = (lv, index), Kind = "row " + index++, Text = CellText(cell), Depth = depth });
            }
        }

        /// <summary>The row at a flat index (groups counted through), for taps.</summary>
        public static (int Group, int Index, Cell Cell) Row(ListView lv, int index)
        {
            var groups = Groups(lv);
            for (int g = 0; g < groups.Count; index -= groups[g].Rows.Count, g++)
                if (index < groups[g].Rows.Count) return (g, index, groups[g].Rows[index]);
            throw new ArgumentException("no row " + index);
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case null: return null;
                case TextCell t: return string.Join(" / ", new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s)));
                case SwitchCell s: return s.Text + ": " + (s.On ? "on" : "off");
                case EntryCell en: return en.Label + ": " + en.Text;
                case ViewCell v when v.View != null:
                    var texts = new List<Item>();
                    Walk(v.View, 0, texts, e => e.StyleId);
                    return string.Join(" | ", texts.Where(i => !string.IsNullOrEmpty(i.Text)).Select(i => i.Text));
                default: return cell.ToString();
            }
        }

        /// <summary>The screen as text: the page, its elements, and what covers it (dialogs, prompts, other apps).</summary>
        public static string Render()
        {
            var lines = Items().Select(i => i.Kind == "page" ? $"[{i.Name}] {i.Text}".TrimEnd() : i.ToString()).ToList();
            if (Screen.IsBusy) lines.Add("(busy)");
            foreach (var d in Screen.Dialogs) lines.Add("dialog " + d);
            foreach (var p in Phone.PendingPermissionRequests) lines.Add("permission prompt: " + p + " [allow | deny]");
            foreach (var r in Phone.PendingRequests) lines.Add("other app open: " + r);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>The item with this name, else with this text (case ignored), else whose text starts with it, else the first of this kind.</summary>
        public static Item Find(string what, Func<Item, bool> filter = null)
        {
            var items = Items().Where(i => i.Kind != "page" && (filter == null || filter(i))).ToList();
            return items.FirstOrDefault(i => string.Equals(i.Name, what, StringComparison.OrdinalIgnoreCase))
                ?? items.FirstOrDefault(i => string.Equals(i.Text?.Trim(), what, StringComparison.OrdinalIgnoreCase))
                ?? items.FirstOrDefault(i => i.Text?.Trim().StartsWith(what, StringComparison.OrdinalIgnoreCase) == true)
                ?? items.FirstOrDefault(i => string.Equals(i.Kind, what, StringComparison.OrdinalIgnoreCase));
        }
    }
}
