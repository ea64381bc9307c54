using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro;

public partial class MainForm
{
    /// <summary>
    /// Builds a dropdown filled from items and preselects an entry without firing onChange. Items
    /// must not be empty: with no items the clamp range becomes 0..-1 and Math.Clamp throws.
    /// </summary>
    private Dropdown CreateDropdown(Control row, string name,
        IEnumerable<string> items, int selected, int width, Action<int> onChange)
    {
        Dropdown dd = new()
        {
            Name = name,
            Size = new(width, Margin),
            Font = Theme.BodyFont,
            ForeColor = Theme.TextColor,
            Parent = row
        };
        foreach (string s in items)
            dd.Items.Add(s);
        // The flag is a shared field, so while it is set, every dropdown built here ignores
        // selection events, not only this one. The finally block clears it even if setting the
        // index throws.
        suppressChange = true;
        // A stored index outside the list is pulled into range, so an index of 7 with 5 items
        // selects the last item.
        try { dd.SelectedIndex = Math.Clamp(selected, 0, dd.Items.Count - 1); }
        finally { suppressChange = false; }
        dd.SelectionChanged += (sender, e) =>
        {
            if (suppressChange)
                return;
            onChange(dd.SelectedIndex);
        };
        return dd;
    }

    /// <summary>
    /// Creates the editor row for macroSteps[index], choosing its controls by the step's label,
    /// then indents it and adds move and remove buttons.
    /// </summary>
    private void BuildStepRow(int index)
    {
        RowEditHandlers handlers = new()
        {
            Main = this,
            Step = macroSteps[index]
        };
        string[] holdModes =
        [
            Translate(StringDecryptor.Get(256)), Translate(StringDecryptor.Get(257))
        ];
        string kind = handlers.Step.Label;
        if (kind == StringDecryptor.Get(207))
        {
            handlers.Row = CreateBlockRow(StringDecryptor.Get(207), handlers.Step.Duration,
                handlers.Step.Repeats, StringDecryptor.Get(92),
                Translate(StringDecryptor.Get(258)), true, RowHeight);
            CreateDropdown(handlers.Row, StringDecryptor.Get(259),
            [
                Translate(StringDecryptor.Get(260)), Translate(StringDecryptor.Get(261)),
                Translate(StringDecryptor.Get(262)), Translate(StringDecryptor.Get(263)),
                Translate(StringDecryptor.Get(264))
            ], handlers.Step.Duration, ButtonDropdownWidth, handlers.SetClickButton);
            CreateDropdown(handlers.Row, StringDecryptor.Get(265), holdModes,
                handlers.Step.Repeats, 92, handlers.SetClickAction);
            _ = new ClockIcon { Name = StringDecryptor.Get(266), Parent = handlers.Row };
            CreateNumericBox(handlers.Row, StringDecryptor.Get(255), handlers.Step.Button,
                0, 5000, handlers.SetClickTime, false, 56);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(254), StringDecryptor.Get(227), 26);
        }
        else if (kind == StringDecryptor.Get(208))
        {
            handlers.Row = CreateBlockRow(StringDecryptor.Get(208), 0, handlers.Step.Repeats,
                GetKeyName(handlers.Step.Duration), Translate(StringDecryptor.Get(267)),
                true, RowHeight);
            // FindIndex returns -1 when no binding matches; Math.Max turns that into the first
            // entry.
            CreateDropdown(handlers.Row, StringDecryptor.Get(259),
                keyBindings.Select(binding => binding.Item1),
                Math.Max(0, keyBindings.FindIndex(handlers.MatchesStepKey)), 84,
                handlers.SetKey);
            CreateDropdown(handlers.Row, StringDecryptor.Get(265), holdModes,
                handlers.Step.Repeats, 92, handlers.SetKeyAction);
            _ = new ClockIcon { Name = StringDecryptor.Get(266), Parent = handlers.Row };
            CreateNumericBox(handlers.Row, StringDecryptor.Get(255), handlers.Step.Button,
                0, 5000, handlers.SetKeyTime, false, 56);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(254), StringDecryptor.Get(227), 26);
        }
        else if (kind == StringDecryptor.Get(209))
        {
            handlers.Row = CreateBlockRow(StringDecryptor.Get(209), 0, 0, StringDecryptor.Get(92),
                Translate(StringDecryptor.Get(268)), true, RowHeight);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(259), StringDecryptor.Get(269), 14);
            CreateNumericBox(handlers.Row, StringDecryptor.Get(265), handlers.Step.Duration,
                -3000, 3000, handlers.SetMoveX, true, 56);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(270), StringDecryptor.Get(271), 14);
            CreateNumericBox(handlers.Row, StringDecryptor.Get(272), handlers.Step.Repeats,
                -3000, 3000, handlers.SetMoveY, true, 56);
            _ = new ClockIcon { Name = StringDecryptor.Get(266), Parent = handlers.Row };
            CreateNumericBox(handlers.Row, StringDecryptor.Get(255), handlers.Step.Button,
                0, 5000, handlers.SetMoveTime, false, 56);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(254), StringDecryptor.Get(227), 26);
        }
        else if (kind == StringDecryptor.Get(211))
        {
            handlers.Row = CreateBlockRow(StringDecryptor.Get(211), 0, 0, StringDecryptor.Get(92),
                Translate(StringDecryptor.Get(273)), true, RowHeight);
            CreateNumericBox(handlers.Row, StringDecryptor.Get(255), handlers.Step.Duration,
                1, 999, handlers.SetRepeatCount, false, 50);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(254),
                Translate(StringDecryptor.Get(274)), 36);
        }
        else if (kind == StringDecryptor.Get(212))
        {
            handlers.Row = CreateBlockRow(StringDecryptor.Get(212), 0, 0, StringDecryptor.Get(92),
                Translate(StringDecryptor.Get(275)), true, 30);
        }
        else
        {
            handlers.Row = CreateBlockRow(StringDecryptor.Get(210), 0, 0, StringDecryptor.Get(92),
                Translate(StringDecryptor.Get(276)), true, RowHeight);
            CreateNumericBox(handlers.Row, StringDecryptor.Get(255), handlers.Step.Duration,
                0, 60000, handlers.SetPauseTime, false, 56);
            CreateCaptionLabel(handlers.Row, StringDecryptor.Get(254), StringDecryptor.Get(227), 26);
        }

        // Indent the row by the number of repeat blocks still open above it.
        int depth = 0;
        // An opener adds a level and a closer removes one. A closer never takes depth below zero,
        // so stray closers do not pull later rows left of the margin.
        for (int i = 0; i < index; i++)
        {
            if (macroSteps[i].Label == StringDecryptor.Get(211))
                depth++;
            else if (macroSteps[i].Label == StringDecryptor.Get(212) && depth > 0)
                depth--;
        }
        // The closing row is outdented to sit level with its opener. For steps [open, click,
        // close], click gets depth 1 (22 px) and close gets depth 0.
        if (handlers.Step.Label == StringDecryptor.Get(212) && depth > 0)
            depth--;
        handlers.Row.Indent = depth * 22;

        FlatButton up = new()
        {
            Text = StringDecryptor.Get(277),
            Size = new(Margin, Margin),
            Font = Theme.SubFont,
            BackColor = Color.FromArgb(16, 22, 36),
            ForeColor = Color.White,
            Name = StringDecryptor.Get(278),
            Parent = handlers.Row
        };
        FlatButton down = new()
        {
            Text = StringDecryptor.Get(279),
            Size = new(Margin, Margin),
            Font = Theme.SubFont,
            BackColor = Color.FromArgb(16, 22, 36),
            ForeColor = Color.White,
            Name = StringDecryptor.Get(280),
            Parent = handlers.Row
        };

        FlatButton close = new()
        {
            Text = StringDecryptor.Get(281),
            Size = new(Margin, Margin),
            Font = Theme.SubFont,
            BackColor = Color.FromArgb(16, 22, 36),
            ForeColor = Color.FromArgb(252, 165, 165),
            Name = StringDecryptor.Get(282),
            Parent = handlers.Row
        };
        // The index is set before the click handlers are attached.
        handlers.Index = index;
        up.Click += handlers.MoveStepUp;
        down.Click += handlers.MoveStepDown;
        close.Click += handlers.RemoveStep;
    }

    // ==================== Resize & Rebuild ====================

    private void LayoutRows()
    {
        if (blockPanel is null)
            return;
        // Works on a copy, so the panel's control collection is not enumerated while rows are
        // positioned.
        List<Control> kids = [.. blockPanel.Controls.OfType<Control>()];
        int total = 0;
        // Uses the same heights and 5 px gap as the placement loop below, so the scroll extent
        // matches the laid-out height.
        foreach (Control k in kids)
            total += k is BlockRow b ? b.RowHeight + 5 : 30;
        blockPanel.AutoScrollMinSize = new(0, total);
        // Keeps rows at least 120 px wide when the panel is collapsed or very narrow.
        int rowW = Math.Max(120, blockPanel.ClientSize.Width);
        int y = 0;
        string[] rightSideControls =
        [
            StringDecryptor.Get(282), StringDecryptor.Get(280), StringDecryptor.Get(278),
            StringDecryptor.Get(254), StringDecryptor.Get(255), StringDecryptor.Get(266),
            StringDecryptor.Get(272), StringDecryptor.Get(270), StringDecryptor.Get(265),
            StringDecryptor.Get(259)
        ];
        foreach (Control c in kids)
        {
            // Tagged children are fixed 30 px rows. Every other child must be a BlockRow, or the
            // cast below throws.
            if (c.Tag as string == StringDecryptor.Get(252))
            {
                c.SetBounds(2, y, rowW - 4, 30);
                y += 30;
                continue;
            }
            BlockRow b = (BlockRow)c;
            // The width shrinks by the indent, so every row's right edge lines up whatever its
            // depth.
            c.SetBounds(b.Indent, y, rowW - b.Indent, b.RowHeight);
            y += b.RowHeight + 5;
            int cursor = c.Width - 12;
            // Right-to-left flow: each named control sits to the left of the
            // one before it.
            foreach (string name in rightSideControls)
            {
                Control? ctl = c.Controls.Find(name, false).FirstOrDefault();
                if (ctl is not null)
                {
                    ctl.Location = new(cursor - ctl.Width,
                        (c.Height - ctl.Height) / 2);
                    // These three names get a 2 px gap so they stay close to the control placed
                    // next; all others get 6 px.
                    cursor = ctl.Left -
                        (name == StringDecryptor.Get(254)
                         || name == StringDecryptor.Get(259)
                         || name == StringDecryptor.Get(270) ? 2 : 6);
                }
            }
            Control? lbl = c.Controls.Find(StringDecryptor.Get(253), false).FirstOrDefault();
            if (lbl is not null)
            {
                // The title label takes whatever space the right-hand controls leave, and never
                // less than 60 px. For example, with cursor at 250 the width is 250 - 48 - 6 =
                // 196.
                lbl.Location = new(48, 0);
                lbl.Width = Math.Max(60, cursor - 48 - 6);
            }
        }
    }

    // ==================== Unit Settings ====================

    private void CommitEdits()
    {
        // Entries with a slot index write an override. -1 is stored when the clamped value equals
        // the computed default, so that slot keeps following the default.
        foreach (MgrBlock m in managerBlocks)
            if (m.Slot >= 0 && m.IsInteractive)
            {
                int v = Math.Clamp(m.Value, m.Min, m.Max);
                slotOverrides[m.Slot] = v == ComputeDefaultSlot(m.Slot) ? -1 : v;
            }
        // Entries without a slot push their clamped value through their callback instead.
        foreach (MgrBlock m in managerBlocks)
            if (m.Slot < 0 && m.IsInteractive)
                m.Apply?.Invoke(Math.Clamp(m.Value, m.Min, m.Max));
        // The engine gets clones, so later edits in the rows do not change the list it is running.
        actions = [.. macroSteps.Select(step => step.Clone())];
        // Only asks for an interrupt when something is running; when idle the flag is cleared.
        interruptRequested = isRunning;
        SavePreset();
        SaveProfile();
        RefreshView();
    }

    // ==================== Delete / Reset ====================

    private void DeleteMacro()
    {
        // Any answer but Yes leaves everything untouched.
        if (DarkMessageBox.Show(Translate(StringDecryptor.Get(283)), Translate(StringDecryptor.Get(284)),
                MessageBoxButtons.YesNo) != DialogResult.Yes)
            return;
        string key = BuildSlotKey(currentCategory, GetCategoryIndex(currentCategory));
        // The null-conditional removes tolerate collections that were never created.
        settings.Profiles?.Remove(key);
        settings.NestedCounters?.Remove(key);
        settings.Sequences?.Remove(key);
        // Only these two categories also keep a counter entry keyed by the chosen name. The repeat
        // limit falls back to settings.Step.
        if (currentCategory == MacroCategory.Variant1 || currentCategory == MacroCategory.Variant2)
        {
            settings.Counters?.Remove(currentEntryNames[currentEntryIndex]);
            RepeatLimit = settings.Step;
        }
        ScrollAmount = 9;
        // -1 means "use the computed default", as in CommitEdits.
        Array.Fill(slotOverrides, -1);
        actions = [];
        interruptRequested = false;
        UpdateMacroTiming(); SaveProfile(); ReloadMacro();
    }

    /// <summary>
    /// Builds the page with the mouse diagram and five slot rows, each holding a binding picker.
    /// </summary>
    private void BuildMacroPage(Control page)
    {
        CardPanelHandlers cardHandlers = new()
        {
            Container = page,
            Main = this
        };
        cardHandlers.Card = CreateCardPanel(cardHandlers.Container);
        RegisterLayoutAction(cardHandlers.Container, cardHandlers.FillContainer);
        CreateHeaderLabel(cardHandlers.Card, StringDecryptor.Get(285));
        statusLabel = new()
        {
            Bounds = new(Margin, 50, 600, DefaultSlotValue),
            Font = Theme.SubFont,
            ForeColor = Theme.TextTertiary,
            BackColor = Color.Transparent,
            Parent = cardHandlers.Card
        };
        StretchToRight(statusLabel, Margin);
        mouseDiagram = new()
        {
            Bounds = new(Margin, 88, 280, 340),
            Parent = cardHandlers.Card
        };
        CreateLabel(cardHandlers.Card, StringDecryptor.Get(286), 346, 92, Theme.SubFont, Theme.MutedText);
        CreateLabel(cardHandlers.Card, StringDecryptor.Get(287), 522, 92, Theme.SubFont, Theme.MutedText);
        Panel line = new()
        {
            Bounds = new(332, 114, 400, 1),
            BackColor = Theme.Border,
            Parent = cardHandlers.Card
        };
        StretchToRight(line, Margin);
        // slotNames, hints and dropdowns must each hold at least five entries, one per slot.
        string[] slotNames =
        [
            StringDecryptor.Get(288), StringDecryptor.Get(289), StringDecryptor.Get(290),
            StringDecryptor.Get(291), StringDecryptor.Get(292)
        ];
        string[] hints =
        [
            StringDecryptor.Get(293), StringDecryptor.Get(294), StringDecryptor.Get(295),
            StringDecryptor.Get(296), StringDecryptor.Get(297)
        ];
        for (int slot = 0; slot < 5; slot++)
        {
            BlockContext block = new()
            {
                Pages = cardHandlers,
                Slot = slot
            };
            // Rows are 48 px tall on a 52 px pitch. Slot 4 starts at y = 124 + 4*52 = 332 and ends
            // at 380, above the note at 392.
            block.Host = new Panel
            {
                Bounds = new(332, 124 + (slot * 52), 500, 48),
                BackColor = Theme.CardAlt,
                Parent = block.Pages.Card
            };
            StretchToRight(block.Host, Margin);
            panels.Add(block.Host);
            Label slotLabel = new()
            {
                Text = slotNames[slot],
                Bounds = new(14, 10, 28, 28),
                BackColor = Theme.Surface,
                ForeColor = Theme.IonLight,
                Font = Theme.LabelFont,
                TextAlign = ContentAlignment.MiddleCenter,
                Parent = block.Host
            };
            Label hintLabel = new()
            {
                Bounds = new(54, 0, 126, 48),
                ForeColor = Theme.TextColor,
                Font = Theme.BodyFont,
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.Transparent,
                Parent = block.Host
            };
            BindTranslatedText(hintLabel, hints[slot]);
            block.Picker = new Dropdown
            {
                Bounds = new(190, 10, 200, 28),
                Font = Theme.BodyFont,
                Parent = block.Host
            };
            block.Picker.BackColor = Theme.Surface;
            block.Picker.ForeColor = Theme.TextColor;
            block.Picker.Items.AddRange(BuildDropItems());
            // Selecting before subscribing keeps the initial selection from reaching
            // OnPickerChanged. BuildDropItems must return at least one item, or this assignment
            // throws.
            block.Picker.SelectedIndex = 0;
            block.Picker.SelectionChanged += block.OnPickerChanged;
            block.Picker.DropDownOpening += block.OnPickerOpening;
            RegisterLayoutAction(block.Host, block.ResizePicker);
            dropdowns[slot] = block.Picker;
            block.Host.Click += block.OnRowClicked;
            hintLabel.Click += block.OnHintClicked;
            slotLabel.Click += block.OnSlotLabelClicked;
        }
        mouseDiagram.ZoneClicked += cardHandlers.OnZoneClicked;
        Label note = CreateWrappedLabel(cardHandlers.Card, StringDecryptor.Get(298),
            332, 392, 500, 56, null, null);
        StretchToRight(note, Margin);

        HighlightSlot(3);
        ShowBindings();
    }
}
