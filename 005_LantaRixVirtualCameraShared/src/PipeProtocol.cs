using System.Text.Json;

namespace LantaRixServer.Shared;

/// <summary>
/// Serializer settings of the pipe lines: web defaults, so names are camelCase like the values
/// CameraSlotState's converter writes.
/// </summary>
public static class PipeProtocol
{
    public static JsonSerializerOptions Json { get; } = new(JsonSerializerDefaults.Web);
}
