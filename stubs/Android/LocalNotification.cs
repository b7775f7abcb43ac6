// Stand-in for Plugin.LocalNotification, which NuGet does not serve here.
using Android;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Plugin.LocalNotification.AndroidOption;

namespace Plugin.LocalNotification;

public class LocalNotificationCenter
{
    public static LocalNotificationCenter Current { get; } = new();

    public static void CreateNotificationChannels(IList<NotificationChannelRequest> channelRequests)
    {
        foreach (var channel in channelRequests) Device.AddChannel(channel.Id, channel.Name);
    }

    /// <summary>
    /// Only records and logs the request and always returns true; the plugin posts the notification
    /// or schedules it.
    /// </summary>
    public Task<bool> Show(NotificationRequest request)
    {
        Device.Scheduled[request.NotificationId] = request;
        Device.Log($"scheduled: #{request.NotificationId} {request.Schedule.NotifyTime:g} {request.Title} | {request.Description} ({request.Android.ChannelId})");
        return Task.FromResult(true);
    }
}

public static class LocalNotificationExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder)
    {
        builder.Services.AddSingleton(LocalNotificationCenter.Current);
        return builder;
    }
}

public enum NotificationCategoryType { Reminder }

public enum NotificationRepeat { No }

public class NotificationRequestSchedule
{
    public DateTime? NotifyTime { get; set; }
    public NotificationRepeat RepeatType { get; set; }
}

public class NotificationRequest
{
    public int NotificationId { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public NotificationCategoryType CategoryType { get; set; }
    public string? Sound { get; set; }
    public NotificationRequestSchedule Schedule { get; set; } = new();
    public AndroidOptions Android { get; set; } = new();
}

public class NotificationChannelRequest
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public AndroidImportance Importance { get; set; }
    public string? Sound { get; set; }
    public bool EnableSound { get; set; }
    public bool EnableVibration { get; set; }
    public bool EnableLights { get; set; }
}
