namespace TikOverlay.Shared.Subscriptions;

/// <summary>Response from POST /api/subscriptions/customer-portal-link.</summary>
public class CustomerPortalLinkResponseDto
{
    /// <summary>Signed Lemon Squeezy customer-portal URL. Short-lived; open once.</summary>
    public required string Url { get; set; }
}
