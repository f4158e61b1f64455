/*
 * Reports an uploaded file's id, name and size, along with the storage used and the storage
 * maximum in bytes. The JSON names are pinned by attributes.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Files;

public class FileUploadResponseDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("fileName")]
    public required string FileName { get; set; }

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; set; }

    [JsonPropertyName("storageBytesUsed")]
    public long StorageBytesUsed { get; set; }

    [JsonPropertyName("storageBytesMax")]
    public long StorageBytesMax { get; set; }
}
