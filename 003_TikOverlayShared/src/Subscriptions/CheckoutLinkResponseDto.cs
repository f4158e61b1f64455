namespace TikOverlay.Shared.Subscriptions;

/// <summary>Response from POST /api/subscriptions/checkout-link.</summary>
public class CheckoutLinkResponseDto
{
    /// <summary>Signed Lemon Squeezy checkout URL.</summary>
    public required string Url { get; set; }

    /// <summary>When the signed link stops being valid.</summary>
    public required DateTimeOffset ExpiresAt { get; set; }
}
