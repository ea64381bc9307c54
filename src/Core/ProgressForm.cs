/*
 * Shows a fixed, always-on-top dialog with a status label, a 0–100 progress bar and a cancel
 * button for a long-running task. Callers take the token source from Cancellation, report progress
 * through UpdateProgress from any thread, and the button requests cancellation. The form owns that
 * token source and disposes it along with itself.
 */
using System;
using System.Drawing;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows.Forms;
using GSafeObfuscate.Runtime;

namespace Core;

[SupportedOSPlatform("windows")]
internal sealed class ProgressForm : Form
{
    public CancellationTokenSource Cancellation => cts;
    private readonly Label lbl = new();
    private readonly ProgressBar bar = new();
    private readonly Button btn = new();
    private readonly CancellationTokenSource cts = new();

    public ProgressForm(string version)
    {
        Text = StringDecryptor.Get(88);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowIcon = false;
        // With ControlBox off the title bar shows no close button, which leaves the cancel button
        // as the dialog's own way to stop.
        ControlBox = false;
        TopMost = true;
        ClientSize = new Size(440, 140);
        BackColor = System.Drawing.Color.FromArgb(16, 24, 40);
        ForeColor = System.Drawing.Color.White;

        lbl.Text = StringDecryptor.Get(89) + version + StringDecryptor.Get(90);
        lbl.AutoSize = false;
        lbl.Location = new Point(15, 15);
        lbl.Size = new Size(410, 22);

        bar.Location = new Point(15, 45);
        bar.Size = new Size(410, 22);
        bar.Minimum = 0;
        bar.Maximum = 100;

        btn.Text = StringDecryptor.Get(91);
        btn.FlatStyle = FlatStyle.Flat;
        btn.FlatAppearance.BorderSize = 0;
        btn.BackColor = System.Drawing.Color.FromArgb(220, 38, 38);
        btn.ForeColor = System.Drawing.Color.White;
        btn.Cursor = Cursors.Hand;
        btn.Size = new Size(100, 28);
        btn.Location = new Point(325, 90);
        btn.Click += OnCancel;

        Controls.Add(lbl);
        Controls.Add(bar);
        Controls.Add(btn);
    }

    public void UpdateProgress(int percent, string text)
    {
        if (IsDisposed) return;
        // Calls from other threads are posted to the UI thread without waiting, and the disposed
        // check runs again there before any control is touched.
        if (InvokeRequired) { BeginInvoke(() => UpdateProgress(percent, text)); return; }
        lbl.Text = text;
        // ProgressBar.Value throws outside Minimum..Maximum, so input is clamped first: 130
        // becomes 100 and -5 becomes 0.
        bar.Value = Math.Max(0, Math.Min(100, percent));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) cts.Dispose();
        base.Dispose(disposing);
    }

    private void OnCancel(object? s, EventArgs e)
    {
        // Disabling the button first means it can be clicked only once.
        btn.Enabled = false;
        cts.Cancel();
    }
}
