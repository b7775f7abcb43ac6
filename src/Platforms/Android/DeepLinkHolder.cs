/*
 * Hands deep-link paths to a live subscriber, or keeps the latest one pending until Consume reads
 * and clears it when nobody listens.
 */
namespace GorevTakipSistemi.Mobile.Platforms.Android;

public static class DeepLinkHolder
{
    private static string? _pending;
    public static event Action<string>? UrlReceived;

    public static void Push(string url)
    {
        _pending = UrlReceived is null ? url : null;
        UrlReceived?.Invoke(url);
    }

    public static string? Consume()
    {
        var u = _pending;
        _pending = null;
        return u;
    }
}
