// Stand-in for AndroidX.Core.App: the notification builder.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App;

public static class NotificationCompat
{
    public const int PriorityHigh = 1;

    public class Builder(Context context, string channelId)
    {
        private readonly Notification _notification = new();

        public Builder SetContentTitle(string? title) { _notification.Title = title; return this; }
        public Builder SetContentText(string? text) { _notification.Text = text; return this; }
        /// <summary>
        /// Icon, auto-cancel and priority are ignored here; AndroidX sets them on the notification.
        /// </summary>
        public Builder SetSmallIcon(int icon) => this;
        public Builder SetAutoCancel(bool autoCancel) => this;
        public Builder SetPriority(int priority) => this;
        public Builder SetContentIntent(PendingIntent? intent) { _notification.ContentIntent = intent; return this; }
        public Notification Build() => _notification;
    }
}
