/*
 * Catalog entry for one media asset, carried in MediaCatalogSnapshotDto.Assets. Id, Name, Kind,
 * SourceKind and ContentType are required at construction. File id, source URL, duration, chroma
 * settings and hash may be null.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Media;

public class MediaCatalogAssetDto
{
    public required string Id { get; set; }
    public required string Name { get; set; }
    /// <summary>
    /// Left out of written JSON when null, as are both trim fields, so readers must treat a missing
    /// value as unset.
    /// </summary>
    [JsonPropertyName("createdAt")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? CreatedAt { get; set; }
    public required string Kind { get; set; }
    public required string SourceKind { get; set; }
    public Guid? FileId { get; set; }
    public string? SourceUrl { get; set; }
    public long SizeBytes { get; set; }
    public int? DurationMs { get; set; }
    [JsonPropertyName("trimStartMs")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? TrimStartMs { get; set; }
    [JsonPropertyName("trimEndMs")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? TrimEndMs { get; set; }
    public int DefaultVolume { get; set; }
    public required string ContentType { get; set; }
    public bool? ChromaEnabled { get; set; }
    public string? ChromaKeyColor { get; set; }
    public int? ChromaSimilarity { get; set; }
    public int? ChromaSmoothness { get; set; }
    public string? ContentHash { get; set; }
}
