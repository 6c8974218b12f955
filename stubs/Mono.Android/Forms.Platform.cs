// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Forms, Xamarin.Forms.Platform.Android): a headless
// platform with no drawing. Forms.Init installs the platform services (main thread, timers, named sizes), the device
// info, the system resources and the registrations ([assembly: Dependency], ExportRenderer, ExportEffect); shown pages
// are platform-enabled, so alerts, action sheets and prompts reach Android.Host.Screen and are answered there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AppCompat = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat.Application;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(ResourcesProvider))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }

    public static class Forms
    {
        static readonly object gate = new object();

        /// <summary>The activity (or context) that initialised Forms.</summary>
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            lock (gate)
            {
                if (Context == null || activity is Android.App.Activity) Context = activity;
                if (IsInitialized) return;
                IsInitialized = true;
            }
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Screen.Install();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Xamarin.Forms.Application application;
        bool started, sleeping, paused;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            Screen.Attach(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started) { started = true; application?.SendStart(); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (sleeping) { sleeping = false; application?.SendResume(); }
            if (application != null && (!paused || AppCompat.GetSendAppearingEventOnResume(application))) Screen.SetShown(application, true);
            paused = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            sleeping = true;
            application?.SendSleep();
        }

        /// <summary>As on AppCompat: the pages get Disappearing on pause and Appearing on resume, unless the app turns it off.</summary>
        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            if (application != null && AppCompat.GetSendDisappearingEventOnPause(application)) Screen.SetShown(application, false);
        }
        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data) => base.OnActivityResult(requestCode, resultCode, data);

        /// <summary>Back closes an open dialog, else the top popup, else goes to the top page; the activity finishes when no page takes it.</summary>
        public override void OnBackPressed()
        {
            if (Screen.Dialog is Dialog dialog) { dialog.Dismiss(); return; }
            if (Screen.Popups.LastOrDefault() is Page popup) { Screen.HidePopup(popup); return; }
            if (Screen.TopPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public global::Android.Views.View View => this;
        internal virtual global::Android.Views.View NativeControl => null;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            if (element != null) element.EffectControlProvider = this;
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(NativeControl);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        internal override global::Android.Views.View NativeControl => Control;
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.NewElement.Source is UrlWebViewSource url) Control.LoadUrl(url.Url);
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View> { }

    /// <summary>Native views for Forms elements: the registered renderer, else a plain view that carries the effects.</summary>
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, object> natives = new ConditionalWeakTable<VisualElement, object>();

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            renderer?.SetElement(element);
            return renderer;
        }

        /// <summary>The Android view standing for the element (the control an effect hooks), or null before it is shown.</summary>
        public static global::Android.Views.View GetNativeView(VisualElement element) =>
            !natives.TryGetValue(element, out var n) ? null : n is NativeHost host ? host.Native : ((IVisualElementRenderer)n).View;

        internal static void Realize(VisualElement element)
        {
            if (natives.TryGetValue(element, out _)) return;
            var renderer = CreateRendererWithContext(element, Forms.Context);
            if (renderer != null) { natives.AddOrUpdate(element, renderer); return; }
            var host = new NativeHost(element);
            natives.AddOrUpdate(element, host);
            element.EffectControlProvider = host;
        }

        sealed class NativeHost : IEffectControlProvider
        {
            readonly global::Android.Views.ViewGroup container;
            readonly global::Android.Views.View control;

            public NativeHost(VisualElement element)
            {
                container = new global::Android.Views.ViewGroup(Forms.Context);
                control = element is Layout || element is Page ? null
                    : element is Button ? new global::Android.Widget.Button(Forms.Context)
                    : element is Label || element is InputView ? new global::Android.Widget.TextView(Forms.Context)
                    : new global::Android.Views.View(Forms.Context);
            }

            public global::Android.Views.View Native => control ?? container;

            public void RegisterEffect(Effect effect)
            {
                if (effect is PlatformEffect platformEffect)
                {
                    platformEffect.SetContainer(container);
                    platformEffect.SetControl(control);
                }
            }
        }
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => Settings.Get("THEME", "light").ToLowerInvariant() == "dark" ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
        public Ticker CreateTicker() => new MainThreadTicker();

        public Assembly[] GetAssemblies()
        {
            var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            foreach (var a in all.Where(a => !Phone.IsFramework(a)).ToList())
                foreach (var name in a.GetReferencedAssemblies())
                    if (!all.Any(x => x.GetName().Name == name.Name))
                        try { all.Add(Assembly.Load(name)); } catch (Exception) { }
            return all.ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Caption => 12, NamedSize.Header => 14, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Phone.StorageRoot, "Android", "data", Phone.PackageName, "isolated"));

        /// <summary>Opens the Uri in another app: an ACTION_VIEW activity request.</summary>
        public void OpenUriAction(Uri uri) =>
            Phone.Application.StartActivity(new Intent("android.intent.action.VIEW", global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick() { if (callback()) MainThread.PostDelayed(Tick, interval); }
            MainThread.PostDelayed(Tick, interval);
        }

        public void QuitApplication() => Phone.CurrentActivity?.Finish();

        /// <summary>Nothing is drawn, so native views take no room.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        sealed class MainThreadTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => MainThread.Post(() => SendSignals(-1)), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        sealed class FolderStore : IIsolatedStorageFile
        {
            readonly string root;
            public FolderStore(string root) { this.root = root; Directory.CreateDirectory(root); }
            string Full(string path) => Path.Combine(root, path.TrimStart('/'));
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>Screen from DEVICE_SCREEN (pixels, "1080x2340" when unset) and DEVICE_DENSITY (2.75 when unset).</summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        static double[] Pixels => Settings.Get("SCREEN", "1080x2340").Split('x').Select(double.Parse).ToArray();
        public override Size PixelScreenSize => new Size(Pixels[0], Pixels[1]);
        public override double ScalingFactor => double.Parse(Settings.Get("DENSITY", "2.75"), System.Globalization.CultureInfo.InvariantCulture);
        public override Size ScaledScreenSize => new Size(Pixels[0] / ScalingFactor, Pixels[1] / ScalingFactor);
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            void Add(string key, NamedSize size) =>
                styles[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
            Add(Device.Styles.TitleStyleKey, NamedSize.Title);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
            Add(Device.Styles.BodyStyleKey, NamedSize.Body);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Medium);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            return styles;
        }
    }
}

