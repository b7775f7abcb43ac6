/*
 * Turns the upcoming-events JSON read from the WebView into one-shot local reminders at each
 * event's start time, on the shared channel. Only events starting within the next 30 days are
 * scheduled.
 */
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using System.Text.Json.Serialization;

namespace GorevTakipSistemi.Mobile.Services;

public class NotificationScheduler
{
    private static readonly System.Text.Json.JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public async Task ScheduleAsync(string eventsJson)
    {
        try
        {
            var events = System.Text.Json.JsonSerializer.Deserialize<List<MobileEventDto>>(eventsJson, JsonOpts);
            if (events is null || events.Count == 0) return;

            var now = DateTime.Now;

            foreach (var evt in events)
            {
                // Compared with local DateTime.Now: at 09:00, an event at 08:30 is skipped, and so
                // is one 31 days ahead.
                if (evt.BaslangicTarihi <= now) continue; // geçmiş etkinlikler atla
                if (evt.BaslangicTarihi > now.AddDays(30)) continue; // max 30 gün ileri

                // Maps the event ID to a positive notification ID, so the same event always gets
                // the same ID: 42 gives 43, -5 gives 6, and 0 gives 1.
                var notificationId = Math.Abs(evt.EventId % (int.MaxValue - 1)) + 1;

                var request = new NotificationRequest
                {
                    NotificationId = notificationId,
                    Title = "⏰ " + evt.Baslik,
                    Description = string.IsNullOrWhiteSpace(evt.Aciklama)
                        ? "Etkinliğiniz başlamak üzere."
                        : evt.Aciklama,
                    CategoryType = NotificationCategoryType.Reminder,
                    Sound = AppConstants.NotificationSound,
                    Schedule = new NotificationRequestSchedule
                    {
                        NotifyTime = evt.BaslangicTarihi,
                        RepeatType = NotificationRepeat.No
                    },
                    Android = new AndroidOptions
                    {
                        ChannelId = AppConstants.NotificationChannelId,
                        Priority = AndroidPriority.High,
                        VisibilityType = AndroidVisibilityType.Public,
                        LaunchAppWhenTapped = true,
                    },

                };

                // Any exception here ends the loop, so events after a failing one are not
                // scheduled in that pass.
                await LocalNotificationCenter.Current.Show(request);
            }

        }
        catch (Exception ex)
        {
            // Hata yalnızca debug çıktısına yazılır
            System.Diagnostics.Debug.WriteLine($"Bildirim zamanlama hatası: {ex.Message}");
        }
    }
}

/// <summary>
/// Shape of each element of the events JSON list; property names match case-insensitively through
/// JsonOpts.
/// </summary>
public class MobileEventDto
{
    public int EventId { get; set; }
    public string Baslik { get; set; } = string.Empty;
    public string? Aciklama { get; set; }
    public DateTime BaslangicTarihi { get; set; }
}
