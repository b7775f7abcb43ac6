// Stand-in for Plugin.LocalNotification.AndroidOption.
namespace Plugin.LocalNotification.AndroidOption;

public enum AndroidImportance { High }

public enum AndroidPriority { High }

public enum AndroidVisibilityType { Public }

public class AndroidOptions
{
    public string? ChannelId { get; set; }
    public AndroidPriority Priority { get; set; }
    public AndroidVisibilityType VisibilityType { get; set; }
    public bool LaunchAppWhenTapped { get; set; }
}
