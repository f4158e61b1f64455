/*
 * Describes a plan's feature list and numeric limits, with an optional signed token and PEM public
 * key carried alongside them.
 */
namespace TikOverlay.Shared.Auth;

public class EntitlementDto
{
    public required string Plan { get; set; }
    public required List<string> Features { get; set; }
    public required EntitlementLimitsDto Limits { get; set; }
    public string? SignedToken { get; set; }
    public string? PublicKeyPem { get; set; }
}

/// <summary>
/// Byte limits are longs and count limits are ints.
/// </summary>
public class EntitlementLimitsDto
{
    public long MaxStorageBytes { get; set; }
    public int MaxProfiles { get; set; }
    public long MaxUploadBytes { get; set; }
    public int MaxOverlays { get; set; }
    public int MaxReactions { get; set; }
}
