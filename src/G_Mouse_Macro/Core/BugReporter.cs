/*
 * Sends a bug or crash report as an HTTP POST with a JSON body, and reports the outcome as a
 * returned string rather than an exception. SendAsync combines the caller's data with machine
 * details and the running process names, serializes them through the source-generated JSON
 * context, and posts them to EffectiveUrl. EffectiveUrl is the address stored by SetUrl, or a
 * built-in default when none is set. The override is shared static state, so SetUrl has to run
 * before SendAsync for a send to use it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GSafeObfuscate.Runtime;
using G_Mouse_Macro.Core;
using ConstStr = global::GSafeObfuscate.Runtime.StringDecryptor;

namespace G_Mouse_Macro.Core {
[SupportedOSPlatform("windows")]
public static class BugReporter
{
    /// <summary>
    /// A null value means the built-in default address is used. Access is not synchronized.
    /// </summary>
    private static string? s_endpointOverride;

    public static void SetUrl(string url)
    {
        // A null, empty or whitespace-only argument clears the override. Any other value is stored
        // trimmed, so "  abc  " becomes "abc".
        s_endpointOverride = string.IsNullOrWhiteSpace(url) ? null : url.Trim();
    }

    private static string EffectiveUrl
    {
        get
        {
            return s_endpointOverride ?? ConstStr.Get(1866);
        }
    }

    public static string GetEffectiveUrl()
    {
        return EffectiveUrl;
    }

    /// <summary>
    /// Returns null when the status code is 2xx. For any other status it returns a fixed prefix
    /// plus the numeric code, followed by a separator and the response body when that body is not
    /// blank. If anything inside the try throws, including serialization, it returns the exception
    /// message.
    /// </summary>
    public static async Task<string?> SendAsync(
        string hwid,
        string version,
        string userMessage,
        string logSnapshot,
        bool isCrash)
    {
        string? result = null;
        try
        {
            string json = JsonSerializer.Serialize(
                new BugReportPayload(
                    hwid,
                    version,
                    isCrash,
                    userMessage ?? ConstStr.Get(92),
                    Environment.OSVersion.VersionString,
                    RuntimeInformation.OSArchitecture.ToString(),
                    Environment.MachineName,
                    Environment.ProcessorCount,
                    RuntimeInformation.FrameworkDescription,
                    CollectProcesses(),
                    logSnapshot,
                    DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
                AppJsonSerializerContext.Default.BugReportPayload);

            using var client = new HttpClient();
            // A crash report gives up after 6 seconds and any other report after 20. When the time
            // runs out, the outer catch returns the exception message.
            client.Timeout = TimeSpan.FromSeconds(isCrash ? 6 : 20);
            // The version and the OS description pass through Esc before they are joined with the
            // fixed text pieces into the User-Agent value.
            client.DefaultRequestHeaders.UserAgent.ParseAdd(
                ConstStr.Get(1803) + Esc(version) + ConstStr.Get(1869) +
                Esc(RuntimeInformation.OSDescription) + ConstStr.Get(249));

            using var content = new StringContent(json, Encoding.UTF8, ConstStr.Get(1870));

            using HttpResponseMessage response = await client.PostAsync(EffectiveUrl, content).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                result = null;
            else
            {
                string body = ConstStr.Get(92);
                // If reading the body fails, the error is ignored, so the status code is still
                // reported with the fallback body.
                try
                {
                    string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(responseText))
                    {
                        // Caps the body at 1500 characters: a 4000-character reply keeps only its
                        // first 1500.
                        string truncated = responseText.Length > 1500 ? responseText.Substring(0, 1500) : responseText;
                        body = truncated;
                    }
                }
                catch
                {
                }

                result = !string.IsNullOrWhiteSpace(body)
                    ? ConstStr.Get(1871) + (int)response.StatusCode + ConstStr.Get(1872) + body
                    : ConstStr.Get(1871) + (int)response.StatusCode;
            }
        }
        catch (Exception ex)
        {
            result = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// A null input is replaced with the same fallback used for a missing message. Two fixed
    /// substrings are then replaced by a third, and the result is trimmed.
    /// </summary>
    private static string Esc(string s)
    {
        return (s ?? ConstStr.Get(92)).Replace(ConstStr.Get(1867), ConstStr.Get(8))
            .Replace(ConstStr.Get(1868), ConstStr.Get(8))
            .Trim();
    }

    /// <summary>
    /// If a single process's name cannot be read, that process is skipped. If GetProcesses itself
    /// throws, the names collected so far (none) are returned. The result is deduplicated and
    /// sorted, both ignoring case: ["svchost","SVCHOST","App"] becomes ["App","svchost"], because
    /// Distinct keeps the first spelling it meets.
    /// </summary>
    private static List<string> CollectProcesses()
    {
        List<string> names = new List<string>();

        try
        {
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    names.Add(process.ProcessName);
                }
                catch
                {
                }
                finally
                {
                    // Dispose is wrapped in its own try, so a failure there does not end the loop.
                    try
                    {
                        process.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch
        {
        }

        return names
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
}
