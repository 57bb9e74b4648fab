// Stand-in for the phone's display and touch: a text screen that the activities, dialogs, toasts and the
// Forms renderer draw on, with numbered controls that the user taps, types into, toggles and picks from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;

namespace Android.StandIn
{
    /// <summary>Something shown on the screen: an activity's content, a dialog, a toast.</summary>
    public abstract class ScreenPart
    {
        public abstract void Draw(ScreenWriter w);
        /// <summary>Takes all input; what is behind it is not shown.</summary>
        public virtual bool Modal => false;
        /// <summary>Shown, and the app cannot go on until the user acts.</summary>
        public virtual bool WaitsForUser => Modal;
        /// <summary>The back key; true when handled.</summary>
        public virtual bool Back() => false;
        /// <summary>A command this part understands beyond tap/type/toggle/pick/scroll; null when it does not.</summary>
        public virtual string Command(string verb, string rest) => null;
    }

    /// <summary>One thing the user can touch. Null actions are not offered.</summary>
    public sealed class Control
    {
        public string Label;
        /// <summary>The text the user names it by (a button's text, a tab's title); the label when null.</summary>
        public string Name;
        public Action Tap, Toggle, Scroll;
        public Action<string> Type;
        /// <summary>Picks by the option's text, its numeric value, or its 1-based number.</summary>
        public List<string> Options;
        public Action<int> Pick;
        /// <summary>Answers ok/yes (true) or cancel/no (false) in a dialog.</summary>
        public bool? Answer;
    }

