// Stand-in for Firebase Cloud Messaging on the device.
using Android;

namespace Firebase.Messaging;

public class FirebaseMessaging
{
    public static FirebaseMessaging Instance { get; } = new();

    /// <summary>
    /// Returns an already finished task; Firebase fetches the token asynchronously.
    /// </summary>
    public Android.Gms.Tasks.Task GetToken() => new(new Java.Lang.String(Device.Token));
}

public class FirebaseMessagingService : Android.App.Service
{
    public virtual void OnMessageReceived(RemoteMessage message) =>
        Device.Log($"fcm: message {string.Join(", ", message.Data)}");

    public virtual void OnNewToken(string token) => Device.Log($"fcm: new token {token}");
}

public class RemoteMessage(RemoteMessage.Notification? notification, IDictionary<string, string> data)
{
    public IDictionary<string, string> Data => data;

    public Notification? GetNotification() => notification;

    public class Notification(string? title, string? body)
    {
        public string? Title => title;
        public string? Body => body;
    }
}
