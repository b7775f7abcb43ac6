namespace GorevTakipSistemi.Mobile;

/// <summary>
/// Tek kaynaktan uygulama sabitleri. WebView URL, bildirim kanalı, sound
/// name, native scheme.
/// </summary>
public static class AppConstants
{
    /// <summary>Web sitenin production URL'i (WEB_APP_BASE_URL ile değişir).</summary>
    public static readonly string WebAppBaseUrl =
        Environment.GetEnvironmentVariable("WEB_APP_BASE_URL") ?? "https://tasks.app.example";

    /// <summary>Android 13+ POST_NOTIFICATIONS ve lokal bildirim için kanal ID'si (MainActivity + MyFirebaseMessagingService aynı kanalı paylaşır).</summary>
    public const string NotificationChannelId = "gorev_etkinlik_channel";
    /// <summary>
    /// MyFirebaseMessagingService creates this same channel ID under a different name. The label
    /// users see depends on which side created or updated the channel last.
    /// </summary>
    public const string NotificationChannelName = "Etkinlik Hatırlatmaları";

    /// <summary>Web JS → native bridge için özel URL scheme. "gorevapp://events-ready" gerçek gidilebilen URL değil; OnNavigating'de cancel ederek native'e push.</summary>
    public const string NativeScheme = "gorevapp";

    /// <summary>Bildirim ses dosyası adı.</summary>
    public const string NotificationSound = "notification_sound";
}
