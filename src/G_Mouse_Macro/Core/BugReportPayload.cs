/*
 * Holds one bug or crash report and serializes it to JSON, with fixed snake_case names set by the
 * JsonPropertyName attributes. The constructor copies each argument into an init-only property.
 * Deconstruct returns them in the same order, so tuple deconstruction and positional patterns line
 * up with the constructor parameters. Processes keeps the list reference it was given, so later
 * changes to that list by the caller show in the record.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace G_Mouse_Macro.Core
{
    /// <summary>
    /// Record equality compares Processes by reference, so two payloads holding equal but separate
    /// lists are not equal.
    /// </summary>
    public sealed record BugReportPayload
    {
        /// <summary>
        /// Nothing is validated here: null strings or a null list are stored as given and
        /// serialized as JSON null.
        /// </summary>
        public BugReportPayload(
            string hwid,
            string version,
            bool is_crash,
            string message,
            string os,
            string os_arch,
            string machine_name,
            int processor_count,
            string dotnet_runtime,
            List<string> processes,
            string log,
            long sent_at_utc)
        {
            Hwid = hwid;
            Version = version;
            IsCrash = is_crash;
            Message = message;
            Os = os;
            OsArch = os_arch;
            MachineName = machine_name;
            ProcessorCount = processor_count;
            DotnetRuntime = dotnet_runtime;
            Processes = processes;
            Log = log;
            SentAtUtc = sent_at_utc;
        }

        [JsonPropertyName("hwid")]
        public string Hwid { get; init; }

        [JsonPropertyName("version")]
        public string Version { get; init; }

        [JsonPropertyName("is_crash")]
        public bool IsCrash { get; init; }

        [JsonPropertyName("message")]
        public string Message { get; init; }

        [JsonPropertyName("os")]
        public string Os { get; init; }

        [JsonPropertyName("os_arch")]
        public string OsArch { get; init; }

        [JsonPropertyName("machine_name")]
        public string MachineName { get; init; }

        [JsonPropertyName("processor_count")]
        public int ProcessorCount { get; init; }

        [JsonPropertyName("dotnet_runtime")]
        public string DotnetRuntime { get; init; }

        /// <summary>
        /// Running process names. BugReporter passes them deduplicated and sorted.
        /// </summary>
        [JsonPropertyName("processes")]
        public List<string> Processes { get; init; }

        // últimos logs
        [JsonPropertyName("log")]
        public string Log { get; init; }

        /// <summary>
        /// Seconds since the Unix epoch in UTC. BugReporter fills it from
        /// DateTimeOffset.UtcNow.ToUnixTimeSeconds().
        /// </summary>
        [JsonPropertyName("sent_at_utc")]
        public long SentAtUtc { get; init; }

        /// <summary>
        /// The out parameters mirror the constructor order exactly. Reordering either one silently
        /// swaps values for callers that deconstruct.
        /// </summary>
        public void Deconstruct(
            out string hwid,
            out string version,
            out bool is_crash,
            out string message,
            out string os,
            out string os_arch,
            out string machine_name,
            out int processor_count,
            out string dotnet_runtime,
            out List<string> processes,
            out string log,
            out long sent_at_utc)
        {
            hwid = Hwid;
            version = Version;
            is_crash = IsCrash;
            message = Message;
            os = Os;
            os_arch = OsArch;
            machine_name = MachineName;
            processor_count = ProcessorCount;
            dotnet_runtime = DotnetRuntime;
            processes = Processes;
            log = Log;
            sent_at_utc = SentAtUtc;
        }
    }
}
