// Stand-in for Android.App.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App;

public sealed class ApplicationAttribute : Attribute;

public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

public sealed class ServiceAttribute : Attribute
{
    public bool Exported { get; set; }
}

public sealed class IntentFilterAttribute(string[] actions) : Attribute;

public class Application : Context
{
    public static Context Context { get; private set; } = null!;

    public virtual void OnCreate() => Context = this;
}

public class Activity : Context
{
    public Intent? Intent { get; set; }

    protected virtual void OnCreate(Bundle? savedInstanceState) => Device.Log($"activity: {GetType().Name} created");

    protected virtual void OnNewIntent(Intent? intent) => Device.Log($"activity: new intent {intent?.GetStringExtra("url")}");

    /// <summary>
    /// Only logs; Android asks the user and reports back.
    /// </summary>
    public void RequestPermissions(string[] permissions, int requestCode) => Device.Log($"permission: {string.Join(", ", permissions)}");

    internal void Create(Intent intent)
    {
        Intent = intent;
        OnCreate(null);
    }

    internal void NewIntent(Intent intent) => OnNewIntent(intent);
}

public class Service : Context;

public enum NotificationImportance { High }

public class NotificationChannel(string id, string name, NotificationImportance importance)
{
    public string Id => id;
    public string Name => name;
    public string? Description { get; set; }
}

public class Notification
{
    public string? Title { get; internal set; }
    public string? Text { get; internal set; }
    public PendingIntent? ContentIntent { get; internal set; }
}

[Flags]
public enum PendingIntentFlags { Immutable = 1, UpdateCurrent = 2 }

public class PendingIntent(Intent intent)
{
    public Intent Intent => intent;

    /// <summary>
    /// Ignores request code and flags, which Android uses to match existing pending intents.
    /// </summary>
    public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);
}

public class NotificationManager
{
    public void CreateNotificationChannel(NotificationChannel channel) => Device.AddChannel(channel.Id, channel.Name);

    /// <summary>
    /// Ignores the id; Android replaces a notification posted under the same id.
    /// </summary>
    public void Notify(int id, Notification notification)
    {
        Device.Shade.Add(notification);
        Device.Log($"shade: {Device.Shade.Count}. {notification.Title} | {notification.Text}");
    }
}
