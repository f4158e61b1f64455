/*
 * Body for a copy request, with a new name and optional trims in milliseconds. Only
 * observedSourceDurationMs is dropped from written JSON when null; null trims are written.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Media;

public class MediaCatalogCopyRequestDto
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("trimStartMs")]
    public int? TrimStartMs { get; set; }

    [JsonPropertyName("trimEndMs")]
    public int? TrimEndMs { get; set; }

    [JsonPropertyName("observedSourceDurationMs")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? ObservedSourceDurationMs { get; set; }
}
