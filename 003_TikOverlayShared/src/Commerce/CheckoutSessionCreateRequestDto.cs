/*
 * Request body to start a checkout. Every field is nullable, so the receiver must check which ones
 * are present, the discount code included.
 */
namespace TikOverlay.Shared.Commerce;

public class CheckoutSessionCreateRequestDto
{
    public string? ProductCode { get; set; }
    public string? Language { get; set; }
    public string? LegalCommerceConfigVersion { get; set; }
    public bool? TrialForfeitureShown { get; set; }
    public bool? ImmediatePerformanceRequested { get; set; }
    public string? DiscountCode { get; set; }
}
