using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro
{
    public partial class MainForm : Form
    {
        private static readonly MacroCategory[] allCategories = (MacroCategory[])Enum.GetValues(typeof(MacroCategory));
        private static readonly string[] categoryLabels =
        {
            "Mouse Action", "Keyboard Trigger", "Service Trigger", "Dual Mode", "Dual Position", "Extended"
        };
        private static readonly List<(string, byte)> keyBindings = BuildKeyBindings();

        // Editor state: the chosen entry, its setting blocks, its steps and its saved values.
        private readonly int[] categoryIndexes = new int[allCategories.Length];
        private MacroCategory lastCategory;
        private readonly List<MacroCategory> listedCategories = new List<MacroCategory>();
        private readonly List<int> macroIndexes = new List<int>();
        private List<MgrBlock> managerBlocks = new List<MgrBlock>();
        private List<MacroStep> macroSteps = new List<MacroStep>();
        private List<MacroStep> actions = new List<MacroStep>();
        private readonly int[] slotOverrides = new int[11];
        private string[] currentEntryNames = new string[0];
        private int currentEntryIndex;
        private bool isRunning, interruptRequested, isInitializing;
        private bool suppressChange, suppressListEvents, suppressToggleEvents, suppressBindingEvents;
        private int burstMode, RepeatLimit, StepCount, Sensitivity, DelayMs, ScrollAmount;

        private Panel blockPanel;
        private Dropdown categoryDropdown, entryDropdown;
        private ToggleSwitch enableToggle;

        // Macros page
        private Dropdown filterDropdown, createCategoryDropdown;
        private MacroListBox macroList;
        private Label infoLabel;
        private TextBox nameBox;
        private ContextMenuStrip entryMenu;

        // Hotkeys page
        private Label statusLabel;
        private MouseDiagram mouseDiagram;
        private readonly List<Panel> panels = new List<Panel>();
        private readonly Dropdown[] dropdowns = new Dropdown[5];

        // Settings and Options pages
        private readonly List<Label> labels = new List<Label>();
        private ToggleSwitch priorityToggle, soundToggle, repeatToggle, minimizeToggle, startupToggle;

        private MacroCategory currentCategory
        {
            get => (MacroCategory)settings.Mode;
            set => settings.Mode = (int)value;
        }

        private List<string> activeKeys => settings.ActiveKeys;

        private int minDelay { get => settings.MinDelay; set => settings.MinDelay = value; }
        private int keyDelay { get => settings.KeyDelay; set => settings.KeyDelay = value; }
        private int altSlotValue { get => settings.AltSlotValue; set => settings.AltSlotValue = value; }
        private int extraDelay { get => settings.ExtraDelay; set => settings.ExtraDelay = value; }
        private string profileName { get => settings.ProfileName; set => settings.ProfileName = value; }

        private static List<(string, byte)> BuildKeyBindings()
        {
            var keys = new List<(string, byte)> { ("Tab", 9), ("Enter", 13), ("Shift", 16), ("Ctrl", 17), ("Alt", 18), ("Esc", 27), ("Space", 32) };
            for (char c = '0'; c <= '9'; c++)
                keys.Add((c.ToString(), (byte)c));
            for (char c = 'A'; c <= 'Z'; c++)
                keys.Add((c.ToString(), (byte)c));
            for (int f = 1; f <= 12; f++)
                keys.Add(("F" + f, (byte)(111 + f)));
            return keys;
        }

        private static string GetKeyName(int code)
        {
            return keyBindings.Find(binding => binding.Item2 == code).Item1 ?? code.ToString();
        }

        // ==================== Entries ====================

        private static string BuildSlotKey(MacroCategory category, int index)
        {
            return category + ":" + index;
        }

        private string GetCategoryLabel(MacroCategory category)
        {
            return Translate(categoryLabels[(int)category]);
        }

        /// <summary>
        /// The names of the category's entries; an entry's index is its Id.
        /// </summary>
        private string[] GetEntryNames(MacroCategory category)
        {
            var names = new List<string>();
            while (settings.Labels.TryGetValue(BuildSlotKey(category, names.Count), out string name))
                names.Add(name);
            return names.ToArray();
        }

        private List<MacroEntry> GetEntries()
        {
            return allCategories.SelectMany(category => GetEntryNames(category).Select((name, index) => new MacroEntry
            {
                Category = category,
                Id = index,
                Command = BuildSlotKey(category, index),
                DisplayText = name
            })).ToList();
        }

        private bool IsEntryEnabled(MacroCategory category, int index)
        {
            return activeKeys.Contains(BuildSlotKey(category, index));
        }

        /// <summary>
        /// The first enabled entry of the category, or -1.
        /// </summary>
        private int FindEnabledIndex(MacroCategory category)
        {
            int count = GetEntryNames(category).Length;
            for (int index = 0; index < count; index++)
                if (IsEntryEnabled(category, index))
                    return index;
            return -1;
        }

        /// <summary>
        /// Adds an enabled entry. The name is trimmed and cut to 40 characters; an empty name or
        /// one the category already holds adds nothing.
        /// </summary>
        private bool AddMacroEntry(MacroCategory category, string name)
        {
            name = name.Trim();
            if (name.Length > 40)
                name = name.Substring(0, 40);
            string[] names = GetEntryNames(category);
            if (name.Length == 0 || names.Contains(name))
                return false;
            string key = BuildSlotKey(category, names.Length);
            settings.Labels[key] = name;
            activeKeys.Add(key);
            return true;
        }

        // ==================== Editor ====================

        private int GetCategoryIndex(MacroCategory category)
        {
            return category == currentCategory ? settings.Variant : categoryIndexes[(int)category];
        }

        /// <summary>
        /// Makes the entry the Editor's current one, loads its saved values and shows them.
        /// </summary>
        private void SelectEntry(MacroCategory category, int index)
        {
            categoryIndexes[(int)currentCategory] = settings.Variant;
            currentCategory = category;
            settings.Variant = index;
            UpdateMacroTiming();
            SaveProfile();
            ReloadMacro();
        }

        /// <summary>
        /// The default of each slot follows the timing preset: the click, hold and wait slots take
        /// minDelay, the position and drag slots altSlotValue, the gap slots extraDelay, slot 6
        /// (1..20) half of keyDelay and the rest keyDelay.
        /// </summary>
        private int ComputeDefaultSlot(int slot)
        {
            return slot switch
            {
                0 or 5 or 10 => minDelay,
                1 or 7 => altSlotValue,
                4 or 9 => extraDelay,
                6 => Math.Max(1, keyDelay / 2),
                _ => keyDelay
            };
        }

        private int GetSlotValue(int slot)
        {
            return slotOverrides[slot] >= 0 ? slotOverrides[slot] : ComputeDefaultSlot(slot);
        }

        // The mouse-action blocks depend on the saved steps: moves down or sideways, key steps,
        // or no steps at all.
        private bool HasDownMove() => actions.Exists(step => step.Label == StringDecryptor.Get(209) && step.Repeats > 0);

        private bool HasSideMove() => actions.Exists(step => step.Label == StringDecryptor.Get(209) && step.Duration != 0);

        private bool HasKeySteps() => actions.Exists(step => step.Label == StringDecryptor.Get(208));

        private bool HasNoSteps() => actions.Count == 0;

        /// <summary>
        /// The key under which the two trigger categories keep their repeat limit: the entry's
        /// name. Null for the other categories.
        /// </summary>
        private string? CounterName =>
            (currentCategory == MacroCategory.Variant1 || currentCategory == MacroCategory.Variant2) && currentEntryIndex < currentEntryNames.Length
                ? currentEntryNames[currentEntryIndex] : null;

        /// <summary>
        /// Loads the current entry's saved timing, slot overrides and steps; what is not saved
        /// takes its default.
        /// </summary>
        private void UpdateMacroTiming()
        {
            currentEntryNames = GetEntryNames(currentCategory);
            currentEntryIndex = GetCategoryIndex(currentCategory);
            string key = BuildSlotKey(currentCategory, currentEntryIndex);
            ClickPattern pattern = settings.Profiles.TryGetValue(key, out ClickPattern saved) ? saved : new ClickPattern();
            Sensitivity = pattern.Jitter;
            DelayMs = pattern.MaxDelay;
            ScrollAmount = pattern.Count;
            StepCount = pattern.Spacing;
            burstMode = pattern.Retries;
            Array.Fill(slotOverrides, -1);
            if (settings.NestedCounters.TryGetValue(key, out Dictionary<string, int> overrides))
                foreach (KeyValuePair<string, int> pair in overrides)
                    slotOverrides[int.Parse(pair.Key)] = pair.Value;
            MacroSequence sequence = settings.Sequences.TryGetValue(key, out MacroSequence stored) ? stored : new MacroSequence();
            actions = sequence.Steps;
            interruptRequested = sequence.IsEnabled;
            RepeatLimit = CounterName != null && settings.Counters.TryGetValue(CounterName, out int limit) ? limit : settings.Step;
        }

        /// <summary>
        /// Writes the current entry's timing, slot overrides and steps into the settings.
        /// </summary>
        private void SavePreset()
        {
            string key = BuildSlotKey(currentCategory, GetCategoryIndex(currentCategory));
            settings.Profiles[key] = new ClickPattern { Jitter = Sensitivity, MaxDelay = DelayMs, Count = ScrollAmount, Spacing = StepCount, Retries = burstMode };
            settings.NestedCounters[key] = Enumerable.Range(0, slotOverrides.Length).Where(slot => slotOverrides[slot] >= 0)
                .ToDictionary(slot => slot.ToString(), slot => slotOverrides[slot]);
            settings.Sequences[key] = new MacroSequence { IsEnabled = interruptRequested, Steps = actions };
            if (CounterName != null)
                settings.Counters[CounterName] = RepeatLimit;
        }

        /// <summary>
        /// Writes the settings file and shows the state in the tray.
        /// </summary>
        private void SaveProfile()
        {
            settings.Save();
            trayIcon?.UpdateStatus(settings.IsLoaded, GetCategoryLabel(currentCategory));
        }

        /// <summary>
        /// Saves the list of enabled entries and shows it in the Editor's dropdowns and the list.
        /// </summary>
        private void SaveState()
        {
            SaveProfile();
            SyncDropdowns();
            RefreshMacroList();
        }

        private void RefreshView()
        {
            ReloadMacro();
            RefreshMacroList();
            ShowBindings();
        }

        // ==================== Macros page ====================

        /// <summary>
        /// Shows the entries of the category chosen in the filter; item 0 shows all.
        /// </summary>
        private void ApplyFilter()
        {
            int filter = filterDropdown.SelectedIndex;
            MacroEntry[] entries = GetEntries().Where(entry => filter <= 0 || entry.Category == allCategories[filter - 1]).ToArray();
            macroList.BeginUpdate();
            macroList.Items.Clear();
            macroList.Items.AddRange(entries);
            macroList.EndUpdate();
        }

        private void RefreshMacroList()
        {
            RefreshCreateCategories();
            ApplyFilter();
        }

        /// <summary>
        /// Lists the categories in the create card, keeping the choice (the Editor's category at
        /// first).
        /// </summary>
        private void RefreshCreateCategories()
        {
            int selected = createCategoryDropdown.SelectedIndex;
            suppressListEvents = true;
            try
            {
                createCategoryDropdown.Items.Clear();
                foreach (MacroCategory category in allCategories)
                    createCategoryDropdown.Items.Add(GetCategoryLabel(category));
                createCategoryDropdown.SelectedIndex = selected >= 0 ? selected : (int)currentCategory;
            }
            finally { suppressListEvents = false; }
            ShowCategoryCount();
        }

        /// <summary>
        /// Tells in the create card how many macros the chosen category holds.
        /// </summary>
        private void ShowCategoryCount()
        {
            int index = createCategoryDropdown.SelectedIndex;
            if (index >= 0)
                infoLabel.Text = TranslateFormat("Macros in {1}: {0}", GetEntryNames(allCategories[index]).Length, GetCategoryLabel(allCategories[index]));
        }

        private void CreateMacro()
        {
            string name = nameBox.Text.Trim();
            if (name.Length == 0)
            {
                ToastError("Enter a name for the macro.", "Create Macro");
                return;
            }
            if (!AddMacroEntry(allCategories[createCategoryDropdown.SelectedIndex], name))
            {
                ToastError("This category already has a macro with that name.", "Create Macro");
                return;
            }
            nameBox.Clear();
            SaveState();
        }

        private void ToggleMacroEntry(MacroEntry entry)
        {
            if (!activeKeys.Remove(entry.Command))
                activeKeys.Add(entry.Command);
            SaveState();
        }

        /// <summary>
        /// Switches the entry off, or on and makes it the Editor's current entry.
        /// </summary>
        private void ToggleMacroRunning(MacroEntry entry)
        {
            ToggleMacroEntry(entry);
            if (!activeKeys.Contains(entry.Command))
                return;
            SelectEntry(entry.Category, entry.Id);
            osdOverlay.ShowMessage(TranslateFormat(StringDecryptor.Get(458), entry.DisplayText), Color.White);
        }

        /// <summary>
        /// The entry's menu at the point: switch it on or off, or open it in the Editor.
        /// </summary>
        private void ShowEntryMenu(int x, int y, MacroEntry entry)
        {
            entryMenu ??= new ContextMenuStrip();
            entryMenu.Items.Clear();
            entryMenu.Items.Add(Translate(activeKeys.Contains(entry.Command) ? "Remove" : "Add"), null, (_, _) => ToggleMacroEntry(entry));
            entryMenu.Items.Add(Translate("Editor"), null, (_, _) => { SelectEntry(entry.Category, entry.Id); SelectPage(2); });
            entryMenu.Show(macroList, new Point(x, y));
        }

        private void SetAllMacrosEnabled(bool enabled)
        {
            foreach (MacroEntry entry in macroList.Items)
            {
                activeKeys.Remove(entry.Command);
                if (enabled)
                    activeKeys.Add(entry.Command);
            }
            SaveState();
        }

        private void SaveMacros()
        {
            try
            {
                settings.Save();
                ToastInfo(TranslateFormat("Macros saved: {0}", macroList.Items.Count), "Save Macro");
            }
            catch (Exception ex) { ToastError(ex.Message, "Save Macro"); }
        }

        /// <summary>
        /// Puts the listed entries on the clipboard as JSON.
        /// </summary>
        private void CopyForExternal()
        {
            Clipboard.SetText(JsonSerializer.Serialize(macroList.Items.Cast<MacroEntry>().ToList()));
            ToastInfo(TranslateFormat("Macros copied: {0}", macroList.Items.Count), "Copy");
        }

        /// <summary>
        /// Adds the entries of JSON text on the clipboard; names a category already holds are
        /// left out.
        /// </summary>
        private void ClipboardImport()
        {
            List<MacroEntry>? entries = null;
            try { entries = JsonSerializer.Deserialize<List<MacroEntry>>(Clipboard.GetText()); }
            catch (JsonException) { }
            if (entries == null || entries.Any(entry => entry == null))
            {
                ToastError("The clipboard holds no macros.", "Load");
                return;
            }
            int added = entries.Count(entry => Enum.IsDefined(typeof(MacroCategory), entry.Category) && AddMacroEntry(entry.Category, entry.DisplayText ?? ""));
            SaveState();
            ToastInfo(TranslateFormat("Macros loaded: {0}", added), "Load");
        }

        // ==================== Hotkeys page ====================

        /// <summary>
        /// Lights the slot's zone in the diagram and marks its row.
        /// </summary>
        private void HighlightSlot(int slot)
        {
            mouseDiagram.selectedIndex = slot;
            mouseDiagram.Invalidate();
            for (int i = 0; i < panels.Count; i++)
                panels[i].BackColor = i == slot ? Theme.BgRaised : Theme.CardAlt;
        }

        /// <summary>
        /// The picker's items: none, then each category. BuildCategoryNames gives the stored
        /// name for each item.
        /// </summary>
        private object[] BuildDropItems()
        {
            return new object[] { Translate("None") }.Concat(allCategories.Select(category => (object)GetCategoryLabel(category))).ToArray();
        }

        private string[] BuildCategoryNames()
        {
            return new[] { "" }.Concat(allCategories.Select(category => category.ToString())).ToArray();
        }

        private void SetBinding(int slot, string name)
        {
            settings.Bindings[slot] = name;
            SaveProfile();
            ShowBindings();
        }

        /// <summary>
        /// Shows each slot's stored binding in its picker and how many buttons are bound.
        /// </summary>
        private void ShowBindings()
        {
            string[] names = BuildCategoryNames();
            suppressBindingEvents = true;
            try
            {
                for (int slot = 0; slot < dropdowns.Length; slot++)
                    dropdowns[slot].SelectedIndex = Math.Max(0, Array.IndexOf(names, settings.Bindings[slot] ?? ""));
            }
            finally { suppressBindingEvents = false; }
            int bound = settings.Bindings.Count(name => !string.IsNullOrEmpty(name));
            statusLabel.Text = TranslateFormat("{0} of {1} mouse buttons bound", bound, dropdowns.Length);
        }

        // ==================== Settings page ====================

        private void SetStatus(int index, string text, Color color)
        {
            labels[index].Text = text;
            labels[index].ForeColor = color;
        }

        /// <summary>
        /// Takes the mouse-button bindings shown in the pickers into the settings.
        /// </summary>
        private bool PersistBindings()
        {
            try
            {
                string[] names = BuildCategoryNames();
                for (int slot = 0; slot < dropdowns.Length; slot++)
                    settings.Bindings[slot] = names[Math.Max(0, dropdowns[slot].SelectedIndex)];
                return true;
            }
            catch (Exception ex)
            {
                ToastError(ex.Message, "Save Settings");
                return false;
            }
        }

        /// <summary>
        /// Offers the two timing presets; a chosen one is saved and shown in the Editor.
        /// </summary>
        private void ResetPrompt()
        {
            using Form dialog = DarkMessageBox.Create(Translate("Choose the timing to go back to."), Translate("Reset"));
            var state = new ConfirmDialogState { Main = this, Dialog = dialog };
            DarkMessageBox.AddButton(dialog, Translate("Cancel"), Theme.Muted, DialogResult.Cancel);
            DarkMessageBox.AddButton(dialog, Translate("Fast"), Theme.Primary, DialogResult.None).Click += state.ApplyFastPreset;
            DarkMessageBox.AddButton(dialog, Translate("Relaxed"), Theme.Primary, DialogResult.None).Click += state.ApplyRelaxedPreset;
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            SaveProfile();
            ReloadMacro();
            ToastInfo("Settings saved.", "Reset");
        }

        private sealed partial class ConfirmDialogState
        {
            public MainForm Main;

            public Form Dialog;
        }
    }
}
