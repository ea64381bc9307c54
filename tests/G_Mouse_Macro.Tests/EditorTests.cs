using System.Text.Json;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro.Tests
{
    [Collection("ui")]
    public class EditorTests
    {
        private const string D = "Variant3:0";

        // Variant0: A, B (off), C; Variant3: D; Variant5: E (off).
        private static string Json(int mode, string extra = "") =>
            "{\"Labels\":{\"Variant0:0\":\"A\",\"Variant0:1\":\"B\",\"Variant0:2\":\"C\",\"Variant3:0\":\"D\",\"Variant5:0\":\"E\"}," +
            "\"ActiveKeys\":[\"Variant0:0\",\"Variant0:2\",\"Variant3:0\"],\"Mode\":" + mode + extra + "}";

        private static string Seq(params int[] labels) =>
            ",\"Sequences\":{\"" + D + "\":{\"Steps\":[" + string.Join(",", labels.Select(l => "{\"Label\":\"" + S(l) + "\",\"Duration\":70}")) + "]}}";

        private static string S(int n) => StringDecryptor.Get(n);

        private static MacroProfile Set(MainForm f) => Ui.Get<MacroProfile>(f, "settings");

        private static List<MgrBlock> Mgr(MainForm f) => Ui.Get<List<MgrBlock>>(f, "managerBlocks");

        private static List<MacroStep> Steps(MainForm f) => Ui.Get<List<MacroStep>>(f, "macroSteps");

        private static List<Control> Rows(MainForm f) =>
            Ui.Get<Panel>(f, "blockPanel").Controls.Cast<Control>().Where(c => c is not Label).ToList();

        private static List<Control> StepRows(MainForm f) => Rows(f).Skip(Mgr(f).Count).ToList();

        private static T Part<T>(Control row, int id) where T : Control => (T)row.Controls.Find(S(id), false).FirstOrDefault()!;

        private static TextBox Box(MainForm f, int block) => Part<TextBox>(Rows(f)[block], 255);

        private static int Slot(MainForm f, int slot) => Mgr(f).FindIndex(b => b.Slot == slot);

        // 0..4 the footer's keys, click, move, pause, repeat; 5 Reset; 6 Save.
        private static Button Btn(MainForm f, int i) =>
            Ui.All(Ui.Get<Control[]>(f, "pagePanels")[2]).OfType<FlatButton>().Where(b => b.Parent is CardPanel).ElementAt(i);

        private static void Leave(TextBox box, string text)
        {
            box.Text = text;
            Ui.Call(box, "OnLeave", EventArgs.Empty);
        }

        private static bool Key(TextBox box, char c)
        {
            var e = new KeyPressEventArgs(c);
            Ui.Call(box, "OnKeyPress", e);
            return e.Handled;
        }

        private static void Reset(MainForm f, DialogResult answer) =>
            Ui.OnDialog(() => Ui.Click(Btn(f, 5)), d => Ui.Click(d.Controls.OfType<Button>().First(b => b.DialogResult == answer)));

        private static string Cat(MainForm f, int c) => (string)Ui.Call(f, "GetCategoryLabel", (MacroCategory)c)!;

        [Fact]
        public void DropdownsListEnabledPlusCurrentAndChoosingShowsEntry()
        {
            MainForm f = Ui.Open(Json(5, Seq(210)));
            Dropdown cat = Ui.Get<Dropdown>(f, "categoryDropdown"), ent = Ui.Get<Dropdown>(f, "entryDropdown");
            Assert.Equal(new[] { Cat(f, 0), Cat(f, 3), Cat(f, 5) }, cat.Items.Cast<string>());
            Assert.Equal(new[] { "E" }, ent.Items.Cast<string>());

            cat.SelectedIndex = 0;
            Assert.Equal(new[] { Cat(f, 0), Cat(f, 3) }, cat.Items.Cast<string>());
            Assert.Equal(new[] { "A", "C" }, ent.Items.Cast<string>());
            ent.SelectedIndex = 1;
            Assert.Equal((0, 2), (Set(f).Mode, Set(f).Variant));

            cat.SelectedIndex = 1;
            Assert.Equal((3, 0, "D"), (Set(f).Mode, Set(f).Variant, (string)ent.SelectedItem));
            var built = ((List<MgrBlock>)Ui.Call(f, "BuildBlocks")!).Select(b => b.Title);
            Assert.Equal(built.Append((string)Ui.Call(f, "Translate", S(276))!), Rows(f).Select(r => Part<Label>(r, 253).Text));
            Assert.Equal("70", Part<TextBox>(StepRows(f).Single(), 255).Text);
            f.Close();
        }

        [Fact]
        public void BlocksShowCaptionAndBoxTakeDigitsAndClampOnLeave()
        {
            MainForm f = Ui.Open(Json(3));
            Assert.Contains(Mgr(f), b => !b.IsInteractive);
            foreach (var (b, row) in Mgr(f).Zip(Rows(f), (b, row) => (b, row)))
            {
                Assert.Equal(b.IsInteractive ? b.Unit : null, Part<Label>(row, 254)?.Text);
                Assert.Equal(b.IsInteractive ? b.Value.ToString() : null, Part<TextBox>(row, 255)?.Text);
            }
            int i = Slot(f, 3);
            TextBox box = Box(f, i);
            Assert.True(Key(box, 'x'));
            Assert.True(Key(box, '-'));
            Assert.False(Key(box, '7'));
            Leave(box, "250");
            Assert.Equal(("100", 100), (box.Text, Mgr(f)[i].Value));
            f.Close();
        }

        [Fact]
        public void NumberBoxClampsWhileTypingAndEmptyGetsBlockValue()
        {
            MainForm f = Ui.Open(Json(3));
            int i = Slot(f, 6);
            TextBox box = Box(f, i);
            box.Text = "0";
            Assert.Equal(1, Mgr(f)[i].Value);
            Leave(box, "");
            Assert.Equal(("17", 17), (box.Text, Mgr(f)[i].Value));

            Ui.Click(Btn(f, 2));
            TextBox x = Part<TextBox>(StepRows(f)[0], 265);
            Assert.False(Key(x, '-'));
            Leave(x, "-5000");
            Assert.Equal(("-3000", -3000), (x.Text, Steps(f)[0].Duration));
            Assert.True(Key(x, '-'));
            f.Close();
        }

        [Fact]
        public void FooterAddsStepsAndRowsEditMoveAndRemove()
        {
            MainForm f = Ui.Open(Json(3));
            for (int i = 0; i < 5; i++)
                Ui.Click(Btn(f, i));
            Assert.Equal(new[] { 208, 207, 209, 210, 211, 212 }.Select(S), Steps(f).Select(s => s.Label));

            List<Control> r = StepRows(f);
            Dropdown key = Part<Dropdown>(r[0], 259);
            key.SelectedIndex = key.Items.IndexOf("Z");
            Part<Dropdown>(r[1], 259).SelectedIndex = 3;
            Part<Dropdown>(r[1], 265).SelectedIndex = 1;
            Leave(Part<TextBox>(r[1], 255), "700");
            Leave(Part<TextBox>(r[2], 265), "-40");
            Leave(Part<TextBox>(r[2], 272), "15");
            Leave(Part<TextBox>(r[3], 255), "300");
            Leave(Part<TextBox>(r[4], 255), "5");
            Assert.Equal(new[] { (90, 0, 10), (3, 1, 700), (-40, 15, 10), (300, 0, 0), (5, 0, 0), (0, 0, 0) },
                Steps(f).Select(s => (s.Duration, s.Repeats, s.Button)));

            Ui.Click(Part<Button>(StepRows(f)[1], 278));
            Assert.Equal(new[] { S(207), S(208) }, Steps(f).Take(2).Select(s => s.Label));
            Ui.Click(Part<Button>(StepRows(f)[0], 280));
            Assert.Equal(new[] { S(208), S(207) }, Steps(f).Take(2).Select(s => s.Label));

            Ui.Click(Btn(f, 1));
            Ui.Click(Part<Button>(StepRows(f)[6], 278));
            r = StepRows(f);
            Assert.Equal(new[] { 0, 22, 0 }, new[] { r[4], r[5], r[6] }.Select(c => c.Left - r[0].Left));
            Ui.Click(Part<Button>(r[5], 282));
            Assert.Equal(new[] { 208, 207, 209, 210, 211, 212 }.Select(S), Steps(f).Select(s => s.Label));
            Assert.Equal(6, StepRows(f).Count);
            f.Close();
        }

        [Fact]
        public void RemovingAnOpenerRemovesItsOwnCloser()
        {
            MainForm f = Ui.Open(Json(3, Seq(211, 211, 212, 210, 212, 211, 212)));
            Ui.Click(Part<Button>(StepRows(f)[0], 282));
            Assert.Equal(new[] { 211, 212, 210, 211, 212 }.Select(S), Steps(f).Select(s => s.Label));
            f.Close();
        }

        [Fact]
        public void StrayClosersDoNotIndentBelowTheMargin()
        {
            MainForm f = Ui.Open(Json(3, Seq(212, 210, 211, 211, 210, 212, 212, 212, 210)));
            int left = Rows(f)[0].Left;
            Assert.Equal(new[] { 0, 0, 0, 22, 44, 22, 0, 0, 0 }, StepRows(f).Select(r => r.Left - left));
            f.Close();
        }

        [Fact]
        public void SaveWritesValuesAndStepsThatARestartShows()
        {
            MainForm f = Ui.Open(Json(3));
            int s3 = Slot(f, 3), count = Mgr(f).Count - 1;
            Leave(Box(f, s3), "60");
            Leave(Box(f, count), "777");
            Ui.Click(Btn(f, 3));
            Leave(Part<TextBox>(StepRows(f)[0], 255), "250");
            Ui.Click(Btn(f, 6));
            f.Close();

            f = Ui.Open(File.ReadAllText(Ui.SettingsPath));
            Assert.Equal("D", (string)Ui.Get<Dropdown>(f, "entryDropdown").SelectedItem);
            Assert.Equal(("60", "777"), (Box(f, s3).Text, Box(f, count).Text));
            Assert.Equal(S(210), Steps(f).Single().Label);
            Assert.Equal("250", Part<TextBox>(StepRows(f)[0], 255).Text);
            f.Close();
        }

        [Fact]
        public void SlotLeftAtItsDefaultSavesMinusOneAndFollowsThePreset()
        {
            MainForm f = Ui.Open(Json(3, ",\"NestedCounters\":{\"" + D + "\":{\"3\":60}}"));
            int s3 = Slot(f, 3);
            Assert.Equal("60", Box(f, s3).Text);
            Leave(Box(f, s3), "35");
            Leave(Box(f, Slot(f, 0)), "51");
            Ui.Click(Btn(f, 6));
            int[] overrides = Ui.Get<int[]>(f, "slotOverrides");
            Assert.Equal((51, -1), (overrides[0], overrides[3]));
            Assert.Equal(new Dictionary<string, int> { ["0"] = 51 }, Set(f).NestedCounters[D]);

            Set(f).KeyDelay = 40;
            Ui.Call(f, "ReloadMacro");
            Assert.Equal(("40", "51"), (Box(f, s3).Text, Box(f, Slot(f, 0)).Text));
            f.Close();
        }

        [Fact]
        public void TypedSliderValueIsClampedBeforeItIsStored()
        {
            MainForm f = Ui.Open(Json(3));
            var box = new TextBox();
            var slider = new FlatSlider();
            int stored = 0;
            Ui.Call(f, "BindSlider", new Panel(), box, slider, 1, 100, (Action<int>)(value => stored = value));
            box.Text = "500";
            Assert.Equal((100, 100), (slider.Value, stored));
            f.Close();
        }

        [Fact]
        public void EnableToggleDisablesBlockRowsAndIsSaved()
        {
            MainForm f = Ui.Open(Json(3, Seq(210)));
            Ui.Click(Ui.Get<ToggleSwitch>(f, "enableToggle"));
            Assert.All(Rows(f).Take(Mgr(f).Count), r => Assert.False(r.Enabled));
            Assert.True(StepRows(f).Single().Enabled);
            Ui.Click(Btn(f, 6));
            f.Close();

            f = Ui.Open(File.ReadAllText(Ui.SettingsPath));
            ToggleSwitch toggle = Ui.Get<ToggleSwitch>(f, "enableToggle");
            Assert.True(toggle.IsOn);
            Assert.False(Rows(f)[0].Enabled);
            Ui.Click(toggle);
            Assert.All(Rows(f), r => Assert.True(r.Enabled));
            f.Close();
        }

        [Fact]
        public void ResetAsksAndYesRemovesTheEntrysDataAndSteps()
        {
            MainForm f = Ui.Open(Json(3, Seq(210) + ",\"Profiles\":{\"" + D + "\":{\"Count\":12}},\"NestedCounters\":{\"" + D + "\":{\"3\":60}}"));
            int s3 = Slot(f, 3), speed = Mgr(f).Count - 2;
            Reset(f, DialogResult.No);
            Assert.Equal(("60", "12", 1), (Box(f, s3).Text, Box(f, speed).Text, StepRows(f).Count));

            Reset(f, DialogResult.Yes);
            Assert.Equal(("35", "9", 0), (Box(f, s3).Text, Box(f, speed).Text, StepRows(f).Count));
            var saved = JsonSerializer.Deserialize<MacroProfile>(File.ReadAllText(Ui.SettingsPath))!;
            Assert.False(saved.Profiles.ContainsKey(D) || saved.NestedCounters.ContainsKey(D) || saved.Sequences.ContainsKey(D));
            f.Close();
        }

        [Fact]
        public void TriggerEntryKeepsItsRepeatLimitUnderItsNameUntilReset()
        {
            MainForm f = Ui.Open("{\"Labels\":{\"Variant1:0\":\"K\"},\"ActiveKeys\":[\"Variant1:0\"],\"Mode\":1}");
            Assert.Equal("32", Box(f, 1).Text);
            Leave(Box(f, 1), "120");
            Ui.Click(Btn(f, 6));
            Assert.Equal(120, Set(f).Counters["K"]);
            Reset(f, DialogResult.Yes);
            Assert.Equal((false, "32"), (Set(f).Counters.ContainsKey("K"), Box(f, 1).Text));
            f.Close();
        }
    }
}
