// Stand-in for the app's generated Resource class.
namespace GorevTakipSistemi.Mobile;

public partial class Resource
{
    public static class Mipmap
    {
        public const int appicon = 0x7f0d0000;
    }
}