namespace Android.Host
{
    public enum DialogKind { Alert, ActionSheet, Prompt }

    /// <summary>An alert, action sheet or prompt shown by a page, waiting for the user's answer.</summary>
    public sealed class Dialog
    {
        readonly AlertArguments alert;
        readonly ActionSheetArguments sheet;
        readonly PromptArguments prompt;

        internal Dialog(Page page, AlertArguments a) { Page = page; alert = a; Kind = DialogKind.Alert; Title = a.Title; Message = a.Message; Accept = a.Accept; Cancel = a.Cancel; }
        internal Dialog(Page page, ActionSheetArguments a) { Page = page; sheet = a; Kind = DialogKind.ActionSheet; Title = a.Title; Cancel = a.Cancel; Destruction = a.Destruction; Buttons = a.Buttons?.Where(b => b != null).ToList() ?? new List<string>(); }
        internal Dialog(Page page, PromptArguments a) { Page = page; prompt = a; Kind = DialogKind.Prompt; Title = a.Title; Message = a.Message; Accept = a.Accept; Cancel = a.Cancel; Placeholder = a.Placeholder; InitialValue = a.InitialValue; MaxLength = a.MaxLength; Keyboard = a.Keyboard; }

        public DialogKind Kind { get; }
        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IReadOnlyList<string> Buttons { get; } = new List<string>();
        public string Placeholder { get; }
        public string InitialValue { get; }
        public int MaxLength { get; }
        public Keyboard Keyboard { get; }
        public bool IsAnswered { get; private set; }

        /// <summary>The button texts as shown, in order.</summary>
        public IEnumerable<string> Options => new[] { Destruction }.Concat(Buttons).Concat(new[] { Cancel, Accept }).Where(o => o != null);

        /// <summary>
        /// Alert and action sheet: presses the button with this text (case ignored), else the first that starts with it. Prompt: types the text and presses
        /// the accept button.
        /// </summary>
        public void Answer(string text)
        {
            if (Kind == DialogKind.Prompt) { Close(() => prompt.SetResult(text)); return; }
            string button = Options.FirstOrDefault(o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase))
                ?? Options.FirstOrDefault(o => o.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"No button '{text}'; buttons: {string.Join(", ", Options)}");
            if (Kind == DialogKind.Alert) Close(() => alert.SetResult(button == Accept));
            else Close(() => sheet.SetResult(button));
        }

        /// <summary>Cancels the dialog (back button or cancel button).</summary>
        public void Dismiss() => Close(() =>
        {
            if (Kind == DialogKind.Alert) alert.SetResult(false);
            else if (Kind == DialogKind.ActionSheet) sheet.SetResult(Cancel);
            else prompt.SetResult(null);
        });

        void Close(Action setResult) => MainThread.Invoke(() =>
        {
            if (IsAnswered) return;
            IsAnswered = true;
            Screen.Remove(this);
            setResult();
        });

