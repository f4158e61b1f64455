/*
 * Result of a copy: the new asset id, the catalog snapshot afterwards, and storage used against
 * the maximum, in bytes.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Media;

public class MediaCatalogCopyResultDto
{
    [JsonPropertyName("createdAssetId")]
    public required string CreatedAssetId { get; set; }

    [JsonPropertyName("snapshot")]
    public required MediaCatalogSnapshotDto Snapshot { get; set; }

    [JsonPropertyName("storageBytesUsed")]
    public long StorageBytesUsed { get; set; }

    [JsonPropertyName("storageBytesMax")]
    public long StorageBytesMax { get; set; }
}
