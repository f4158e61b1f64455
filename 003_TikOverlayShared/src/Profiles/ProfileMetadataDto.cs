/*
 * Profile listing metadata: id, name, type, size in bytes, and creation and update times. BlobETag
 * is dropped from written JSON when null, so clients must handle its absence.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Profiles;

public class ProfileMetadataDto
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public ProfileType Type { get; set; }
    public long SizeBytes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    /// <summary>Opaque revision token for optimistic profile blob updates.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BlobETag { get; set; }
}
