/*
 * Paints two custom controls nested in the main form. The mouse diagram draws a shadowed body, a
 * wheel, two side buttons and five labelled chips with lead lines to their zones, and highlights
 * the zone whose index equals selectedIndex. The navigation button fades its hover and selection
 * looks in and out over timer ticks, using hoverLevel and activeLevel. Zone indices 0 to 4 must
 * mean the same zone in the highlight branches, the targets array, the chip rectangles and Labels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro
{
    public partial class MainForm : Form
    {
        private partial class MouseDiagram : Control
        {
            /// <summary>
            /// Read by chip index i. It must have at least as many entries as GetZoneRects returns,
            /// and its five entries match zones 0 to 4.
            /// </summary>
            private static readonly string[] Labels = {
                StringDecryptor.Get(288), StringDecryptor.Get(289), StringDecryptor.Get(290), StringDecryptor.Get(291), StringDecryptor.Get(292)
            };

            /// <summary>
            /// Paint order sets the layering: shadow, body, dividers, wheel, side buttons, lead
            /// lines, then chips. Each later item covers the earlier ones.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                float cx = HalfWidth;
                float topY = OriginY;
                RectangleF body = new RectangleF(cx - BodyWidth / 2f, topY, BodyWidth, BodyHeight);
                // Separates the two top buttons from the palm, 76 px below the top. The highlight
                // rectangles and both divider lines use it.
                float split = topY + 76f;

                using (GraphicsPath sp = new GraphicsPath())
                {
                    // The ellipse starts 6 px above body.Bottom and is 18 px tall, so 12 px of
                    // shadow show below the body.
                    sp.AddEllipse(cx - 58, body.Bottom - 6, 116, 18);
                    using (PathGradientBrush sb = new PathGradientBrush(sp))
                    { sb.CenterColor = Color.FromArgb(80, 0, 0, 0); sb.SurroundColors = new[] { Color.FromArgb(0, 0, 0, 0) }; g.FillPath(sb, sp); }
                }
                using (GraphicsPath top = CreateRoundedPath(body, BodyWidth / 2f, 44.8f))
                {
                    using (SolidBrush fill = new SolidBrush(Theme.Surface)) g.FillPath(fill, top);
                    // Clipping to the rounded body lets a plain rectangle highlight follow the
                    // curved top. Restoring the state before the outline keeps the outline and
                    // everything after it unclipped.
                    GraphicsState state = g.Save();
                    g.SetClip(top, CombineMode.Intersect);
                    using (SolidBrush active = new SolidBrush(Color.FromArgb(70, 255, 255, 255)))
                    {
                        // Zone 0 fills the left half and zone 1 fills the half starting at cx.
                        // Both are split - topY = 76 px tall.
                        if (selectedIndex == 0) g.FillRectangle(active, body.X, body.Y, BodyWidth / 2f, split - topY);
                        else if (selectedIndex == 1) g.FillRectangle(active, cx, body.Y, BodyWidth / 2f, split - topY);
                    }
                    g.Restore(state);
                    using (Pen outline = new Pen(Theme.Line, 1.6f)) g.DrawPath(outline, top);
                }

                // Draws a vertical line between the two top buttons from topY + 2 down to split,
                // then a horizontal line across the body inset 3 px from each side.
                using (Pen divider = new Pen(Color.FromArgb(150, 219, 234, 254), 1.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                { g.DrawLine(divider, cx, topY + 2, cx, split); g.DrawLine(divider, body.X + 3, split, body.Right - 3, split); }

                // A 12 by 36 wheel centred on cx, spanning topY + 14 to topY + 50.
                RectangleF wheel = new RectangleF(cx - 6, topY + 14, 12, 36);
                using (GraphicsPath wheelPath = Theme.RoundedPath(wheel, 6f))
                using (SolidBrush wheelFill = new SolidBrush(Color.White))
                {
                    // The glow is filled before the wheel, so it shows only as a halo: 7 px wider
                    // on each side and 5 px taller at each end.
                    if (selectedIndex == 2)
                    using (SolidBrush glow = new SolidBrush(Color.FromArgb(90, 255, 255, 255))) g.FillEllipse(glow, wheel.X - 7, wheel.Y - 5, wheel.Width + 14, wheel.Height + 10);
                    g.FillPath(wheelFill, wheelPath);
                    using (Pen tick = new Pen(Color.FromArgb(120, Theme.Line), 1.2f))
                        for (int i = 0; i < 3; i++) g.DrawLine(tick, wheel.X + 3, wheel.Y + 10 + i * 8, wheel.Right - 3, wheel.Y + 10 + i * 8);
                }

                // Side buttons start 4 px left of the body and are 9 px wide, so 5 px overlap it.
                // Zone 3 spans topY + 94 to 120, and zone 4 spans topY + 128 to 154.
                float sideX = body.X - 4;
                RectangleF leftSide = new RectangleF(sideX, topY + 94, 9, 26);
                RectangleF rightSide = new RectangleF(sideX, topY + 128, 9, 26);
                using (GraphicsPath leftPath = Theme.RoundedPath(leftSide, 3))
                using (GraphicsPath rightPath = Theme.RoundedPath(rightSide, 3))
                using (SolidBrush leftFill = new SolidBrush(selectedIndex == 3 ? Color.White : Theme.Line))
                using (SolidBrush rightFill = new SolidBrush(selectedIndex == 4 ? Color.White : Theme.Line))
                using (Pen sideOutline = new Pen(Color.FromArgb(140, 191, 219, 254), 1.2f))
                { g.FillPath(leftFill, leftPath); g.DrawPath(sideOutline, leftPath); g.FillPath(rightFill, rightPath); g.DrawPath(sideOutline, rightPath); }

                Rectangle[] chips = GetZoneRects();
                // targets[i] is where chip i's lead ends. The side targets sit at the vertical
                // middle of each side button: 94 + 13 = 107 and 128 + 13 = 141. With five entries,
                // more than five chips would index past the end.
                PointF[] targets = { new PointF(cx - 26, topY + 30), new PointF(cx + 26, topY + 30), new PointF(cx + 6, topY + 36), new PointF(sideX, topY + 107), new PointF(sideX, topY + 141) };
                using (Pen lead = new Pen(Color.FromArgb(90, 96, 165, 250), 1.2f))
                    for (int i = 0; i < chips.Length; i++)
                    {
                        // Each lead starts on the chip edge that faces the body: the right edge
                        // for chips left of cx, otherwise the left edge.
                        PointF start = new PointF(chips[i].X < cx ? chips[i].Right : chips[i].X, chips[i].Y + chips[i].Height / 2f);
                        g.DrawLine(lead, start, targets[i]);
                    }
                // Chips are drawn in a second loop after every lead, so the line ends sit under
                // the chips.
                for (int i = 0; i < chips.Length; i++)
                {
                    bool active = i == selectedIndex;
                    // The active chip gets a glow 3 px larger on every side, drawn before its
                    // fill.
                    if (active) using (SolidBrush glow = new SolidBrush(Color.FromArgb(60, Theme.Ion))) g.FillRectangle(glow, Rectangle.Inflate(chips[i], 3, 3));
                    using (SolidBrush chipFill = new SolidBrush(active ? Theme.Ion : Theme.BgDeep)) g.FillRectangle(chipFill, chips[i]);
                    TextRenderer.DrawText(g, Labels[i], Theme.UiFont, chips[i], active ? Color.White : Theme.TextTertiary,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                }
            }
        }

        private partial class NavButton : Control
        {
            /// <summary>
            /// Started on hover or selection changes only if it is not already running. Ticks go to
            /// OnAnimationTick.
            /// </summary>
            private readonly System.Windows.Forms.Timer animationTimer = new System.Windows.Forms.Timer { Interval = 15 };
            private bool hovered;
            private bool selected;
            /// <summary>
            /// Both levels feed Color.FromArgb as alpha multipliers. Outside 0 to 1, the computed
            /// alpha leaves 0 to 255 and FromArgb throws.
            /// </summary>
            private float hoverLevel;
            private float activeLevel;
            [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public string IconName { get => iconName; set => iconName = value; }
            [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public bool Selected { get => selected; set { if (selected == value) return; selected = value; if (!animationTimer.Enabled) animationTimer.Start(); } }
            private string iconName = StringDecryptor.Get(92);
            public NavButton()
            {
                // Double buffering with all painting in WM_PAINT avoids flicker on frequent
                // repaints. Turning off Selectable keeps the row out of keyboard focus.
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.Selectable, false);
                Cursor = Cursors.Hand;
                Font = Theme.UiFont;
                Size = new Size(180, RowHeight);
                animationTimer.Tick += OnAnimationTick;
            }
            protected override void Dispose(bool disposing) { if (disposing) animationTimer.Dispose(); base.Dispose(disposing); }
            protected override void OnMouseEnter(EventArgs e) { hovered = true; if (!animationTimer.Enabled) animationTimer.Start(); base.OnMouseEnter(e); }
            protected override void OnMouseLeave(EventArgs e) { hovered = false; if (!animationTimer.Enabled) animationTimer.Start(); base.OnMouseLeave(e); }
            /// <summary>
            /// Clears to the parent's BackColor so the row blends into its container, falling back
            /// to Theme.Bg with no parent.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs e) { e.Graphics.Clear(Parent != null ? Parent.BackColor : Theme.Bg); }
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias; g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                Rectangle b = new Rectangle(0, 0, Width, Height);
                // Hover alpha is scaled by 1 - activeLevel, so the hover tint gives way as
                // selection fades in. For example, hoverLevel 1 and activeLevel 0.5 give alpha
                // 127.
                if (hoverLevel > 0f) using (SolidBrush h = new SolidBrush(Color.FromArgb((int)(255f * hoverLevel * (1f - activeLevel)), 17, 27, 46))) g.FillRectangle(h, b);
                if (activeLevel > 0f)
                {
                    using (SolidBrush card = new SolidBrush(Color.FromArgb((int)(255f * activeLevel), Theme.BgRaised))) g.FillRectangle(card, b);
                    // At angle 0 the tint runs left to right, from alpha 70 * activeLevel down to
                    // transparent.
                    using (LinearGradientBrush tint = new LinearGradientBrush(b, Color.FromArgb((int)(70f * activeLevel), Theme.Ion), Color.FromArgb(0, Theme.Ion), 0f)) g.FillRectangle(tint, b);
                    // An 8 px faint stem inset 6 px top and bottom sits behind a 3 px solid rail
                    // inset 8 px. Both reach full strength at activeLevel 1.
                    using (SolidBrush stem = new SolidBrush(Color.FromArgb((int)(50f * activeLevel), Theme.Ion))) g.FillRectangle(stem, 0, 6, 8, Height - 12);
                    using (SolidBrush rail = new SolidBrush(Color.FromArgb((int)(255f * activeLevel), Theme.Ion))) g.FillRectangle(rail, 0, 8, 3, Height - 16);
                }
                // The icon colour moves from tertiary to primary with hover. textColor then blends
                // toward IonLight with selection and is what DrawIcon receives.
                Color iconColor = Mix(Theme.TextTertiary, Theme.TextPri, hoverLevel); Color textColor = Mix(iconColor, Theme.IonLight, activeLevel);
                // IconName is passed to DrawIcon, while the drawn caption comes from Text. The 20 px
                // icon is centred vertically, so a 40 px row puts it at y 10.
                DrawIcon(g, IconName, new RectangleF(20, (Height - 20f) / 2, 20, 20), textColor, selected);
                // The caption box starts at x 54 and leaves a 4 px right margin. Long localised
                // text ends in an ellipsis, and its colour blends toward white with activeLevel.
                TextRenderer.DrawText(g, Theme.Loc(Text), Font, new Rectangle(54, 0, Width - 58, Height), Mix(iconColor, Color.White, activeLevel),
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }
}
