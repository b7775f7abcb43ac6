/*
 * Android entry activity: on creation it asks for notification permission, registers the reminder
 * channel, starts an FCM token fetch whose result lands in FcmTokenHolder, and forwards any "url"
 * extra of the launching intent to DeepLinkHolder. Because the activity is SingleTop, a later
 * notification tap on the running activity arrives through OnNewIntent and takes the same
 * deep-link path.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using GorevTakipSistemi.Mobile.Platforms.Android;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;

namespace GorevTakipSistemi.Mobile;

[Activity(
    Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    LaunchMode = LaunchMode.SingleTop,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Android 13+: POST_NOTIFICATIONS runtime izni iste (push + local bildirim için gerekli).
        if (OperatingSystem.IsAndroidVersionAtLeast(33))
        {
            // The request code 1001 only identifies the permission result; the request returns at
            // once, so the user's answer does not hold up the channel and token steps below.
            RequestPermissions(
                new[] { "android.permission.POST_NOTIFICATIONS" },
                1001);
        }

        // Bildirim kanalı oluştur (Android 8.0+)
        LocalNotificationCenter.CreateNotificationChannels(new List<NotificationChannelRequest>
        {
            new()
            {
                Id = AppConstants.NotificationChannelId,
                Name = AppConstants.NotificationChannelName,
                Description = "Görev etkinlikleri için hatırlatma bildirimleri",
                Importance = AndroidImportance.High,
                Sound = AppConstants.NotificationSound,
                EnableSound = true,
                EnableVibration = true,
                EnableLights = true,
            }
        });

        // FCM token'ı al (device token'ını web'e göndermek için)
        FetchFcmToken();
        HandleDeepLink(Intent);
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        // Replaces the stored intent so later reads of Intent see the newest launch data rather
        // than the one the activity was created with.
        Intent = intent;
        HandleDeepLink(intent);
    }

    private static void HandleDeepLink(Intent? intent)
    {
        var url = intent?.GetStringExtra("url");
        // Only app-relative paths such as "/Events/5" are forwarded, because MainPage prefixes
        // them with the web base URL; null or absolute values are dropped.
        if (url?.StartsWith('/') == true) DeepLinkHolder.Push(url);
    }

    private void FetchFcmToken()
    {
        try
        {
            Firebase.Messaging.FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new TokenListener());
        }
        catch (Exception)
        {
            // Firebase henüz init edilmediyse sessizce geç
        }
    }

    private class TokenListener : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
    {
        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            if (task.IsSuccessful)
            {
                var token = task.Result as Java.Lang.String;
                if (token != null)
                    FcmTokenHolder.Token = token.ToString();
            }
        }
    }
}
