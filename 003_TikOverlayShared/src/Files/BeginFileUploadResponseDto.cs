/*
 * Returns the upload id and the chunk size, in bytes, to split the file by.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Files;

public class BeginFileUploadResponseDto
{
    [JsonPropertyName("uploadId")]
    public Guid UploadId { get; set; }

    [JsonPropertyName("chunkSizeBytes")]
    public int ChunkSizeBytes { get; set; }
}
