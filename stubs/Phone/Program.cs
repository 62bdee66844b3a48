// Stand-in for the phone: the Android host and Xamarin.Forms' platform, which these machines lack.
// It starts the app, prints its page and alerts as text and takes taps and typing from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CymeLor.Phone
{
    public static class Program
    {
        public static void Main()
        {
            var loop = new Loop();
            SynchronizationContext.SetSynchronizationContext(loop);
            var platform = new Platform(loop);
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            var page = new App().MainPage;
            page.IsPlatformEnabled = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(loop, Page.AlertSignalName, (sender, alert) =>
            {
                Console.WriteLine($"<{alert.Title}> {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                // The alert is answered at once with its accept choice when it has one, whereas a
                // device waits for the user's tap.
                alert.SetResult(alert.Accept != null);
            });
            try
            {
                for (var line = ""; line != null && line != "quit"; line = Console.ReadLine())
                {
                    var words = line.Split(new[] { ' ' }, 3);
                    var element = All(page).FirstOrDefault(e => words.Length > 1 && e.StyleId == words[1]
                        || e is Button b && "tap " + b.Text == line);
                    if (words[0] == "tap" && element is IButtonController button)
                        button.SendClicked();
                    else if (words[0] == "type" && element is InputView field)
                        field.Text = words.ElementAtOrDefault(2) ?? "";
                    else if (line != "")
                        Console.WriteLine("? tap <nombre o texto> | type <nombre> <texto> | quit");
                    loop.RunUntilIdle();
                    Show(page);
                }
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(loop, Page.AlertSignalName);
            }
        }

        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        static void Show(Page page)
        {
            Console.WriteLine("----");
            foreach (var element in All(page))
            {
                if (element is Label label)
                    Console.WriteLine(label.Text);
                else if (element is InputView field)
                    Console.WriteLine($"{field.StyleId}: " + (field.Text ?? $"({field.Placeholder})"));
                else if (element is Button button)
                    Console.WriteLine($"[{button.Text}] {button.BackgroundColor.ToHex()} {button.TextColor.ToHex()}");
                else if (element is ImageButton image)
                    Console.WriteLine($"[{image.StyleId}] {image.BackgroundColor.ToHex()}");
            }
        }
    }

    // Runs the page's async handlers on this one thread and counts the ones not yet finished.
    class Loop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int running;

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));
        public override void OperationStarted() => running++;
        public override void OperationCompleted() => running--;

        /// <summary>
        /// Returns once no async void handler is pending and nothing is queued, whereas a device's
        /// main loop keeps running between inputs.
        /// </summary>
        public void RunUntilIdle()
        {
            while (running > 0 || queue.Count > 0)
                queue.Take()();
        }
    }

    class Platform : IPlatformServices, ISystemResourcesProvider
    {
        readonly Loop loop;

        public Platform(Loop loop) => this.loop = loop;

        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Light is fixed here, whereas on a device this follows the user's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        /// <summary>
        /// Every named size gives 14 here, whereas the platform returns a size that depends on the
        /// NamedSize asked for.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        /// <summary>
        /// These throw NotSupportedException, whereas the Android platform implements them.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
