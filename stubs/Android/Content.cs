// Stand-in for Android.Content: the context, and intents.
using Android.Content.PM;

namespace Android.Content;

public class Context
{
    public const string NotificationService = "notification";

    public PackageManager? PackageManager { get; } = new();
    public string? PackageName => Device.Installed?.PackageName;

    /// <summary>
    /// Answers only the notification service; other services give null here, unlike Android.
    /// </summary>
    public object? GetSystemService(string name) => name == NotificationService ? new App.NotificationManager() : null;

    /// <summary>
    /// Only logs the intent; nothing is started, unlike Android.
    /// </summary>
    public void StartActivity(Intent intent) => Device.Log($"start: {intent.Action} {intent.Data} {intent.Type}");
}

[Flags]
public enum ActivityFlags { GrantReadUriPermission = 1, ClearTop = 2, NewTask = 4, SingleTop = 8 }

public class Intent(string? action = null)
{
    public const string ActionView = "android.intent.action.VIEW";
    private readonly Dictionary<string, string?> _extras = [];

    public string? Action => action;
    public ActivityFlags Flags { get; private set; }
    public Net.Uri? Data { get; private set; }
    public string? Type { get; private set; }

    public string? GetStringExtra(string name) => _extras.GetValueOrDefault(name);

    public Intent PutExtra(string name, string? value)
    {
        _extras[name] = value;
        return this;
    }

    public Intent AddFlags(ActivityFlags flags)
    {
        Flags |= flags;
        return this;
    }

    public void SetDataAndType(Net.Uri? data, string? type)
    {
        Data = data;
        Type = type;
    }
}
