/*
 * Exercises the settings page of MainForm, the fifth page, through the Ui helper. Ui opens the
 * form from optional settings JSON, reads and sets private members by name, and clicks controls.
 * Each test opens the page, drives toggles, dropdowns or buttons, and then checks three things:
 * the status row labels, the on-screen message label, and the settings file reread from disk.
 * Every test shares the one file at Ui.SettingsPath, so each test either seeds it with its own
 * JSON or saves before it compares contents. The "ui" collection keeps these tests from running in
 * parallel with the other UI tests.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Theme = G_Mouse_Macro.MainForm.Theme;

namespace G_Mouse_Macro.Tests
{
    [Collection("ui")]
    public class SettingsTests
    {
        /// <summary>
        /// Clicks nav button 4 so the settings page is built and shown before any test touches its
        /// controls.
        /// </summary>
        private static MainForm OpenPage(string? json = null)
        {
            MainForm form = Ui.Open(json);
            Ui.Click(Ui.Get<Control[]>(form, "navButtons")[4]);
            return form;
        }

        private static Control Page(MainForm form) => Ui.Get<Control[]>(form, "pagePanels")[4];

        /// <summary>
        /// From the assertions below, index 0 is the account type, 1 the process priority, 3 memory
        /// use, 4 the sound toggle's Yes/No and 5 the repeat toggle's Yes/No.
        /// </summary>
        private static List<Label> Rows(MainForm form) => Ui.Get<List<Label>>(form, "labels");

        private static ToggleSwitch Toggle(MainForm form, string name) => Ui.Get<ToggleSwitch>(form, name);

        private static Label Osd(MainForm form) => Ui.Get<Label>(form, "osdOverlay");

        /// <summary>
        /// Reloads from disk on every access, so assertions see what was actually written rather
        /// than the form's in-memory copy.
        /// </summary>
        private static MacroProfile Saved => MainForm.LoadSettings();

        // Only root may raise the process priority on Linux.
        private static bool Root => Environment.UserName == "root";

        private static ProcessPriorityClass Priority()
        {
            using Process process = Process.GetCurrentProcess();
            return process.PriorityClass;
        }

        [Fact]
        public void TogglesSetApplySaveAndRefresh()
        {
            // The seeded IsRecording maps to the repeat toggle and TopMost, so both start on.
            MainForm form = OpenPage("{\"IsRecording\":true}");
            Assert.True(form.TopMost && Toggle(form, "repeatToggle").IsOn);

            Ui.Click(Toggle(form, "priorityToggle"));
            // High priority is checked only as root, but the row must mirror the real priority
            // either way.
            if (Root)
                Assert.Equal(ProcessPriorityClass.High, Priority());
            Assert.Equal(Priority().ToString(), Rows(form)[1].Text);
            Ui.Click(Toggle(form, "soundToggle"));
            Assert.Equal("Yes", Rows(form)[4].Text);
            Ui.Click(Toggle(form, "repeatToggle"));
            Assert.False(form.TopMost);
            Assert.Equal("No", Rows(form)[5].Text);
            // Each click saved at once: the priority toggle set IsLoaded, the sound toggle set
            // IsRunning, and the repeat toggle cleared IsRecording.
            Assert.True(Saved.IsLoaded && Saved.IsRunning && !Saved.IsRecording);

            Ui.Click(Toggle(form, "priorityToggle"));
            Assert.Equal(ProcessPriorityClass.Normal, Priority());
            Assert.False(Saved.IsLoaded);
            form.Close();
        }

        [Fact]
        public void ToggleSetFromCodeDoesNotCallBack()
        {
            MainForm form = OpenPage("{}");
            // With suppression on, the toggles change visually only, so settings, TopMost, the
            // file and row 4 must stay as seeded.
            Ui.Set(form, "suppressToggleEvents", true);
            Toggle(form, "soundToggle").IsOn = true;
            Toggle(form, "repeatToggle").IsOn = true;
            Assert.False(Ui.Get<MacroProfile>(form, "settings").IsRunning || form.TopMost);
            Assert.Equal("{}", File.ReadAllText(Ui.SettingsPath));
            Assert.Equal("No", Rows(form)[4].Text);
            form.Close();
        }

        [Fact]
        public void StatusRowsShowTheStateWhenBuilt()
        {
            MainForm form = OpenPage("{\"IsLoaded\":true,\"IsRunning\":true}");
            List<Label> rows = Rows(form);
            // The status rows are nested one container deep inside the settings page.
            Assert.All(rows, row => Assert.Same(Page(form), row.Parent.Parent));
            Assert.Contains(rows[0].Text, new[] { "Administrator", "Standard" });
            Assert.Equal(Root ? "High" : Priority().ToString(), rows[1].Text);
            Assert.Equal("Granted", rows[2].Text);
            // Any single non-digit separator is accepted, so a value such as "12.3 MB" passes
            // under any decimal separator.
            Assert.Matches(new Regex(@"^\d+\D\d MB$"), rows[3].Text);
            Assert.Equal(("Yes", Theme.Success), (rows[4].Text, rows[4].ForeColor));
            Assert.Equal(("No", Theme.TextSecondary), (rows[5].Text, rows[5].ForeColor));

            Ui.Click(Toggle(form, "priorityToggle"));
            Assert.Equal("Normal", rows[1].Text);
            form.Close();
        }

        [Fact]
        public void SaveWritesPendingBindingsAndToastsNearTheButton()
        {
            MainForm form = OpenPage();
            // The selection change is made silently, so the binding stays pending until Save
            // writes it; index 1 is saved as "Variant0".
            Ui.Set(form, "suppressBindingEvents", true);
            Ui.Get<Dropdown[]>(form, "dropdowns")[0].SelectedIndex = 1;
            Ui.Set(form, "suppressBindingEvents", false);
            FlatButton save = Ui.Find<FlatButton>(Page(form), "Save Settings");
            Ui.Click(save);

            Assert.Equal("Variant0", Saved.Bindings[0]);
            Label osd = Osd(form);
            Assert.True(osd.Visible);
            Assert.Equal(("Save Settings: Settings saved.", Theme.Success), (osd.Text, osd.ForeColor));
            // The save button's bounds are mapped into form coordinates, and the message's
            // vertical centre must fall within them.
            Rectangle near = form.RectangleToClient(save.RectangleToScreen(save.ClientRectangle));
            Assert.InRange(osd.Top + osd.Height / 2, near.Top, near.Bottom);
            form.Close();
        }

        // Per thread: a root process can't write a read-only file while its file access runs as nobody.
        [DllImport("libc")]
        private static extern int setfsuid(int uid);

        [Fact]
        public void SaveFailureShowsTheErrorAndKeepsTheOldFile()
        {
            MainForm form = OpenPage();
            FlatButton save = Ui.Find<FlatButton>(Page(form), "Save Settings");
            Ui.Click(save);
            // This first save gives a known file; setting Step to 9 then makes any later
            // successful save differ from it.
            string old = File.ReadAllText(Ui.SettingsPath);
            Ui.Get<MacroProfile>(form, "settings").Step = 9;
            File.SetAttributes(Ui.SettingsPath, FileAttributes.ReadOnly);
            // The finally block restores the identity and clears the attribute even if the click
            // throws, so later tests can still write the file.
            setfsuid(65534);
            try { Ui.Click(save); }
            finally { setfsuid(0); File.SetAttributes(Ui.SettingsPath, FileAttributes.Normal); }
            AssertError(form, old);

            // A second failure path: the form's first dropdown is replaced with null, and the
            // message is cleared first so AssertError checks a fresh one.
            Dropdown[] pickers = Ui.Get<Dropdown[]>(form, "dropdowns");
            Dropdown first = pickers[0];
            pickers[0] = null!;
            Osd(form).Text = "";
            Ui.Click(save);
            pickers[0] = first;
            AssertError(form, old);
            form.Close();
        }

        /// <summary>
        /// Checks that the file is unchanged and that the message names the button, is not the
        /// success text and is drawn in the danger colour.
        /// </summary>
        private static void AssertError(MainForm form, string file)
        {
            Assert.Equal(file, File.ReadAllText(Ui.SettingsPath));
            Assert.StartsWith("Save Settings: ", Osd(form).Text);
            Assert.NotEqual("Save Settings: Settings saved.", Osd(form).Text);
            Assert.Equal(Theme.Danger, Osd(form).ForeColor);
        }

        [Fact]
        public void ResetAppliesTheChosenPresetAndCancelChangesNothing()
        {
            MainForm form = OpenPage();
            FlatButton reset = Ui.Find<FlatButton>(Page(form), "Reset");
            // Reads slots 0, 1, 4 and 2, which the presets show map to MinDelay, AltSlotValue,
            // ExtraDelay and KeyDelay; Fast gives 10, 12, 0, 10.
            int[] Slots() => new[] { 0, 1, 4, 2 }.Select(slot => (int)Ui.Call(form, "GetSlotValue", slot)!).ToArray();
            // Clicks Reset and, in the dialog that opens, clicks the named button.
            void Choose(string button) => Ui.OnDialog(() => Ui.Click(reset), dialog => Ui.Click(Ui.Find<FlatButton>(dialog, button)));

            Choose("Fast");
            Assert.Equal(new[] { 10, 12, 0, 10 }, Slots());
            Assert.Equal((10, 10, 12, 0), (Saved.MinDelay, Saved.KeyDelay, Saved.AltSlotValue, Saved.ExtraDelay));
            string fast = File.ReadAllText(Ui.SettingsPath);

            // Cancel must leave both the slots and the saved file byte-for-byte unchanged.
            Choose("Cancel");
            Assert.Equal(new[] { 10, 12, 0, 10 }, Slots());
            Assert.Equal(fast, File.ReadAllText(Ui.SettingsPath));

            Choose("Relaxed");
            Assert.Equal(new[] { 50, 45, 25, 35 }, Slots());
            Assert.Equal((50, 35, 45, 25), (Saved.MinDelay, Saved.KeyDelay, Saved.AltSlotValue, Saved.ExtraDelay));
            form.Close();
        }

        [Fact]
        public void RefreshAndTrimButtonsSitByTheRowsAndRefreshThem()
        {
            MainForm form = OpenPage();
            List<Label> rows = Rows(form);
            // Both buttons must sit beside the status rows; after rows 3 and 4 are blanked, a
            // click must refill them from the current state.
            foreach (string name in new[] { "Refresh", "Trim Memory" })
            {
                FlatButton button = Ui.Find<FlatButton>(Page(form), name);
                Assert.Same(rows[0].Parent, button.Parent);
                rows[3].Text = rows[4].Text = "";
                Ui.Click(button);
                Assert.EndsWith(" MB", rows[3].Text);
                Assert.Equal("No", rows[4].Text);
            }
            form.Close();
        }
    }
}
