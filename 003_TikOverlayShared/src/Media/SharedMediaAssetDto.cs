/*
 * Shared-library asset with an explicit camelCase JSON name on each property. Unlike
 * MediaCatalogAssetDto, it requires ContentHash and Scope and has no file id, source URL, trim or
 * chroma fields. A null OverlayType or DurationMs is written as null rather than left out.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Media;

/// <summary>
/// A media asset in the read-only shared library, as served by
/// GET /api/media/catalog/shared.
/// </summary>
public sealed class SharedMediaAssetDto
{
    [JsonPropertyName("id")]
    public required string Id { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("kind")]
    public required string Kind { get; set; }

    [JsonPropertyName("contentType")]
    public required string ContentType { get; set; }

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; set; }

    [JsonPropertyName("durationMs")]
    public int? DurationMs { get; set; }

    [JsonPropertyName("defaultVolume")]
    public int DefaultVolume { get; set; }

    [JsonPropertyName("contentHash")]
    public required string ContentHash { get; set; }

    [JsonPropertyName("scope")]
    public required string Scope { get; set; }

    [JsonPropertyName("overlayType")]
    public string? OverlayType { get; set; }
}
