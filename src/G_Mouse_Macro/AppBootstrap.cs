using System.Windows.Forms;

namespace G_Mouse_Macro
{
    /// <summary>
    /// 애플리케이션 시각 스타일과 DPI 모드를 초기화한다.
    /// </summary>
    internal static class AppBootstrap
    {
        /// <summary>
        /// Must run before any window is created, which is why Main calls it first.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
        }
    }
}
