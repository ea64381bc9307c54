/*
 * Shows a notification-area icon whose context menu and double-click raise three events (open,
 * toggle, exit) for the owner to handle. The tooltip is set at construction and by UpdateStatus,
 * both through ShortenTrayText; Dispose hides and releases the icon once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace G_Mouse_Macro.Core
{
    public class TrayIconManager : IDisposable
    {
        private readonly NotifyIcon _tray;
        private bool _disposed;

        public event System.Action ToggleRequested;
        public event System.Action OpenRequested;
        public event System.Action ExitRequested;

        /// <summary>
        /// appName must not be null, because ShortenTrayText reads its Length; a null appIcon falls
        /// back to the system application icon.
        /// </summary>
        public TrayIconManager(Icon appIcon, string appName)
        {
            var menu = new ContextMenuStrip();
            var openItem = new ToolStripMenuItem(GSafeObfuscate.Runtime.StringDecryptor.Get(1884));
            openItem.Click += (s, e) => OpenRequested?.Invoke();
            var hideItem = new ToolStripMenuItem(GSafeObfuscate.Runtime.StringDecryptor.Get(1885));
            hideItem.Click += (s, e) => ToggleRequested?.Invoke();
            var exitItem = new ToolStripMenuItem(GSafeObfuscate.Runtime.StringDecryptor.Get(1886));
            exitItem.Click += (s, e) => ExitRequested?.Invoke();
            menu.Items.Add(openItem);
            menu.Items.Add(hideItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(exitItem);

            _tray = new NotifyIcon
            {
                Icon = appIcon ?? SystemIcons.Application,
                Text = ShortenTrayText(appName),
                Visible = true,
                ContextMenuStrip = menu
            };
            _tray.DoubleClick += (s, e) => OpenRequested?.Invoke();
        }

        public void UpdateStatus(bool macroEnabled, string extra = "")
        {
            string state = macroEnabled ? GSafeObfuscate.Runtime.StringDecryptor.Get(1888) : GSafeObfuscate.Runtime.StringDecryptor.Get(1887);
            // The separator and extra are appended only when extra is not null or blank; otherwise
            // a fixed suffix follows the state.
            string text = state + (string.IsNullOrWhiteSpace(extra) ? GSafeObfuscate.Runtime.StringDecryptor.Get(92) : GSafeObfuscate.Runtime.StringDecryptor.Get(405) + extra);
            _tray.Text = ShortenTrayText(text);
        }

        public void ShowNotification(string title, string text)
        {
            // Any exception from the balloon is swallowed, so callers never see a failure.
            try
            {
                _tray.BalloonTipTitle = title;
                _tray.BalloonTipText = text;
                _tray.ShowBalloonTip(2500);
            }
            catch { }
        }

        private static string ShortenTrayText(string text)
        {
            // A 200-character text keeps its first 124 characters plus a fixed suffix.
            if (text.Length <= 127) return text;
            return text.Substring(0, 124) + GSafeObfuscate.Runtime.StringDecryptor.Get(90);
        }

        public void Dispose()
        {
            // The flag turns repeated calls into no-ops.
            if (_disposed) return;
            _disposed = true;
            try { _tray.Visible = false; _tray.Dispose(); } catch { }
        }
    }
}
