// Stands in for the phone itself: it gives Forms what a platform's Forms.Init would
// (Device.PlatformServices with a main thread, the ISystemResourcesProvider), keeps the app's
// files and preferences in a data folder, starts the app, sends Appearing and Disappearing and
// enables each page shown as a renderer would, and shows page alerts to whoever answers them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CMSMobile;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public sealed class Phone : IDisposable
    {
        readonly List<Alert> alerts = new List<Alert>();
        readonly List<Page> modals = new List<Page>();
        readonly HashSet<NavigationPage> hooked = new HashSet<NavigationPage>();
        readonly object answerLock = new object();
        Task answering = Task.CompletedTask;
        int taken;

        /// <summary>
        /// Sets up the phone with its files in dataFolder (created if missing): CMSMobile.db3,
        /// Files/, Temp/ and Preferences.txt.
        /// </summary>
        public Phone(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            Xamarin.Essentials.Preferences.StorePath = Path.Combine(DataFolder, "Preferences.txt");
            MainThread = new MainThread();
            Tools = new PhoneTools(DataFolder);
            Permissions = new PermissionHelper();
            Device.PlatformServices = new PlatformServices(MainThread, Tools.CloseApp);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
        }

        public string DataFolder { get; }

        public MainThread MainThread { get; }

        /// <summary>
        /// What the platform hands in as Globals.Instance.Tools.
        /// </summary>
        public PhoneTools Tools { get; }

        /// <summary>
        /// What the platform registers as IPermissionHelper.
        /// </summary>
        public PermissionHelper Permissions { get; }

        public Application App { get; private set; }

        /// <summary>
        /// Answers each alert as it is shown (on a worker thread, one alert at a time, in order):
        /// true presses Accept, false Cancel. Without one, alerts stay open until Alert.Answer.
        /// </summary>
        public Func<Alert, bool> Answerer { get; set; }

        /// <summary>
        /// Every alert shown so far, in order.
        /// </summary>
        public IReadOnlyList<Alert> Alerts
        {
            get { lock (alerts) return alerts.ToArray(); }
        }

        /// <summary>
        /// The page on screen: the top modal page, or else the main page, taken through
        /// navigation pages to their current page.
        /// </summary>
        public Page CurrentPage => MainThread.Invoke(() =>
        {
            var page = Top;
            while (page is NavigationPage navigation) page = navigation.CurrentPage;
            return page;
        });

        Page Top => modals.Count > 0 ? modals[modals.Count - 1] : App?.MainPage;

        /// <summary>
        /// Starts the app as a phone does, in a fresh process: on the main thread, the app is
        /// created, sent Start, and its main page is shown.
        /// </summary>
        public Application Start(Func<Application> createApp)
        {
            return MainThread.Invoke(() =>
            {
                Globals.Instance.Data = new Data();
                var app = createApp();
                App = app;
                app.ModalPushed += (sender, e) => OnMainThread(() => ModalPushed(e.Modal));
                app.ModalPopped += (sender, e) => OnMainThread(() => ModalPopped(e.Modal));
                app.SendStart();
                Show(app.MainPage);
                return app;
            });
        }

        /// <summary>
        /// Waits for the next alert not yet handed out by this method; null when none comes in time.
        /// </summary>
        public Alert WaitForAlert(TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            lock (alerts)
            {
                while (taken >= alerts.Count)
                {
                    var left = timeout - watch.Elapsed;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(alerts, left)) return null;
                }
                return alerts[taken++];
            }
        }

        /// <summary>
        /// Checks the condition on the main thread until it holds or the time is up.
        /// </summary>
        public bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!MainThread.Invoke(condition))
            {
                if (watch.Elapsed >= timeout) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Switches the phone off: the pages on screen disappear and the main thread ends.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MainThread.Invoke(() =>
            {
                for (int i = modals.Count - 1; i >= 0; i--) modals[i].SendDisappearing();
                App?.MainPage?.SendDisappearing();
            });
            MainThread.Dispose();
        }

        void OnAlert(Page page, AlertArguments arguments)
        {
            var alert = new Alert(page, arguments, MainThread);
            lock (alerts)
            {
                alerts.Add(alert);
                Monitor.PulseAll(alerts);
            }
            var answerer = Answerer;
            if (answerer == null) return;
            lock (answerLock)
                answering = answering.ContinueWith(_ => alert.Answer(answerer(alert)), TaskScheduler.Default);
        }

        void OnMainThread(Action action)
        {
            if (MainThread.IsCurrent) action(); else MainThread.Post(action);
        }

        void Show(Page page)
        {
            Enable(page);
            page.SendAppearing();
        }

        /// <summary>
        /// What a renderer does for a page it shows: the page is platform-enabled (its alerts go
        /// out from then on), and a navigation page's pushes and pops are followed.
        /// </summary>
        void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                if (hooked.Add(navigation))
                {
                    navigation.Pushed += (sender, e) => Pushed(navigation, e.Page);
                    navigation.Popped += (sender, e) => OnMainThread(() => Popped(navigation, e.Page));
                    navigation.PoppedToRoot += (sender, e) =>
                        OnMainThread(() => Popped(navigation, (e as PoppedToRootEventArgs)?.PoppedPages.LastOrDefault()));
                }
                foreach (var child in navigation.Navigation.NavigationStack) Enable(child);
            }
            else if (page is MultiPage<Page> tabs)
            {
                foreach (var child in tabs.Children) Enable(child);
            }
        }

        void Pushed(NavigationPage navigation, Page page)
        {
            var stack = navigation.Navigation.NavigationStack;
            int index = stack.ToList().IndexOf(page);
            var covered = index > 0 ? stack[index - 1] : null;
            OnMainThread(() =>
            {
                Enable(page);
                if (navigation != Top) return;
                covered?.SendDisappearing();
                page.SendAppearing();
            });
        }

        void Popped(NavigationPage navigation, Page page)
        {
            if (navigation != Top) return;
            page?.SendDisappearing();
            navigation.CurrentPage?.SendAppearing();
        }

        void ModalPushed(Page modal)
        {
            var covered = Top;
            modals.Add(modal);
            covered?.SendDisappearing();
            Show(modal);
        }

        void ModalPopped(Page modal)
        {
            modals.Remove(modal);
            modal.SendDisappearing();
            Top?.SendAppearing();
        }
    }
}
