using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;
using G_Mouse_Macro.Core;

namespace G_Mouse_Macro
{
    public partial class MainForm : Form
    {
        // The spacing of the layout: cards keep 20 px from their edges.
        private new const int Margin = 20;
        /// <summary>
        /// Used here as the height of the description label in toggle rows.
        /// </summary>
        private const int DefaultSlotValue = 20;
        private const int RowHeight = 40;
        private const int ButtonDropdownWidth = 100;
        private const int LogoTextLeft = 74;

        private const string IDS_LIST_TITLE = "Macro";
        private const string LBL_CATEGORY = "Category";
        private const string LBL_ENTRY = "Entry";
        private const string IDS_CONFIG_TITLE = "Configuration";
        private const string LBL_SEQUENCE = "Sequence";
        private const string LBL_EXTRA = "Set the values and steps of the chosen macro, then save.";
        private const string IDS_TYPE_KEY = "+ Keys";
        private const string IDS_TYPE_CLICK = "+ Click";
        private const string IDS_TYPE_MOVE = "+ Move";
        private const string IDS_TYPE_PAUSE = "+ Pause";
        private const string IDS_TYPE_REPEAT = "+ Repeat";
        private const string IDS_RESET_BTN = "Reset";
        private const string IDS_SAVE_BTN = "Save";

        private static readonly Color accentColor = Color.FromArgb(99, 102, 241);
        private static readonly Color purpleAccent = Color.FromArgb(168, 85, 247);
        private static readonly Color successColor = Color.FromArgb(34, 197, 94);
        private static readonly Color blueAccent = Color.FromArgb(14, 165, 233);

        private MacroProfile settings;
        private readonly Dictionary<Control, string> translatedTexts = new Dictionary<Control, string>();
        private List<string> languageNames;
        private int currentPage;
        private bool startHidden;
        private TrayIconManager trayIcon;
        private OsdOverlay osdOverlay;

        private Label titleLabel;
        private Label subtitleLabel;
        private NavButton[] navButtons;
        private PagePanel[] pagePanels;

        // The category settings panel that UpdateLayout places; no page builds it yet.
        private Panel contentPanel;
        private Label actionLabel, horizontalLabel, verticalLabel, intervalLabel, tertiaryLabel, secondaryLabel, speedLabel, delayLabel, holdLabel;
        private Dropdown primaryDropdown, tertiaryDropdown, secondaryDropdown;
        private FlatSlider verticalSlider, clickDelaySlider, intervalSlider, horizontalSlider, delaySlider, holdSlider;
        private TextBox verticalBox, clickDelayBox, intervalBox, horizontalBox, delayBox, holdBox;

        /// <summary>
        /// This is -1 when settings.Language has no matching file in the language folder.
        /// </summary>
        private int activeLanguageIndex => languageNames.IndexOf(settings.Language);
        private string hotkeyText => GetKeyName(settings.HotkeyCode);

        private static string LanguageFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");

