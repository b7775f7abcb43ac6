// Stand-in for MAUI's Android platform layer.
using System.Reflection;
using Device = Android.Device;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui;

public abstract class MauiApplication : Android.App.Application
{
    protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
    {
    }

    public IApplication Application { get; private set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public override void OnCreate()
    {
        base.OnCreate();
        DispatcherProvider.SetCurrent(new Device.MainContext());
        var services = CreateMauiApp().Services;
        var package = PackageManager!.GetPackageInfo(PackageName!, 0)!;
        Fixed.Set<IAppInfo>(typeof(AppInfo), new()
        {
            ["BuildString"] = package.VersionCode.ToString(),
            ["RequestedTheme"] = AppTheme.Light,
            ["RequestedLayoutDirection"] = LayoutDirection.LeftToRight,
        });
        Fixed.Set<IDeviceInfo>(typeof(DeviceInfo), new() { ["Platform"] = DevicePlatform.Android });
        Fixed.Set<IFileSystem>(typeof(FileSystem), new() { ["CacheDirectory"] = Device.CacheDir });
        Application = services.GetRequiredService<IApplication>();
    }
}

public class MauiAppCompatActivity : Android.App.Activity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var context = new MauiContext(new ServiceCollection()
            .AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", Answer)
            .BuildServiceProvider());
        var window = (Window)((MauiApplication)Android.App.Application.Context).Application.CreateWindow(null);
        Attach(window, new WindowHandler(), context);
        Attach(window.Page!, new PageHandler(), context);
        foreach (var webView in window.Page!.GetVisualTreeDescendants().OfType<WebView>())
            Attach(webView, new PlatformWebViewHandler(), context);
    }

    private static void Attach(Element element, IElementHandler handler, IMauiContext context)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    /// <summary>
    /// Answers each alert at once from Device.Accept, where MAUI shows a dialog and waits; an alert
    /// without an accept button gives false.
    /// </summary>
    private static Task<bool> Answer(Page page, AlertArguments alert)
    {
        var accept = Device.Accept && alert.Accept is not null;
        Device.Log($"dialog: {alert.Title} | {alert.Message.ReplaceLineEndings(" ")} -> {(accept ? alert.Accept : alert.Cancel)}");
        return Task.FromResult(accept);
    }
}

internal sealed class WindowHandler() : ElementHandler<IWindow, object>(ElementMapper)
{
    protected override object CreatePlatformElement() => new();
}

internal sealed class PageHandler() : ViewHandler<IView, object>(ViewMapper)
{
    protected override object CreatePlatformView() => new();
}

/// <summary>
/// Only URL sources load here; MAUI's handler also loads HTML sources.
/// </summary>
internal sealed class PlatformWebViewHandler() : WebViewHandler(
    new PropertyMapper<IWebView, IWebViewHandler>(Mapper)
    {
        ["Source"] = (handler, view) => ((Android.Webkit.WebView)handler.PlatformView).LoadUrl(((UrlWebViewSource)view.Source).Url),
    },
    new CommandMapper<IWebView, IWebViewHandler>(CommandMapper)
    {
        ["EvaluateJavaScriptAsync"] = (handler, _, request) => ((EvaluateJavaScriptAsyncRequest)request!)
            .SetResult(((Android.Webkit.WebView)handler.PlatformView).EvaluateJavascript(((EvaluateJavaScriptAsyncRequest)request!).Script)),
    })
{
    protected override object CreatePlatformView() => new Android.Webkit.WebView(VirtualView);
}

// an Essentials interface answered from fixed values by property name, set as its Current
public class Fixed : DispatchProxy
{
    private Dictionary<string, object> _values = [];

    public static void Set<T>(Type essential, Dictionary<string, object> values) where T : class
    {
        var proxy = Create<T, Fixed>();
        ((Fixed)(object)proxy)._values = values;
        essential.GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [proxy]);
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => _values[targetMethod!.Name["get_".Length..]];
}
