// Stands in for the phone running the app: the Forms platform renderer's part (showing pages,
// marking them IsPlatformEnabled, sending Appearing/Disappearing, the modal navigation, answering
// alerts, laying pages out on the screen) and the session that tests and the head drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed partial class PhoneSession : IDisposable
    {
        internal readonly MainLoop Loop = new MainLoop();
        readonly Modals modals;
        readonly object subscriber = new object();
        readonly HashSet<Page> hooked = new HashSet<Page>();
        readonly ConditionalWeakTable<WebView, WebViewSource> loaded = new ConditionalWeakTable<WebView, WebViewSource>();
        List<Page> shown = new List<Page>();
        Application app;
        bool syncing, again, asleep, disposed;
        int logMark;

        PhoneSession()
        {
            modals = new Modals(this);
            Loop.Idle = Sync;
        }

        /// <summary>
        /// Runs createApp on the phone's main loop, sets the app as Application.Current, sends start,
        /// then shows its page as a renderer would (IsPlatformEnabled, Appearing).
        /// </summary>
        public static PhoneSession Start(Func<Application> createApp)
        {
            PhonePlatform.Session?.Dispose();
            if (!(Device.info is ScreenInfo))
            {
                PhonePlatform.Init(PhonePlatform.IsIOS);
            }
            var session = new PhoneSession();
            PhonePlatform.Session = session;
            lock (PhonePlatform.Log)
            {
                PhonePlatform.Log.Clear();
            }
            ClearForms();
            session.SubscribeAlerts();
            try
            {
                session.Loop.Invoke(() =>
                {
                    var app = createApp();
                    Application.SetCurrentApplication(app);
                    app.NavigationProxy.Inner = session.modals;
                    session.app = app;
                    app.SendStart();
                });
            }
            catch
            {
                session.Dispose();
                throw;
            }
            session.Loop.Settle();
            return session;
        }

        /// <summary>The current screen as text.</summary>
        public string Screen()
        {
            string text = "";
            for (int tries = 0; !disposed; tries++)
            {
                try
                {
                    Loop.Invoke(() => text = Render(out _));
                    break;
                }
                catch (InvalidOperationException) when (tries < 3)
                {
                    Thread.Sleep(10);   // the app changed a view from another thread while it was drawn
                }
            }
            return text;
        }

        /// <summary>Runs one user command, lets the queued work settle, and returns the screen.</summary>
        public string Do(string command)
        {
            logMark = PhonePlatform.Log.Count;
            try
            {
                Execute(command.Trim());
            }
            catch (Exception e)
            {
                PhonePlatform.Report(e);
            }
            Loop.Settle();
            return Screen();
        }

        /// <summary>Waits (the main loop keeps running) until the test holds on the screen.</summary>
        public bool WaitFor(Func<string, bool> screenTest, int timeoutMs = 5000)
        {
            var end = Environment.TickCount64 + timeoutMs;
            while (true)
            {
                if (screenTest(Screen()))
                {
                    return true;
                }
                if (Environment.TickCount64 > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until the screen, or a line printed since the last command, contains text.</summary>
        public bool WaitFor(string text, int timeoutMs = 5000)
        {
            return WaitFor(screen =>
            {
                lock (PhonePlatform.Log)
                {
                    return screen.Contains(text) || PhonePlatform.Log.Skip(logMark).Any(line => line.Contains(text));
                }
            }, timeoutMs);
        }

        /// <summary>Prints the screen, then reads commands until EOF or "quit", printing the screen after each.</summary>
        public void Run(TextReader input)
        {
            bool echo = input != Console.In || Console.IsInputRedirected;
            PhonePlatform.Print(Screen());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "")
                {
                    continue;
                }
                if (echo)
                {
                    PhonePlatform.Print("> " + line);
                }
                if (line == "quit")
                {
                    break;
                }
                var screen = Do(line);
                if (line != "help")
                {
                    PhonePlatform.Print(screen);
                }
            }
        }

        /// <summary>Ends the app (as when its process is killed) and leaves no Forms state behind.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Loop.Stop();
            if (PhonePlatform.Session == this)
            {
                PhonePlatform.Session = null;
            }
            ClearForms();
            ZXing.Net.Mobile.Forms.ZXingScannerView.ForgetAll();
            ((Plugin.BLE.Adapter)Plugin.BLE.CrossBluetoothLE.Current.Adapter).Reset();
            ((Plugin.Connectivity.Connectivity)Plugin.Connectivity.CrossConnectivity.Current).IsConnected = true;
        }

        /// <summary>No app, no subscriptions, and fresh platform services for the next app.</summary>
        static void ClearForms()
        {
            Application.ClearCurrent();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var implementations = (IDictionary)typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (implementations)
            {
                foreach (var data in implementations.Values.Cast<object>().Where(d => d != null))
                {
                    var type = (Type)data.GetType().GetProperty("ImplementorType").GetValue(data);
                    if (!type.IsInterface && !type.IsAbstract)
                    {
                        data.GetType().GetProperty("GlobalInstance").SetValue(data, null);
                    }
                }
            }
        }

        /// <summary>Alerts are shown (printed) and the user taps the cancel button.</summary>
        void SubscribeAlerts()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                PhonePlatform.Print("[alert] " + (string.IsNullOrEmpty(a.Title) ? "" : a.Title + ": ") + a.Message
                    + " [" + (a.Accept != null ? a.Accept + "|" : "") + a.Cancel + "]");
                Loop.Post(_ => a.SetResult(false), null);
            });
        }

        /// <summary>The pages on the screen, outermost first: the top modal (else the main page) and
        /// through it the current page of each container, and the menu when it is presented.</summary>
        List<Page> Chain()
        {
            var chain = new List<Page>();
            void Add(Page page)
            {
                if (page == null)
                {
                    return;
                }
                chain.Add(page);
                if (page is FlyoutPage flyout)
                {
                    Add(flyout.Detail);
                    if (flyout.IsPresented)
                    {
                        Add(flyout.Flyout);
                    }
                }
                else if (page is IPageContainer<Page> container)
                {
                    Add(container.CurrentPage);
                }
            }
            Add(modals.Stack.LastOrDefault() ?? app?.MainPage);
            return chain;
        }

        /// <summary>
        /// The renderer catching up with the app: pages that left the screen get Disappearing, pages
        /// that came on it get Appearing, and every shown element is platform-enabled and laid out.
        /// </summary>
        void Sync()
        {
            if (syncing)
            {
                again = true;
                return;
            }
            syncing = true;
            try
            {
                do
                {
                    again = false;
                    if (app == null || asleep)
                    {
                        return;
                    }
                    var now = Chain();
                    foreach (var page in Enumerable.Reverse(shown).Where(p => !now.Contains(p)).ToList())
                    {
                        page.SendDisappearing();
                    }
                    var before = shown;
                    shown = now;
                    foreach (var page in now)
                    {
                        Hook(page);
                        Enable(page);
                    }
                    foreach (var page in now.Where(p => !before.Contains(p)))
                    {
                        page.SendAppearing();
                    }
                    foreach (var page in now.Where(p => !(p is IPageContainer<Page>) && !(p is FlyoutPage)))
                    {
                        var bounds = new Rectangle(0, 0, PhonePlatform.ScreenWidth, PhonePlatform.ScreenHeight - 80);
                        if (page.Bounds != bounds)
                        {
                            page.Layout(bounds);
                        }
                    }
                }
                while (again);
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>Navigation that the platform animates completes once the new screen has been shown.</summary>
        Task<bool> AfterShown()
        {
            var shownTask = new TaskCompletionSource<bool>();
            Loop.Post(_ =>
            {
                Sync();
                shownTask.SetResult(true);
            }, null);
            return shownTask.Task;
        }

        void Hook(Page page)
        {
            if (!hooked.Add(page))
            {
                return;
            }
            if (page is NavigationPage navigation)
            {
                navigation.PushRequested += (s, e) => e.Task = AfterShown();
                navigation.PopRequested += (s, e) => e.Task = AfterShown();
                navigation.PopToRootRequested += (s, e) => e.Task = AfterShown();
            }
            else if (page is FlyoutPage flyout)
            {
                // The back button closes an open menu (drawer) first, as the Android renderer does.
                flyout.BackButtonPressed += (s, e) =>
                {
                    if (flyout.IsPresented && !flyout.ShouldShowSplitMode)
                    {
                        flyout.IsPresented = false;
                        e.Handled = true;
                    }
                };
            }
        }

        /// <summary>Each element on a shown page gets a renderer: IsPlatformEnabled; web views load their source.</summary>
        void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element is WebView web && web.Source != null && (!loaded.TryGetValue(web, out var source) || source != web.Source))
            {
                loaded.AddOrUpdate(web, web.Source);
                var url = (web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.BaseUrl;
                web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url));
                web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        /// <summary>The platform's modal navigation (Application.NavigationProxy.Inner), as on Android and iOS.</summary>
        sealed class Modals : INavigation
        {
            readonly PhoneSession session;
            public readonly List<Page> Stack = new List<Page>();

            public Modals(PhoneSession session)
            {
                this.session = session;
            }

            public IReadOnlyList<Page> ModalStack => Stack.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                Stack.Add(page);
                return session.AfterShown();
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public async Task<Page> PopModalAsync(bool animated)
            {
                var page = Stack.LastOrDefault();
                if (page != null)
                {
                    Stack.Remove(page);
                    await session.AfterShown();
                }
                return page;
            }

            static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on " + Device.RuntimePlatform + ", please use a NavigationPage.");

            public Task PushAsync(Page page) => throw NotGlobal();

            public Task PushAsync(Page page, bool animated) => throw NotGlobal();

            public Task<Page> PopAsync() => throw NotGlobal();

            public Task<Page> PopAsync(bool animated) => throw NotGlobal();

            public Task PopToRootAsync() => throw NotGlobal();

            public Task PopToRootAsync(bool animated) => throw NotGlobal();

            public void InsertPageBefore(Page page, Page before) => throw NotGlobal();

            public void RemovePage(Page page) => throw NotGlobal();
        }
    }
}