        public MainForm()
        {
            settings = LoadSettings();
            // GetFiles throws when the Languages folder does not exist. Sorting by name gives a
            // fixed list order.
            languageNames = Directory.GetFiles(LanguageFolder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToList();
            // Strings are loaded before any page is built, so each bound label gets its translated
            // text on creation.
            Theme.Strings = LoadLanguage(settings.Language);
            Text = settings.Caption;
            ClientSize = new Size(1240, 820);
            MinimumSize = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Mantle;
            ForeColor = Theme.Text;

            // The flag stays true from building the layout until the first status refresh has run.
            isInitializing = true;
            BuildLayout();
            // BuildLayout must have created at least six page panels and matching nav buttons
            // before these indexes are used.
            BuildMacrosPage(pagePanels[1]);
            BuildPage(pagePanels[2]);
            BuildMacroPage(pagePanels[3]);
            BuildSettingsPage(pagePanels[4]);
            BuildOptionsPage(pagePanels[5]);
            osdOverlay = new OsdOverlay { Parent = this };
            trayIcon = new TrayIconManager(Icon, Text);
            trayIcon.OpenRequested += RunOnUiThread;
            trayIcon.ToggleRequested += ToggleWindow;
            // Exit goes through Close, so OnFormClosed still saves the settings and disposes the
            // tray icon.
            trayIcon.ExitRequested += Close;
            UpdateMacroTiming();
            ReloadMacro();
            RefreshMacroList();
            ApplyPriority();
            RefreshStatus();
            isInitializing = false;

            TopMost = settings.IsRecording;
            // This must be set before the form is first shown, because SetVisibleCore reads it.
            startHidden = settings.IsPaused;
            SelectPage(1);
        }

        /// <summary>
        /// Reads the settings file; a missing or empty file gives the defaults.
        /// </summary>
        internal static MacroProfile LoadSettings()
        {
            string json = File.Exists(MacroProfile.FilePath) ? File.ReadAllText(MacroProfile.FilePath) : "";
            // A whitespace-only file counts as empty, and a JSON null also gives the defaults.
            // Malformed JSON throws.
            return string.IsNullOrWhiteSpace(json) ? new MacroProfile() : JsonSerializer.Deserialize<MacroProfile>(json) ?? new MacroProfile();
        }

        /// <summary>
        /// Shows, restores and activates the window. Other threads are handed over to the UI
        /// thread, and an error there reaches the caller.
        /// </summary>
        internal void RunOnUiThread()
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has finished, which is how
                // an error there reaches the caller.
                Invoke(new Action(RunOnUiThread));
                return;
            }
            Show();
            // Show alone leaves a minimized window minimized, so the state is restored first.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
        }

        private void ToggleWindow()
        {
            if (Visible)
                Hide();
            else
                RunOnUiThread();
        }

        /// <summary>
        /// With Stay Hidden on Startup the first show leaves the window in the tray.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // This applies only once, since the flag is cleared here; later shows go through
            // unchanged.
            if (value && startHidden)
            {
                startHidden = false;
                value = false;
                // The handle is created even though the window stays hidden, so Invoke from other
                // threads has a window to marshal to.
                if (!IsHandleCreated)
                    CreateHandle();
            }
            base.SetVisibleCore(value);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The null check covers resize events raised before settings is assigned.
            if (WindowState == FormWindowState.Minimized && settings?.ShowOverlay == true)
                Hide();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Settings are saved before the tray icon is disposed.
            settings.Save();
            trayIcon.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The index must be valid for both pagePanels and navButtons. The loop assumes they have
        /// the same length.
        /// </summary>
        private void SelectPage(int index)
        {
            currentPage = index;
            for (int i = 0; i < pagePanels.Length; i++)
            {
                pagePanels[i].Visible = i == index;
                navButtons[i].Selected = i == index;
            }
            titleLabel.Text = navButtons[index].Text;
            subtitleLabel.Text = settings.Caption + "  ·  " + settings.Footer;
        }

        // ==================== Language ====================

