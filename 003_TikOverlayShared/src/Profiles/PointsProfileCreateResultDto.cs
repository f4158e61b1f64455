/*
 * Immutable save result in which every member is required; BlobETag identifies the stored
 * revision.
 */
namespace TikOverlay.Shared.Profiles;

public sealed class PointsProfileCreateResultDto
{
    public required Guid ProfileId { get; init; }
    public required bool Created { get; init; }
    public required int SchemaVersion { get; init; }
    public required DateTimeOffset SavedAtUtc { get; init; }
    public required string BlobETag { get; init; }
}
