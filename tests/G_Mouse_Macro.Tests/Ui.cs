using System.Reflection;
using G_Mouse_Macro;

namespace G_Mouse_Macro.Tests
{
    // Forms are made one at a time: Mono's Windows Forms is not made for several threads.
    [CollectionDefinition("ui", DisableParallelization = true)]
    public class UiCollection
    {
    }

    /// <summary>
    /// Builds MainForm as Program does, over a settings folder of the tests' own, and reaches its
    /// private members.
    /// </summary>
    internal static class Ui
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        static Ui()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "g-mouse-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id));
        }

        public static string SettingsPath => MacroProfile.FilePath;

        /// <summary>
        /// A shown MainForm over the given settings file text, or over no file.
        /// </summary>
        public static MainForm Open(string? settingsJson = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            if (settingsJson == null)
                File.Delete(SettingsPath);
            else
                File.WriteAllText(SettingsPath, settingsJson);
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(object target, string name)
        {
            Type type = target.GetType();
            FieldInfo? field = type.GetField(name, Members);
            return (T)(field != null ? field.GetValue(target) : type.GetProperty(name, Members)!.GetValue(target))!;
        }

        public static void Set(object target, string name, object? value)
        {
            Type type = target.GetType();
            FieldInfo? field = type.GetField(name, Members);
            if (field != null)
                field.SetValue(target, value);
            else
                type.GetProperty(name, Members)!.SetValue(target, value);
        }

        public static object? Call(object target, string name, params object?[] args)
        {
            return target.GetType().GetMethod(name, Members)!.Invoke(target, args);
        }

        /// <summary>
        /// Raises Click as a mouse click on the control would.
        /// </summary>
        public static void Click(Control control)
        {
            Call(control, "OnClick", EventArgs.Empty);
            Application.DoEvents();
        }

        /// <summary>
        /// The controls under root, depth first.
        /// </summary>
        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        public static T Find<T>(Control root, string text) where T : Control
        {
            return All(root).OfType<T>().First(control => control.Text == text);
        }

        /// <summary>
        /// Runs answer on the modal dialog that action opens, once it is shown.
        /// </summary>
        public static void OnDialog(Action action, Action<Form> answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (_, _) =>
            {
                Form? dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
                if (dialog == null)
                    return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
        }
    }
}
