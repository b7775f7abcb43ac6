// The phone: installs and starts the app, and turns the user's commands into what Android delivers.
using Android;
using Android.Content;

// After reading --url and --answer, takes commands line by line until quit, letting the main
// thread go idle after each.
var url = Option("--url");
Device.Accept = Option("--answer") == "accept";
// run from the repository's root
Device.Install(Device.Pack("src/Platforms/Android/AndroidManifest.xml", "stubs/Phone/debug.cert"), typeof(GorevTakipSistemi.Mobile.MainApplication).Assembly);
Device.Launch(url is null ? null : new Intent().PutExtra("url", url));
Device.Idle();

while (Console.ReadLine() is { } line && line != "quit")
{
    var argument = line.Split(' ', 2).ElementAtOrDefault(1) ?? "";
    var parts = argument.Split('|').Select(p => p == "" ? null : p).ToArray();
    switch (line.Split(' ')[0])
    {
        case "go": Device.WebView!.Navigate(argument); break;
        case "push": Device.Push(parts[0], parts.ElementAtOrDefault(1), parts.ElementAtOrDefault(2)); break;
        case "tap": Device.Tap(int.Parse(argument)); break;
        case "token": Device.NewToken(argument); break;
        case "shade":
            Device.Post(() =>
            {
                foreach (var n in Device.Shade) Console.WriteLine($"shown: {n.Title} | {n.Text}");
                foreach (var r in Device.Scheduled.Values) Console.WriteLine($"scheduled: #{r.NotificationId} {r.Schedule.NotifyTime:g} {r.Title} | {r.Description}");
            });
            break;
    }
    Device.Idle();
}

string? Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
