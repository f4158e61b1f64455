/*
 * Identifies a checkout session by Guid, together with its product code.
 */
namespace TikOverlay.Shared.Commerce;

public class PendingCheckoutDto
{
    public Guid SessionId { get; set; }
    public required string ProductCode { get; set; }
}
