// Stand-in for the phone itself; it prints a line for everything it does.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Firebase.Messaging;
using Microsoft.Maui.Dispatching;
using Plugin.LocalNotification;

namespace Android;

public static class Device
{
    private static readonly BlockingCollection<Action> Queue = new();
    private static readonly Thread MainThread = StartMainThread();
    private static Assembly? _app;
    private static Activity? _running;

    public static string Token { get; private set; } = Guid.NewGuid().ToString("N");
    public static string CacheDir { get; } = Directory.CreateTempSubdirectory().FullName;
    public static bool Accept { get; set; } // the user's answer to dialogs
    public static PackageInfo? Installed { get; private set; }
    public static Webkit.WebView? WebView { get; internal set; }
    public static List<Notification> Shade { get; } = [];
    public static Dictionary<int, NotificationRequest> Scheduled { get; } = [];
    public static Dictionary<string, string> Channels { get; } = [];
    public static bool IsMainThread => Thread.CurrentThread == MainThread;

    public static void Log(string line) => Console.WriteLine(line);

    public static void Post(Action work) => Queue.Add(work);

    public static void Idle()
    {
        for (var idle = false; !idle;)
        {
            using var done = new ManualResetEventSlim();
            Post(() => { idle = Queue.Count == 0; done.Set(); });
            done.Wait();
        }
    }

    public static string Pack(string manifest, string certificate)
    {
        var apk = Path.GetTempFileName();
        using var zip = ZipFile.Open(apk, ZipArchiveMode.Update);
        zip.CreateEntryFromFile(manifest, "AndroidManifest.xml");
        zip.CreateEntryFromFile(certificate, "META-INF/CERT.RSA");
        return apk;
    }

    public static void Install(string apk, Assembly app)
    {
        Installed = PackageInfo.Read(apk)!;
        _app = app;
        Log($"install: {Installed.PackageName} {Installed.VersionName} ({Installed.VersionCode})");
    }

    public static void Launch(Intent? intent = null) => Post(() =>
    {
        var application = (Application)Activator.CreateInstance(AppType<ApplicationAttribute>(_ => true), IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer)!;
        application.OnCreate();
        _running = (Activity)Activator.CreateInstance(AppType<ActivityAttribute>(a => a.MainLauncher))!;
        intent ??= application.PackageManager!.GetLaunchIntentForPackage(application.PackageName!)!;
        Log($"launch: {intent.GetStringExtra("url")}");
        _running.Create(intent);
    });

    public static void Tap(int number) => Post(() =>
    {
        var notification = Shade[number - 1];
        Log($"tap: {notification.Title}");
        if (_running is null) Launch(notification.ContentIntent!.Intent);
        else _running.NewIntent(notification.ContentIntent!.Intent);
    });

    public static void Push(string? title, string? body, string? url) => Post(() =>
        MessagingService().OnMessageReceived(new RemoteMessage(
            new(title, body),
            url is null ? new Dictionary<string, string>() : new() { ["url"] = url })));

    public static void NewToken(string token) => Post(() =>
    {
        Token = token;
        MessagingService().OnNewToken(token);
    });

    internal static void AddChannel(string id, string name)
    {
        Channels[id] = name;
        Log($"channel: {id} ({name})");
    }

    private static FirebaseMessagingService MessagingService() =>
        (FirebaseMessagingService)Activator.CreateInstance(AppType<ServiceAttribute>(_ => true))!;

    private static Type AppType<T>(Func<T, bool> match) where T : Attribute =>
        _app!.GetTypes().Single(t => t.GetCustomAttribute<T>() is { } a && match(a));

    private static Thread StartMainThread()
    {
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var work in Queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { Log($"crash: {e}"); }
            }
        }) { IsBackground = true };
        thread.Start();
        return thread;
    }

    // the main thread's context, and MAUI's dispatcher for it
    internal sealed class MainContext : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => !IsMainThread;

        public override void Post(SendOrPostCallback d, object? state) => Queue.Add(() => d(state));

        public bool Dispatch(Action action) { Queue.Add(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => Queue.Add(action)); return true; }

        /// <summary>
        /// Throws here, where MAUI's dispatchers return a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher GetForCurrentThread() => this;
    }
}
