/*
 * Starts the web app in-process once, when the class initializes, with its console output captured
 * into a shared buffer. For each test it then installs and launches the mobile app on the
 * simulated device. Every step goes through Run, which clears the buffer and waits for the device
 * to go idle, so Logged sees only that step's output.
 */
using System.Reflection;
using Android.Content;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GorevTakipSistemi.Mobile.Tests;

// The site replacement, started once, and the app, started as the phone does it.
public static class Phone
{
    /// <summary>
    /// Shared buffer that all console output goes to after StartSite.
    /// </summary>
    private static readonly StringWriter Output = new();
    public static readonly string SiteDir = StartSite("http://127.0.0.1:5099");

    public static Android.Webkit.WebView WebView => Device.WebView!;
    public static MainPage Page => (MainPage)Application.Current!.Windows[0].Page!;

    public static void Start(Intent? intent = null, string? manifest = null, bool accept = false)
    {
        Device.Accept = accept;
        Device.Shade.Clear();
        Device.Scheduled.Clear();
        Device.Install(Device.Pack(manifest ?? "AndroidManifest.xml", "debug.cert"), typeof(MainApplication).Assembly);
        Run(() => Device.Launch(intent));
    }

    public static void Go(string href) => Run(() => WebView.Navigate(href));

    public static string Manifest(int version, string package = "com.gorevtakipsistemi.mobile")
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, File.ReadAllText("AndroidManifest.xml")
            .Replace("versionCode=\"1", $"versionCode=\"{version}").Replace("package=\"com.gorevtakipsistemi.mobile", $"package=\"{package}"));
        return path;
    }

    public static bool Logged(string text)
    {
        lock (Console.Out) return Output.ToString().Contains(text);
    }

    /// <summary>
    /// Fails the test if the condition stays false for ten seconds.
    /// </summary>
    public static void Until(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10_000));

    private static void Run(Action action)
    {
        lock (Console.Out) Output.GetStringBuilder().Clear();
        action();
        Device.Idle();
    }

    private static string StartSite(string url)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("WEB_APP_BASE_URL", url);
        Console.SetOut(Output);
        string[] args = ["--urls", url, "--EventsFile", $"{dir}/events.json", "--ApkFile", $"{dir}/app.apk", "--LatestVersion", "2"];
        // The host runs on a pool thread and is never awaited.
        Task.Run(() => Assembly.Load("WebApp").EntryPoint!.Invoke(null, [args]));
        // Any completed response counts as up, whatever its status code.
        Until(() => new HttpClient().GetAsync(url).ContinueWith(t => t.IsCompletedSuccessfully).Result);
        return dir;
    }
}
