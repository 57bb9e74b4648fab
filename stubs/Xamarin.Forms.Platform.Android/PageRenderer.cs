// Stand-in for Xamarin.Forms.Platform.Android's renderers: shows the current page (navigation top, selected tab)
// on the phone stand-in's text screen, numbering what the user can tap, type into, toggle, pick and scroll.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.StandIn;
using Android.Widget;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    sealed class PageRenderer : ScreenPart
    {
        readonly Application application;
        readonly ConditionalWeakTable<Element, Native> natives = new ConditionalWeakTable<Element, Native>();
        Page shown;

        // the Android views of an element that carries effects
        sealed class Native
        {
            public AViewGroup Container;
            public AView Control;
            public bool? Password;
        }

        /// <summary>
        /// Made once for the Application and draws whatever MainPage holds, whereas the
        /// Xamarin.Forms PageRenderer is built per page from an Android Context and lays out
        /// Android views.
        /// </summary>
        public PageRenderer(Application application)
        {
            this.application = application;
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Phone.Current.Looper.Post(ShowMainPage);
            };
            ShowMainPage();
        }

        void ShowMainPage()
        {
            var page = application.MainPage;
            if (page == shown)
                return;
            shown?.SendDisappearing();
            shown = page;
            page?.SendAppearing();
        }

        static Page Top(Page page) => page is IPageContainer<Page> container && container.CurrentPage != null ? Top(container.CurrentPage) : page;

        public override bool WaitsForUser => Top(application.MainPage) is ICameraPreview camera && camera.IsPreviewing;

        public override void Draw(ScreenWriter w)
        {
            var page = application.MainPage;
            if (page == null)
                return;
            for (var p = page; p != null; p = (p as IPageContainer<Page>)?.CurrentPage)
            {
                if (p is NavigationPage navigation && navigation.CurrentPage is Page top)
                {
                    bool back = navigation.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(top);
                    if (back || !string.IsNullOrEmpty(top.Title))
                        w.Line($"{(back ? "<- " : "")}# {top.Title}");
                    foreach (var item in top.ToolbarItems.ToList())
                        w.Add($"({Glyph(item.Text)})", new Control { Name = item.Text, Tap = item.Activate });
                }
                else if (p is TabbedPage tabs)
                {
                    foreach (var tab in tabs.Children.ToList())
                        w.Add($"{(tab == tabs.CurrentPage ? "*" : " ")}tab {tab.Title}", new Control { Name = tab.Title, Tap = tab == tabs.CurrentPage ? (Action)null : () => tabs.CurrentPage = tab });
                }
                else if (!(p is IPageContainer<Page>) && !(p.Parent is NavigationPage) && !string.IsNullOrEmpty(p.Title))
                    w.Line("# " + p.Title);
            }
            var shownPage = Top(page);
            if (shownPage is ICameraPreview camera)
                w.Add(camera.IsPreviewing ? "camera: point it at a code (type N <the code's text>)" : "camera: off (no camera permission)", new Control { Type = camera.Show });
            if (shownPage is ContentPage content && content.Content != null)
                Draw(content.Content, w);
        }

        static bool Visible(Element e) => !(e is VisualElement v) || v.IsVisible;

        static IEnumerable<Element> Children(Element e) =>
            e is Grid ? e.LogicalChildren.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)) : e.LogicalChildren;

        Action TapOf(Element e)
        {
            if (e is View view && view.IsEnabled)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                    return () => taps.ForEach(t => t.SendTapped(view));
                if (NativeOf(e)?.Control is AView control && control.HasOnClickListeners)
                    return () => control.PerformClick();
            }
            return null;
        }

        void Draw(Element e, ScreenWriter w)
        {
            if (!Visible(e))
                return;
            var tap = TapOf(e);
            var enabled = !(e is VisualElement ve) || ve.IsEnabled;
            switch (e)
            {
                case Label label:
                    if (tap != null)
                        w.Add(LabelText(label), new Control { Tap = tap });
                    else if (LabelText(label).Length > 0)
                        w.Line(LabelText(label));
                    break;
                case Entry entry:
                    var native = NativeOf(entry);
                    if (native?.Control is EditText edit && native.Password != entry.IsPassword)
                    {
                        native.Password = entry.IsPassword;
                        edit.InputType = global::Android.Text.InputTypes.ClassText | (entry.IsPassword ? global::Android.Text.InputTypes.TextVariationPassword : 0);
                    }
                    bool masked = native?.Control is EditText shownEdit ? !shownEdit.IsPasswordShown : entry.IsPassword;
                    var text = entry.Text ?? "";
                    // A typed value replaces Text in one step and raises Completed at once; on
                    // Android, Xamarin.Forms raises Completed only on the keyboard's done action.
                    w.Add($"{entry.Placeholder ?? "text"}: [{(masked ? new string('*', text.Length) : text)}]{(enabled ? "" : " (read only)")}",
                        new Control { Name = entry.Placeholder, Type = enabled ? t => { entry.Text = t; entry.SendCompleted(); } : (Action<string>)null });
                    break;
                case Editor editor:
                    w.Add($"{editor.Placeholder ?? "text"}: [{editor.Text}]", new Control { Type = enabled ? t => editor.Text = t : (Action<string>)null });
                    break;
                case Button button:
                    w.Add($"({Glyph(button.Text)})" + (enabled ? "" : " (disabled)"), new Control { Name = Glyph(button.Text), Tap = enabled ? button.SendClicked : (Action)null });
                    break;
                case Switch toggle:
                    w.Add($"switch: {(toggle.IsToggled ? "on" : "off")}" + (enabled ? "" : " (disabled)"), new Control { Toggle = enabled ? () => toggle.IsToggled = !toggle.IsToggled : (Action)null });
                    break;
                case Picker picker:
                    // All options are listed inline and picked by number instead of through the
                    // dialog Android shows for a Picker.
                    var options = picker.Items.ToList();
                    w.Add($"{picker.Title ?? "choose"}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < options.Count ? options[picker.SelectedIndex] : "(none)")}",
                        new Control { Options = options, Pick = enabled ? i => picker.SelectedIndex = i : (Action<int>)null });
                    w.Line("    options: " + string.Join(" | ", options.Select((o, i) => $"{i + 1} {o}")));
                    break;
                case DatePicker date:
                    w.Add($"date: {date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}", new Control
                    {
                        Type = enabled ? t =>
                        {
                            if (DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                                date.Date = d < date.MinimumDate ? date.MinimumDate : d > date.MaximumDate ? date.MaximumDate : d;
                        } : (Action<string>)null
                    });
                    break;
                case ProgressBar progress:
                    w.Line($"progress: {progress.Progress * 100:0}%");
                    break;
                case ListView list:
                    DrawList(list, w);
                    break;
                default:
                    if (tap != null)
                    {
                        w.Add(Texts(e), new Control { Tap = tap });
                        return;
                    }
                    // Drawn as the text of its Chart property, not as a picture.
                    if (e.GetType().Name == "ChartView")
                    {
                        w.Line(e.GetType().GetProperty("Chart")?.GetValue(e)?.ToString() ?? "(no chart)");
                        return;
                    }
                    // children side by side (a grid row, a horizontal stack) share a line when each takes one line
                    var groups = e is Grid ? Children(e).GroupBy(c => Grid.GetRow(c)).Select(g => g.ToList())
                        : e is StackLayout stack && stack.Orientation == StackOrientation.Horizontal ? new[] { Children(e).ToList() }
                        : Children(e).Select(c => new List<Element> { c });
                    foreach (var group in groups)
                    {
                        var parts = group.Where(Visible).Select(c => { var part = w.Nested(); Draw(c, part); return part.Lines; }).ToList();
                        if (parts.Count > 1 && parts.All(p => p.Length <= 1))
                            w.Line(string.Join(" | ", parts.SelectMany(p => p).Select(l => l.Trim())));
                        else
                            foreach (var line in parts.SelectMany(p => p))
                                w.Line(line);
                    }
                    break;
            }
            if (natives.TryGetValue(e, out var views))
                foreach (var extra in views.Container.Children.Where(v => v != views.Control).ToList())
                    extra.Render(w);
        }

        void DrawList(ListView list, ScreenWriter w)
        {
            var cells = list.TemplatedItems.ToArray();
            // A scroll action takes the place of the pull-down gesture that starts a refresh on
            // Android.
            if (list.IsPullToRefreshEnabled)
                w.Add($"list of {cells.Length}{(list.IsRefreshing ? " (refreshing...)" : "")}: scroll to refresh", new Control { Scroll = list.BeginRefresh });
            w.Indent++;
            for (int i = 0; i < cells.Length; i++)
            {
                int index = i;
                var cell = cells[i];
                if (cell is ViewCell hidden && hidden.View != null && !Visible(hidden.View))
                    continue;
                var text = cell is TextCell textCell ? string.Join(" - ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))) : "";
                var row = new Control { Tap = cell.IsEnabled && list.IsEnabled ? () => list.NotifyRowTapped(index, cell) : (Action)null };
                int number = w.Register(row);
                if (cell is ViewCell withView && withView.View != null)
                {
                    var part = w.Nested();
                    Draw(withView.View, part);
                    text = string.Join(" | ", part.Lines.Select(l => l.Trim()));
                }
                row.Label = text.Length > 0 ? text : "(row)";
                w.Line($"[{number}] {row.Label}");
            }
            if (cells.Length == 0)
                w.Line("(empty list)");
            w.Indent--;
        }

        /// <summary>The plain texts inside a view, on one line.</summary>
        string Texts(Element e)
        {
            var texts = new List<string>();
            void Collect(Element x)
            {
                if (!Visible(x))
                    return;
                if (x is Label l)
                {
                    if (TapOf(l) == null && LabelText(l).Length > 0)
                        texts.Add(LabelText(l));
                }
                else if (x is Image image && image.Source != null && texts.Count == 0 && x == e)
                    texts.Add(image.Source.ToString());
                else if (!(x is ListView))
                    foreach (var c in Children(x))
                        Collect(c);
            }
            Collect(e);
            return string.Join(" | ", texts);
        }

        // the icon font glyphs the app uses, as a text screen can show them; other private-use glyphs as their code
        static readonly Dictionary<char, string> Glyphs = new Dictionary<char, string>
        {
            ['\uF0C8'] = "[ ]", ['\uF14A'] = "[x]", ['\uF030'] = "camera", ['\uF1EA'] = "news", ['\uF07C'] = "folder",
        };

        static string LabelText(Label label) =>
            Glyph(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.ToList().Select(s => s.Text)) : label.Text);

        /// <summary>
        /// Icon-font glyphs become text, and unlisted private-use characters show as their hex
        /// code, where Android draws them with the label's font.
        /// </summary>
        static string Glyph(string text) => string.Concat((text ?? "").Select(c => Glyphs.TryGetValue(c, out var g) ? g : c >= '\uE000' && c <= '\uF8FF' ? $"<{(int)c:x4}>" : c.ToString()));

        /// <summary>The Android views of an element with effects; its platform effects are attached to them.</summary>
        Native NativeOf(Element e)
        {
            // Android views are made here only for elements carrying platform effects, as a bare
            // View, TextView or EditText in a LinearLayout, while Xamarin.Forms gives every
            // rendered element its own native views.
            var effects = e.Effects.OfType<RoutingEffect>().Where(r => r.Inner is PlatformEffect).ToList();
            if (effects.Count == 0 && !natives.TryGetValue(e, out _))
                return null;
            var native = natives.GetValue(e, _ =>
            {
                var context = Phone.Current.TopAppActivity;
                var control = e is Entry ? new EditText(context) : e is Label ? new TextView(context) : new AView(context);
                var container = new LinearLayout(context);
                container.AddView(control);
                return new Native { Container = container, Control = control };
            });
            foreach (var effect in effects.Where(r => !r.Inner.IsAttached))
            {
                ((PlatformEffect)effect.Inner).SetViews(native.Container, native.Control);
                effect.SendAttached();
            }
            return native;
        }
    }
}
