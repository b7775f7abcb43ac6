/*
 * Runs the app on Device and checks what it leaves: the web view's URL, settings and script state,
 * the device's channels, shade and reminders, the site's request log and the update download.
 * Device pushes, taps and token changes only queue work on the main thread, so tests call
 * Device.Idle before asserting.
 */
using System.Reflection;
using System.Text.Json;
using Android.Content;
using GorevTakipSistemi.Mobile.Platforms.Android;

namespace GorevTakipSistemi.Mobile.Tests;

public class StartTests
{
    [Fact]
    public void Start_LoadsTheSite_AndFlagsTheApp()
    {
        Phone.Start();
        Assert.Contains(AppConstants.NotificationChannelId, Device.Channels.Keys);
        Assert.Equal(Device.Token, FcmTokenHolder.Token);
        Assert.False(Phone.Page.FindByName<ActivityIndicator>("LoadingIndicator").IsVisible);
        // EvaluateJavascript gives JSON text, so a set flag reads as true and an unset one as
        // null.
        Assert.Equal("true", Phone.WebView.EvaluateJavascript("window.isNativeApp"));

        Phone.Go("/Tasks");
        Assert.Equal(AppConstants.WebAppBaseUrl + "/Tasks", Phone.WebView.Url);
        // Each load builds a new script engine, so the flag must be set again on every page.
        Assert.Equal("true", Phone.WebView.EvaluateJavascript("window.isNativeApp"));
    }

    [Fact]
    public void SignInSettings_AreOnThePlatformWebView()
    {
        Phone.Start();
        var settings = Phone.WebView.Settings;
        // The site logs each request's user agent; the Pixel 8 agent must replace the web view's
        // default Android 14 wv one before the first GET.
        Assert.True(Phone.Logged("GET / [Mozilla/5.0 (Linux; Android 14; Pixel 8)"));
        Assert.True(settings.JavaScriptEnabled && settings.DomStorageEnabled && Phone.WebView.AcceptThirdPartyCookies);
        Assert.Equal(Android.Webkit.MixedContentHandling.AlwaysAllow, settings.MixedContentMode);
    }

    [Fact]
    public void AppSchemeNavigation_IsCancelled()
    {
        Phone.Start();
        Phone.Go("gorevapp://other");
        Assert.True(Phone.Logged("gorevapp://other cancelled by the app"));
        Assert.Equal(AppConstants.WebAppBaseUrl, Phone.WebView.Url);
    }
}

public class TokenAndReminderTests
{
    /// <summary>
    /// One event per day offset d: id d + 100, title Ed, a description only for d = 2, starting d
    /// days from now.
    /// </summary>
    private static string Events(params int[] days) => JsonSerializer.Serialize(days.Select(d => new
    {
        eventId = d + 100, baslik = $"E{d}", aciklama = d == 2 ? "Oda 3" : null, baslangicTarihi = DateTime.Now.AddDays(d),
    }));

    [Fact]
    public void Token_IsRegistered_ExceptOnLoginAndRegisterPages()
    {
        Phone.Start();
        Assert.True(Phone.Logged($"site: token {Device.Token} (android)"));

        foreach (var page in new[] { "/Account/Login", "/Account/Register" })
        {
            Phone.Go(page);
            Assert.True(Phone.Logged("loaded") && !Phone.Logged("register-token"));
        }
    }

    [Fact]
    public void Reminders_AreScheduledForUpcomingEventsWithin30Days()
    {
        File.WriteAllText($"{Phone.SiteDir}/events.json", Events(-1, 2, 5, 40));
        Phone.Start();
        // Day -1 is past and day 40 beyond 30 days, leaving events 102 and 105; the asserts show
        // reminder ids one above event ids.
        Assert.Equal([103, 106], Device.Scheduled.Keys.Order());
        Assert.Equal(("⏰ E2", "Oda 3"), (Device.Scheduled[103].Title, Device.Scheduled[103].Description));
        Assert.Equal("Etkinliğiniz başlamak üzere.", Device.Scheduled[106].Description);
        Assert.Equal(AppConstants.NotificationChannelId, Device.Scheduled[106].Android.ChannelId);
    }

