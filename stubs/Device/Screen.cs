// Stands in for the phone's screen: shows the app's pages as text and finds what a person can tap, type into or switch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace LanmeVo.Device
{
    /// <summary>Something on the screen a person can act on, with the texts it shows.</summary>
    sealed class Target
    {
        public List<string> Texts;
        public Action Act;
        public bool Enabled = true;
        public Switch Switch;
    }

    /// <summary>One look at the screen; built on the main thread.</summary>
    sealed class Screen
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<Target> Taps = new List<Target>();
        public readonly List<Target> Switches = new List<Target>();
        public readonly List<Entry> Entries = new List<Entry>();
        public readonly List<ListView> Lists = new List<ListView>();
        static readonly ConditionalWeakTable<ListView, CellCache> id_cells = new ConditionalWeakTable<ListView, CellCache>();
        public AlertArguments Alert;

        public static Screen Build()
        {
            var s = new Screen();
            Application app = FormsPlatform.Application;
            if (app?.MainPage == null) s.Lines.Add("(the app shows nothing)");
            else s.Page(app.MainPage, "");
            foreach (AlertArguments a in FormsPlatform.Alerts)
            {
                string ls_buttons = (a.Accept != null ? "[" + a.Accept + "] " : "") + (a.Cancel != null ? "[" + a.Cancel + "]" : "");
                s.Lines.Add("alert: " + One(a.Title) + " | " + One(a.Message) + " | " + ls_buttons.Trim());
                s.Alert = a;
            }
            if (s.Alert != null)
            {
                // a dialog is on top: only its buttons can be tapped
                AlertArguments lo_alert = s.Alert;
                s.Taps.Clear();
                s.Switches.Clear();
                s.Entries.Clear();
                s.Lists.Clear();
                if (lo_alert.Accept != null) s.Taps.Add(new Target { Texts = new List<string> { lo_alert.Accept }, Act = () => FormsPlatform.Answer(lo_alert, true) });
                if (lo_alert.Cancel != null) s.Taps.Add(new Target { Texts = new List<string> { lo_alert.Cancel }, Act = () => FormsPlatform.Answer(lo_alert, false) });
            }
            return s;
        }

        /// <summary>
        /// The cells a list shows, kept (as its renderer keeps them) until the list's ItemsSource, templates or
        /// collections change; then made again from the templates, with the item as BindingContext.
        /// </summary>
        sealed class CellCache
        {
            public bool ib_dirty = true;
            public readonly List<INotifyCollectionChanged> im_watched = new List<INotifyCollectionChanged>();
            public readonly Dictionary<object, Cell> cells = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);

            public CellCache(ListView lv) => lv.PropertyChanged += (s, e) => ib_dirty |= e.PropertyName == ListView.ItemsSourceProperty.PropertyName
                || e.PropertyName == ListView.ItemTemplateProperty.PropertyName || e.PropertyName == ListView.GroupHeaderTemplateProperty.PropertyName
                || e.PropertyName == ListView.IsGroupingEnabledProperty.PropertyName;

            void Changed(object s, NotifyCollectionChangedEventArgs e) => ib_dirty = true;

            /// <summary>Starts again when something changed: lets the old cells go and watches the current collections.</summary>
            public void Check(ListView lv)
            {
                if (!ib_dirty) return;
                ib_dirty = false;
                foreach (Cell c in cells.Values) c.Parent = null;
                cells.Clear();
                foreach (INotifyCollectionChanged n in im_watched) n.CollectionChanged -= Changed;
                im_watched.Clear();
                var lm = new List<object> { lv.ItemsSource };
                if (lv.IsGroupingEnabled && lv.ItemsSource != null) lm.AddRange(lv.ItemsSource.Cast<object>());
                foreach (INotifyCollectionChanged n in lm.OfType<INotifyCollectionChanged>())
                {
                    n.CollectionChanged += Changed;
                    im_watched.Add(n);
                }
            }
        }

        public static Target Find(List<Target> am_targets, string as_text, int ai_nth)
        {
            string ls_text = One(as_text);
            List<Target> lm = am_targets.Where(t => t.Texts.Any(x => string.Equals(One(x), ls_text, StringComparison.OrdinalIgnoreCase))).ToList();
            if (lm.Count == 0) lm = am_targets.Where(t => t.Texts.Any(x => One(x).IndexOf(ls_text, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            return ai_nth >= 1 && ai_nth <= lm.Count ? lm[ai_nth - 1] : null;
        }

        static string One(string s) => string.Join(" ", (s ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));

        void Page(Page p, string ind)
        {
            if (p is NavigationPage nav)
            {
                Toolbar(p, ind);
                Page(nav.CurrentPage, ind);
            }
            else if (p is FlyoutPage md)
            {
                if (!string.IsNullOrEmpty(md.Title)) Lines.Add(ind + "title: " + One(md.Title));
                Toolbar(p, ind);
                if (((IFlyoutPageController)md).ShouldShowSplitMode || md.IsPresented)
                {
                    Lines.Add(ind + "master:");
                    Page(md.Flyout, ind + "  ");
                }
                Lines.Add(ind + "detail:");
                Page(md.Detail, ind + "  ");
            }
            else if (p is MultiPage<Page> mp) Page(mp.CurrentPage, ind);
            else if (p != null)
            {
                Lines.Add(ind + "page: " + One(p.Title) + " [" + p.GetType().Name + "]");
                Toolbar(p, ind);
                if (p is ContentPage cp && cp.Content != null) View(cp.Content, ind);
            }
        }

        void Toolbar(Page p, string ind)
        {
            foreach (ToolbarItemOrder order in new[] { ToolbarItemOrder.Primary, ToolbarItemOrder.Secondary })
            {
                List<ToolbarItem> lm = p.ToolbarItems.Where(t => (t.Order == ToolbarItemOrder.Secondary) == (order == ToolbarItemOrder.Secondary)).ToList();
                if (lm.Count == 0) continue;
                Lines.Add(ind + (order == ToolbarItemOrder.Primary ? "toolbar: " : "menu: ") + string.Join(" | ", lm.Select(t => One(t.Text) + (t.IsEnabled ? "" : " (disabled)"))));
                foreach (ToolbarItem t in lm)
                    Taps.Add(new Target { Texts = new List<string> { t.Text }, Enabled = t.IsEnabled, Act = () => ((IMenuItemController)t).Activate() });
            }
        }

        /// <summary>
        /// A view counts as tappable as soon as it has a tap recognizer, and InputTransparent is
        /// never looked at. On a real screen, a view with InputTransparent set receives no taps.
        /// </summary>
        static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static void Tap(View v)
        {
            // One call fires every tap recognizer on the view, including one whose
            // NumberOfTapsRequired is two. On a real screen, such a recognizer reacts only to a
            // double tap.
            foreach (TapGestureRecognizer g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
        }

        static string Source(ImageSource s)
        {
            switch (s)
            {
                case FileImageSource f: return string.IsNullOrEmpty(f.File) ? null : f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case StreamImageSource _: return "stream";
                case null: return null;
                default: return s.GetType().Name;
            }
        }

        /// <summary>The visible texts next to a switch (its row): labels of its parent, or of the parent's parent.</summary>
        static List<string> RowTexts(Element e)
        {
            var lm = new List<string>();
            for (Element p = e.Parent; p != null && lm.Count == 0 && !(p is Page); p = p.Parent)
                Texts(p, lm);
            return lm;
        }

        static void Texts(Element e, List<string> am)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            if (e is Label l && !string.IsNullOrWhiteSpace(l.Text)) am.Add(One(l.Text));
            foreach (Element c in ((IElementController)e).LogicalChildren) Texts(c, am);
        }

        void View(Element e, string ind)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            IVisualElementRenderer r = e is VisualElement ve2 ? FormsPlatform.GetRenderer(ve2) : null;
            if (r?.NativeView is global::Android.Webkit.WebView wv)
            {
                Web(wv, ind);
                return;
            }
            switch (e)
            {
                case Label l:
                    string ls_text = l.FormattedText?.ToString() ?? l.Text;
                    if (string.IsNullOrWhiteSpace(ls_text)) return;
                    bool lb_tap = Tappable(l);
                    Lines.Add(ind + "label: " + One(ls_text) + (lb_tap ? " (tap)" : ""));
                    if (lb_tap) Taps.Add(new Target { Texts = new List<string> { ls_text }, Act = () => Tap(l) });
                    return;
                case Entry en:
                    string ls_shown = en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text;
                    Lines.Add(ind + "entry: " + (string.IsNullOrEmpty(en.Text) ? "(" + en.Placeholder + ")" : One(ls_shown)) + (en.IsEnabled ? "" : " (disabled)"));
                    if (en.IsEnabled) Entries.Add(en);
                    return;
                case Button b:
                    Lines.Add(ind + "button: " + One(b.Text) + (b.IsEnabled ? "" : " (disabled)"));
                    Taps.Add(new Target { Texts = new List<string> { b.Text }, Enabled = b.IsEnabled, Act = () => ((IButtonController)b).SendClicked() });
                    return;
                case Switch sw:
                    List<string> lm_row = RowTexts(sw);
                    Lines.Add(ind + "switch: " + string.Join(" | ", lm_row) + " " + (sw.IsToggled ? "on" : "off") + (sw.IsEnabled ? "" : " (disabled)"));
                    Switches.Add(new Target { Texts = lm_row, Enabled = sw.IsEnabled, Switch = sw });
                    return;
                case Image img:
                    string ls_src = Source(img.Source);
                    if (ls_src == null) return;
                    Lines.Add(ind + "image: " + ls_src + (Tappable(img) ? " (tap)" : ""));
                    if (Tappable(img)) Taps.Add(new Target { Texts = new List<string> { ls_src }, Act = () => Tap(img) });
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) Lines.Add(ind + "spinner");
                    return;
                case ProgressBar pb:
                    Lines.Add(ind + "progress: " + Math.Round(pb.Progress * 100) + "%");
                    return;
                case ListView lv:
                    List(lv, ind);
                    return;
                case WebView _:
                case HybridWebView _:
                    Lines.Add(ind + "web: (no renderer)");
                    return;
            }
            if (e is View v && Tappable(v))
            {
                var lm = new List<string>();
                Texts(v, lm);
                Taps.Add(new Target { Texts = lm, Act = () => Tap(v) });
            }
            foreach (Element c in ((IElementController)e).LogicalChildren) View(c, ind);
        }

        void Web(global::Android.Webkit.WebView wv, string ind)
        {
            Lines.Add(ind + "web: " + wv.Url);
            List<string> lm_text = (wv.PageText ?? "").Split('\n').Select(One).Where(x => x != "").ToList();
            foreach (string x in lm_text.Take(60)) Lines.Add(ind + "  | " + x);
            if (lm_text.Count > 60) Lines.Add(ind + "  | ...");
            foreach (KeyValuePair<string, string> k in wv.Links ?? new List<KeyValuePair<string, string>>())
            {
                Lines.Add(ind + "  link: " + One(k.Key) + " -> " + k.Value);
                string ls_href = k.Value;
                Taps.Add(new Target { Texts = new List<string> { k.Key, k.Value }, Act = () => wv.ClickLink(ls_href) });
            }
        }

        void List(ListView lv, string ind)
        {
            Lines.Add(ind + "list:" + (lv.IsRefreshing ? " (refreshing)" : ""));
            Lists.Add(lv);
            CellCache lo_cache = id_cells.GetValue(lv, x => new CellCache(x));
            lo_cache.Check(lv);
            if (lv.ItemsSource == null) return;
            var lm_rows = new List<(int line, Color bg)>();
            List<object> lm_groups = lv.IsGroupingEnabled ? lv.ItemsSource.Cast<object>().ToList() : new List<object> { lv.ItemsSource };
            for (int gi = 0; gi < lm_groups.Count; gi++)
            {
                object lo_group = lm_groups[gi];
                if (lv.IsGroupingEnabled)
                {
                    Cell lc_header = null;
                    if (lv.GroupHeaderTemplate != null) lc_header = MakeCell(lv, lv.GroupHeaderTemplate, lo_group, lo_cache);
                    else if (lv.GroupDisplayBinding is Binding b)
                    {
                        lc_header = new TextCell();
                        lc_header.SetBinding(TextCell.TextProperty, new Binding(b.Path, BindingMode.OneWay, b.Converter, b.ConverterParameter, b.StringFormat));
                        lc_header.BindingContext = lo_group;
                    }
                    if (lc_header != null) Lines.Add(ind + "  header: " + Row(lc_header, null));
                }
                if (!(lo_group is IEnumerable lm_items)) continue;
                int ii = 0;
                // Every item in the source gets a cell and a tappable row here, however long the
                // list is. An Android list makes cells only for the rows in view, so rows that a
                // person would have to scroll to reach are listed and can be tapped in this stub.
                foreach (object lo_item in lm_items.Cast<object>().ToList())
                {
                    int li_group = gi, li_row = ii++;
                    Cell c;
                    try { c = MakeCell(lv, lv.ItemTemplate, lo_item, lo_cache); }
                    catch (Exception ex)
                    {
                        Lines.Add(ind + "  row: (cell failed: " + ex.Message + ")");
                        continue;
                    }
                    var lt_row = new Target { Texts = new List<string>() };
                    Lines.Add(ind + "  row: " + Row(c, lt_row.Texts));
                    lm_rows.Add((Lines.Count - 1, c is ViewCell vc ? Background(vc.View) : Color.Default));
                    lt_row.Act = () =>
                    {
                        if (lv.IsGroupingEnabled) lv.NotifyRowTapped(li_group, li_row, c);
                        else lv.NotifyRowTapped(li_row, c);
                    };
                    Taps.Add(lt_row);
                }
            }
            // a row with another background than most rows of the list stands out
            Color lc_usual = lm_rows.GroupBy(x => x.bg).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
            foreach ((int line, Color bg) in lm_rows)
                if (bg != lc_usual) Lines[line] += " (highlighted)";
        }

        static Color Background(Element e)
        {
            if (e is VisualElement ve && ve.BackgroundColor != Color.Default) return ve.BackgroundColor;
            foreach (Element c in ((IElementController)e).LogicalChildren)
            {
                Color lc = Background(c);
                if (lc != Color.Default) return lc;
            }
            return Color.Default;
        }

        static Cell MakeCell(ListView lv, DataTemplate t, object item, CellCache ao_cache)
        {
            if (item != null && ao_cache.cells.TryGetValue(item, out Cell c)) return c;
            if (t is DataTemplateSelector sel) t = sel.SelectTemplate(item, lv);
            c = t == null ? ((IListViewController)lv).CreateDefaultCell(item) : (Cell)t.CreateContent();
            c.Parent = lv;
            c.BindingContext = item;
            if (item != null) ao_cache.cells[item] = c;
            return c;
        }

        /// <summary>A cell as a row shows it: its texts, images, switches and buttons; am_texts gets the texts a tap matches.</summary>
        string Row(Cell c, List<string> am_texts)
        {
            var lm = new List<string>();
            switch (c)
            {
                case TextCell tc:
                    if (c is ImageCell ic && Source(ic.ImageSource) != null) lm.Add("[image " + Source(ic.ImageSource) + "]");
                    if (!string.IsNullOrWhiteSpace(tc.Text)) lm.Add(One(tc.Text));
                    if (!string.IsNullOrWhiteSpace(tc.Detail)) lm.Add(One(tc.Detail));
                    break;
                case SwitchCell sc:
                    lm.Add(One(sc.Text));
                    lm.Add(sc.On ? "[on]" : "[off]");
                    break;
                case EntryCell ec:
                    lm.Add(One(ec.Label));
                    lm.Add(One(ec.Text));
                    break;
                case ViewCell vc:
                    if (vc.View != null) Parts(vc.View, lm);
                    break;
            }
            am_texts?.AddRange(lm.Where(x => !x.StartsWith("[")));
            string ls_row = string.Join(" | ", lm);
            am_texts?.Add(ls_row);
            return ls_row;
        }

        void Parts(Element e, List<string> am)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            IVisualElementRenderer r = e is VisualElement ve2 ? FormsPlatform.GetRenderer(ve2) : null;
            switch (e)
            {
                case Label l:
                    if (!string.IsNullOrWhiteSpace(l.Text)) am.Add(One(l.Text));
                    if (Tappable(l)) Taps.Add(new Target { Texts = new List<string> { l.Text ?? "" }, Act = () => Tap(l) });
                    return;
                case Image img:
                    if (Source(img.Source) != null) am.Add("[image " + Source(img.Source) + "]");
                    return;
                case Switch sw:
                    am.Add(sw.IsToggled ? "[on]" : "[off]");
                    Switches.Add(new Target { Texts = RowTexts(sw), Enabled = sw.IsEnabled, Switch = sw });
                    return;
                case Button b:
                    am.Add("[button " + One(b.Text) + (b.IsEnabled ? "" : " (disabled)") + "]");
                    Taps.Add(new Target { Texts = new List<string> { b.Text }, Enabled = b.IsEnabled, Act = () => ((IButtonController)b).SendClicked() });
                    return;
                case Entry en:
                    am.Add("[entry " + (string.IsNullOrEmpty(en.Text) ? "(" + en.Placeholder + ")" : One(en.Text)) + "]");
                    if (en.IsEnabled) Entries.Add(en);
                    return;
            }
            foreach (Element c in ((IElementController)e).LogicalChildren) Parts(c, am);
        }
    }
}
