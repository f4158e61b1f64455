namespace TikOverlay.Shared.Subscriptions;

/// <summary>
/// Optional request body for POST /api/subscriptions/checkout-link.
/// </summary>
public class CheckoutLinkRequestDto
{
    /// <summary>
    /// When null, the request names no variant and the body may be omitted.
    /// </summary>
    public string? VariantId { get; set; }
}
