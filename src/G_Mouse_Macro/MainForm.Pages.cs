/*
 * Builds the main window's sidebar and content area, and fills the Settings, Macros and Options
 * pages with card panels, toggles, buttons and labels. BuildLayout creates one navigation button
 * and one hidden PagePanel per name, with matching indexes, so a button click passes its own index
 * to SelectPage. Each page builder registers a layout action on its page that recomputes card
 * bounds from the page's client size. BuildSettingsPage adds six status value labels to the shared
 * labels list, and RefreshStatus fills them by index; it returns early while fewer than six exist.
 * ApplyPriority sets the process priority class from settings.IsLoaded.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;

namespace G_Mouse_Macro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Stacks a 290-pixel control card above a footer card that starts 16 pixels lower at 306
        /// and takes the rest of the page height. The footer height is clamped at zero so a page
        /// shorter than 306 pixels gives an empty card, not a negative size.
        /// </summary>
        private void BuildSettingsPage(Control page)
        {
            var card = CreateCardPanel(page);
            var footCard = CreateCardPanel(page);
            RegisterLayoutAction(page, () =>
            {
                card.SetBounds(0, 0, page.ClientSize.Width, 290);
                footCard.SetBounds(0, 306, page.ClientSize.Width, Math.Max(0, page.ClientSize.Height - 306));
            });
            CreateHeaderLabel(card, "Macro control");

            var handlers = new MemoryTrimHandlers { Main = this };
            // Each toggle row starts from a settings flag and reports changes through a handler on
            // the shared MemoryTrimHandlers instance. The "Macro Running" row reads
            // settings.IsLoaded, which is also the flag ApplyPriority uses to choose the priority
            // class.
            priorityToggle = CreateToggleRow(card, 64, "Macro Running", "Toggle macro execution on or off",
                settings.IsLoaded, handlers.SetHighPriority);
            soundToggle = CreateToggleRow(card, 134, "Sound", "Play a tone when the macro starts and stops",
                settings.IsRunning, handlers.SetSound);
            repeatToggle = CreateToggleRow(card, 204, "Always on Top", "Keep this window above others",
                settings.IsRecording, handlers.SetAlwaysOnTop);

            CreateHeaderLabel(footCard, "Quick actions");

            var btnSave = CreateFlatButton(footCard, "Save Settings", 0, 12, 160, 34, Theme.Primary, null);
            AnchorRight(btnSave, Margin);
            btnSave.Click += (_, _) => {
                // If PersistBindings fails, the settings file is not written at all.
                if (!PersistBindings()) return;
                // An exception from settings.Save is caught, and its message is shown as an error
                // toast.
                try { settings.Save(); ToastInfo("Settings saved.", "Save Settings", sender: btnSave); }
                catch (Exception ex) { ToastError(ex.Message, "Save Settings"); }
            };

            var btnReset = CreateAccentButton(footCard, "Reset", 0, 12, 110, 34);
            // The Reset button is anchored 194 pixels from the right edge, so it sits to the left
            // of the 160-wide Save button.
            AnchorRight(btnReset, 194);
            btnReset.Click += (_, _) => ResetPrompt();

            var rows = new[] { "Privileges", "Process", "Access", "Memory", "Sound", "Always on Top" };
            // Rows are 38 pixels apart from y = 62, so row 0 is at 62 and row 5 is at 252. A
            // divider is drawn 5 pixels above every row except the first. Each value label is
            // added to labels in row order, and RefreshStatus writes to them by that same index.
            for (int i = 0; i < rows.Length; i++)
            {
                int y = 62 + i * 38;
                if (i > 0)
                {
                    var div = new Panel { Bounds = new Rectangle(Margin, y - 5, 400, 1), BackColor = Theme.Border, Parent = footCard };
                    StretchToRight(div, Margin);
                }
                CreateLabel(footCard, "• " + rows[i], Margin, y + 4, Theme.BodyFont, Theme.TextTertiary);
                var val = CreateLabel(footCard, "...", 270, y + 3, Theme.LabelFont, Theme.TextSecondary);
                labels.Add(val);
            }

            var btnRefresh = CreateAccentButton(footCard, "Refresh", 0, 63, 150, 30);
            AnchorRight(btnRefresh, Margin);
            btnRefresh.Click += handlers.OnRefreshClick;
            // At 63 + 3 * 38 = 177, the Trim button lines up with the Memory row (row 3, y = 176),
            // just as Refresh at 63 lines up with row 0.
            var btnTrim = CreateAccentButton(footCard, "Trim Memory", 0, 63 + 3 * 38, 150, 30);
            AnchorRight(btnTrim, Margin);
            btnTrim.Click += handlers.TrimMemory;
        }

        /// <summary>
        /// Selects High priority when settings.IsLoaded is set and Normal otherwise. Any exception
        /// from reading or setting the priority is swallowed, which leaves the current priority as
        /// it was.
        /// </summary>
        private void ApplyPriority()
        {
            try
            {
                using var process = Process.GetCurrentProcess();
                process.PriorityClass = settings.IsLoaded ? ProcessPriorityClass.High : ProcessPriorityClass.Normal;
            }
            catch { }
        }

        private void RefreshStatus()
        {
            // The rows are addressed as indexes 0 to 5, so the method does nothing until all six
            // value labels exist.
            if (labels.Count < 6) return;

            bool isAdmin = false;
            // If the identity check throws, isAdmin stays false and the row shows "Standard".
            try { using var id = WindowsIdentity.GetCurrent(); isAdmin = new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator); } catch { }

            string proc = "Unknown";
            double memMb = 0;
            // On failure the Process row keeps "Unknown" and Memory shows 0.0 MB. The working set
            // is converted from bytes to MB, so 52,428,800 bytes gives 50.0.
            try
            {
                using var p = Process.GetCurrentProcess();
                proc = p.PriorityClass.ToString();
                memMb = p.WorkingSet64 / (1024.0 * 1024.0);
            }
            catch { }

            SetStatus(0, isAdmin ? Translate("Administrator") : Translate("Standard"), isAdmin ? Theme.Success : Theme.Warning);
            SetStatus(1, proc, Theme.TextSecondary);
            // Row 2 always gets the same text and colour, with no check behind it.
            SetStatus(2, Translate("Granted"), Theme.Success);
            // The number is formatted with the current culture, so the decimal separator can be a
            // comma, as in "50,0 MB".
            SetStatus(3, memMb.ToString("F1", System.Globalization.CultureInfo.CurrentCulture) + " MB", Theme.TextSecondary);
            SetStatus(4, settings.IsRunning ? Translate("Yes") : Translate("No"), settings.IsRunning ? Theme.Success : Theme.TextSecondary);
            SetStatus(5, settings.IsRecording ? Translate("Yes") : Translate("No"), settings.IsRecording ? Theme.Success : Theme.TextSecondary);
        }

        private void BuildMacrosPage(Control page)
        {
            var listCard = CreateCardPanel(page);
            var createCard = CreateCardPanel(page);
            var editor = new MacroEditorHandlers { Main = this };
            page.VisibleChanged += editor.OnEditorActivated;
            // The create card has a fixed width of rightWidth = 270 + 2 * Margin and sits against
            // the right edge. The list card gets what is left minus a 16-pixel gap; on a 900-wide
            // page that is 900 - rightWidth - 16. Both widths are clamped at zero.
            RegisterLayoutAction(page, () =>
            {
                int rightWidth = 270 + Margin * 2;
                listCard.SetBounds(0, 0, Math.Max(0, page.ClientSize.Width - rightWidth - 16), page.ClientSize.Height);
                createCard.SetBounds(Math.Max(0, page.ClientSize.Width - rightWidth), 0, rightWidth, page.ClientSize.Height);
            });
            CreateHeaderLabel(listCard, "Filter");

            filterDropdown = CreateDropdown(listCard, 0, 14, 200);
            filterDropdown.ForeColor = Theme.TextSecondary;
            // Item 0 is "All", and categories follow in allCategories order, so dropdown index i
            // (i ≥ 1) stands for allCategories[i - 1].
            filterDropdown.Items.Add(Translate("All"));
            foreach (var cat in allCategories) filterDropdown.Items.Add(GetCategoryLabel(cat));
            filterDropdown.SelectedIndex = 0;
            filterDropdown.SelectionChanged += (_, _) => ApplyFilter();
            AnchorRight(filterDropdown, Margin);

            macroList = new MacroListBox { Bounds = new Rectangle(16, 64, 400, 300), Parent = listCard };
            // A row counts as on when its Command is in activeKeys. It is highlighted only when
            // that is true and settings.IsRunning is also set.
            macroList.IsOn = entry => activeKeys.Contains(entry.Command);
            macroList.IsHighlighted = entry => settings.IsRunning && activeKeys.Contains(entry.Command);
            macroList.SuffixProvider = () => Translate("Remove");
            macroList.LabelProvider = entry => entry.DisplayText;
            // The entry menu opens at the list's last recorded context point, not at the current
            // cursor position.
            macroList.EntryClicked += entry => ShowEntryMenu(
                macroList.LastContextPoint.X, macroList.LastContextPoint.Y, entry);
            macroList.EntryDoubleClicked += ToggleMacroRunning;
            StretchToRight(macroList, 16);
            StretchToBottom(macroList, 116);

            var listHint = CreateWrappedLabel(listCard, "Click a macro to toggle it, double-click to run it.", Margin, 0, 500, DefaultSlotValue, null, null);
            StretchToRight(listHint, Margin);
            AnchorBottom(listHint, 90);

            var btnEnable = CreateFlatButton(listCard, "Enable Selected", Margin, 0, 190, 40, Theme.Primary, null);
            AnchorBottom(btnEnable, 28);
            btnEnable.Click += (_, _) => SetAllMacrosEnabled(true);

            var btnDisable = CreateAccentButton(listCard, "Disable Selected", 226, 0, 200, 40);
            AnchorBottom(btnDisable, 28);
            btnDisable.Click += (_, _) => SetAllMacrosEnabled(false);

            CreateHeaderLabel(createCard, "Create new");

            createCategoryDropdown = CreateDropdown(createCard, Margin, 64, 270);
            createCategoryDropdown.ForeColor = Theme.TextSecondary;
            StretchToRight(createCategoryDropdown, Margin);
            createCategoryDropdown.SelectionChanged += (_, _) => ShowCategoryCount();

            infoLabel = CreateLabel(createCard, "...", Margin, 104, Theme.SmallFont, Theme.TextTertiary);

            var btnCreate = CreateFlatButton(createCard, "Create Macro", Margin, 134, 270, 40, Theme.Warning, null);
            StretchToRight(btnCreate, Margin);
            btnCreate.Click += (_, _) => CreateMacro();

            var nameDiv = new Panel { Bounds = new Rectangle(Margin, 196, 270, 1), BackColor = Theme.Border, Parent = createCard };
            StretchToRight(nameDiv, Margin);

            CreateLabel(createCard, "Name", Margin, 214, Theme.LabelFont, Theme.TextSecondary);

            nameBox = CreateTextBox(createCard, Margin, 242, 270, null);
            // Names are limited to 40 characters as they are typed.
            nameBox.MaxLength = 40;
            StretchToRight(nameBox, Margin);
            // Enter creates a macro only when a category is selected.
            nameBox.KeyDown += (_, e) => { if (e.KeyData == Keys.Enter && createCategoryDropdown.SelectedIndex >= 0) CreateMacro(); };

            var btnSave = CreateFlatButton(createCard, "Save Macro", Margin, 282, 270, 40, Theme.Primary, null);
            StretchToRight(btnSave, Margin);
            btnSave.Click += (_, _) => SaveMacros();

            var div = new Panel { Bounds = new Rectangle(Margin, 344, 270, 1), BackColor = Theme.Border, Parent = createCard };
            StretchToRight(div, Margin);

            CreateLabel(createCard, "Clipboard", Margin, 362, Theme.LabelFont, Theme.TextSecondary);

            var btnLoad = CreateAccentButton(createCard, "Load", Margin, 392, 130, 40);
            var btnCopy = CreateAccentButton(createCard, "Copy", 164, 392, 130, 40);
            // Splits the width inside the margins into two equal buttons with an 8-pixel gap,
            // replacing the fixed starting bounds. For example, when that inner width is 278, half
            // = (278 - 8) / 2 = 135, and Copy starts at Margin + 143.
            RegisterLayoutAction(createCard, () => {
                var half = Math.Max(0, (createCard.ClientSize.Width - Margin * 2 - 8) / 2);
                btnLoad.SetBounds(Margin, 392, half, 40);
                btnCopy.SetBounds(Margin + half + 8, 392, half, 40);
            });
            btnLoad.Click += (_, _) => ClipboardImport();
            btnCopy.Click += (_, _) => CopyForExternal();

            var hint = CreateWrappedLabel(createCard,
                "Double-click a macro or right-click\nit for options like selecting another.", Margin, 452, 270, 80, null, null);
            StretchToRight(hint, Margin);
        }

        private void BuildOptionsPage(Control page)
        {
            var appCard = CreateCardPanel(page);
            var dataCard = CreateCardPanel(page);
            RegisterLayoutAction(page, () =>
            {
                // Both cards have fixed heights (280 and 126), with a 16-pixel gap between them,
                // so extra page height is left empty.
                appCard.SetBounds(0, 0, page.ClientSize.Width, 280);
                dataCard.SetBounds(0, 296, page.ClientSize.Width, 126);
            });
            CreateHeaderLabel(appCard, "Application");
            CreateLabel(appCard, "Language", Margin, 64, Theme.LabelFont, Theme.TextSecondary);
            CreateWrappedLabel(appCard, "Choose the language of the interface.", Margin, 88, 420, DefaultSlotValue, null, null);
            var ddLanguage = CreateDropdown(appCard, 0, 66, 220);
            ddLanguage.ForeColor = Theme.TextSecondary;
            foreach (var name in languageNames) ddLanguage.Items.Add(name);
            // The initial selection is set before the handler is attached, so it does not call
            // ApplyLanguage. After that, the handler ignores index -1 and the language that is
            // already active.
            ddLanguage.SelectedIndex = activeLanguageIndex;
            ddLanguage.SelectionChanged += (_, _) =>
            {
                var idx = ddLanguage.SelectedIndex;
                if (idx >= 0 && idx != activeLanguageIndex) ApplyLanguage(languageNames[idx]);
            };
            AnchorRight(ddLanguage, Margin);
            minimizeToggle = CreateToggleRow(appCard, 134, "Minimize to Tray",
                "Keep this app running in the notification area",
                settings.ShowOverlay, on => settings.ShowOverlay = on);
            startupToggle = CreateToggleRow(appCard, 202, "Stay Hidden on Startup",
                "Start in the tray instead of showing the window",
                settings.IsPaused, on => settings.IsPaused = on);

            CreateHeaderLabel(dataCard, "Data");
            CreateAccentButton(dataCard, "Open Folder", Margin, 62, 220, 40).Click += (_, _) => OpenConfigFolder();
            CreateAccentButton(dataCard, "Open Config", 256, 62, 220, 40).Click += (_, _) => OpenConfigFile();
        }

        private static void OpenPath(string path)
        {
            // The path is wrapped in quotes so that explorer.exe receives a path with spaces as
            // one argument. A failure to start the process is ignored.
            try { Process.Start(new ProcessStartInfo("explorer.exe", $"\"{path}\"") { UseShellExecute = true }); }
            catch { }
        }

        private void BuildLayout()
        {
            // The Fill panel is added before the Left-docked sidebar, so docking places the
            // sidebar first and content takes the remaining width. The same order holds for
            // navArea and the Top header inside content.
            var content = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Mantle, Parent = this };
            var sidebar = new Panel { Dock = DockStyle.Left, Width = 224, BackColor = Theme.Crust, Parent = this };

            var navArea = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Mantle, Padding = new Padding(32, 8, 32, 28), Parent = content };
            var header = new Panel { Dock = DockStyle.Top, Height = 92, BackColor = Theme.Mantle, Parent = content };
            titleLabel = CreateLabel(header, "...",
                32, DefaultSlotValue, Theme.TitleFont, Theme.TextSecondary);
            subtitleLabel = CreateLabel(header, "...", 34, 60, Theme.BodyFont, Theme.TextTertiary);

            var navNames = new[] {
                "Home", "Macros", "Editor", "Hotkeys", "Settings",
                "Options", "Performance", "Updates", "Diagnostics", "Library",
            };
            var navIcons = new[] {
                "home", "list", "edit", "key", "gear",
                "sliders", "gauge", "download", "info", "folder",
            };
            // Entries are indexed like navNames, not sorted by position. Library (index 9) is at
            // 208, between Macros (162) and Editor (254), so the first five slots step by 46 under
            // MAIN. Settings begins at 388, below the ACCOUNT label at 362.
            var yPositions = new[] { 116, 162, 254, 300, 388, 434, 480, 526, 572, 208 };
            var sidebarSep = new Panel { Dock = DockStyle.Right, Width = 1, BackColor = Theme.Border, Parent = sidebar };

            var logo = new BrandLogo { Location = new Point(22, DefaultSlotValue), Parent = sidebar };
            CreateLabel(sidebar, "G-Mouse",
                LogoTextLeft, 26, Theme.BrandFont, Theme.TextSecondary);
            CreateLabel(sidebar, "Macro Recorder",
                LogoTextLeft, 49, Theme.SmallFont, Theme.TextTertiary);
            CreateLabel(sidebar, "MAIN", 26, 90, Theme.SmallFont, Theme.TextMuted);
            CreateLabel(sidebar, "ACCOUNT", 26, 362, Theme.SmallFont, Theme.TextMuted);

            navButtons = new NavButton[navNames.Length];

            for (int i = 0; i < navNames.Length; i++)
            {
                // idx is a separate copy for each pass, so each click handler keeps its own page
                // index rather than the loop's final value.
                int idx = i;
                navButtons[i] = new NavButton
                {
                    IconName = navIcons[i],
                    Bounds = new Rectangle(12, yPositions[i], 199, RowHeight),
                    BackColor = Theme.Crust,
                    Parent = sidebar,
                };
                BindTranslatedText(navButtons[i], navNames[i]);
                navButtons[i].Click += (_, _) => SelectPage(idx);
            }

            var exitLbl = CreateLabel(sidebar, "Exit  " + hotkeyText,
                26, 0, Theme.SmallFont, Theme.TextMuted);
            AnchorBottom(exitLbl, 22);

            // One hidden panel is made per navigation name, so panel i belongs to button i.
            pagePanels = new PagePanel[navNames.Length];
            for (int i = 0; i < pagePanels.Length; i++)
                pagePanels[i] = new PagePanel { Dock = DockStyle.Fill, Visible = false, Parent = navArea };
        }
    }
}
