using GorevTakipSistemi.Mobile.Services;
using GorevTakipSistemi.Mobile.Platforms.Android;

namespace GorevTakipSistemi.Mobile;

public partial class MainPage : ContentPage
{
    private readonly NotificationScheduler _notificationScheduler;
    private readonly AppUpdateChecker _updateChecker;
    private const int SyncCooldownSeconds = 60;
    private DateTime _lastSyncTime = DateTime.MinValue;
    /// <summary>
    /// True from the start of a sync script until its events-ready signal arrives or the script
    /// call throws.
    /// </summary>
    private bool _waitingForEventData;

    public MainPage(NotificationScheduler notificationScheduler, AppUpdateChecker updateChecker)
    {
        InitializeComponent();
        _notificationScheduler = notificationScheduler;
        _updateChecker = updateChecker;

        string navUrl = AppConstants.WebAppBaseUrl;
        // Consume runs before subscribing, so a path pushed before this page existed is used for
        // the first load; later paths come through the event.
        var deepLinkPath = DeepLinkHolder.Consume();
        if (!string.IsNullOrEmpty(deepLinkPath))
            navUrl = AppConstants.WebAppBaseUrl + deepLinkPath;

        // Uygulama öndeyken de push ile gezinti
        DeepLinkHolder.UrlReceived += OnDeepLinkReceived;
        AppWebView.Source = navUrl;

        // AppUpdateChecker is a singleton that checks once per run, so recreating this transient
        // page does not prompt again.
        Loaded += async (_, _) =>
        {
            await _updateChecker.CheckAndPromptAsync();
        };
    }

    private void OnDeepLinkReceived(string url)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                AppWebView.Source = AppConstants.WebAppBaseUrl + url;
            }
            catch { }
        });
    }

    private async void OnNavigated(object? sender, WebNavigatedEventArgs e)
    {
        LoadingIndicator.IsVisible = false;
        LoadingIndicator.IsRunning = false;

        if (e.Result != WebNavigationResult.Success) return;

        string url = e.Url ?? string.Empty;

        // Mobil uygulama flag'ini her sayfa yüklemesinde enjekte et.
        try { await AppWebView.EvaluateJavaScriptAsync("window.isNativeApp = true;"); } catch { }

        // Login/Register sayfalarında da flag lazım (henüz kullanıcı oturum açmadı, ama layout'ın isNativeApp'i görmesi gerek)
        if (url.Contains("/Account/Login", StringComparison.OrdinalIgnoreCase) ||
            url.Contains("/Account/Register", StringComparison.OrdinalIgnoreCase))
            return;

        // Her sayfa yüklemesinde FCM token'ı da (kullanıcı oturumu varsa backend'e) gönder.
        await RegisterFcmTokenAsync();

        // Throttle: etkinlikleri en fazla SyncCooldownSeconds saniyede bir senkronize et.
        if ((DateTime.Now - _lastSyncTime).TotalSeconds < SyncCooldownSeconds) return;
        // Example: a sync started at 10:00:00 blocks further syncs until 10:01:00, so a load at
        // 10:00:45 skips and one at 10:01:05 syncs again.
        await SyncEventsAsync();
    }

    /// <summary>Backend'e cihaz FCM token'ını kaydeder. Her sayfa yüklemesinde deneniyor; backend 401 dönerse sessizdir.</summary>
    private async Task RegisterFcmTokenAsync()
    {
        var token = FcmTokenHolder.Token;
        if (string.IsNullOrEmpty(token)) return;
        // The token is inlined into the script, and window._fcmTokenSent records it only after a
        // successful POST. Repeated loads in the same page context skip the request, while a
        // failed or unauthorised POST is retried on the next load.
        var js = $@"(function() {{
  try {{
    if (window._fcmTokenSent === '{token}') return; // ayni token tekrar gonderme
    fetch('/api/notifications/register-token', {{
      method: 'POST',
      credentials: 'same-origin',
      headers: {{ 'Content-Type': 'application/json' }},
      body: JSON.stringify({{ token: '{token}', platform: 'android' }})
    }}).then(r => {{ if (r.ok) window._fcmTokenSent = '{token}'; }});
  }} catch(e) {{ /* sessiz */ }}
}})();";
        try { await AppWebView.EvaluateJavaScriptAsync(js); } catch { }
    }

    private void OnNavigating(object? sender, WebNavigatingEventArgs e)
    {
        string url = e.Url ?? string.Empty;

        // Web'den gelen özel sinyal: etkinlik verisi hazır
        if (url.Equals($"{AppConstants.NativeScheme}://events-ready", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            _waitingForEventData = false;
            _ = ReadEventsFromStorageAsync();
            return;
        }

        // Diğer özel şemalar → iptal et
        if (url.StartsWith($"{AppConstants.NativeScheme}://", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
        }
    }

    private async Task SyncEventsAsync()
    {
        if (_waitingForEventData && (DateTime.Now - _lastSyncTime).TotalSeconds < SyncCooldownSeconds) return;
        _waitingForEventData = true;
        // The time is stamped before the script runs, so even a sync whose fetch fails holds off
        // the next attempt for the cooldown.
        _lastSyncTime = DateTime.Now;

        try
        {
            await AppWebView.EvaluateJavaScriptAsync(@"(async function() {
  try {
    var resp = await fetch('/Events/Upcoming', { credentials: 'same-origin' });
    if (resp.ok) {
      var json = await resp.text();
      sessionStorage.setItem('_mobileEvents', json);
      window.location.href = 'gorevapp://events-ready';
    }
  } catch(e) { /* sessiz hata: kullanici giris yapmamis olabilir */ }
})();");
        }
        catch
        {
            _waitingForEventData = false;
        }
    }

    private async Task ReadEventsFromStorageAsync()
    {
        try
        {
            var raw = await AppWebView.EvaluateJavaScriptAsync("sessionStorage.getItem('_mobileEvents')");

            if (string.IsNullOrWhiteSpace(raw) || raw == "null") return;

            // Treats the result as a quoted, escaped string: "[{\"eventId\":1}]" becomes
            // [{"eventId":1}] after trimming the outer quotes and unescaping.
            var json = raw.Trim('"').Replace("\\\"", "\"").Replace("\\\\", "\\");
            await _notificationScheduler.ScheduleAsync(json);
        }
        catch (Exception)
        {
            // JS okuma hatası — sessizce geç
        }
    }
}
