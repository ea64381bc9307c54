using System.Threading;
using G_Mouse_Macro.Core;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro.Tests
{
    [Collection("ui")]
    public class OptionsTests
    {
        private static Control Page(MainForm form, int index) => Ui.Get<Control[]>(form, "pagePanels")[index];

        private static NotifyIcon Tray(MainForm form) => Ui.Get<NotifyIcon>(Ui.Get<TrayIconManager>(form, "trayIcon"), "_tray");

        [Fact]
        public void ChosenLanguageRelabelsAtOnceAndHoldsAfterRestart()
        {
            MainForm form = Ui.Open();
            // Page 5 holds the language picker, the only ComboBox on that page.
            ComboBox languages = Ui.All(Page(form, 5)).OfType<ComboBox>().Single();
            Assert.Equal(new[] { "English", "Korean" }, languages.Items.Cast<string>());
            Label bound = Ui.Find<Label>(Page(form, 5), "Language");

            languages.SelectedIndex = 1;
            Assert.Equal("언어", bound.Text);
            Assert.Equal("매크로", Ui.Get<Control[]>(form, "navButtons")[1].Text);
            Assert.Contains(Ui.All(Ui.Get<Panel>(form, "blockPanel")), row => row.Text == "설정");
            // Page 4's Refresh button keeps its English text after the switch.
            Assert.Equal("Refresh", Ui.Find<Button>(Page(form, 4), "Refresh").Text);
            // Read the file before Close, so the reopen uses what the language change wrote.
            string saved = File.ReadAllText(Ui.SettingsPath);
            form.Close();

            MainForm again = Ui.Open(saved);
            Assert.Equal(1, Ui.All(Page(again, 5)).OfType<ComboBox>().Single().SelectedIndex);
            Assert.Equal("매크로", Ui.Get<Control[]>(again, "navButtons")[1].Text);
            again.Close();
        }

        [Fact]
        public void TrayHidesShowsReportsAndExits()
        {
            MainForm form = Ui.Open();
            ToolStripItemCollection menu = Tray(form).ContextMenuStrip.Items;
            // Item 1 toggles the window; item 0 only shows it.
            menu[1].PerformClick();
            Assert.False(form.Visible);
            menu[1].PerformClick();
            Assert.True(form.Visible);

            form.Hide();
            menu[0].PerformClick();
            Assert.True(form.Visible);

            Ui.Get<CheckBox>(form, "priorityToggle").Checked = true;
            // The tray tooltip follows the priority toggle straight away.
            Assert.StartsWith(StringDecryptor.Get(1888), Tray(form).Text);
            Ui.Get<CheckBox>(form, "priorityToggle").Checked = false;
            Assert.StartsWith(StringDecryptor.Get(1887), Tray(form).Text);

            // Item 3 exits, which disposes the form rather than hiding it.
            menu[3].PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void StayHiddenOnStartupOpensInTheTray()
        {
            MainForm first = Ui.Open();
            Ui.Get<CheckBox>(first, "startupToggle").Checked = true;
            first.Close();

            MainForm form = Ui.Open(File.ReadAllText(Ui.SettingsPath));
            Assert.False(form.Visible);
            Tray(form).ContextMenuStrip.Items[0].PerformClick();
            Assert.True(form.Visible);
            form.Close();
        }

        [Fact]
        public void RunOnUiThreadFromAnotherThreadShowsTheWindow()
        {
            MainForm form = Ui.Open();
            form.Hide();

            // The UI thread pumps messages until the other thread ends, so a call it marshals back
            // here can run instead of blocking.
            var listener = new Thread(form.RunOnUiThread);
            listener.Start();
            while (listener.IsAlive)
                Application.DoEvents();

            Assert.True(form.Visible);
            form.Close();
        }
    }
}
