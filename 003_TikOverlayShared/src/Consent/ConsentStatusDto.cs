/*
 * Per document type, gives the current and accepted versions and whether acceptance is required
 * and given. The document list defaults to empty.
 */
namespace TikOverlay.Shared.Consent;

public class ConsentDocumentStatusDto
{
    public required string DocType { get; set; }
    public required string CurrentVersion { get; set; }
    public string? EffectiveFrom { get; set; }
    public string? AcceptedVersion { get; set; }
    public bool Accepted { get; set; }
    public bool Required { get; set; }
}

public class ConsentStatusDto
{
    public List<ConsentDocumentStatusDto> Documents { get; set; } = [];
}
