/*
 * Records acceptance of one document version. Type and version are required; language, manner,
 * hash and the shown wording are optional.
 */
namespace TikOverlay.Shared.Consent;

public class ConsentAcceptRequestDto
{
    public required string DocType { get; set; }
    public required string Version { get; set; }
    public string? Language { get; set; }
    public string? Manner { get; set; }
    public string? DocumentHash { get; set; }
    public string? WordingText { get; set; }
}
