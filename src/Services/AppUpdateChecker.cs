/*
 * Checks the server's version endpoint once per app run. When it reports a higher integer build
 * than the installed one, it asks the user and then downloads the APK into the cache directory.
 * Before the installer is launched, the downloaded archive must carry the same package name and
 * signer set as the installed app. Otherwise the file is deleted and the failure surfaces as an
 * error alert. Failures before the prompt are only written to debug output.
 */
using System.Text.Json.Serialization;

namespace GorevTakipSistemi.Mobile.Services;

public class AppUpdateChecker
{
    private static readonly string VersionCheckUrl = AppConstants.WebAppBaseUrl + "/api/app/version";
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly System.Text.Json.JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };
    private bool _checkedInThisRun;

    public async Task CheckAndPromptAsync()
    {
        if (_checkedInThisRun) return;
        // Set before the request, so a failed or declined check is not retried until the process
        // restarts.
        _checkedInThisRun = true;
        try
        {
            var resp = await Http.GetAsync(VersionCheckUrl);
            if (!resp.IsSuccessStatusCode) return;

            var json = await resp.Content.ReadAsStringAsync();
            var info = System.Text.Json.JsonSerializer.Deserialize<VersionInfo>(json, JsonOpts);
            if (info is null) return;

            // ASP.NET Core: API cevabı { latestVersion: 1, latestVersionName: "1.0.0", apkUrl: "..." }

            if (!int.TryParse(AppInfo.Current.BuildString, out var currentBuild)) return;

            // Example: an installed BuildString of "12" with a latestVersion of 13 prompts the
            // user, while 12 or a missing value (0) returns silently. A non-numeric BuildString
            // ends the check earlier.
            if (info.LatestVersion <= currentBuild) return;

            bool confirm = await Application.Current!.Windows[0].Page!.DisplayAlert(
                "Guncelleme Mevcut",
                $"Yeni surum: {info.LatestVersionName}\n\n{info.ReleaseNotes}\n\nSimdi guncellensin mi?",
                "Guncelle", "Sonra");

            if (!confirm) return;

            await DownloadAndInstallAsync(info.ApkUrl);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[Update] Kontrol hatasi: {ex.Message}");
        }
    }

    private async Task DownloadAndInstallAsync(string apkUrl)
    {
        try
        {
            var cacheDir = FileSystem.CacheDirectory;
            var apkPath = Path.Combine(cacheDir, "gts-update.apk");
            // ResponseHeadersRead streams the body into the file instead of buffering it whole;
            // File.Create overwrites any earlier gts-update.apk.
            using (var resp = await Http.GetAsync(apkUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                resp.EnsureSuccessStatusCode();
                await using var fs = File.Create(apkPath);
                await resp.Content.CopyToAsync(fs);
            }

            InstallApkAndroid(apkPath);
        }
        catch (Exception ex)
        {
            await Application.Current!.Windows[0].Page!.DisplayAlert("Hata", $"Guncelleme indirilemedi: {ex.Message}", "Tamam");
        }
    }

    private static void InstallApkAndroid(string apkPath)
    {
        var context = Android.App.Application.Context;
        if (!MatchesInstalledApp(context, apkPath))
        {
            File.Delete(apkPath);
            // Thrown into DownloadAndInstallAsync's catch, which shows the message in the error
            // alert.
            throw new InvalidOperationException("Indirilen paket bu uygulamanin imzasiyla eslesmiyor.");
        }
        var file = new Java.IO.File(apkPath);
        // GetUriForFile needs a FileProvider registered under this authority that covers the cache
        // directory; the installer gets read access through the flag below.
        var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);

        var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
        intent.SetDataAndType(uri, "application/vnd.android.package-archive");
        // NewTask is needed because the activity is started from the application context rather
        // than from an activity.
        intent.AddFlags(Android.Content.ActivityFlags.NewTask);
        intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
        context.StartActivity(intent);
    }

    private static bool MatchesInstalledApp(Android.Content.Context context, string apkPath)
    {
        var pm = context.PackageManager;
        var packageName = context.PackageName;
        if (pm is null || string.IsNullOrEmpty(packageName)) return false;

        var flags = OperatingSystem.IsAndroidVersionAtLeast(28)
            ? Android.Content.PM.PackageInfoFlags.SigningCertificates
            : Android.Content.PM.PackageInfoFlags.Signatures;
        var archive = pm.GetPackageArchiveInfo(apkPath, flags);
        if (archive is null || archive.PackageName != packageName) return false;

        var expected = SignerKeys(pm.GetPackageInfo(packageName, flags));
        var actual = SignerKeys(archive);
        // A non-empty expected set is required so two empty sets never count as a match. SetEquals
        // compares every signer, so an extra or missing signer fails.
        return expected.Count > 0 && expected.SetEquals(actual);
    }

    private static HashSet<string> SignerKeys(Android.Content.PM.PackageInfo? info)
    {
        // On API 28 and later this reads the current signers from SigningInfo; older versions use
        // the Signatures array, matching the flag the caller chose.
        IEnumerable<Android.Content.PM.Signature>? signers = OperatingSystem.IsAndroidVersionAtLeast(28)
            ? info?.SigningInfo?.GetApkContentsSigners()
            : info?.Signatures;
        return new HashSet<string>((signers ?? Enumerable.Empty<Android.Content.PM.Signature>())
            .Select(s => Convert.ToBase64String(s.ToByteArray() ?? Array.Empty<byte>())));
    }

    // ── Iç tipler ──────────────────────────────────────────────────────────

    private class VersionInfo
    {
        [JsonPropertyName("latestVersion")] public int LatestVersion { get; set; }
        [JsonPropertyName("latestVersionName")] public string LatestVersionName { get; set; } = "";
        [JsonPropertyName("apkUrl")] public string ApkUrl { get; set; } = "";
        [JsonPropertyName("releaseNotes")] public string ReleaseNotes { get; set; } = "";
    }
}
