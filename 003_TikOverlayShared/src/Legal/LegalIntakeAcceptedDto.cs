/*
 * Acknowledges a received legal intake with its public id and receipt time.
 */
namespace TikOverlay.Shared.Legal;

public class LegalIntakeAcceptedDto
{
    public required string RequestPublicId { get; set; }
    public DateTimeOffset ReceivedAtUtc { get; set; }
}
