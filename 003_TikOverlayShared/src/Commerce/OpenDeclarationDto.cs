/*
 * One open declaration: its type, public request id and processing status, all required strings.
 */
namespace TikOverlay.Shared.Commerce;

public class OpenDeclarationDto
{
    public required string Type { get; set; }
    public required string RequestPublicId { get; set; }
    public required string ProcessingStatus { get; set; }
}
