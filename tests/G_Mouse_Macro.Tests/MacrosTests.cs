using System.Text.Json;

namespace G_Mouse_Macro.Tests
{
    [Collection("ui")]
    public class MacrosTests
    {
        // Alpha (on) in Mouse Action; Beta (off) and Gamma (on) in Keyboard Trigger.
        private const string Json = "{\"Labels\":{\"Variant0:0\":\"Alpha\",\"Variant1:0\":\"Beta\",\"Variant1:1\":\"Gamma\"},\"ActiveKeys\":[\"Variant0:0\",\"Variant1:1\"]}";

        private static MacroListBox List(MainForm f) => Ui.Get<MacroListBox>(f, "macroList");

        /// <summary>
        /// Names come through the list's own LabelProvider, so they match what is drawn.
        /// </summary>
        private static string[] Names(MainForm f) => List(f).Items.Cast<MacroEntry>().Select(List(f).LabelProvider).ToArray();

        private static List<string> Active(MainForm f) => Ui.Get<List<string>>(f, "activeKeys");

        private static string Toast(MainForm f) => Ui.Get<Label>(f, "osdOverlay").Text;

        /// <summary>
        /// Reads the file back from disk, so asserts check what was persisted rather than what is
        /// in memory.
        /// </summary>
        private static MacroProfile Saved() => MainForm.LoadSettings();

        private static void Create(MainForm f, int category, string name)
        {
            Ui.Get<Dropdown>(f, "createCategoryDropdown").SelectedIndex = category;
            Ui.Get<TextBox>(f, "nameBox").Text = name;
            Ui.Click(Ui.Find<FlatButton>(f, "Create Macro"));
        }

        private static void Filter(MainForm f, int index)
        {
            Ui.Get<Dropdown>(f, "filterDropdown").SelectedIndex = index;
            // Lets queued UI work run before the list is read.
            Application.DoEvents();
        }

        private static void Load(MainForm f, string text)
        {
            Clipboard.SetText(text);
            Ui.Click(Ui.Find<FlatButton>(f, "Load"));
        }

        private static MouseEventArgs At(MainForm f, int item, MouseButtons button, int clicks)
        {
            Rectangle r = List(f).GetItemRectangle(item);
            // Offsets 30,10 keep the point inside the item's rectangle.
            return new MouseEventArgs(button, clicks, r.X + 30, r.Y + 10, 0);
        }

        [Fact]
        public void CreateAddsASavedEntryByButtonOrEnterAndRefusesAnEmptyName()
        {
            MainForm f = Ui.Open();
            Create(f, 1, "Rapid");
            Assert.Equal(new[] { "Rapid" }, Names(f));
            // The first macro in category 1 gets index 0, and the next one (Burst) gets
            // Variant1:1.
            Assert.Equal("Rapid", Saved().Labels["Variant1:0"]);
            Assert.Equal("", Ui.Get<TextBox>(f, "nameBox").Text);
            Dropdown editorCategory = Ui.Get<Dropdown>(f, "categoryDropdown");
            // The editor page lists the new name under its category right away.
            editorCategory.SelectedIndex = editorCategory.Items.IndexOf("Keyboard Trigger");
            Assert.Contains("Rapid", Ui.Get<Dropdown>(f, "entryDropdown").Items.Cast<string>());

            TextBox box = Ui.Get<TextBox>(f, "nameBox");
            box.Text = "Burst";
            // Enter in the name box creates the macro just as the button does.
            Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal("Burst", Saved().Labels["Variant1:1"]);

            // A whitespace-only name is refused, so the label count stays at 2.
            Create(f, 0, "   ");
            Assert.Equal(2, Saved().Labels.Count);
            Assert.Contains("Enter a name for the macro.", Toast(f));
            f.Close();
        }

        [Fact]
        public void ListShowsLabelsAndOnStateAndTheFilterNarrowsIt()
        {
            MainForm f = Ui.Open(Json);
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Names(f));
            // An entry shows as on exactly when its key is in ActiveKeys.
            Assert.Equal(new[] { true, false, true }, List(f).Items.Cast<MacroEntry>().Select(List(f).IsOn));
            // Filter index i shows category i-1, and index 0 shows all. Index 2 is Keyboard
            // Trigger.
            Filter(f, 2);
            Assert.Equal(new[] { "Beta", "Gamma" }, Names(f));
            f.Close();
        }

