using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using CMSMobile.Helpers.Tools;
using StandIn;
using Xamarin.Forms;
using Xunit;

// Forms keeps its state in statics (Application.Current, MessagingCenter, Globals), so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CMSMobile.Tests
{
    /// <summary>
    /// One run of the app as host/ starts it, on the stand-in phone with its own data folder, and
    /// the server stand-in on a free loopback port that the settings point at.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const string User = "demo";
        public const string Password = "demo-pass";
        public const string Riverside = "Riverside Office Building";
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private Process server;

        /// <summary>
        /// Starts the server stand-in and the app. Unless firstStart is set, the start-up message
        /// counts as seen already.
        /// </summary>
        public Session(bool firstStart = false)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "cmsmobile-test-" + Guid.NewGuid().ToString("N"));
            Port = FreePort();
            StartServer();
            Phone = new Phone(DataFolder);
            var settings = new Settings
            {
                UserName = User,
                Password = Password,
                MobileID = "test-phone",
                WebServiceUri = "127.0.0.1",
                WebServicePort = Port,
                WeatherServiceUri = $"http://127.0.0.1:{Port}/weather/",
                UpdateServiceUri = $"http://127.0.0.1:{Port}/update/"
            };
            SettingsManager.SaveSettings(settings);
            if (!firstStart)
            {
                Xamarin.Essentials.Preferences.Set("IsFirstStart", false);
            }
            StartApp();
        }

        public string DataFolder { get; }

        public int Port { get; }

        public Phone Phone { get; private set; }

        public Page Page => Phone.CurrentPage;

        public Data Data => Globals.Instance.Data;

        /// <summary>
        /// A client of the server stand-in, signed in as the app is, for Riverside (project 1).
        /// </summary>
        public HttpClient Http
        {
            get
            {
                var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/") };
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password)));
                http.DefaultRequestHeaders.Add("ProjectID", "1");
                return http;
            }
        }

        /// <summary>
        /// What the server stand-in now holds under api/path for Riverside.
        /// </summary>
        public JsonArray Server(string path)
        {
            using var http = Http;
            return JsonNode.Parse(http.GetStringAsync("api/" + path).Result).AsArray();
        }

        /// <summary>
        /// Starts the app on the phone as host/ does.
        /// </summary>
        public void StartApp()
        {
            Globals.Instance.Tools = Phone.Tools;
            DependencyService.RegisterSingleton<IPermissionHelper>(Phone.Permissions);
            Phone.Start(() => new App());
        }

        /// <summary>
        /// Ends the app and starts it again on a new phone with the same data folder.
        /// </summary>
        public void Restart()
        {
            Phone.Dispose();
            Phone = new Phone(DataFolder);
            StartApp();
        }

        /// <summary>
        /// Starts the server stand-in on the session's port; arguments are added to its command
        /// line (e.g. --data FILE for another data file).
        /// </summary>
        public void StartServer(string arguments = "")
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "CMSMobile.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(root, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
            Assert.True(File.Exists(dll), dll);
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{Port} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            var watch = Stopwatch.StartNew();
            using var client = Http;
            while (true)
            {
                try
                {
                    client.GetAsync("api/general/APIVersion").Result.Dispose();
                    return;
                }
                catch (AggregateException) when (watch.Elapsed < Timeout)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        public void StopServer()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill(true);
                server.WaitForExit();
            }
        }

        /// <summary>
        /// Waits for the next alert and checks that its message holds the given text.
        /// </summary>
        public Alert Alert(string text)
        {
            var alert = Phone.WaitForAlert(Timeout);
            Assert.True(alert != null, $"No alert came; expected one with \"{text}\"");
            Assert.Contains(text, alert.Message);
            return alert;
        }

        /// <summary>
        /// Waits for the next alert with the given text and answers it.
        /// </summary>
        public void Answer(string text, bool accept)
        {
            Alert(text).Answer(accept);
        }

        /// <summary>
        /// Waits until the page on screen is a T and returns it.
        /// </summary>
        public T WaitForPage<T>() where T : Page
        {
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is T, Timeout), $"{typeof(T).Name} was not shown; {Page?.GetType().Name} is");
            return (T)Page;
        }

        public void WaitUntil(Func<bool> condition, string what)
        {
            Assert.True(Phone.WaitUntil(condition, Timeout), what);
        }

        /// <summary>
        /// The view model of the page on screen.
        /// </summary>
        public T ViewModel<T>() where T : class
        {
            return OnMain(() => Page.BindingContext as T);
        }

        public T OnMain<T>(Func<T> function)
        {
            return Phone.MainThread.Invoke(function);
        }

        public void OnMain(Action action)
        {
            Phone.MainThread.Invoke(action);
        }

        /// <summary>
        /// The elements of type T on the page on screen, in the order of the XAML, tabs included.
        /// </summary>
        public List<T> All<T>(Element root = null) where T : Element
        {
            return OnMain(() =>
            {
                var found = new List<T>();
                Collect(root ?? Page, found);
                return found;
            });
        }

        private static void Collect<T>(Element element, List<T> found) where T : Element
        {
            if (element is T match)
            {
                found.Add(match);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, found);
            }
        }

        public Button Button(string text)
        {
            var button = All<Button>().FirstOrDefault(x => x.Text == text);
            Assert.True(button != null, $"No button \"{text}\" on {Page.GetType().Name}");
            return button;
        }

        public bool IsEnabled(string text)
        {
            var button = Button(text);
            return OnMain(() => button.IsEnabled);
        }

        /// <summary>
        /// Presses the button: runs its bound command on the main thread, as a tap does.
        /// </summary>
        public void Tap(string text, Element root = null)
        {
            var button = root == null ? Button(text) : All<Button>(root).First(x => x.Text == text);
            OnMain(() =>
            {
                Assert.True(button.IsEnabled, $"Button \"{text}\" is disabled");
                button.Command.Execute(button.CommandParameter);
            });
        }

        /// <summary>
        /// Selects the item in the page's list view (the one at index, for pages with several), as
        /// a tap on its row does.
        /// </summary>
        public void Select(object item, int index = 0)
        {
            var list = All<ListView>()[index];
            OnMain(() => list.SelectedItem = item);
        }

        /// <summary>
        /// Picks the entry whose text is given in the page's picker at index.
        /// </summary>
        public void Pick(int index, string text)
        {
            var picker = All<Picker>()[index];
            OnMain(() =>
            {
                var item = picker.ItemsSource.Cast<object>().First(x => x.ToString() == text);
                picker.SelectedItem = item;
            });
        }

        /// <summary>
        /// Types the text into the page's entry at index.
        /// </summary>
        public void Type(int index, string text)
        {
            var entry = All<Entry>()[index];
            OnMain(() => entry.Text = text);
        }

        /// <summary>
        /// Downloads a project from the main page with every module switched on (drawings of all
        /// kinds), and waits until the main page shows it.
        /// </summary>
        public void Download(string project = Riverside)
        {
            Tap("Download");
            WaitForPage<DownloadView>();
            var viewModel = ViewModel<DownloadViewModel>();
            WaitUntil(() => viewModel.Projects != null && viewModel.Projects.Any(), "No projects listed");
            Select(OnMain(() => viewModel.Projects.First(x => x.Name == project)));
            Tap("OK");
            WaitForPage<DownloadModulesView>();
            // The module switches come first in each row, their "only" switches second.
            var toggles = All<Xamarin.Forms.Switch>();
            OnMain(() =>
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    toggles[i].IsToggled = i % 2 == 0;
                }
            });
            Tap("OK");
            var main = WaitForPage<MainView>();
            WaitUntil(() => ((MainViewModel)main.BindingContext).ProjectName == project && Button("Upload").IsEnabled, "The project was not loaded");
        }

        /// <summary>
        /// Exits with the project saved, starts the app again and loads the saved project.
        /// </summary>
        public void ExitAndReload()
        {
            Tap("Exit");
            Answer("really want to exit", true);
            Answer("save the project", true);
            WaitUntil(() => Phone.Tools.Closed.IsCompleted, "The app was not closed");
            Restart();
            Answer(Riverside, true);
            WaitUntil(() => Data.Project != null && IsEnabled("Upload"), "The saved project was not loaded");
        }

        public void Dispose()
        {
            Phone.Dispose();
            StopServer();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
