using G_Mouse_Macro;

namespace G_Mouse_Macro.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and these share the settings file, the
    /// clipboard and the UI.
    /// </summary>
    [Collection("ui")]
    public class HotkeysTests
    {
        private static Control Diagram(MainForm f) => Ui.Get<Control>(f, "mouseDiagram");

        private static ComboBox[] Pickers(MainForm f) => Ui.Get<ComboBox[]>(f, "dropdowns");

        private static string Status(MainForm f) => Ui.Get<Label>(f, "statusLabel").Text;

        private static void AssertSelected(MainForm f, int slot)
        {
            // The diagram's own selection and the raised row must agree on the slot.
            Assert.Equal(slot, Ui.Get<int>(Diagram(f), "selectedIndex"));
            List<Panel> rows = Ui.Get<List<Panel>>(f, "panels");
            // Exactly one of the five rows may carry the raised colour, and it must be the
            // selected slot.
            Assert.Equal(new[] { slot }, Enumerable.Range(0, 5).Where(i => rows[i].BackColor == MainForm.Theme.BgRaised));
        }

        [Fact]
        public void ClickOnChipSelectsSlotAndLightsThatChip()
        {
            MainForm f = Ui.Open();
            Control d = Diagram(f);
            var zones = (Rectangle[])Ui.Call(d, "GetZoneRects")!;
            Assert.Equal(5, zones.Length);
            for (int slot = 0; slot < 5; slot++)
            {
                Rectangle z = zones[slot];
                // Clicks the centre of each chip, so the hit test is not at an edge.
                Ui.Call(d, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, z.X + z.Width / 2, z.Y + z.Height / 2, 0));
                AssertSelected(f, slot);
                using var bmp = new Bitmap(d.Width, d.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                    Ui.Call(d, "OnPaint", new PaintEventArgs(g, d.ClientRectangle));
                for (int i = 0; i < 5; i++)
                    Assert.Equal((i == slot ? MainForm.Theme.Ion : MainForm.Theme.BgDeep).ToArgb(),
                        bmp.GetPixel(zones[i].X + 2, zones[i].Y + 2).ToArgb());
            }
            // The loop already left slot 4 selected, so this only checks that a click near the
            // bottom edge leaves the selection on 4.
            Ui.Call(d, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, d.Width / 2, d.Height - 4, 0));
            AssertSelected(f, 4);
            f.Close();
        }

        [Fact]
        public void RowNumberHintAndOpeningPickerSelectSlot()
        {
            MainForm f = Ui.Open();
            List<Panel> rows = Ui.Get<List<Panel>>(f, "panels");
            // A freshly opened form starts with slot 3 selected.
            AssertSelected(f, 3);
            Ui.Click(rows[1]);
            AssertSelected(f, 1);
            // Clicking the row, or either of its first two child controls, selects that row's
            // slot.
            Ui.Click(rows[2].Controls[0]);
            AssertSelected(f, 2);
            Ui.Click(rows[0].Controls[1]);
            AssertSelected(f, 0);
            // Opening a picker selects its slot before anything is chosen.
            Ui.Call(Pickers(f)[4], "OnDropDown", EventArgs.Empty);
            AssertSelected(f, 4);
            f.Close();
        }

        [Fact]
        public void ChosenBindingIsStoredAndShownAfterRestart()
        {
            MainForm f = Ui.Open();
            ComboBox[] p = Pickers(f);
            // Each picker has one item per category plus a leading blank item, so index k means
            // category k-1. For example, index 2 is Variant1.
            Assert.Equal(Enum.GetValues(typeof(MacroCategory)).Length + 1, p[4].Items.Count);
            p[4].SelectedIndex = 2;
            Assert.Equal(MacroCategory.Variant1.ToString(), Ui.Get<MacroProfile>(f, "settings").Bindings[4]);
            AssertSelected(f, 4);
            f.Close();

            f = Ui.Open(File.ReadAllText(Ui.SettingsPath));
            Assert.Equal(new[] { 0, 0, 0, 0, 2 }, Pickers(f).Select(c => c.SelectedIndex));
            Assert.Equal(p[4].Items[2], Pickers(f)[4].SelectedItem);
            f.Close();
        }

        [Fact]
        public void StatusCountsBoundButtonsAndFollowsChanges()
        {
            // Null and "" both load as unbound.
            MainForm f = Ui.Open("{\"Bindings\":[\"Variant0\",null,\"\",\"Variant5\",null]}");
            ComboBox[] p = Pickers(f);
            // Variant0 maps to index 1 and Variant5 to index 6; null and "" both map to index 0.
            Assert.Equal(new[] { 1, 0, 0, 6, 0 }, p.Select(c => c.SelectedIndex));
            // The status counts only non-empty bindings: two of these five.
            Assert.StartsWith("2 of 5", Status(f));
            p[0].SelectedIndex = 0;
            // Choosing the blank item stores "", not null.
            Assert.Equal("", Ui.Get<MacroProfile>(f, "settings").Bindings[0]);
            Assert.StartsWith("1 of 5", Status(f));
            p[2].SelectedIndex = 3;
            Assert.StartsWith("2 of 5", Status(f));
            f.Close();
        }
    }
}