    public sealed class ScreenWriter
    {
        public readonly StringBuilder Text = new StringBuilder();
        public readonly List<Control> Controls;
        public int Indent;
        public ScreenWriter() : this(new List<Control>()) { }
        ScreenWriter(List<Control> controls) { Controls = controls; }
        /// <summary>A writer for a part of a line: its controls are numbered on with this one's.</summary>
        public ScreenWriter Nested() => new ScreenWriter(Controls);
        public string[] Lines => Text.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0).ToArray();
        /// <summary>Numbers a control whose text is printed by the caller.</summary>
        public int Register(Control c) { Controls.Add(c); return Controls.Count; }
        public void Line(string text)
        {
            foreach (var l in (text ?? "").Replace("\r", "").Split('\n'))
                Text.Append(' ', Indent * 2).AppendLine(l);
        }
        /// <summary>Adds a control, printed as "[N] text"; returns it for its actions.</summary>
        public Control Add(string text, Control c = null)
        {
            c ??= new Control();
            c.Label ??= text;
            Controls.Add(c);
            Line($"[{Controls.Count}] {text}");
            return c;
        }
    }

    /// <summary>A dialog with a title, a message, views (e.g. a number picker) and buttons.</summary>
    public class Dialog : ScreenPart
    {
        public readonly Activity Owner;
        readonly string title, message;
        readonly bool cancelable;
        readonly (string text, bool? positive, Action click)[] buttons;
        public readonly List<Android.Views.View> Views = new List<Android.Views.View>();
        public Action Cancelled;

        public Dialog(Activity owner, string title, string message, bool cancelable, params (string, bool?, Action)[] buttons)
        { Owner = owner; this.title = title; this.message = message; this.cancelable = cancelable; this.buttons = buttons; }

        public override bool Modal => true;
        public override string ToString() => string.Join("\n", new[] { title, message }.Where(s => !string.IsNullOrEmpty(s)));

        public override void Draw(ScreenWriter w)
        {
            w.Line(string.IsNullOrEmpty(title) ? "+---" : "+--- " + title + " ---");
            if (!string.IsNullOrEmpty(message)) w.Line(message);
            foreach (var v in Views) v.Render(w);
            foreach (var b in buttons)
                w.Add(b.text.ToUpperInvariant(), new Control { Tap = () => Press(b.click), Answer = b.positive });
            w.Line("+---");
        }

        void Press(Action click) { Phone.Current.Screen.Close(this); click?.Invoke(); }
        public override bool Back()
        {
            if (cancelable) { Phone.Current.Screen.Close(this); Cancelled?.Invoke(); }
            return true;
        }
    }

    public sealed class Screen
    {
        readonly Phone phone;
        readonly List<ScreenPart> overlays = new List<ScreenPart>();
        readonly List<(string text, DateTime until, bool top)> toasts = new List<(string, DateTime, bool)>();
        string loading;
        volatile bool waitsForUser;

        internal Screen(Phone phone) { this.phone = phone; }

        /// <summary>True while what is shown waits on the user (a dialog, a picker, the scanner, another app's screen).</summary>
        public bool WaitsForUser => waitsForUser;
        public string Loading => loading;
        public IReadOnlyList<ScreenPart> Overlays => overlays;

        /// <summary>Shows a dialog or sheet on top of its activity (from any thread).</summary>
        public void Show(ScreenPart part) => OnMain(() =>
        {
            overlays.Add(part);
            lock (phone.Shown) phone.Shown.Add(part.ToString());
        });

        public void Close(ScreenPart part) => OnMain(() => overlays.Remove(part));
        public void ShowLoading(string text) => OnMain(() => { loading = text ?? ""; lock (phone.Shown) phone.Shown.Add("loading: " + text); });
        public void HideLoading() => OnMain(() => loading = null);
        public void ShowToast(string text, TimeSpan duration, bool top) => OnMain(() =>
        {
            toasts.Add((text, DateTime.UtcNow + duration, top));
            lock (phone.Shown) phone.Shown.Add("toast: " + text);
        });

        // always queued, so that changes from any thread keep their order (a loading shown from a timer, hidden on the main thread)
        void OnMain(Action a) => phone.Looper.Post(a);

        ScreenPart Content => phone.ForegroundActivity?.Content ?? (phone.InBackground ? Home : null);
        IEnumerable<ScreenPart> Visible => overlays.Where(o => !(o is Dialog d) || d.Owner == null || d.Owner == phone.ForegroundActivity);
        ScreenPart TopModal => Visible.LastOrDefault(o => o.Modal);

        /// <summary>Recomputes whether the screen waits on the user; the looper calls it after each piece of work.</summary>
        public void Update() => waitsForUser = TopModal != null || (Content?.WaitsForUser ?? false);

        static readonly ScreenPart Home = new TextPart("Home screen: the app is in the background (type resume to return)");

        public ScreenWriter Render()
        {
            var w = new ScreenWriter();
            var a = phone.ForegroundActivity;
            var status = $"wifi: {phone.Wifi ?? "none"} | mobile data: {(phone.Internet ? "on" : "off")}" + (phone.WakeLocksHeld > 0 ? " | screen kept on" : "");
            w.Line($"==== {a?.Title ?? "phone"} ".PadRight(40, '=') + " " + status);
            toasts.RemoveAll(t => t.until < DateTime.UtcNow);
            foreach (var t in toasts.Where(t => t.top)) w.Line("(toast) " + t.text);
            var modal = TopModal;
            if (modal != null)
            {
                int behind = Visible.Count(o => o.Modal) - 1;
                if (behind > 0) w.Line($"({behind} more dialog(s) behind this one)");
                modal.Draw(w);
            }
            else
            {
                Content?.Draw(w);
                foreach (var o in Visible) o.Draw(w);
            }
            if (loading != null) w.Line("... " + loading);
            foreach (var t in toasts.Where(t => !t.top)) w.Line("(toast) " + t.text);
            w.Line(new string('=', 60));
            return w;
        }

        /// <summary>Runs a user command on the main thread; "" when done, else why not.</summary>
        internal string Handle(string verb, string rest)
        {
            var w = Render();
            var controls = w.Controls;
            var modal = TopModal;
            var target = modal ?? Content;
            if (verb == "back")
            {
                if (modal != null) { modal.Back(); return ""; }
                foreach (var o in Visible.Reverse()) if (o.Back()) return "";
                phone.ForegroundActivity?.OnBackPressed();
                return "";
            }
            var custom = target?.Command(verb, rest);
            if (custom != null) return custom;
            if (verb == "ok" || verb == "yes" || verb == "cancel" || verb == "no")
            {
                var c = controls.FirstOrDefault(x => x.Answer == (verb == "ok" || verb == "yes"))
                    ?? controls.FirstOrDefault(x => x.Answer != null && x.Label.Equals(verb, StringComparison.OrdinalIgnoreCase));
                if (c == null) return "there is no " + verb + " button here";
                c.Tap(); return "";
            }
            if (verb == "answer") verb = "tap";
            if (verb == "tab") verb = "tap";
            string arg = rest, more = "";
            int space = rest.IndexOf(' ');
            if (verb == "type" || verb == "pick") { arg = space < 0 ? rest : rest.Substring(0, space); more = space < 0 ? "" : rest.Substring(space + 1); }
            Control ctl = null;
            if (int.TryParse(arg, out int n)) ctl = n >= 1 && n <= controls.Count ? controls[n - 1] : null;
            else if (arg.Length > 0)
                ctl = new Func<Control, bool>[]
                {
                    c => Clean(c.Name).Equals(arg, StringComparison.OrdinalIgnoreCase), c => Clean(c.Label).Equals(arg, StringComparison.OrdinalIgnoreCase),
                    c => Clean(c.Name).IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0, c => Clean(c.Label).IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0,
                }.Select(match => controls.FirstOrDefault(c => Can(c, verb) && match(c))).FirstOrDefault(c => c != null);
            if (ctl == null)
            {
                var byName = controls.FirstOrDefault(c => c.Answer != null && Clean(c.Label).Equals(verb + (rest.Length > 0 ? " " + rest : ""), StringComparison.OrdinalIgnoreCase));
                if (byName != null) { byName.Tap(); return ""; }
                return verb == "tap" || verb == "type" || verb == "toggle" || verb == "pick" || verb == "scroll"
                    ? $"nothing to {verb} at \"{arg}\" on this screen" : $"unknown command \"{verb}\" (tap, type, toggle, pick, scroll, back, ok, cancel, wifi, pause, resume, wait, quit)";
            }
            switch (verb)
            {
                case "tap":
                    if (ctl.Tap != null) ctl.Tap(); else if (ctl.Toggle != null) ctl.Toggle(); else return "that cannot be tapped";
                    return "";
                case "type":
                    if (ctl.Type == null) return "that does not take text";
                    ctl.Type(more); return "";
                case "toggle":
                    if (ctl.Toggle == null) return "that is not a switch";
                    ctl.Toggle(); return "";
                case "pick":
                    if (ctl.Pick == null || ctl.Options == null) return "that is not a picker";
                    int i = ctl.Options.FindIndex(o => o.Equals(more, StringComparison.OrdinalIgnoreCase));
                    if (i < 0 && double.TryParse(more, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        i = ctl.Options.FindIndex(o => double.TryParse(o, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && Math.Abs(x - v) < 1e-6);
                    if (i < 0 && int.TryParse(more, out int k) && k >= 1 && k <= ctl.Options.Count) i = k - 1;
                    if (i < 0) return $"no option \"{more}\" there";
                    ctl.Pick(i); return "";
                case "scroll":
                    if (ctl.Scroll == null) return "that does not scroll";
                    ctl.Scroll(); return "";
            }
            return "";
        }

        static string Clean(string label) => (label ?? "").Trim();
        static bool Can(Control c, string verb) => verb switch
        {
            "tap" => c.Tap != null || c.Toggle != null, "type" => c.Type != null, "toggle" => c.Toggle != null,
            "pick" => c.Pick != null, "scroll" => c.Scroll != null, _ => false,
        };
    }

    /// <summary>Plain text, for simple screens.</summary>
    public sealed class TextPart : ScreenPart
    {
        readonly string text;
        public TextPart(string text) { this.text = text; }
        public override void Draw(ScreenWriter w) => w.Line(text);
    }
}

namespace Android.StandIn
{
    /// <summary>A camera preview on the screen (the scanner page): the user shows it a code by typing the code's text.</summary>
    public interface ICameraPreview
    {
        /// <summary>True while the camera is on and looking for a code.</summary>
        bool IsPreviewing { get; }
        void Show(string code);
    }
}
