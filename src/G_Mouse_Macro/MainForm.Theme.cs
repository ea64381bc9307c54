using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace G_Mouse_Macro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Colours, fonts and shapes shared by the window and its controls, and the strings of the
        /// active language.
        /// </summary>
        internal static class Theme
        {
            public static readonly Color Crust = Color.FromArgb(11, 17, 32);
            public static readonly Color Mantle = Color.FromArgb(15, 23, 42);
            public static readonly Color Bg = Color.FromArgb(15, 23, 42);
            public static readonly Color BgDeep = Color.FromArgb(10, 15, 28);
            public static readonly Color BgRaised = Color.FromArgb(30, 41, 59);
            public static readonly Color Card = Color.FromArgb(20, 28, 46);
            public static readonly Color CardBack = Color.FromArgb(24, 33, 52);
            public static readonly Color CardAlt = Color.FromArgb(17, 24, 39);
            public static readonly Color Surface = Color.FromArgb(30, 41, 59);
            public static readonly Color Field = Color.FromArgb(15, 23, 42);
            public static readonly Color Border = Color.FromArgb(41, 52, 73);
            public static readonly Color Line = Color.FromArgb(71, 85, 105);
            public static readonly Color Bright = Color.FromArgb(248, 250, 252);
            public static readonly Color Text = Color.FromArgb(235, 240, 247);
            public static readonly Color TextColor = Color.FromArgb(226, 232, 240);
            public static readonly Color TextPri = Color.FromArgb(226, 232, 240);
            public static readonly Color TextSecondary = Color.FromArgb(203, 213, 225);
            public static readonly Color TextTertiary = Color.FromArgb(148, 163, 184);
            public static readonly Color TextMuted = Color.FromArgb(100, 116, 139);
            public static readonly Color MutedText = Color.FromArgb(100, 116, 139);
            public static readonly Color Muted = Color.FromArgb(51, 65, 85);
            public static readonly Color Label = Color.FromArgb(148, 163, 184);
            public static readonly Color SubSoft = Color.FromArgb(100, 116, 139);
            public static readonly Color Ion = Color.FromArgb(59, 130, 246);
            public static readonly Color IonLight = Color.FromArgb(147, 197, 253);
            public static readonly Color Primary = Color.FromArgb(37, 99, 235);
            public static readonly Color Success = Color.FromArgb(34, 197, 94);
            public static readonly Color Warning = Color.FromArgb(217, 119, 6);
            public static readonly Color Danger = Color.FromArgb(239, 68, 68);

            public static readonly Font UiFont = new Font(AppFonts.PrimaryFont, 10f);
            public static readonly Font BodyFont = new Font(AppFonts.PrimaryFont, 9.5f);
            public static readonly Font LabelFont = new Font(AppFonts.PrimaryFont, 10f, FontStyle.Bold);
            public static readonly Font SmallFont = new Font(AppFonts.PrimaryFont, 8.5f);
            public static readonly Font TitleFont = new Font(AppFonts.PrimaryFont, 12f, FontStyle.Bold);
            public static readonly Font HeaderFont = new Font(AppFonts.PrimaryFont, 11f, FontStyle.Bold);
            public static readonly Font BrandFont = new Font(AppFonts.PrimaryFont, 13f, FontStyle.Bold);
            public static readonly Font InputFont = new Font(AppFonts.PrimaryFont, 9.5f);
            public static readonly Font SubFont = new Font(AppFonts.PrimaryFont, 9f);

            /// <summary>
            /// The active language's strings. A key with no entry is shown as itself.
            /// </summary>
            public static Dictionary<string, string> Strings = new Dictionary<string, string>();

            public static string Loc(string key)
            {
                return key != null && Strings.TryGetValue(key, out string value) ? value : key;
            }

            /// <summary>
            /// Keeps the colour and scales its alpha, so 0.22 of an opaque colour gives alpha 56.
            /// </summary>
            public static Color Fade(Color color, float amount)
            {
                return Color.FromArgb((int)(color.A * amount), color);
            }

            public static GraphicsPath RoundedPath(RectangleF r, float radius)
            {
                return RoundedPath(r, radius, radius);
            }

            /// <summary>
            /// A rectangle whose top corners have one radius and bottom corners another.
            /// </summary>
            public static GraphicsPath RoundedPath(RectangleF r, float topRadius, float bottomRadius)
            {
                float side = Math.Min(r.Width, r.Height);
                float top = Math.Min(topRadius * 2f, side), bottom = Math.Min(bottomRadius * 2f, side);
                var path = new GraphicsPath();
                path.AddArc(r.X, r.Y, top, top, 180f, 90f);
                path.AddArc(r.Right - top, r.Y, top, top, 270f, 90f);
                path.AddArc(r.Right - bottom, r.Bottom - bottom, bottom, bottom, 0f, 90f);
                path.AddArc(r.X, r.Bottom - bottom, bottom, bottom, 90f, 90f);
                path.CloseFigure();
                return path;
            }
        }
    }
}