        [Fact]
        public void FilterListsAllThenEachCategoryAndHoldsThroughARefresh()
        {
            MainForm f = Ui.Open(Json);
            var items = Ui.Get<Dropdown>(f, "filterDropdown").Items.Cast<string>().ToArray();
            Assert.Equal(new[] { "All", "Mouse Action", "Keyboard Trigger", "Service Trigger", "Dual Mode", "Dual Position", "Extended" }, items);
            Filter(f, 1);
            Assert.Equal(new[] { "Alpha" }, Names(f));
            // Delta goes into category 1. The list refreshes, but the Mouse Action filter still
            // hides it.
            Create(f, 1, "Delta");
            Assert.Equal(new[] { "Alpha" }, Names(f));
            Filter(f, 3);
            Assert.Empty(Names(f));
            Filter(f, 0);
            // Under All, a created entry comes after the loaded ones.
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma", "Delta" }, Names(f));
            f.Close();
        }

        [Fact]
        public void RightClickOpensTheEntryMenuAndDoubleClickTogglesRunning()
        {
            MainForm f = Ui.Open(Json);
            // Item 1 is Beta, which is off, so its menu offers Add. Once Beta is active, the same
            // item reads Remove.
            MouseEventArgs right = At(f, 1, MouseButtons.Right, 1);
            Ui.Call(List(f), "OnMouseUp", right);
            var menu = Ui.Get<ContextMenuStrip>(f, "entryMenu");
            Assert.True(menu.Visible);
            // The menu opens at the click point, in screen coordinates.
            Assert.Equal(List(f).PointToScreen(right.Location), menu.Location);
            Assert.Equal(new[] { "Add", "Editor" }, menu.Items.Cast<ToolStripItem>().Select(item => item.Text));
            menu.Items[0].PerformClick();
            menu.Close();
            Assert.Contains("Variant1:0", Saved().ActiveKeys);
            Ui.Call(List(f), "OnMouseUp", At(f, 1, MouseButtons.Right, 1));
            Assert.Equal("Remove", menu.Items[0].Text);
            // Editor switches to page 2 with the clicked entry chosen.
            menu.Items[1].PerformClick();
            menu.Close();
            Assert.True(Ui.Get<Control[]>(f, "pagePanels")[2].Visible);
            Assert.Equal("Beta", Ui.Get<Dropdown>(f, "entryDropdown").SelectedItem);

            // Entries are highlighted only while the profile is running. Double-click toggles
            // whether the entry is active.
            Ui.Get<MacroProfile>(f, "settings").IsRunning = true;
            MacroEntry alpha = (MacroEntry)List(f).Items[0];
            Ui.Call(List(f), "OnMouseDoubleClick", At(f, 0, MouseButtons.Left, 2));
            Assert.DoesNotContain("Variant0:0", Active(f));
            Assert.False(List(f).IsHighlighted(alpha));
            Ui.Call(List(f), "OnMouseDoubleClick", At(f, 0, MouseButtons.Left, 2));
            Assert.Contains("Variant0:0", Saved().ActiveKeys);
            Assert.True(List(f).IsHighlighted(alpha));
            Assert.Equal("Alpha", Ui.Get<Dropdown>(f, "entryDropdown").SelectedItem);
            // Stopping the run clears the highlight even though Alpha stays active.
            Ui.Get<MacroProfile>(f, "settings").IsRunning = false;
            Assert.False(List(f).IsHighlighted(alpha));
            f.Close();
        }

        [Fact]
        public void EnableAndDisableSelectedSwitchOnlyTheListedEntries()
        {
            MainForm f = Ui.Open(Json);
            // With the filter on Keyboard Trigger, only Beta and Gamma are switched, and Alpha is
            // left as it was.
            Filter(f, 2);
            Ui.Click(Ui.Find<FlatButton>(f, "Disable Selected"));
            Assert.Equal(new[] { "Variant0:0" }, Saved().ActiveKeys);
            Ui.Click(Ui.Find<FlatButton>(f, "Enable Selected"));
            Assert.Equal(new[] { "Variant0:0", "Variant1:0", "Variant1:1" }, Saved().ActiveKeys.OrderBy(key => key));
            Assert.All(List(f).Items.Cast<MacroEntry>(), entry => Assert.True(List(f).IsOn(entry)));
            f.Close();
        }

        [Fact]
        public void SaveMacroWritesTheListedEntries()
        {
            MainForm f = Ui.Open(Json);
            // Deleting the file means the button itself must write everything the asserts read.
            File.Delete(Ui.SettingsPath);
            Ui.Click(Ui.Find<FlatButton>(f, "Save Macro"));
            Assert.Equal(Names(f), Saved().Labels.Values);
            Assert.Contains("Macros saved: 3", Toast(f));
            f.Close();
        }

