/*
 * Builds and lays out the macro editor form. BindSlider wires a FlatSlider to a numeric TextBox so
 * each one updates the other and reports the value through a callback. UpdateLayout reads
 * currentCategory and stacks that category's labelled dropdowns and sliders into two columns.
 * DrawIcon paints a small glyph for a step kind, and DrawStatusIcon adds a coloured action marker
 * to some glyphs. BuildPage creates the top and body cards and routes their events to one shared
 * MainLayoutHandlers instance. AddMacro appends a step and redraws the rows.
 */
using System.Drawing.Drawing2D;

#pragma warning disable CA1416
#pragma warning disable CS8618

namespace G_Mouse_Macro
{
    public partial class MainForm : Form
    {
        private void StyleTextBox(TextBox txt, Control parent)
        {
            // Every bound text box gets this fixed 56x28 size, centred text and theme colours. The
            // parent is assigned last, after styling.
            txt.Size = new Size(56, 28);
            txt.BackColor = Theme.Field;
            txt.ForeColor = Theme.Text;
            txt.BorderStyle = BorderStyle.FixedSingle;
            txt.TextAlign = HorizontalAlignment.Center;
            txt.Font = Theme.UiFont;
            txt.Parent = parent;
        }

        private void BindSlider(Control parent, TextBox txt, FlatSlider tb, int min, int max, Action<int> onUpdate)
        {
            // Minimum and Maximum are set before any value arrives from the text box, so the clamp
            // in TextChanged and the slider's own range are the same min..max pair.
            tb.Minimum = min;
            tb.Maximum = max;
            tb.Parent = parent;
            StyleTextBox(txt, parent);
            // A slider move writes its value into the text box, which raises TextChanged below.
            // That handler parses the same number, assigns it back to the slider and calls
            // onUpdate again.
            tb.ValueChanged += (s, e) => { txt.Text = tb.Value.ToString(); onUpdate(tb.Value); };
            // Typed values are clamped to min..max before they reach the slider and onUpdate.
            // Empty or non-numeric text leaves the slider unchanged.
            txt.TextChanged += (s, e) => { if (int.TryParse(txt.Text, out int val)) { tb.Value = Math.Clamp(val, min, max); onUpdate(tb.Value); } };
            // Blocks every typed character except digits and control keys such as Backspace, so a
            // minus sign can't be entered. Pasted text bypasses KeyPress and is handled only by
            // the TryParse check in TextChanged.
            txt.KeyPress += (s, e) => { if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true; };
        }

        private void UpdateLayout()
        {
            // Only these four controls are checked before anything is placed. The other labels,
            // sliders and dropdowns used below are not checked.
            if (contentPanel == null || holdLabel == null || holdBox == null || holdSlider == null) return;

            bool isMouseActionCategory = currentCategory == MacroCategory.Variant0;
            bool isKbTriggerMode = currentCategory == MacroCategory.Variant1;
            bool isServiceTriggerMode = currentCategory == MacroCategory.Variant2;
            bool isDualMode = currentCategory == MacroCategory.Variant3 || currentCategory == MacroCategory.Variant4;
            bool isExtendedMode = currentCategory == MacroCategory.Variant5;
            // Trigger mode covers Variant1 to Variant4. The dropdown flag adds Variant5 to that
            // set, so Variant5 shows only the secondary dropdown and the click-delay slider.
            bool isTriggerMode = isKbTriggerMode | isServiceTriggerMode | isDualMode;
            bool isDropdownMacroTriggerMode = isTriggerMode | isExtendedMode;

            int clientWidth = contentPanel.ClientSize.Width;
            int columnGap = 56;
            // Splits the panel into two equal columns but never narrower than 300. For example, if
            // Margin were 20 and the width 900, each column is (900-40-56)/2 = 402, the right
            // column starts at 478 and controls are 266 wide. At width 500 the formula gives 202,
            // so 300 is used and the columns run past the panel edge.
            int columnWidth = Math.Max(300, (clientWidth - Margin * 2 - columnGap) / 2);
            int leftColumnLeft = Margin;
            int rightColumnLeft = Margin + columnWidth + columnGap;
            int controlWidth = columnWidth - 136;

            // Each placed row moves its column's top down by 66, starting at 70, so a column's
            // height depends only on how many rows the category adds to it.
            int leftTop = 70;
            int rightTop = 70;

            // This method only positions controls. Controls not placed for the current category
            // keep their previous location, because nothing here hides them.
            if (isMouseActionCategory) { PlaceDropdown(actionLabel, primaryDropdown, leftColumnLeft, leftTop, controlWidth); leftTop += 66; }
            if (isMouseActionCategory) { PlaceSlider(horizontalLabel, verticalSlider, verticalBox, leftColumnLeft, leftTop, controlWidth); leftTop += 66; }
            if (!isMouseActionCategory) { PlaceSlider(verticalLabel, clickDelaySlider, clickDelayBox, leftColumnLeft, leftTop, controlWidth); leftTop += 66; }
            if (isTriggerMode) { PlaceSlider(intervalLabel, intervalSlider, intervalBox, leftColumnLeft, leftTop, controlWidth); leftTop += 66; }

            // Right column order is tertiary dropdown, then secondary dropdown, then the mouse
            // sliders, then hold. Variant1 is the only category that fills three rows here.
            if (isTriggerMode) { PlaceDropdown(tertiaryLabel, tertiaryDropdown, rightColumnLeft, rightTop, controlWidth); rightTop += 66; }
            if (isDropdownMacroTriggerMode) { PlaceDropdown(secondaryLabel, secondaryDropdown, rightColumnLeft, rightTop, controlWidth); rightTop += 66; }
            if (isMouseActionCategory) { PlaceSlider(speedLabel, horizontalSlider, horizontalBox, rightColumnLeft, rightTop, controlWidth); rightTop += 66; }
            if (isMouseActionCategory) { PlaceSlider(delayLabel, delaySlider, delayBox, rightColumnLeft, rightTop, controlWidth); rightTop += 66; }
            if (isKbTriggerMode) { PlaceSlider(holdLabel, holdSlider, holdBox, rightColumnLeft, rightTop, controlWidth); rightTop += 66; }
        }

