/*
 * Receives FCM messages and turns each one into a system notification whose tap reopens the app's
 * launch activity. Any "url" data value rides along as an intent extra, which MainActivity
 * forwards to DeepLinkHolder. New tokens are stored in FcmTokenHolder for MainPage to post to the
 * backend.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using AndroidX.Core.App;

namespace GorevTakipSistemi.Mobile.Platforms.Android;

[Service(Exported = false)]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class MyFirebaseMessagingService : FirebaseMessagingService
{
    public const string ChannelId = AppConstants.NotificationChannelId;
    public const string ChannelName = "Etkinlik & Bildirimler";

    public override void OnMessageReceived(RemoteMessage message)
    {
        base.OnMessageReceived(message);

        var title = message.GetNotification()?.Title ?? "Bildirim";
        var body = message.GetNotification()?.Body ?? "";
        string? url = null;
        if (message.Data?.TryGetValue("url", out var u) == true) url = u;

        ShowNotification(title, body, url);
    }

    public override void OnNewToken(string token)
    {
        base.OnNewToken(token);
        FcmTokenHolder.Token = token;
    }

    private void ShowNotification(string title, string body, string? url = null)
    {
        var manager = (NotificationManager?)GetSystemService(NotificationService);
        if (manager is null) return;

        // Android 8.0+ için channel oluştur
        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            // Shares its ID with the channel MainActivity creates, so reminders and pushes land in
            // one channel.
            var channel = new NotificationChannel(ChannelId, ChannelName, NotificationImportance.High)
            {
                Description = "Gorev ve etkinlik bildirimleri"
            };
            manager.CreateNotificationChannel(channel);
        }

        var intent = PackageManager?.GetLaunchIntentForPackage(PackageName ?? "");
        intent?.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
        if (!string.IsNullOrEmpty(url) && intent != null) intent.PutExtra("url", url);
        // A fresh request code per notification keeps each PendingIntent separate, so
        // UpdateCurrent cannot overwrite an earlier notification's url extra.
        var requestCode = new Random().Next(1, int.MaxValue);
        var pendingIntent = PendingIntent.GetActivity(this, requestCode, intent!, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

        var builder = new NotificationCompat.Builder(this, ChannelId)
            .SetContentTitle(title)
            .SetContentText(body)
            .SetSmallIcon(Resource.Mipmap.appicon)
            .SetAutoCancel(true)
            .SetPriority(NotificationCompat.PriorityHigh)
            .SetContentIntent(pendingIntent);

        // Random IDs between 1000 and 99998 let several pushes stay visible side by side instead
        // of replacing one another.
        manager.Notify(new Random().Next(1000, 99999), builder.Build());
    }
}

/// <summary>
/// Process-wide token slot written by MainActivity's token listener and by OnNewToken, and read by
/// MainPage on each page load.
/// </summary>
public static class FcmTokenHolder
{
    public static string? Token { get; set; }
}
