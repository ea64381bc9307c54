/*
 * Downloads an update archive over HTTPS into a fresh temp folder, optionally checks its SHA-256,
 * extracts it and picks which executable the new package should launch. It then writes a manifest
 * into the package, a delete list of files left over from the previous install, and a generated
 * script. It starts a hidden process to run that script and returns without waiting for it.
 * DownloadUpdateAsync drives the whole sequence and returns null on success or an error message
 * otherwise. Leftover temp folders from earlier runs are swept before each download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GSafeObfuscate.Runtime;

namespace Core;

/// <summary>
/// The class relies on WinForms windows and OEM code pages, so it is marked Windows-only.
/// </summary>
[SupportedOSPlatform("windows")]
public static class UpdateInstaller
{
    /// <summary>
    /// Relative paths that WriteDeleteList keeps out of both the new manifest and the delete list.
    /// WriteSwapScript also embeds them as a joined, quoted literal. The array holds one entry.
    /// </summary>
    private static readonly string[] ProtectedReleaseEntries =
    [
        GSafeObfuscate.Runtime.StringDecryptor.Get(59),
    ];
    private const string ManifestName = "update-manifest.txt";

    /// <summary>
    /// Returns true only when latest should be offered as an update. Null arguments throw on Trim.
    /// </summary>
    public static bool IsNewerVersion(string latest, string current)
    {
        // When both strings parse as System.Version, the comparison is numeric, so "1.10" against
        // "1.9" gives true even though a plain string comparison would order them the other way.
        if (Version.TryParse(latest.Trim(), out var latestVersion) && Version.TryParse(current.Trim(), out var currentVersion))
        {
            return latestVersion > currentVersion;
        }

        // For unparseable strings, any case-insensitive difference counts as newer. So "beta1"
        // against "beta2" also returns true, while "Beta" against "beta" returns false.
        return !string.Equals(latest.Trim(), current.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null once the script process has been started. Every failure path returns a message
    /// string and removes the temp folder.
    /// </summary>
    public static async Task<string?> DownloadUpdateAsync(IWin32Window owner, string downloadUrl, string sha256, string version)
    {
        // Stale folders are swept before a new one is created, so repeated attempts do not pile up
        // in the temp directory.
        CleanupOldUpdates();
        // The GUID suffix gives each call its own folder. All later files, and every
        // TryDeleteDirectory call, are confined to this folder.
        var tempRoot = Path.Combine(Path.GetTempPath(), GSafeObfuscate.Runtime.StringDecryptor.Get(63) + Guid.NewGuid().ToString(GSafeObfuscate.Runtime.StringDecryptor.Get(64)));
        var progress = new ProgressForm(version);
        try
        {
            // Only absolute https URLs are accepted. The check runs before any folder is created
            // or the progress window is shown.
            if (!Uri.TryCreate(downloadUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return GSafeObfuscate.Runtime.StringDecryptor.Get(65);
            }

            Directory.CreateDirectory(tempRoot);
            var zipPath = Path.Combine(tempRoot, GSafeObfuscate.Runtime.StringDecryptor.Get(66));
            var extractDir = Path.Combine(tempRoot, GSafeObfuscate.Runtime.StringDecryptor.Get(67));

            progress.Show(owner);
            var cancellation = progress.Cancellation.Token;
            // The token source belongs to the progress form, which can cancel it. CancelAfter caps
            // the whole operation at 15 minutes. The same token is passed to the Task.Run calls
            // below, but that only stops them if they have not started yet.
            progress.Cancellation.CancelAfter(TimeSpan.FromMinutes(15));

            // The client's own timeout is disabled, so the only time limit is the token's 15
            // minutes.
            using (var http = new HttpClient
            {
                Timeout = Timeout.InfiniteTimeSpan
            })
            {
                http.DefaultRequestHeaders.UserAgent.ParseAdd(GSafeObfuscate.Runtime.StringDecryptor.Get(68));
                // ResponseHeadersRead streams the body to disk in chunks instead of buffering the
                // whole archive in memory first.
                using (var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellation).ConfigureAwait(true))
                {
                    // A non-success status throws here and reaches the general catch, which
                    // returns the exception message.
                    response.EnsureSuccessStatusCode();

                    // -1 marks a response without a Content-Length header. That selects the
                    // size-only progress branch below.
                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    using (var source = await response.Content.ReadAsStreamAsync(cancellation).ConfigureAwait(true))
                    using (var destination = File.Create(zipPath))
                    {
                        var buffer = new byte[81920];
                        long downloaded = 0;
                        while (true)
                        {
                            var read = await source.ReadAsync(buffer, 0, buffer.Length, cancellation).ConfigureAwait(true);
                            if (read <= 0)
                            {
                                break;
                            }

                            await destination.WriteAsync(buffer, 0, read, cancellation).ConfigureAwait(true);
                            downloaded += read;

                            // The multiplication happens in long before the division. For example,
                            // 5,242,880 of 20,971,520 bytes gives 524,288,000 / 20,971,520 = 25
                            // percent. Sizes are shown in MiB (divided by 1,048,576).
                            if (totalBytes > 0)
                            {
                                var percent = (int)(downloaded * 100 / totalBytes);
                                progress.UpdateProgress(percent, GSafeObfuscate.Runtime.StringDecryptor.Get(69) + version + GSafeObfuscate.Runtime.StringDecryptor.Get(70) + percent + GSafeObfuscate.Runtime.StringDecryptor.Get(71) + (downloaded / 1048576.0).ToString(GSafeObfuscate.Runtime.StringDecryptor.Get(72)) + GSafeObfuscate.Runtime.StringDecryptor.Get(73) + (totalBytes / 1048576.0).ToString(GSafeObfuscate.Runtime.StringDecryptor.Get(72)) + GSafeObfuscate.Runtime.StringDecryptor.Get(74));
                            }
                            else
                            {
                                // With an unknown total, the bar stays at 0 and only the
                                // downloaded size is reported.
                                progress.UpdateProgress(0, GSafeObfuscate.Runtime.StringDecryptor.Get(69) + version + GSafeObfuscate.Runtime.StringDecryptor.Get(70) + (downloaded / 1048576.0).ToString(GSafeObfuscate.Runtime.StringDecryptor.Get(72)) + GSafeObfuscate.Runtime.StringDecryptor.Get(75));
                            }
                        }
                    }
                }
            }

            // An empty or whitespace hash skips verification entirely.
            if (!string.IsNullOrWhiteSpace(sha256))
            {
                progress.UpdateProgress(100, GSafeObfuscate.Runtime.StringDecryptor.Get(76));
                var actual = await Task.Run(() => ComputeSha256(zipPath), cancellation).ConfigureAwait(true);
                // Convert.ToHexString yields uppercase hex, so the comparison ignores case and the
                // expected hash is trimmed first. A lowercase hash with a trailing newline still
                // matches.
                if (!string.Equals(actual, sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    TryDeleteDirectory(tempRoot);
                    return GSafeObfuscate.Runtime.StringDecryptor.Get(77);
                }
            }

            progress.UpdateProgress(100, GSafeObfuscate.Runtime.StringDecryptor.Get(78));
            await Task.Run(() => ZipFile.ExtractToDirectory(zipPath, extractDir), cancellation).ConfigureAwait(true);

            var packageRoot = extractDir;
            var rootEntries = Directory.GetFiles(extractDir);
            var rootDirectories = Directory.GetDirectories(extractDir);
            // When an archive wraps everything in one top folder with no loose files, that folder
            // becomes the package root. For example, a zip holding only "App\..." resolves to
            // extract\App.
            if (rootEntries.Length == 0 && rootDirectories.Length == 1)
            {
                packageRoot = rootDirectories[0];
            }

            var currentExeName = Path.GetFileName(Application.ExecutablePath);
            string launchExeName;
            // The preferred choice is an executable with the same file name as the running one.
            if (File.Exists(Path.Combine(packageRoot, currentExeName)))
            {
                launchExeName = currentExeName;
            }
            else
            {
                // Only the top level of the package root is searched, because no SearchOption is
                // given.
                var exeCandidates = Directory.GetFiles(packageRoot, GSafeObfuscate.Runtime.StringDecryptor.Get(79));
                if (exeCandidates.Length == 0)
                {
                    TryDeleteDirectory(tempRoot);
                    return GSafeObfuscate.Runtime.StringDecryptor.Get(80);
                }

                // The first candidate whose name starts with the Get(62) prefix wins. The result
                // follows GetFiles order.
                var sameName = exeCandidates.FirstOrDefault(file => System.IO.Path.GetFileName(file)
                    .StartsWith(GSafeObfuscate.Runtime.StringDecryptor.Get(62), StringComparison.OrdinalIgnoreCase));
                if (sameName != null)
                {
                    launchExeName = Path.GetFileName(sameName);
                }
                else
                {
                    var skipNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        GSafeObfuscate.Runtime.StringDecryptor.Get(81)
                    };
                    // Otherwise, the first candidate not named in skipNames is used. If every
                    // candidate is skipped, the update is abandoned.
                    var consoleCandidate = exeCandidates.FirstOrDefault(file =>
                        !skipNames.Contains(Path.GetFileName(file)));
                    if (consoleCandidate == null)
                    {
                        TryDeleteDirectory(tempRoot);
                        return GSafeObfuscate.Runtime.StringDecryptor.Get(82);
                    }

                    launchExeName = Path.GetFileName(consoleCandidate);
                }
            }

            progress.UpdateProgress(100, GSafeObfuscate.Runtime.StringDecryptor.Get(83));
            // Any trailing backslash is removed from the base directory before it is handed to the
            // writers below.
            var currentDir = AppContext.BaseDirectory.TrimEnd('\\');
            // The delete list is written first because its path is embedded in the script.
            var deleteListPath = WriteDeleteList(tempRoot, currentDir, packageRoot, currentExeName, launchExeName);

            var scriptPath = WriteSwapScript(tempRoot, currentDir, packageRoot, launchExeName, currentExeName, deleteListPath);
            var powerShell = new ProcessStartInfo(GSafeObfuscate.Runtime.StringDecryptor.Get(84), GSafeObfuscate.Runtime.StringDecryptor.Get(85) + scriptPath + GSafeObfuscate.Runtime.StringDecryptor.Get(86))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath()
            };

            // The started process is not awaited. tempRoot is left in place because the script and
            // the extracted files are still needed after this method returns.
            Process.Start(powerShell);
            return null;
        }
        catch (OperationCanceledException)
        {
            TryDeleteDirectory(tempRoot);
            return GSafeObfuscate.Runtime.StringDecryptor.Get(87);
        }
        catch (Exception ex)
        {
            TryDeleteDirectory(tempRoot);
            return ex.Message;
        }
        finally
        {
            // The progress form is disposed on every path, including success.
            progress.Dispose();
        }
    }

    /// <summary>
    /// Replaces every occurrence of the Get(60) string with Get(61) before a value is embedded in a
    /// script line.
    /// </summary>
    internal static string NormalizePathForScript(string s)
    {
        return s.Replace(GSafeObfuscate.Runtime.StringDecryptor.Get(60), GSafeObfuscate.Runtime.StringDecryptor.Get(61));
    }

    /// <summary>
    /// Writes a manifest of the new package into srcRoot, so that it is copied along with the new
    /// files. It then compares the manifest left in appDir by the previous install against the new
    /// one. Files that existed before but are no longer shipped go into a delete list, whose path
    /// is returned.
    /// </summary>
    private static string WriteDeleteList(string workDir, string appDir, string srcRoot, string currentExe, string launchExe)
    {
        // The manifest's own name is added to the preserve set, so the manifest never lists
        // itself.
        var preserveList = new HashSet<string>(ProtectedReleaseEntries, StringComparer.OrdinalIgnoreCase)
        {
            GSafeObfuscate.Runtime.StringDecryptor.Get(0)
        };

        // Paths are stored relative to srcRoot, including files in subfolders.
        var distEntries = Directory.GetFiles(srcRoot, GSafeObfuscate.Runtime.StringDecryptor.Get(1), SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(srcRoot, f))
            .Where(f => !preserveList.Contains(f))
            .ToList();

        var installed = new HashSet<string>(distEntries, StringComparer.OrdinalIgnoreCase);
        File.WriteAllLines(Path.Combine(srcRoot, GSafeObfuscate.Runtime.StringDecryptor.Get(0)), distEntries, Encoding.UTF8);
        var deleteList = new List<string>();

        // The trailing separator makes the prefix check exact. With appDir "C:\App", a file in
        // "C:\App2" does not match.
        var appFull = Path.GetFullPath(appDir) + Path.DirectorySeparatorChar;
        var existingManifest = Path.Combine(appDir, GSafeObfuscate.Runtime.StringDecryptor.Get(0));
        if (File.Exists(existingManifest))
        {
            foreach (var rel in File.ReadAllLines(existingManifest))
            {
                var trimmed = rel.Trim();
                // Blank lines, files still shipped and preserved entries are never deleted.
                if (trimmed.Length == 0 || installed.Contains(trimmed) || preserveList.Contains(trimmed))
                {
                    continue;
                }

                // GetFullPath resolves "..", so a manifest line like "..\x.dll" ends outside
                // appFull and is dropped. Only files that currently exist are listed.
                var full = Path.GetFullPath(Path.Combine(appDir, trimmed));
                if (full.StartsWith(appFull, StringComparison.OrdinalIgnoreCase) && File.Exists(full))
                {
                    deleteList.Add(full);
                }
            }
        }

        // When the launch executable is renamed, five name variants built from the old
        // executable's stem are also queued for deletion. A variant is queued only if it exists
        // and the new package does not ship it.
        if (!string.Equals(currentExe, launchExe, StringComparison.OrdinalIgnoreCase))
        {
            var currentStem = Path.GetFileNameWithoutExtension(currentExe);
            foreach (var suffix in new[] { GSafeObfuscate.Runtime.StringDecryptor.Get(2), GSafeObfuscate.Runtime.StringDecryptor.Get(3), GSafeObfuscate.Runtime.StringDecryptor.Get(4), GSafeObfuscate.Runtime.StringDecryptor.Get(5), GSafeObfuscate.Runtime.StringDecryptor.Get(6) })
            {
                var guess = currentStem + suffix;
                if (installed.Contains(guess))
                {
                    continue;
                }

                var olderPath = Path.Combine(appDir, guess);
                // The case-insensitive Contains check keeps a file already added from the manifest
                // pass from being listed twice.
                if (File.Exists(olderPath) && !deleteList.Contains(olderPath, StringComparer.OrdinalIgnoreCase))
                {
                    deleteList.Add(olderPath);
                }
            }
        }

        var deletePath = Path.Combine(workDir, GSafeObfuscate.Runtime.StringDecryptor.Get(7));
        // The delete list uses the same OEM code page encoding as the script.
        File.WriteAllLines(deletePath, deleteList, GetConsoleOutputEncoding());
        return deletePath;
    }

    /// <summary>
    /// Builds the script text line by line from fixed strings. Six paths and file names, each
    /// passed through NormalizePathForScript and wrapped in Get(11), are inserted, along with this
    /// process's id. The script is saved in workDir and its path returned.
    /// </summary>
    private static string WriteSwapScript(string workDir, string appDir, string srcRoot, string launchExe, string oldExe, string deleteListPath)
    {
        // Each protected entry is wrapped in Get(11) on both sides, and the results are joined
        // with Get(8).
        var preserveArrayLiteral = string.Join(GSafeObfuscate.Runtime.StringDecryptor.Get(8), ProtectedReleaseEntries.Select(entry => GSafeObfuscate.Runtime.StringDecryptor.Get(11) + entry + GSafeObfuscate.Runtime.StringDecryptor.Get(11)));

        var script = new StringBuilder();
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(9));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(10) + NormalizePathForScript(appDir) + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(12) + NormalizePathForScript(srcRoot) + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(13) + NormalizePathForScript(workDir) + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(14) + NormalizePathForScript(launchExe) + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(15) + NormalizePathForScript(oldExe) + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(16) + NormalizePathForScript(deleteListPath) + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(17) + Environment.ProcessId + GSafeObfuscate.Runtime.StringDecryptor.Get(11));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(18));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(19));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(20));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(21));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(22));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(23));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(24));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(25));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(26));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(27));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(28));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(29));
        // The protected-entries literal built above is inserted between Get(30) and Get(31).
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(30) + preserveArrayLiteral + GSafeObfuscate.Runtime.StringDecryptor.Get(31));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(32));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(33));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(34));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(35));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(36));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(37));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(38));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(39));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(40));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(41));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(42));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(20));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(43));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(26));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(44));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(45));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(24));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(46));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(47));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(48));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(49));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(44));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(50));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(51));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(52));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(53));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(54));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(55));
        script.AppendLine(GSafeObfuscate.Runtime.StringDecryptor.Get(56));
        var scriptPath = Path.Combine(workDir, GSafeObfuscate.Runtime.StringDecryptor.Get(57));
        // The script is saved in the OEM code page from GetConsoleOutputEncoding rather than
        // UTF-8.
        File.WriteAllText(scriptPath, script.ToString(), GetConsoleOutputEncoding());
        return scriptPath;
    }

    /// <summary>
    /// Deletes temp subfolders matching the Get(58) pattern that were created more than 6 hours
    /// ago. Failures on single folders and on the listing itself are swallowed, so cleanup never
    /// blocks a download.
    /// </summary>
    private static void CleanupOldUpdates()
    {
        try
        {
            foreach (var dir in Directory.GetDirectories(Path.GetTempPath(), GSafeObfuscate.Runtime.StringDecryptor.Get(58)))
            {
                try
                {
                    if (DateTime.UtcNow - Directory.GetCreationTimeUtc(dir) > TimeSpan.FromHours(6))
                    {
                        Directory.Delete(dir, true);
                    }
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Hashes the file as a stream rather than loading it whole. It returns 64 uppercase hex
    /// characters.
    /// </summary>
    private static string ComputeSha256(string path)
    {
        using var stream = File.OpenRead(path);
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(stream);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Best-effort removal: a missing folder or a locked file is ignored, so error paths still
    /// return their own message.
    /// </summary>
    private static void TryDeleteDirectory(string dir)
    {
        try
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Registering CodePagesEncodingProvider lets OEM code pages such as 437 or 866 resolve on
    /// .NET, where only a few encodings are built in. Any failure falls back to ASCII.
    /// </summary>
    private static Encoding GetConsoleOutputEncoding()
    {
        try
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var cp = System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage;
            return Encoding.GetEncoding(cp);
        }
        catch
        {
            return Encoding.ASCII;
        }
    }
}
