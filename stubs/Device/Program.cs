// Stand-in for the phone: loads the app's head assembly, launches its [Activity(MainLauncher = true)] as Android
// does, lets the phone run its services, work, broadcasts and push messages (Android.Host), and gives a text screen
// driven by one command a line on standard input. The screen goes to standard output; the app's own console
// output goes to standard error, as its log. DEVICE_APP names the head assembly (default dranonix.Android).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Host;
using AndroidX.Work;
using Xamarin.Forms;

namespace Handset
{
    public static class Program
    {
        static TextWriter screen;
        static readonly object gate = new object();
        static Page lastPage;

        const string Help = "commands: screen | tap NAME|TEXT|outside | type NAME TEXT | pick NAME INDEX|TEXT | toggle NAME | toggle LIST ROW | row LIST INDEX | longpress NAME | "
            + "draw NAME x,y x,y... | answer TEXT | back | wait SECONDS | notifications | sleep | resume | boot | push KEY=VALUE|KEY=\"VALUE\"... | quit";

        public static int Main(string[] args)
        {
            screen = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(Console.Error);
            Watch();
            var head = Assembly.Load(Environment.GetEnvironmentVariable("DEVICE_APP") ?? "dranonix.Android");
            var launcher = Phone.FindMainLauncher(head) ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + head.GetName().Name);
            Print("launching " + launcher.FullName);
            Phone.Launch(launcher);
            string shown = Settle(true), now = MainThread.Invoke(TextScreen.Render);
            if (now != shown) Print(now);
            WorkManager.Instance.Start();
            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) Print("> " + line);
                try { if (!Run(line)) break; }
                catch (Exception e) { Print("! " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
            }
            WorkManager.Instance.Stop();
            Print("device off");
            return 0;
        }

        static void Print(string text) { lock (gate) screen.WriteLine(text); }

        /// <summary>What pops up by itself is shown as it happens.</summary>
        static void Watch()
        {
            Screen.DialogShown += (s, d) => Print("dialog " + d);
            Phone.ToastShown += (s, t) => Print("toast: " + t);
            Phone.PermissionsRequested += (s, p) => Print("permission prompt: " + p + " (" + (Environment.GetEnvironmentVariable("DEVICE_PERMISSIONS") ?? "grant") + ")");
            Phone.ActivityRequested += (s, r) => Print("other app opens: " + r);
            Xamarin.Essentials.DeviceRequests.Requested += (s, r) => Print("hand-off " + r);
            Phone.NotificationManager.Posted += (s, n) => Print("notification " + n);
            MainThread.UnhandledException += (s, e) => Print("app error: " + e.Message);
        }

