// Stand-in for AndroidX.Core.Content: FileProvider.
using Android;
using Android.Content;

namespace AndroidX.Core.Content;

public static class FileProvider
{
    /// <summary>
    /// Unlike AndroidX, ignores the configured provider paths.
    /// </summary>
    public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
        new($"content://{authority}/cache/{Path.GetRelativePath(Device.CacheDir, file.Path)}");
}
