namespace TikOverlay.Shared.Subscriptions;

/// <summary>
/// A plan as baked into a client build. Canonical plan codes are the authorization
/// contract; never gate on marketing names or prices. Prices are nullable for plans
/// with no Lemon Squeezy variant.
/// </summary>
public class PlanDto
{
    /// <summary>Canonical plan code.</summary>
    public required string Plan { get; init; }

    /// <summary>
    /// Numeric limits the client build enforces for this plan; sizes are in bytes.
    /// </summary>
    public int MaxProfiles { get; init; }
    public long MaxStorageBytes { get; init; }
    public long MaxUploadBytes { get; init; }
    public int MaxOverlays { get; init; }
    public int MaxReactions { get; init; }

    /// <summary>Feature entitlements this plan grants.</summary>
    public required string[] Features { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a catalog without products deserializes with no pricing
    /// fallbacks rather than null.
    /// </summary>
    public PlanProductDto[] Products { get; init; } = [];
}

/// <summary>One Lemon Squeezy product pricing fallback included in a plan catalog.</summary>
public class PlanProductDto
{
    /// <summary>
    /// Product pricing is nullable, so a fallback entry may carry a code and kind with no price.
    /// </summary>
    public required string ProductCode { get; init; }
    public required string Kind { get; init; }
    public long? PriceCents { get; init; }
    public string? Currency { get; init; }
    public int? TermMonths { get; init; }
}

/// <summary>Display pricing for a paid plan.</summary>
public class PlanPricingDto
{
    /// <summary>
    /// All fields nullable; a plan without a configured variant has no display price.
    /// </summary>
    public long? PriceCents { get; set; }
    public string? Currency { get; set; }
    public int? TrialDays { get; set; }
}

/// <summary>
/// Pricing for one purchasable variant; VariantId is the value a checkout-link request can carry.
/// </summary>
public class SubscriptionPricingDto
{
    public required string VariantId { get; set; }
    public string? Interval { get; set; }
    public long? PriceCents { get; set; }
    public string? Currency { get; set; }
    public int? TrialDays { get; set; }
}
