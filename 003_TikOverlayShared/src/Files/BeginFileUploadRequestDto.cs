/*
 * Opens an upload by declaring the file name, content type and total size. The camelCase JSON
 * names are fixed by attributes, whatever the serializer's naming policy.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Files;

public class BeginFileUploadRequestDto
{
    [JsonPropertyName("fileName")]
    public required string FileName { get; set; }

    [JsonPropertyName("contentType")]
    public required string ContentType { get; set; }

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; set; }
}
