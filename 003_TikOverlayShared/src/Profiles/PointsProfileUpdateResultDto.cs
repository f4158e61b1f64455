/*
 * Matches the create result without Created; each member is required and init-only.
 */
namespace TikOverlay.Shared.Profiles;

public sealed class PointsProfileUpdateResultDto
{
    public required Guid ProfileId { get; init; }
    public required int SchemaVersion { get; init; }
    public required DateTimeOffset SavedAtUtc { get; init; }
    public required string BlobETag { get; init; }
}
