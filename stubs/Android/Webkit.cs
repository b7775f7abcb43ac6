// Stand-in for Android.Webkit: a web view that loads pages over HTTP and runs scripts with Jint.
using Jint;
using Microsoft.Maui;

namespace Android.Webkit;

public class WebView
{
    /// <summary>
    /// Pages get only window, location, sessionStorage and fetch, with no DOM, and fetch finishes
    /// before it returns, unlike a real web view.
    /// </summary>
    private const string Prelude = """
var window = this;
var location = { get href() { return __url; }, set href(v) { __navigate(String(v)); } };
var sessionStorage = __storage && {
  getItem: function (k) { return __storage.ContainsKey(k) ? __storage[k] : null; },
  setItem: function (k, v) { __storage[k] = String(v); } };
function fetch(u, o) {
  o = o || {};
  var r = __fetch(String(u), o.method || 'GET', JSON.stringify(o.headers || {}), o.body == null ? null : String(o.body));
  return Promise.resolve({ ok: r[0] >= 200 && r[0] < 300, status: r[0], text: function () { return Promise.resolve(r[1]); } });
}
""";

    private readonly IWebView _view;
    private readonly Dictionary<string, string> _sessionStorage = [];
    private readonly Lock _gate = new();
    private HttpClient? _http;
    private Engine? _engine;

    public WebView(IWebView view)
    {
        _view = view;
        Device.WebView = this;
    }

    public WebSettings Settings { get; } = new();
    public string? Url { get; private set; }
    public bool AcceptThirdPartyCookies { get; internal set; }

    public void LoadUrl(string url) => Device.Post(() => Load(url));

    public void Navigate(string href) =>
        LoadUrl(href.Contains("://") ? href : new System.Uri(new System.Uri(Url!), href).ToString());

    /// <summary>
    /// Returns the result's JSON at once, where Android passes it to a callback; errors, no loaded
    /// page or disabled JavaScript give the string null.
    /// </summary>
    public string EvaluateJavascript(string script)
    {
        lock (_gate) // re-entrant: a script may navigate
        {
            if (_engine is null || !Settings.JavaScriptEnabled) return "null";
            try
            {
                var value = _engine.Evaluate(script);
                _engine.Advanced.ProcessTasks();
                var json = new Jint.Native.Json.JsonSerializer(_engine).Serialize(value);
                return json.IsUndefined() ? "null" : json.ToString();
            }
            catch (Exception)
            {
                return "null";
            }
        }
    }

    private void Load(string url)
    {
        if (_view.Navigating(WebNavigationEvent.NewPage, url))
        {
            Device.Log($"webview: {url} cancelled by the app");
            return;
        }
        try
        {
            Send(new HttpRequestMessage(HttpMethod.Get, url)).Dispose();
        }
        catch (Exception e)
        {
            Device.Log($"webview: {url} failed: {e.Message}");
            _view.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Failure);
            return;
        }
        lock (_gate)
        {
            Url = url;
            _engine = new Engine(o => o.CatchClrExceptions());
            _engine.SetValue("__url", url);
            _engine.SetValue("__storage", Settings.DomStorageEnabled ? _sessionStorage : null);
            _engine.SetValue("__navigate", (Action<string>)Navigate);
            _engine.SetValue("__fetch", (Func<string, string, string, string?, object[]>)Fetch);
            _engine.Execute(Prelude);
        }
        Device.Log($"webview: loaded {url}");
        _view.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);
    }

    private object[] Fetch(string url, string method, string headers, string? body)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), new System.Uri(new System.Uri(Url!), url));
        if (body is not null) request.Content = new StringContent(body) { Headers = { ContentType = null } };
        foreach (var (name, value) in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(headers)!)
            if (!request.Headers.TryAddWithoutValidation(name, value)) request.Content?.Headers.TryAddWithoutValidation(name, value);
        using var response = Send(request);
        return [(int)response.StatusCode, response.Content.ReadAsStringAsync().Result];
    }

    private HttpResponseMessage Send(HttpRequestMessage request)
    {
        // The cookie setting is read once, when the first request creates the client; Android's
        // CookieManager also applies later changes.
        _http ??= new HttpClient(new HttpClientHandler { UseCookies = CookieManager.Instance.AcceptCookie });
        request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
        return _http.Send(request);
    }
}

public class WebSettings
{
    public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 14; wv)";
    public bool JavaScriptEnabled { get; set; }
    public bool DomStorageEnabled { get; set; }
    public bool DatabaseEnabled { get; set; }
    public bool SupportMultipleWindows { get; private set; }
    public MixedContentHandling MixedContentMode { get; set; }

    public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
}

public enum MixedContentHandling { NeverAllow, AlwaysAllow }

public class CookieManager
{
    public static CookieManager Instance { get; } = new();
    public bool AcceptCookie { get; private set; } = true;

    public void SetAcceptCookie(bool accept) => AcceptCookie = accept;

    public void SetAcceptThirdPartyCookies(WebView webview, bool accept) => webview.AcceptThirdPartyCookies = accept;
}