    [Fact]
    public void Reminders_SkipPastAndFarEvents_AndSyncAtMostOnceAMinute()
    {
        // A lone [ makes the site's event listing fail, so the start-up sync schedules nothing.
        File.WriteAllText($"{Phone.SiteDir}/events.json", "[");
        Phone.Start();
        File.WriteAllText($"{Phone.SiteDir}/events.json", Events(2));
        Phone.Go("/Tasks");
        Assert.Empty(Device.Scheduled);
        // Moving the private _lastSyncTime 61 seconds back opens the next sync; the test depends
        // on that field's name.
        typeof(MainPage).GetField("_lastSyncTime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Phone.Page, DateTime.Now.AddSeconds(-61));
        Phone.Go("/Home");
        Assert.Equal([103], Device.Scheduled.Keys);

        // The JSON is serialized again so it lands in the script as a string literal; of days -1,
        // 29 and 31 only 29 qualifies, as event 129.
        Phone.WebView.EvaluateJavascript($"sessionStorage.setItem('_mobileEvents', {JsonSerializer.Serialize(Events(-1, 29, 31))})");
        Phone.Go("gorevapp://events-ready");
        Assert.Equal([103, 130], Device.Scheduled.Keys.Order());
    }
}

public class PushTests
{
    [Fact]
    public void Push_IsShown_AndItsTapOpensTheLink()
    {
        Phone.Start();
        Device.Push("Görev atandı", "Rapor hazırla", "/Tasks/Details/7");
        Device.Push(null, null, null);
        Device.Idle();
        Assert.Equal(["Görev atandı", "Bildirim"], Device.Shade.Select(n => n.Title));

        // Tap counts from 1 in shade order, so this opens the first push's relative link under the
        // base URL.
        Device.Tap(1);
        Device.Idle();
        Assert.Equal(AppConstants.WebAppBaseUrl + "/Tasks/Details/7", Phone.WebView.Url);
    }

    [Theory]
    [InlineData("/Events", "/Events")]
    [InlineData("@localhost:5099", "")]
    public void ColdStart_WithUrl_OpensTheLink(string url, string path)
    {
        Phone.Start(new Intent().PutExtra("url", url));
        Assert.Equal(AppConstants.WebAppBaseUrl + path, Phone.WebView.Url);
    }

    [Fact]
    public void RefreshedToken_IsKept_AndRegistered()
    {
        Phone.Start();
        Device.NewToken("abc123");
        Device.Idle();
        Assert.Equal("abc123", FcmTokenHolder.Token);

        Phone.Go("/Home");
        Assert.True(Phone.Logged("site: token abc123 (android)"));
    }
}

public class UpdateTests
{
    private static readonly string Download = Path.Combine(Device.CacheDir, "gts-update.apk");

    private static void Offer(string manifest, string certificate = "debug.cert")
    {
        File.Copy(Device.Pack(manifest, certificate), $"{Phone.SiteDir}/app.apk", true);
        File.Delete(Download);
    }

    [Fact]
    public void Update_WhenAccepted_StartsTheInstaller()
    {
        Offer(Phone.Manifest(2));
        Phone.Start(accept: true);
        Phone.Until(() => Phone.Logged("start: android.intent.action.VIEW "
            + "content://com.gorevtakipsistemi.mobile.fileprovider/cache/gts-update.apk application/vnd.android.package-archive"));
    }

    [Theory]
    [InlineData("com.gorevtakipsistemi.mobile", "AndroidManifest.xml")]
    [InlineData("com.example.other", "debug.cert")]
    public void Update_FromAnotherSignerOrPackage_IsDeleted(string package, string certificate)
    {
        Offer(Phone.Manifest(2, package), certificate);
        Phone.Start(accept: true);
        Phone.Until(() => Phone.Logged("dialog: Hata | Guncelleme indirilemedi: Indirilen paket bu uygulamanin imzasiyla eslesmiyor."));
        Assert.False(Phone.Logged("start:"));
        Assert.False(File.Exists(Download));
    }

    [Theory]
    [InlineData(2, true)]
    [InlineData(1, false)]
    public void Update_NotNewerOrDeclined_IsNotDownloaded(int installed, bool accept)
    {
        Offer(Phone.Manifest(2));
        Phone.Start(manifest: Phone.Manifest(installed), accept: accept);
        Thread.Sleep(1000);
        Assert.Equal(!accept, Phone.Logged("dialog: Guncelleme Mevcut"));
        Assert.False(Phone.Logged("GET /downloads"));
    }
}