        /// <summary>
        /// Kinds 207, 208 and 209 are compared with the same StringDecryptor.Get indices that
        /// DrawIcon uses. Every other kind, including 210, 211 and null, gets purpleAccent.
        /// </summary>
        private static Color GetKindColor(string kind) => kind switch
        {
            _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(207) => accentColor,
            _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(208) => successColor,
            _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(209) => blueAccent,
            _ => purpleAccent
        };
        /// <summary>
        /// The glyph is drawn at offsets from r's top-left corner inside about a 32x30 area; r's
        /// width and height are not read. A disabled icon uses alpha (int)(255*0.55) = 140 for both
        /// fill and ink.
        /// </summary>
        private static void DrawIcon(Graphics g, string kind, int button, int action, string text, Rectangle r, bool enabled)
        {
            float opacity = enabled ? 1f : 0.55f;
            Color white = Color.FromArgb((int)(255 * opacity), 255, 255, 255);
            Color ink = Color.FromArgb((int)(255 * opacity), 38, 40, 62);
            using var fill = new SolidBrush(white);
            using var stroke = new Pen(ink, 1.4f) { LineJoin = LineJoin.Round };
            using var boldStroke = new Pen(white, 2.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
            float x = r.X, y = r.Y;

            switch (kind)
            {
                case var _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(207):
                    using (var path = Theme.RoundedPath(new RectangleF(x + 5f, y + 1f, 19f, 27f), 8f))
                    {
                        g.FillPath(fill, path);
                        // Clipping to the rounded body makes the button highlight follow the
                        // curved top corners.
                        g.SetClip(path);
                        using var accent = new SolidBrush(Color.FromArgb((int)(255 * opacity), 37, 99, 235));
                        // Button 0 fills the left half (x+5 to x+14.5), button 1 the right half,
                        // and button 2 a narrow strip between them. Buttons 3 and 4 add a bar
                        // outside the body instead, and any other value draws no highlight.
                        if (button == 0)
                            g.FillRectangle(accent, x + 5f, y + 1f, 9.5f, 11f);
                        else if (button == 1)
                            g.FillRectangle(accent, x + 14.5f, y + 1f, 9.5f, 11f);
                        else if (button == 2)
                            g.FillRectangle(accent, x + 12f, y + 3f, 4f, 8f);
                        // The clip is cleared before the outline and divider lines are drawn, so
                        // the stroke is not cut along the path edge.
                        g.ResetClip();
                        g.DrawPath(stroke, path);
                    }
                    g.DrawLine(stroke, x + 14.5f, y + 1f, x + 14.5f, y + 12f);
                    g.DrawLine(stroke, x + 5f, y + 12f, x + 24f, y + 12f);
                    if (button == 3 || button == 4)
                    {
                        using var wheelBrush = new SolidBrush(Color.FromArgb((int)(255 * opacity), 37, 99, 235));
                        // Button 4 draws the bar 6 px lower than button 3: at y+20 instead of
                        // y+14.
                        g.FillRectangle(wheelBrush, x + 2f, y + 14f + (button == 4 ? 6 : 0), 4f, 5f);
                    }
                    DrawStatusIcon(g, x + 20f, y + 17f, action, opacity);
                    break;

                case var _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(208):
                    using (var path2 = Theme.RoundedPath(new RectangleF(x + 3f, y + 2f, 26f, 24f), 5f))
                    {
                        g.FillPath(fill, path2);
                        g.DrawPath(stroke, path2);
                    }
                    // Font size shrinks as the label gets longer: 12pt for zero or one character,
                    // 9pt for two, and 7pt for three or more.
                    using (var labelFont = new Font("Segoe UI", text.Length > 2 ? 7f : text.Length > 1 ? 9f : 12f, FontStyle.Bold))
                    using (var labelBrush = new SolidBrush(ink))
                    using (var labelFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        g.DrawString(text, labelFont, labelBrush, new RectangleF(x + 3f, y + 2f, 26f, 22f), labelFormat);
                    DrawStatusIcon(g, x + 22f, y + 19f, action, opacity);
                    break;

                case var _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(210):
                    g.FillEllipse(fill, x + 4f, y + 3f, 24f, 24f);
                    g.DrawEllipse(stroke, x + 4f, y + 3f, 24f, 24f);
                    g.DrawLine(stroke, x + 16f, y + 15f, x + 16f, y + 8f);
                    g.DrawLine(stroke, x + 16f, y + 15f, x + 21f, y + 18f);
                    break;

                case var _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(211):
                    float cx = x + 16f, cy = y + 15.5f, rr = 9f, hr = 8.5f;
                    g.DrawArc(boldStroke, cx - rr, cy - hr, rr * 2f, hr * 2f, 20f, 280f);
                    // The arc starts at 20° and sweeps 280°, so it ends at 300°. In GDI angles,
                    // which run clockwise with y pointing down, that point is (cx + rr*cos300, cy
                    // + hr*sin300) = (cx + rr*0.5, cy - hr*0.866). The arrowhead is therefore
                    // placed on the arc's open end.
                    float endX = cx + rr * 0.5f, endY = cy - hr * 0.866f;
                    var head = new[] { new PointF(endX + 5f, endY + 3f), new PointF(endX - 2.5f, endY + 4.5f), new PointF(endX + 2.5f, endY - 4.5f) };
                    g.FillPolygon(fill, head);
                    break;

                case var _ when kind == GSafeObfuscate.Runtime.StringDecryptor.Get(209):
                    g.DrawEllipse(boldStroke, x + 8f, y + 7f, 16f, 16f);
                    g.DrawLine(boldStroke, x + 16f, y + 1f, x + 16f, y + 29f);
                    g.DrawLine(boldStroke, x + 2f, y + 15f, x + 30f, y + 15f);
                    break;

                default:
                    // Draws the fallback glyph: a vertical line, a line turning left along the
                    // bottom, and a filled arrowhead pointing left at x+5.
                    g.DrawLine(boldStroke, x + 24f, y + 5f, x + 24f, y + 20f);
                    g.DrawLine(boldStroke, x + 24f, y + 20f, x + 9f, y + 20f);
                    var arrow = new[] { new PointF(x + 5f, y + 20f), new PointF(x + 12f, y + 14f), new PointF(x + 12f, y + 26f) };
                    g.FillPolygon(fill, arrow);
                    break;
            }
        }

        /// <summary>
        /// Action 0 draws a red triangle pointing down, action 1 a green triangle pointing up, and
        /// every other value a yellow circle. Each marker fits in about a 9x8 box from (x, y).
        /// </summary>
        private static void DrawStatusIcon(Graphics g, float x, float y, int action, float opacity)
        {
            if (action == 0)
                using (var dot = new SolidBrush(Color.FromArgb(ScaleValue(255, opacity), 239, 68, 68)))
                    g.FillPolygon(dot, new[] { new PointF(x, y), new PointF(x + 9f, y), new PointF(x + 4.5f, y + 8f) });
            else if (action == 1)
                using (var dot = new SolidBrush(Color.FromArgb(ScaleValue(255, opacity), 34, 197, 94)))
                    g.FillPolygon(dot, new[] { new PointF(x, y + 8f), new PointF(x + 9f, y + 8f), new PointF(x + 4.5f, y) });
            else
                using (var dot = new SolidBrush(Color.FromArgb(ScaleValue(255, opacity), 250, 204, 21)))
                    g.FillEllipse(dot, x + 0.5f, y, 8f, 8f);
        }

        private void BuildPage(Control page)
        {
            CardPanel topPanel = CreateCardPanel(page);
            CardPanel bodyPanel = CreateCardPanel(page);
            // One handlers object holds the page, both cards and, later, the hint label, footer
            // buttons and action buttons. Its event and layout methods work through these shared
            // references instead of locals.
            MainLayoutHandlers handlers = new() { Host = page, Main = this, TopPanel = topPanel, BodyPanel = bodyPanel };
            // The top cards' layout action is registered before any child controls exist. The
            // footer layout is registered last, after every body control it may use has been
            // created.
            RegisterLayoutAction(page, handlers.LayoutTopPanels);

            CreateHeaderLabel(topPanel, IDS_LIST_TITLE);
            CreateLabel(topPanel, LBL_CATEGORY, Margin, 58, null, null);
            // The category and entry dropdowns use fixed coordinates on the top card, unlike the
            // body controls created at x = 0.
            categoryDropdown = CreateDropdown(topPanel, 110, 53, 210); categoryDropdown.ForeColor = Theme.Bright;
            categoryDropdown.SelectionChanged += handlers.OnCategoryChanged;
            CreateLabel(topPanel, LBL_ENTRY, 354, 58, null, null);
            entryDropdown = CreateDropdown(topPanel, 434, 53, 230); entryDropdown.ForeColor = Theme.Bright;
            entryDropdown.SelectionChanged += handlers.OnEntryChanged;

            CreateHeaderLabel(bodyPanel, IDS_CONFIG_TITLE);
            handlers.Hint = CreateLabel(bodyPanel, LBL_SEQUENCE, 0, 21, Theme.SubFont, Theme.Label);

            enableToggle = new ToggleSwitch { Location = new Point(0, 16), Parent = bodyPanel };
            enableToggle.CheckedChanged += handlers.OnEnableToggled;

            // The extra label is stretched to keep a Margin gap from the right edge of the body
            // card. The step panel below starts at y = 74, just under this label, and scrolls when
            // its contents overflow.
            System.Windows.Forms.Label extraLabel = CreateWrappedLabel(bodyPanel, LBL_EXTRA, Margin, 46, 600, DefaultSlotValue, Theme.SubFont, Theme.SubSoft);
            StretchToRight(extraLabel, Margin);
            blockPanel = new Panel { Location = new Point(Margin, 74), BackColor = Theme.CardAlt, AutoScroll = true, Parent = bodyPanel };
            // ApplyExplorerTheme runs when the block panel's window handle is created, not at this
            // point in the method.
            blockPanel.HandleCreated += handlers.ApplyExplorerTheme;

            // The footer list is created before the AddFooterButton calls. Those calls then fix
            // the button order: key, click, move, pause, repeat.
            handlers.FooterButtons = new List<FlatButton>();
            handlers.AddFooterButton(IDS_TYPE_KEY, successColor, handlers.AddKeyStep);
            handlers.AddFooterButton(IDS_TYPE_CLICK, accentColor, handlers.AddClickStep);
            handlers.AddFooterButton(IDS_TYPE_MOVE, blueAccent, handlers.AddMoveStep);
            handlers.AddFooterButton(IDS_TYPE_PAUSE, purpleAccent, handlers.AddPauseStep);
            handlers.AddFooterButton(IDS_TYPE_REPEAT, purpleAccent, handlers.AddRepeatBlock);

            // Both action buttons are created at (0, 0) with only a size set. They are stored on
            // handlers so its methods can reach them.
            handlers.DiscardButton = CreateAccentButton(bodyPanel, IDS_RESET_BTN, 0, 0, 160, 38);
            handlers.DiscardButton.Click += handlers.OnDiscardClicked;
            handlers.ConfirmButton = CreateFlatButton(bodyPanel, IDS_SAVE_BTN, 0, 0, 140, 38, Theme.Muted, null);
            handlers.ConfirmButton.Click += handlers.OnConfirmClicked;

            RegisterLayoutAction(bodyPanel, handlers.LayoutFooter);
        }

        private void AddMacro(MacroStep step)
        {
            // Steps are appended in call order. Each addition redraws the rows with
            // RenderRows(true).
            macroSteps.Add(step);
            RenderRows(true);
        }
    }
}
