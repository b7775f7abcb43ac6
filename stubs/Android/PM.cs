// Stand-in for Android.Content.PM over stand-in APKs: zips of AndroidManifest.xml and META-INF/CERT.RSA.
using System.IO.Compression;
using System.Xml.Linq;

namespace Android.Content.PM;

public enum LaunchMode { SingleTop }

[Flags]
public enum ConfigChanges { Orientation = 1, ScreenLayout = 2, UiMode = 4, ScreenSize = 8, SmallestScreenSize = 16, Density = 32 }

public enum PackageInfoFlags { Signatures, SigningCertificates }

public class PackageManager
{
    public PackageInfo? GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags) => PackageInfo.Read(archiveFilePath);

    /// <summary>
    /// Knows only the one installed package and ignores flags; Android answers for any installed
    /// package and fills signatures only when asked.
    /// </summary>
    public PackageInfo? GetPackageInfo(string packageName, PackageInfoFlags flags) =>
        Device.Installed?.PackageName == packageName ? Device.Installed : null;

    /// <summary>
    /// The intent carries only the MAIN action, without the launcher category or component Android
    /// sets.
    /// </summary>
    public Intent? GetLaunchIntentForPackage(string packageName) =>
        GetPackageInfo(packageName, 0) is null ? null : new Intent("android.intent.action.MAIN");
}

public class PackageInfo
{
    public string? PackageName { get; init; }
    public long VersionCode { get; init; }
    public string? VersionName { get; init; }
    public Signature[]? Signatures { get; init; }
    public SigningInfo? SigningInfo { get; init; }

    // null when the file is not a stand-in APK
    internal static PackageInfo? Read(string apk)
    {
        try
        {
            using var zip = ZipFile.OpenRead(apk);
            using var certificate = new MemoryStream();
            zip.GetEntry("META-INF/CERT.RSA")!.Open().CopyTo(certificate);
            var manifest = XElement.Load(zip.GetEntry("AndroidManifest.xml")!.Open());
            XNamespace android = "http://schemas.android.com/apk/res/android";
            Signature[] signers = [new(certificate.ToArray())];
            return new PackageInfo
            {
                PackageName = (string?)manifest.Attribute("package"),
                VersionCode = (long)manifest.Attribute(android + "versionCode")!,
                VersionName = (string?)manifest.Attribute(android + "versionName"),
                Signatures = signers,
                SigningInfo = new SigningInfo(signers),
            };
        }
        catch
        {
            return null;
        }
    }
}

public class Signature(byte[] bytes)
{
    public byte[]? ToByteArray() => bytes;
}

public class SigningInfo(Signature[] signers)
{
    public Signature[]? GetApkContentsSigners() => signers;
}
