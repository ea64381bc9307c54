using System.Net;
using System.Net.Sockets;
using System.Text;
using Core;
using G_Mouse_Macro.Core;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro.Tests
{
    [Collection("ui")]
    public class PublicCallsTests
    {
        [Fact]
        public void NewerVersionComparesNumbersThenFallsBackToText()
        {
            // Parts compare as numbers, so 10 beats 9 even though "1.2.10" sorts before "1.2.9" as
            // text. Surrounding spaces are ignored.
            Assert.True(UpdateInstaller.IsNewerVersion(" 1.2.10 ", "1.2.9"));
            Assert.False(UpdateInstaller.IsNewerVersion("1.2.9", "1.2.10"));
            Assert.False(UpdateInstaller.IsNewerVersion("1.2", "1.2"));
            // When either side isn't numeric, the text is compared without case or outer spaces.
            // An equal text is not newer, and a different one is.
            Assert.False(UpdateInstaller.IsNewerVersion("Beta", " beta "));
            Assert.True(UpdateInstaller.IsNewerVersion("beta", "1.2"));
        }

        [Fact]
        public async Task BugReportReturnsErrorTextInsteadOfThrowing()
        {
            // A local server that answers every request with 500 and a body.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            _ = Task.Run(async () =>
            {
                using TcpClient client = await server.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                // One read is enough, because the server answers without parsing the request.
                await stream.ReadAsync(new byte[65536], 0, 65536);
                // Content-Length plus Connection: close let the client read the complete 500 reply
                // and then see the end.
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 4\r\nConnection: close\r\n\r\nboom");
                await stream.WriteAsync(reply, 0, reply.Length);
            });
            try
            {
                // The URL is trimmed when set.
                BugReporter.SetUrl("  http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/report ");
                Assert.Equal("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/report", BugReporter.GetEffectiveUrl());

                string? error = await BugReporter.SendAsync("hwid", "1.0", "message", "log", false);

                Assert.False(string.IsNullOrWhiteSpace(error));
            }
            finally
            {
                server.Stop();
                // A blank URL restores the default, and the assert after finally checks that.
                BugReporter.SetUrl(" ");
            }
            Assert.Equal(StringDecryptor.Get(1866), BugReporter.GetEffectiveUrl());
        }

        [Fact]
        public void ProgressIsClampedAndCancelStopsOnce()
        {
            ProgressForm progress = new ProgressForm("2.0");
            progress.Show();
            ProgressBar bar = Ui.Get<ProgressBar>(progress, "bar");
            Button cancel = Ui.Get<Button>(progress, "btn");

            // Values are clamped into 0..100: 130 becomes 100 and -5 becomes 0, while the text is
            // still shown.
            progress.UpdateProgress(130, "over");
            Assert.Equal(100, bar.Value);
            progress.UpdateProgress(-5, "under");
            Assert.Equal(0, bar.Value);
            Assert.Equal("under", Ui.Get<Label>(progress, "lbl").Text);

            Ui.Click(cancel);
            Assert.True(progress.Cancellation.IsCancellationRequested);
            // Cancel disables its button, so cancellation is requested only once.
            Assert.False(cancel.Enabled);

            progress.Dispose();
            // Updating after Dispose must not throw.
            progress.UpdateProgress(50, "after");
        }

        [Fact]
        public void OverlayNormalizeClampsEveryFieldAndDropsBadColours()
        {
            OverlayStyle low = new OverlayStyle { PresetIndex = -3, Radius = 0, Width = 0, Height = 0, Thickness = -1, Gap = 0, LineWidth = 0, OffsetX = -999, OffsetY = -999, PrimaryColor = "zz", SecondaryColor = "#12" };
            low.Normalize();
            // Each field is raised to its minimum: radius 10, width and height 40, thickness 0,
            // gap 2, line width 1, offsets -200. The invalid colours become "".
            Assert.Equal(new[] { 0, 10, 40, 40, 0, 2, 1, -200, -200 }, new[] { low.PresetIndex, low.Radius, low.Width, low.Height, low.Thickness, low.Gap, low.LineWidth, low.OffsetX, low.OffsetY });
            Assert.Equal("", low.PrimaryColor + low.SecondaryColor);
            Assert.Equal(20f, low.ComputeExtent());

            OverlayStyle high = new OverlayStyle { IsEnabled = true, PresetIndex = 99, Radius = 999, Width = 999, Height = 999, Thickness = 99, Gap = 99, LineWidth = 99, OffsetX = 999, OffsetY = 999 };
            high.Normalize();
            // Each field is lowered to its maximum: radius 100, width and height 300, thickness
            // 20, gap 30, line width 6, offsets ±200. The preset index becomes the last preset.
            Assert.Equal(new[] { OverlayStyle.PresetCount - 1, 100, 300, 300, 20, 30, 6, 200, 200 }, new[] { high.PresetIndex, high.Radius, high.Width, high.Height, high.Thickness, high.Gap, high.LineWidth, high.OffsetX, high.OffsetY });
            Assert.Equal(52f, high.ComputeExtent());

            // ResetToDefaults leaves IsEnabled as it was.
            high.ResetToDefaults();
            Assert.True(high.IsEnabled);
            Assert.Equal(new[] { 0, 100, 4, 8, 0 }, new[] { high.PresetIndex, high.Width, high.Thickness, high.Gap, high.OffsetX });
        }

        [Fact]
        public void HexColourRejectsBlankWrongLengthAndNonHex()
        {
            Color green = Color.FromArgb(40, 255, 40);
            foreach (string? text in new[] { null, "   ", "#12345", "#1234567", "#12345G" })
            {
                // On failure the out colour is still set, to the fallback green (40, 255, 40).
                Assert.False(OverlayStyle.TryParseHex(text!, out Color color));
                Assert.Equal(green, color);
            }

            Assert.True(OverlayStyle.TryParseHex(" #102030 ", out Color parsed));
            // Surrounding spaces are trimmed. Hex 10, 20, 30 are 16, 32, 48.
            Assert.Equal(Color.FromArgb(16, 32, 48), parsed);

            OverlayStyle style = new OverlayStyle { PrimaryColor = "#GGGGGG", SecondaryColor = "" };
            Assert.Equal(green, style.GetPrimaryColor());
            // An empty secondary colour falls back to black, while an unparsable primary falls
            // back to green.
            Assert.Equal(Color.Black, style.GetSecondaryColor());
            style.SecondaryColor = "#102030";
            Assert.Equal(parsed, style.GetSecondaryColor());
        }
    }
}
