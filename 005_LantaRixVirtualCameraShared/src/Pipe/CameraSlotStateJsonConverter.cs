/*
 * Defines the lifecycle states of a camera slot. JSON writes them as camelCase strings, such as
 * Running as "running", and rejects numeric values when reading.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LantaRix.VirtualCamera.Shared.Pipe;

[JsonConverter(typeof(CameraSlotStateJsonConverter))]
public enum CameraSlotState
{
    Stopped,
    Starting,
    Running,
    Stopping,
    Failed
}

public sealed class CameraSlotStateJsonConverter() : JsonStringEnumConverter<CameraSlotState>(JsonNamingPolicy.CamelCase, allowIntegerValues: false);
