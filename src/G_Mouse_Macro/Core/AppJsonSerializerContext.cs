using System.Text.Json.Serialization;

namespace G_Mouse_Macro.Core
{
    [JsonSerializable(typeof(BugReportPayload))]
    internal partial class AppJsonSerializerContext : JsonSerializerContext { }
}
