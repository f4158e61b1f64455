/*
 * Result of a delete: the updated snapshot and optional file id and storage figures.
 * RequiresPhysicalDelete is never serialized.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Media;

public class MediaCatalogDeleteResultDto
{
    public required MediaCatalogSnapshotDto Snapshot { get; set; }
    public Guid? FileId { get; set; }
    public long? StorageBytesUsed { get; set; }
    public long? StorageBytesMax { get; set; }
    [JsonIgnore]
    public bool RequiresPhysicalDelete { get; set; }
}