        [Fact]
        public void CopyPutsTheListedEntriesAsJsonAndLoadAddsThemOrRefusesOtherText()
        {
            MainForm f = Ui.Open(Json);
            Filter(f, 2);
            Ui.Click(Ui.Find<FlatButton>(f, "Copy"));
            // Copy writes only the filtered entries, as a JSON list of MacroEntry.
            var copied = JsonSerializer.Deserialize<List<MacroEntry>>(Clipboard.GetText())!;
            Assert.Equal(new[] { "Variant1:0", "Variant1:1" }, copied.Select(entry => entry.Command));
            Assert.Equal(new[] { "Beta", "Gamma" }, copied.Select(entry => entry.DisplayText));

            // A loaded entry keeps the category it carries, becomes index 0 there, and is marked
            // active even though Beta was off.
            copied[0].Category = MacroCategory.Variant3;
            Load(f, JsonSerializer.Serialize(copied));
            Assert.Equal("Beta", Saved().Labels["Variant3:0"]);
            Assert.Contains("Variant3:0", Saved().ActiveKeys);
            // Filter 4 is Dual Mode, which holds Variant3.
            Filter(f, 4);
            Assert.Equal(new[] { "Beta" }, Names(f));

            // Plain text, a JSON null and a list holding only null are all refused without
            // changing the four labels.
            foreach (string text in new[] { "hello", "null", "[null]" })
            {
                Load(f, text);
                Assert.Equal(4, Saved().Labels.Count);
                Assert.Contains("The clipboard holds no macros.", Toast(f));
            }
            f.Close();
        }

        [Fact]
        public void DuplicateNamesAreRefusedOnCreateAndLeftOutOnLoad()
        {
            MainForm f = Ui.Open(Json);
            // The name is trimmed before the duplicate check, so " Beta " clashes with Beta in the
            // same category.
            Create(f, 1, " Beta ");
            Assert.Contains("already has a macro with that name", Toast(f));
            Assert.Equal(3, Saved().Labels.Count);

            // Duplicates are checked per category and after trimming. Gamma already exists in
            // Variant1. "Gamma " repeats the Gamma just added to Variant0. Category 9 is dropped.
            // Only one entry gets through.
            var entries = new[]
            {
                new MacroEntry { Category = MacroCategory.Variant1, DisplayText = "Gamma" },
                new MacroEntry { Category = MacroCategory.Variant0, DisplayText = "Gamma" },
                new MacroEntry { Category = MacroCategory.Variant0, DisplayText = "Gamma " },
                new MacroEntry { Category = (MacroCategory)9, DisplayText = "Omega" }
            };
            Load(f, JsonSerializer.Serialize(entries));
            Assert.Equal(new[] { "Alpha", "Gamma" }, Saved().Labels.Where(pair => pair.Key.StartsWith("Variant0")).Select(pair => pair.Value));
            Assert.Equal(4, Saved().Labels.Count);
            Assert.Contains("Macros loaded: 1", Toast(f));
            f.Close();
        }

        [Fact]
        public void NamesAreTrimmedAndCutTo40OnCreateAndLoad()
        {
            MainForm f = Ui.Open();
            // This is exactly 40 characters, ending in "yz", so a cut in the wrong place shows.
            string name = new string('x', 38) + "yz";
            // The name is trimmed first, then cut to 40, which drops "-too-long".
            Create(f, 0, "  " + name + "-too-long  ");
            Assert.Equal(name, Saved().Labels["Variant0:0"]);
            Load(f, JsonSerializer.Serialize(new[] { new MacroEntry { Category = MacroCategory.Variant2, DisplayText = name + "+more" } }));
            Assert.Equal(name, Saved().Labels["Variant2:0"]);
            // Cutting to 40 makes this equal to the stored name, so it is refused as a duplicate.
            Create(f, 0, name + "!");
            Assert.Single(Saved().Labels, pair => pair.Key.StartsWith("Variant0"));
            f.Close();
        }

        [Fact]
        public void ShowingThePageAgainRefreshesTheList()
        {
            MainForm f = Ui.Open(Json);
            Control[] nav = Ui.Get<Control[]>(f, "navButtons");
            Ui.Click(nav[2]);
            // Changing settings directly doesn't touch the list until its page is shown again.
            Ui.Get<MacroProfile>(f, "settings").Labels["Variant2:0"] = "Late";
            Assert.DoesNotContain("Late", Names(f));
            Ui.Click(nav[1]);
            Assert.Contains("Late", Names(f));
            f.Close();
        }
    }
}
