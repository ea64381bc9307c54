using System.Linq;

namespace G_Mouse_Macro
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        System.Collections.Generic.List<MgrBlock> BuildBlocks()
        {
            var builder = new BlockBuilder
            {
                Main = this,
                Blocks = new System.Collections.Generic.List<MgrBlock>(),
            };
            // Any category not listed here yields an empty block list.
            switch (this.currentCategory)
            {
                case MacroCategory.Variant0:
                    // Branch order matters here. The move checks win over the key-step check, which
                    // wins over the no-steps check. Each branch binds the Prank slider to a
                    // different builder setter.
                    if (this.HasDownMove() || this.HasSideMove())
                    {
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Click"), 0, 0, "");
                        builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Click_Title"), 0, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                        builder.AddTextBlock("pause", this.Translate("Simple_Type_2_Pause"), 0, 0, "");
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Loop"), 0, 1, "");
                        builder.AddDelayRow(0);
                    }
                    else if (this.HasKeySteps())
                    {
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Click"), 0, 0, "");
                        builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Click_Title"), 0, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Loop"), 0, 1, "");
                        builder.AddDelayRow(0);
                        builder.AddCallbackSlider("pause", this.Translate("Simple_Type_2_Header_Prank"), this.StepCount, builder.SetHoldTime, 0, 100, 0, 0, "", "Simple_Type_2_Tile_Prank_1_Tooltip");
                        builder.AddSettingSlider("arrowUp", this.Translate("Simple_Type_2_Tile_Skip_Title"), 9, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    }
                    else if (this.HasNoSteps())
                    {
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Position"), 0, 0, "");
                        builder.AddCallbackSlider("pause", this.Translate("Simple_Type_2_Header_Prank"), this.StepCount, builder.SetReleaseTime, 0, 100, 0, 0, "", "Simple_Type_2_Tile_Prank_1_Tooltip");
                        builder.AddSettingSlider("arrowUp", this.Translate("Simple_Type_2_Tile_Timer_Title"), 2, 0, 200, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Loop"), 0, 1, "");
                        builder.AddDelayRow(0);
                    }
                    else
                    {
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Click"), 0, 0, "");
                        builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Click_Title"), 0, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Loop"), 0, 1, "");
                        builder.AddDelayRow(0);
                        builder.AddCallbackSlider("pause", this.Translate("Simple_Type_2_Header_Prank"), this.StepCount, builder.SetIntervalTime, 0, 100, 0, 0, "", "Simple_Type_2_Tile_Prank_1_Tooltip");
                        builder.AddSettingSlider("arrowUp", this.Translate("Simple_Type_2_Tile_Skip_Title"), 9, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    }
                    break;
                case MacroCategory.Variant3:
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Click"), 0, 0, "");
                    builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Click_Title"), 0, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Loop"), 0, 1, "");
                    builder.AddTimingRows();
                    builder.AddCountRow();
                    break;
                case MacroCategory.Variant1:
                case MacroCategory.Variant2:
                    // Variant1 and Variant2 share the same rows, except that Variant1 first adds
                    // the position header and jitter slider.
                    if (this.currentCategory == MacroCategory.Variant1)
                    {
                        builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Position"), 1, 0, "");
                        builder.AddCallbackSlider("circle", this.Translate("Simple_Type_2_Tile_Position_Title"), this.RepeatLimit, builder.SetJitter, 0, 500, 1, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    }
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Click"), 0, 0, "");
                    builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Click_Title"), 0, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Loop"), 0, 1, "");
                    builder.AddTimingRows();
                    builder.AddCountRow();
                    break;
                case MacroCategory.Variant4:
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Position"), 1, 0, "");
                    builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Position_Simple_Mine_Title"), 1, 0, 500, 1, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Click"), 0, 0, "");
                    builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Click_Title"), 0, 0, 500, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Wait"), 1, 1, "");
                    // The drag slider appears for Variant4 only when burstMode is nonzero.
                    if (this.burstMode != 0)
                    {
                        builder.AddSettingSlider("moveDown", this.Translate("Simple_Type_2_Tile_Drag_Title"), 7, 0, 200, 0, 2, "Simple_Type_2_Tile_Drag_Time", "Simple_Type_2_Tile_Click_2_Tooltip");
                    }
                    builder.AddCountRow();
                    break;
                case MacroCategory.Variant5:
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Position"), 1, 0, "");
                    builder.AddSettingSlider("circle", this.Translate("Simple_Type_2_Tile_Position_Simple_Mine_Title"), 1, 0, 2000, 1, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddTextBlock("circle", this.Translate("Simple_Type_2_Header_Wait"), 1, 1, "");
                    builder.AddSettingSlider("arrowUp", this.Translate("Simple_Type_2_Tile_Timer_Title"), 8, 0, 1000, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddSettingSlider("moveDown", this.Translate("Simple_Type_2_Tile_Drag_Title"), 7, 0, 200, 0, 2, "Simple_Type_2_Tile_Drag_Time_2", "Simple_Type_2_Tile_Click_2_Tooltip");
                    builder.AddSettingSlider("arrowUp", this.Translate("Simple_Type_2_Tile_Wait_Title"), 10, 1, 5000, 0, 0, "", "Simple_Type_2_Tile_Click_2_Tooltip");
                    break;
            }
            return builder.Blocks;
        }

        void ReloadMacro()
        {
            // ReloadMacro does nothing until both the block panel and the category dropdown exist.
            if (this.blockPanel == null || this.categoryDropdown == null) return;
            // The dropdowns are synced before the blocks and steps are rebuilt from
            // currentCategory.
            this.SyncDropdowns();
            this.managerBlocks = this.BuildBlocks();
            this.macroSteps = new System.Collections.Generic.List<MacroStep>();
            foreach (var step in this.actions)
            {
                if (step.Label == "circle" || step.Label == "moveDown")
                {
                    if (step.Repeats >= 2)
                    {
                        // A circle or moveDown step with two or more repeats is split into two
                        // steps with the same Duration. The first has Repeats 0 and Button 10, and
                        // the second has Repeats 1 and the original Button. For example, a circle
                        // step with Repeats 3 and Duration 50 becomes (Repeats 0, Button 10) then
                        // (Repeats 1, original Button), both with Duration 50.
                        this.macroSteps.Add(new MacroStep { Label = step.Label, Duration = step.Duration, Repeats = 0, Button = 10 });
                        this.macroSteps.Add(new MacroStep { Label = step.Label, Duration = step.Duration, Repeats = 1, Button = step.Button });
                        continue;
                    }
                }
                // All other steps pass through via Clone, including circle or moveDown steps with
                // fewer than two repeats.
                this.macroSteps.Add(step.Clone());
            }
            this.isRunning = this.interruptRequested;
            this.suppressChange = true;
            // The finally clause clears suppressChange even if setting IsOn throws.
            try { this.enableToggle.IsOn = this.isRunning; } finally { this.suppressChange = false; }
            this.RenderRows(false);
        }

        void SyncDropdowns()
        {
            // suppressChange stays raised for every programmatic Items and SelectedIndex change
            // below. The finally clause always clears it, even if one of them throws.
            this.suppressChange = true;
            try
            {
                // A category is listed only if it has an enabled entry, but the current category
                // is always appended so it keeps an index. The dropdown items are rebuilt only
                // when that list changes, which leaves an unchanged dropdown untouched.
                var visible = new System.Collections.Generic.List<MacroCategory>(); foreach (var category in MainForm.allCategories) if (this.FindEnabledIndex(category) >= 0) visible.Add(category); if (!visible.Contains(this.currentCategory)) visible.Add(this.currentCategory); if (!this.listedCategories.SequenceEqual(visible)) { this.listedCategories.Clear(); this.listedCategories.AddRange(visible); this.categoryDropdown.Items.Clear(); foreach (var category in visible) this.categoryDropdown.Items.Add(this.GetCategoryLabel(category)); }
                // categoryIndex is never -1 here, because the current category was guaranteed a
                // place in listedCategories above. SelectedIndex is assigned only when it differs.
                var categoryIndex = this.listedCategories.IndexOf(this.currentCategory); if (this.categoryDropdown.SelectedIndex != categoryIndex) this.categoryDropdown.SelectedIndex = categoryIndex;
                // Entry items are the enabled ones plus the selected one, even if disabled.
                // Items are rebuilt when the category switches or that set changes. Newlines are
                // flattened so each name fits on one dropdown line.
                var names = this.GetEntryNames(this.currentCategory); var selected = this.GetCategoryIndex(this.currentCategory); var indexes = new System.Collections.Generic.List<int>(); for (int index = 0; index < names.Length; index++) if (this.IsEntryEnabled(this.currentCategory, index) || index == selected) indexes.Add(index); if (this.lastCategory != this.currentCategory || !this.macroIndexes.SequenceEqual(indexes)) { this.lastCategory = this.currentCategory; this.macroIndexes.Clear(); this.macroIndexes.AddRange(indexes); this.entryDropdown.Items.Clear(); foreach (var index in indexes) this.entryDropdown.Items.Add(names[index].Replace("\n", " "));
                }
                // If selected is not among the listed indexes, IndexOf gives -1 and the entry
                // dropdown ends up with no selection.
                var entryIndex = this.macroIndexes.IndexOf(selected); if (this.entryDropdown.SelectedIndex != entryIndex) this.entryDropdown.SelectedIndex = entryIndex;
            }
            finally { this.suppressChange = false; }
        }

        void RenderRows(bool scrollToEnd = false)
        {
            // The AutoScrollPosition getter reports the offset as a negative Y, so it is negated
            // here. The setter below takes the positive value.
            int scrollY = -this.blockPanel.AutoScrollPosition.Y;
            this.blockPanel.SuspendLayout();
            try
            {
                // The scroll is reset to the origin while the controls are replaced. The saved
                // scrollY is restored after LayoutRows.
                this.blockPanel.AutoScrollPosition = new System.Drawing.Point(0, 0);
                // ToList takes a snapshot because removing from Controls while enumerating it
                // would change the collection mid-loop. Remove does not dispose, so each control
                // is disposed explicitly.
                foreach (var control in this.blockPanel.Controls.OfType<System.Windows.Forms.Control>().ToList()) { this.blockPanel.Controls.Remove(control); control.Dispose(); }
                this.AddInfoLabel(this.Translate("Setup_Settings") + (this.isRunning ? "  -  " + this.Translate("Simple_Type_2_Delay_Title") + " " + this.Translate("Simple_Type_2_Mins_Unit") : ""));
                foreach (var block in this.managerBlocks) this.AddBlockRow(block);
                this.AddInfoLabel(this.Translate("Simple_Type_2_Sequence"));
                // An empty sequence gets a muted warning line in place of step rows.
                if (this.macroSteps.Count == 0) this.AddInfoLabel(this.Translate("Simple_Warning_Macro_Steps_Zero"), true);
                for (int index = 0; index < this.macroSteps.Count; index++) this.BuildStepRow(index);
            }
            finally { this.blockPanel.ResumeLayout(); }
            this.LayoutRows();
            // 100000 only needs to be larger than any real scroll range, since the panel clamps it
            // to the bottom. Any exception from restoring the position is swallowed so a render
            // never fails on scrolling.
            try { this.blockPanel.AutoScrollPosition = new System.Drawing.Point(0, scrollToEnd ? 100000 : scrollY); } catch { }
        }

        void AddInfoLabel(string text, bool muted = false)
        {
            var label = new System.Windows.Forms.Label { Text = text };
            label.Font = muted ? MainForm.Theme.SmallFont : MainForm.Theme.TitleFont;
            label.ForeColor = muted ? MainForm.Theme.MutedText : MainForm.Theme.TextColor;
            label.BackColor = System.Drawing.Color.Transparent;
            // Setting Parent last appends the label to blockPanel, so rows appear in creation
            // order.
            label.AutoSize = false; label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft; label.Height = 30; label.Tag = GSafeObfuscate.Runtime.StringDecryptor.Get(252); label.Parent = this.blockPanel;
        }

        BlockRow CreateBlockRow(string kind, int buttonIndex, int actionIndex, string infoText, string title, bool enabled = true, int h = 42)
        {
            // Rows of kind pause override the kind colour with purpleAccent faded to 0.22. The
            // title label is named Get(253) so LayoutRows can find it by name.
            var row = new BlockRow { Accent = MainForm.GetKindColor(kind), Kind = kind, ButtonIndex = buttonIndex, ActionIndex = actionIndex, KeyLabel = infoText, BackColor = MainForm.Theme.CardBack, RowHeight = h, Height = h, Enabled = enabled, Parent = this.blockPanel }; if (kind == "pause") row.Accent = MainForm.Theme.Fade(MainForm.purpleAccent, 0.22f); var label = new System.Windows.Forms.Label(); label.Text = title; label.Font = MainForm.Theme.TitleFont; label.ForeColor = System.Drawing.Color.White; label.BackColor = System.Drawing.Color.Transparent; label.AutoSize = false; label.AutoEllipsis = true; label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft; label.Name = GSafeObfuscate.Runtime.StringDecryptor.Get(253); label.Parent = row; label.Height = h; return row;
        }

        static System.Windows.Forms.Label CreateCaptionLabel(System.Windows.Forms.Control row, string name, string text, int w) { return new System.Windows.Forms.Label { Text = text, Font = MainForm.Theme.SmallFont, ForeColor = System.Drawing.Color.White, BackColor = System.Drawing.Color.Transparent, AutoSize = false, Size = new System.Drawing.Size(w, 22), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Name = name, Parent = row }; }

        System.Windows.Forms.TextBox CreateNumericBox(System.Windows.Forms.Control row, string name, int value, int min, int max, System.Action<int> set, bool allowNeg = false, int w = 56)
        {
            // The binder holds the range and setter. It stays reachable through the three event
            // handlers attached below.
            var binder = new NumericBoxBinder { OnValue = set, MinValue = min, MaxValue = max, DefaultValue = value, AllowNegative = allowNeg };
            var box = new System.Windows.Forms.TextBox { Name = name, Size = new System.Drawing.Size(w, 22), BackColor = System.Drawing.Color.FromArgb(16, 22, 36), ForeColor = System.Drawing.Color.White };
            box.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle; box.TextAlign = System.Windows.Forms.HorizontalAlignment.Center; box.Font = MainForm.Theme.InputFont; box.Text = binder.DefaultValue.ToString(); box.Parent = row;
            binder.Input = box;
            box.TextChanged += binder.ApplyTypedValue; box.Leave += binder.CommitTypedValue; box.KeyPress += binder.FilterKeyPress;
            return box;
        }

        void AddBlockRow(MgrBlock b)
        {
            var binder = new BlockRowBinder { Block = b };
            // Block rows are disabled while isRunning is set.
            var row = this.CreateBlockRow(binder.Block.Kind, binder.Block.ButtonIndex, binder.Block.ActionIndex, binder.Block.Hint, binder.Block.Title, !this.isRunning, MainForm.RowHeight);
            // Blocks without input get only the title row, with no caption or number box.
            if (!binder.Block.IsInteractive) return;
            CreateCaptionLabel(row, GSafeObfuscate.Runtime.StringDecryptor.Get(254), binder.Block.Unit, 26);
            this.CreateNumericBox(row, GSafeObfuscate.Runtime.StringDecryptor.Get(255), binder.Block.Value, binder.Block.Min, binder.Block.Max, binder.SetBlockValue, false, 56);
        }
    }
}