        public override string ToString() => $"{Kind}: {Title} - {Message} [{string.Join(" | ", Options)}]";
    }

    /// <summary>What the phone shows of the Forms app: pages, their lifecycle, and open dialogs.</summary>
    public static class Screen
    {
        static readonly object gate = new object();
        static readonly object subscriber = new object();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<Page> popups = new List<Page>();
        static readonly HashSet<Page> busy = new HashSet<Page>();
        static readonly ConditionalWeakTable<Page, object> realized = new ConditionalWeakTable<Page, object>();
        static List<Page> shown = new List<Page>();
        static Application application;
        static bool visible, installed;

        public static event EventHandler<Dialog> DialogShown;

        public static Application Application => application;
        public static Page MainPage => application?.MainPage;
        public static IReadOnlyList<Page> ModalStack => application?.MainPage?.Navigation.ModalStack ?? new List<Page>();
        /// <summary>The top modal page, else the main page.</summary>
        public static Page TopPage => ModalStack.LastOrDefault() ?? MainPage;
        /// <summary>The page the user sees: the top popup, else the top page through navigation, tabbed and flyout pages.</summary>
        public static Page VisiblePage => Popups.LastOrDefault() ?? Chain().LastOrDefault();
        /// <summary>Popups drawn over the pages, oldest first.</summary>
        public static IReadOnlyList<Page> Popups { get { lock (gate) return popups.ToList(); } }
        public static bool IsBusy { get { lock (gate) return busy.Any(p => shown.Contains(p)); } }

        /// <summary>Open dialogs, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }
        /// <summary>The dialog on top, or null.</summary>
        public static Dialog Dialog { get { lock (gate) return dialogs.LastOrDefault(); } }

        internal static void Remove(Dialog d) { lock (gate) dialogs.Remove(d); }

        static void Show(Dialog d)
        {
            lock (gate) dialogs.Add(d);
            DialogShown?.Invoke(null, d);
        }

        internal static void Install()
        {
            lock (gate) { if (installed) return; installed = true; }
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) => Show(new Dialog(page, a)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) => Show(new Dialog(page, a)));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) => Show(new Dialog(page, a)));
            MessagingCenter.Subscribe<Page, bool>(subscriber, Page.BusySetSignalName, (page, on) => { lock (gate) { if (on) busy.Add(page); else busy.Remove(page); } });
            MainThread.AfterEach += Update;
        }

        internal static void Attach(Application app)
        {
            lock (gate) { application = app; shown = new List<Page>(); }
            app.ModalPushing += (s, e) => Enable(e.Modal);
            app.ModalPushed += (s, e) => Poke();
            app.ModalPopped += (s, e) => Poke();
        }

        /// <summary>On: the visible pages appear. Off: they get Disappearing, and Appearing again when shown next.</summary>
        internal static void SetShown(Application app, bool on)
        {
            if (app != application) return;
            visible = on;
            if (!on)
            {
                List<Page> gone;
                lock (gate) { gone = shown.AsEnumerable().Reverse().ToList(); shown = new List<Page>(); }
                foreach (var p in gone) p.SendDisappearing();
            }
            Update();
        }

        /// <summary>Draws a popup over the pages (main thread): the popup appears, and the pages under it stay shown.</summary>
        public static void ShowPopup(Page popup)
        {
            lock (gate) popups.Add(popup);
            Enable(popup);
            popup.SendAppearing();
        }

        /// <summary>Takes a popup off the screen (main thread): the popup disappears, and the pages under it do not appear again.</summary>
        public static void HidePopup(Page popup)
        {
            bool shown;
            lock (gate) shown = popups.Remove(popup);
            if (shown) popup.SendDisappearing();
        }

        /// <summary>Runs the page lifecycle when navigation happened off the main thread.</summary>
        static void Poke() { if (!MainThread.IsMainThread) MainThread.Post(() => { }); }

        static List<Page> Chain()
        {
            var chain = new List<Page>();
            for (Page p = TopPage; p != null; p = p is FlyoutPage f ? f.Detail : (p as IPageContainer<Page>)?.CurrentPage)
                chain.Add(p);
            return chain;
        }

        /// <summary>Marks pages shown as platform-enabled and sends Appearing/Disappearing as the visible pages change.</summary>
        internal static void Update()
        {
            if (application == null || !visible) return;
            var chain = Chain();
            List<Page> gone;
            lock (gate)
            {
                if (chain.SequenceEqual(shown)) return;
                gone = shown.Where(p => !chain.Contains(p)).Reverse().ToList();
                shown = chain;
            }
            foreach (var p in chain)
            {
                Enable(p);
                if (p is MultiPage<Page> multi) foreach (var child in multi.Children) Enable(child);
                if (p is NavigationPage nav) foreach (var child in nav.Navigation.NavigationStack) Enable(child);
            }
            foreach (var p in gone) p.SendDisappearing();
            foreach (var p in chain) p.SendAppearing();
        }

        static void Enable(Page page)
        {
            if (page == null) return;
            page.IsPlatformEnabled = true;
            if (realized.TryGetValue(page, out _)) return;
            realized.AddOrUpdate(page, null);
            Realize(page);
            page.DescendantAdded += (s, e) => { if (e.Element is VisualElement v && !(v is Page)) Realize(v); };
        }

        /// <summary>Gives the element and its descendants their native views (renderers, effects), as when shown.</summary>
        public static void Realize(Element root)
        {
            foreach (var v in new[] { root }.Concat(root.Descendants()).OfType<VisualElement>().ToList())
                if (!(v is Page) || v == root)
                    try { Platform.Realize(v); } catch (Exception e) { MainThread.Report(e); }
        }

        /// <summary>The Android view of a shown element (for clicks and long presses), or null.</summary>
        public static global::Android.Views.View NativeView(VisualElement element) => Platform.GetNativeView(element);
    }
}
