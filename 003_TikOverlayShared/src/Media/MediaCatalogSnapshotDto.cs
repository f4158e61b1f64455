/*
 * Versioned catalog state with a revision, a repaired count, and assets that default to an empty
 * list.
 */
using System.Collections.Generic;

namespace TikOverlay.Shared.Media;

public class MediaCatalogSnapshotDto
{
    public int MigrationVersion { get; set; }
    public long Revision { get; set; }
    public List<MediaCatalogAssetDto> Assets { get; set; } = [];
    public int RepairedCount { get; set; }
}
