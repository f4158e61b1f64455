/*
 * Wraps the shared assets in an "assets" array that is required at construction.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Media;

/// <summary>Response from GET /api/media/catalog/shared.</summary>
public sealed class SharedMediaCatalogDto
{
    [JsonPropertyName("assets")]
    public required IReadOnlyList<SharedMediaAssetDto> Assets { get; set; }
}