        private static Dictionary<string, string> LoadLanguage(string name)
        {
            // The name becomes a file name as it stands. A missing file gives an empty dictionary,
            // while a malformed one throws.
            string path = Path.Combine(LanguageFolder, name + ".json");
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private string Translate(string key)
        {
            return Theme.Loc(key);
        }

        private string TranslateFormat(string key, params object[] args)
        {
            // A translation with more placeholders than args throws FormatException.
            return string.Format(Translate(key), args);
        }

        private void BindTranslatedText(Control control, string key)
        {
            // Binding the same control again replaces its key, and ApplyLanguage re-translates
            // every stored key.
            translatedTexts[control] = key;
            control.Text = Translate(key);
        }

        /// <summary>
        /// Makes the language active, saves it and re-labels the window at once.
        /// </summary>
        private void ApplyLanguage(string name)
        {
            // The new strings must be loaded before the bound texts are translated again below.
            Theme.Strings = LoadLanguage(name);
            settings.Language = name;
            SaveProfile();
            foreach (KeyValuePair<Control, string> bound in translatedTexts)
                bound.Key.Text = Translate(bound.Value);
            // Nav buttons translate their Text while painting, so they only need a repaint, not a
            // rebind.
            foreach (NavButton button in navButtons)
                button.Invalidate();
            RefreshView();
            RefreshStatus();
            // Re-selecting the current page rewrites the title and subtitle.
            SelectPage(currentPage);
        }

        // ==================== Building blocks ====================

        private Label CreateLabel(Control parent, string text, int x, int y, Font? font, Color? color)
        {
            var label = new Label
            {
                AutoSize = true,
                Location = new Point(x, y),
                Font = font ?? Theme.BodyFont,
                ForeColor = color ?? Theme.TextSecondary,
                BackColor = Color.Transparent,
                Parent = parent
            };
            BindTranslatedText(label, text);
            return label;
        }

        private Label CreateWrappedLabel(Control parent, string text, int x, int y, int width, int height, Font? font, Color? color)
        {
            // The defaults here are the small font and the tertiary colour, not those of
            // CreateLabel.
            Label label = CreateLabel(parent, text, x, y, font ?? Theme.SmallFont, color ?? Theme.TextTertiary);
            label.AutoSize = false;
            label.Size = new Size(width, height);
            return label;
        }

        private Label CreateHeaderLabel(Control parent, string text)
        {
            return CreateLabel(parent, text, Margin, 18, Theme.HeaderFont, Theme.Text);
        }

        private CardPanel CreateCardPanel(Control parent)
        {
            return new CardPanel { Parent = parent };
        }

        private Dropdown CreateDropdown(Control parent, int x, int y, int width)
        {
            return new Dropdown { Location = new Point(x, y), Width = width, Font = Theme.BodyFont, Parent = parent };
        }

        private FlatButton CreateFlatButton(Control parent, string text, int x, int y, int width, int height, Color back, Action? work)
        {
            var button = new FlatButton { Bounds = new Rectangle(x, y, width, height), BackColor = back, Font = Theme.LabelFont, Parent = parent };
            BindTranslatedText(button, text);
            if (work != null)
                button.Click += new ActionButtonHandler { Work = work }.OnInvoke;
            return button;
        }

        private FlatButton CreateAccentButton(Control parent, string text, int x, int y, int width, int height)
        {
            return CreateFlatButton(parent, text, x, y, width, height, accentColor, null);
        }

        private TextBox CreateTextBox(Control parent, int x, int y, int width, string? text)
        {
            var box = new TextBox { Text = text ?? "" };
            StyleTextBox(box, parent);
            box.SetBounds(x, y, width, 28);
            box.TextAlign = HorizontalAlignment.Left;
            return box;
        }

        /// <summary>
        /// A title, a description and a switch at the right edge; changes made by the user go to
        /// onChanged.
        /// </summary>
        private ToggleSwitch CreateToggleRow(Control parent, int y, string title, string description, bool on, Action<bool> onChanged)
        {
            CreateLabel(parent, title, Margin, y, Theme.LabelFont, Theme.Text);
            Label caption = CreateWrappedLabel(parent, description, Margin, y + 24, 300, DefaultSlotValue, null, null);
            // X is left at 0 here. The layout action registered below runs now and on every parent
            // resize.
            var toggle = new ToggleSwitch { Location = new Point(0, y + 8), IsOn = on, Parent = parent };
            var handlers = new ToggleHandlers { Main = this, OnChanged = onChanged, Toggle = toggle, Container = parent, Caption = caption };
            toggle.CheckedChanged += handlers.OnToggleClick;
            RegisterLayoutAction(parent, handlers.LayoutCaption);
            return toggle;
        }

        /// <summary>
        /// Runs the action now and again whenever the parent is resized.
        /// </summary>
        private static void RegisterLayoutAction(Control parent, Action action)
        {
            // The handler is never removed, so the action lives as long as the parent.
            parent.Resize += (_, _) => action();
            // The action also runs once now, so the item is placed correctly before the first
            // resize.
            action();
        }

        private static void StretchToRight(Control item, int margin)
        {
            // item.Parent must be set before this call; a null parent throws when the handler is
            // attached.
            RegisterLayoutAction(item.Parent, new RightMarginLayout { Item = item, Reference = item.Parent, RightGap = margin }.FitWidth);
        }

        private static void AnchorRight(Control item, int margin)
        {
            RegisterLayoutAction(item.Parent, new LeftMarginLayout { Item = item, Reference = item.Parent, RightMargin = margin }.AlignToRight);
        }

        private static void AnchorBottom(Control item, int margin)
        {
            RegisterLayoutAction(item.Parent, new BottomAnchorLayout { Item = item, Reference = item.Parent, BottomMargin = margin }.AlignToBottom);
        }

        private static void StretchToBottom(Control item, int margin)
        {
            RegisterLayoutAction(item.Parent, new BottomMarginLayout { Item = item, Reference = item.Parent, BottomGap = margin }.FitHeight);
        }

        private static void PlaceSlider(Label label, FlatSlider slider, TextBox box, int x, int y, int width)
        {
            label.Location = new Point(x, y);
            // The slider sits 22 px below the label. The box sits 16 px right of the slider and 24
            // px down, so x 20 with width 300 puts the box at x 336.
            slider.SetBounds(x, y + 22, width, 30);
            box.Location = new Point(x + width + 16, y + 24);
        }

        private static void PlaceDropdown(Label label, Dropdown dropdown, int x, int y, int width)
        {
            label.Location = new Point(x, y);
            dropdown.SetBounds(x, y + 22, width, 28);
        }

        private static int ScaleValue(int value, float factor)
        {
            // The cast truncates toward zero: 25 at 1.5 gives 37.5, which becomes 37.
            return (int)(value * factor);
        }

        private void ToastInfo(string message, string title, Control? sender = null)
        {
            osdOverlay.ShowMessage(Translate(title) + ": " + Translate(message), Theme.Success, sender);
        }

        private void ToastError(string message, string title)
        {
            osdOverlay.ShowMessage(Translate(title) + ": " + Translate(message), Theme.Danger);
        }

        private void OpenConfigFolder()
        {
            OpenPath(Path.GetDirectoryName(MacroProfile.FilePath));
        }

        private void OpenConfigFile()
        {
            OpenPath(MacroProfile.FilePath);
        }

        // ==================== Native ====================

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string? subIdList);

        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern bool NativeTrimWorkingSet(IntPtr process, int minimumSize, int maximumSize);

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessInformation(IntPtr process, int informationClass, ref PowerThrottlingState information, int size);

        /// <summary>
        /// The field order and size must match the native structure, because SetProcessInformation
        /// is passed Marshal.SizeOf of it.
        /// </summary>
        private struct PowerThrottlingState
        {
            public uint Version;
            public uint ControlMask;
            public uint StateMask;
        }

        /// <summary>
        /// Asks Windows not to slow this process down for power saving (ProcessPowerThrottling,
        /// execution speed). Where the call is not there, nothing changes.
        /// </summary>
        private static void DisablePowerThrottling()
        {
            // The return value is ignored, and any exception, such as a missing entry point on
            // older systems, is swallowed.
            try
            {
                // ControlMask 1 picks execution speed, and StateMask 0 turns throttling off for
                // it.
                var state = new PowerThrottlingState { Version = 1, ControlMask = 1, StateMask = 0 };
                using Process process = Process.GetCurrentProcess();
                // Information class 4 is ProcessPowerThrottling, as named in the summary above.
                SetProcessInformation(process.Handle, 4, ref state, Marshal.SizeOf(state));
            }
            catch { }
        }
    }
}
