/*
 * A stored file's id, name, content type, size in bytes and creation time.
 */
namespace TikOverlay.Shared.Files;

public class FileMetadataDto
{
    public Guid Id { get; set; }
    public required string FileName { get; set; }
    public required string ContentType { get; set; }
    public long SizeBytes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
