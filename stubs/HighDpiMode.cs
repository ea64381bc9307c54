// Stand-in for Application.SetHighDpiMode and HighDpiMode, which .NET's Windows Forms has and
// Mono's has not. On Mono the call changes nothing.
namespace System.Windows.Forms
{
    public enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled
    }

    public static class ApplicationHighDpiExtensions
    {
        extension(Application)
        {
            public static bool SetHighDpiMode(HighDpiMode highDpiMode)
            {
                return false;
            }
        }
    }
}