        /// <summary>Waits until the screen stops changing: the main thread idle, no spinner or busy page (unless a prompt waits for the user), the same screen for a moment.</summary>
        static string Settle(bool show = false, double seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            string last = null, shown = null;
            int same = 0;
            while (DateTime.UtcNow < until && same < 4)
            {
                MainThread.WaitIdle(TimeSpan.FromSeconds(5));
                var (now, working, page) = MainThread.Invoke(() => (TextScreen.Render(), (Screen.IsBusy || TextScreen.Items().Any(i => i.Target is ActivityIndicator)) && Screen.Dialog == null && Phone.PendingPermissionRequests.Count == 0, Screen.VisiblePage));
                if (page != lastPage && page != null) { lastPage = page; Print("-- " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)); }
                same = now == last && !working ? same + 1 : 0;
                if (show && now != shown) { Print(now); shown = now; }
                last = now;
                Thread.Sleep(100);
            }
            return shown;
        }

        static bool Run(string line)
        {
            var words = line.Split(' ', 2);
            string cmd = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
            switch (cmd)
            {
                case "screen": Print(MainThread.Invoke(TextScreen.Render)); return true;
                case "quit": return false;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                case "notifications":
                    var all = Phone.NotificationManager.ActiveNotifications;
                    Print(all.Count == 0 ? "no notifications" : string.Join(Environment.NewLine, all.Select(n => "notification " + n)));
                    return true;
                case "sleep": Phone.Sleep(); break;
                case "resume": Phone.Wake(); break;
                case "boot": Print(Phone.SendBroadcast(new Intent(Intent.ActionBootCompleted)) + " receiver(s) got BOOT_COMPLETED"); break;
                case "push":
                    var data = Regex.Matches(rest, "(\\S+?)=(\"([^\"]*)\"|\\S*)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
                    Phone.DeliverPush(data).Wait(TimeSpan.FromSeconds(30));
                    break;
                case "back":
                    if (!Back()) { Print("app closed"); return false; }
                    break;
                case "answer": Answer(rest); break;
                case "tap": MainThread.Invoke(() => Tap(rest)); break;
                case "longpress": MainThread.Invoke(() => LongPress(rest)); break;
                case "type":
                case "pick":
                case "row":
                case "draw":
                    int cut = rest.IndexOf(' ');
                    if (cut < 0) throw new ArgumentException(cmd + " needs a name and a value");
                    string name = rest.Substring(0, cut), value = rest.Substring(cut + 1).Trim();
                    MainThread.Invoke(() => Set(cmd, name, value));
                    break;
                case "toggle":
                    int at = rest.IndexOf(' ');
                    MainThread.Invoke(() => Set(cmd, at < 0 ? rest : rest.Substring(0, at), at < 0 ? null : rest.Substring(at + 1).Trim()));
                    break;
                default: Print(Help); return true;
            }
            Settle();
            return true;
        }

        static Item Named(string what, Func<Item, bool> filter = null) =>
            TextScreen.Find(what, filter) ?? throw new ArgumentException($"nothing called '{what}' on screen");

        static void Tap(string what)
        {
            if (what.StartsWith("#") && Phone.NotificationManager.ActiveNotifications.FirstOrDefault(n => "#" + n.Id == what) is Android.App.Notification note)
            {
                Phone.Tap(note);
                return;
            }
            if (what == "outside" && Screen.Popups.LastOrDefault() is Rg.Plugins.Popup.Pages.PopupPage popup) { popup.SendBackgroundClick(); return; }
            var item = Named(what);
            if (item.Target is NavigationPage nav) { nav.PopAsync(); return; }
            if (item.Target is Page tab) { ((MultiPage<Page>)tab.Parent).CurrentPage = tab; return; }
            if (item.Target is ToolbarItem ti) { if (ti.IsEnabled) ((IMenuItemController)ti).Activate(); return; }
            if (item.Target is ValueTuple<ListView, int> row) { TapRow(row.Item1, row.Item2); return; }
            var element = (VisualElement)item.Target;
            if (!element.IsEnabled) throw new ArgumentException($"'{what}' is disabled");
            switch (element)
            {
                case Button b: ((IButtonController)b).SendPressed(); ((IButtonController)b).SendReleased(); ((IButtonController)b).SendClicked(); return;
                case ImageButton ib: ((IButtonController)ib).SendPressed(); ((IButtonController)ib).SendReleased(); ((IButtonController)ib).SendClicked(); return;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return;
            }
            for (Element e = element; e != null && !(e is Page); e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(v);
                    return;
                }
            throw new ArgumentException($"'{what}' does not react to a tap");
        }

        static void TapRow(ListView lv, int index)
        {
            if (lv.GetType().GetMethod("TapFlowItem") is MethodInfo flow) { flow.Invoke(lv, new object[] { index }); return; }
            var (group, inGroup, cell) = TextScreen.Row(lv, index);
            if (lv.IsGroupingEnabled) lv.NotifyRowTapped(group, inGroup, cell);
            else lv.NotifyRowTapped(inGroup, cell);
        }

        static void LongPress(string what)
        {
            var element = (VisualElement)Named(what, i => i.Target is VisualElement).Target;
            Screen.Realize(element);
            if (Screen.NativeView(element)?.PerformLongClick() != true) throw new ArgumentException($"'{what}' does not react to a long press");
        }

        static void Set(string cmd, string name, string value)
        {
            var target = Named(name).Target;
            if (target is VisualElement ve && !ve.IsEnabled) throw new ArgumentException($"'{name}' is disabled");
            switch (cmd, target)
            {
                case ("type", InputView input): input.Text = value; return;
                case ("pick", Picker p):
                    int index = int.TryParse(value, out int i) ? i : p.Items.ToList().FindIndex(x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 || index >= p.Items.Count) throw new ArgumentException($"'{value}' is not in {name}: {string.Join(" | ", p.Items)}");
                    p.SelectedIndex = index;
                    return;
                case ("pick", DatePicker d): d.Date = DateTime.Parse(value, CultureInfo.CurrentCulture); return;
                case ("pick", TimePicker t): t.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); return;
                case ("toggle", Switch s): s.IsToggled = !s.IsToggled; return;
                case ("toggle", CheckBox c): c.IsChecked = !c.IsChecked; return;
                case ("toggle", ListView lv) when value != null && TextScreen.Row(lv, int.Parse(value)).Cell is ViewCell row && row.View.Descendants().OfType<Switch>().FirstOrDefault() is Switch rs:
                    rs.IsToggled = !rs.IsToggled; return;
                case ("row", ListView lv): TapRow(lv, int.Parse(value)); return;
                case ("draw", View v): Draw(v, value); return;
            }
            throw new ArgumentException($"cannot {cmd} '{name}'");
        }

        /// <summary>One stroke through the points: pressed, moved, released on a canvas; a stroke on a signature pad.</summary>
        static void Draw(View view, string value)
        {
            var points = value.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(',')).Select(p => new Point(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture))).ToList();
            if (view is SkiaSharp.Views.Forms.SKCanvasView canvas)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    var action = i == 0 ? SkiaSharp.Views.Forms.SKTouchAction.Pressed : SkiaSharp.Views.Forms.SKTouchAction.Moved;
                    canvas.SendTouch(action, new SkiaSharp.SKPoint((float)points[i].X, (float)points[i].Y));
                }
                canvas.SendTouch(SkiaSharp.Views.Forms.SKTouchAction.Released, new SkiaSharp.SKPoint((float)points[^1].X, (float)points[^1].Y));
                return;
            }
            var stroke = view.GetType().GetMethod("AddStroke") ?? throw new ArgumentException("cannot draw on " + view.GetType().Name);
            stroke.Invoke(view, new object[] { points });
        }

        /// <summary>Answers the permission prompt (allow/deny), else the open dialog, else a pick in another app (file paths).</summary>
        static void Answer(string text)
        {
            if (Phone.PendingPermissionRequests.FirstOrDefault() is PermissionRequest p)
            {
                p.Answer(text.Equals("allow", StringComparison.OrdinalIgnoreCase) || text.Equals("grant", StringComparison.OrdinalIgnoreCase));
                return;
            }
            if (Screen.Dialog is Dialog d) { d.Answer(text); return; }
            if (Phone.PendingRequests.FirstOrDefault(r => r.ExpectsResult) is ActivityRequest r) { r.AnswerFiles(text.Split(';', StringSplitOptions.RemoveEmptyEntries)); return; }
            throw new ArgumentException("nothing to answer");
        }

        /// <summary>The back button: closes a prompt or another app first; false when the app has closed.</summary>
        static bool Back()
        {
            if (Phone.PendingPermissionRequests.FirstOrDefault() is PermissionRequest p) p.Answer(false);
            else if (Phone.PendingRequests.LastOrDefault() is ActivityRequest r) r.Answer(Android.App.Result.Canceled, null);
            else Phone.Back();
            MainThread.WaitIdle(TimeSpan.FromSeconds(5));
            return Phone.Activities.Count > 0;
        }
    }
}
