/*
 * Names the parties in the terms of sale, each with a name, address and email. It also holds two
 * wording variants of the immediate-performance request and a config version.
 */
namespace TikOverlay.Shared.Commerce;

public class LegalCommerceConfigDto
{
    public required LegalPartyDto LegalSeller { get; set; }
    public required LegalPartyDto Licensor { get; set; }
    public required LegalPartyDto InvoiceIssuer { get; set; }
    public required LegalPartyDto CancellationRecipient { get; set; }
    public required LegalPartyDto WithdrawalRecipient { get; set; }
    public required LegalPartyDto RefundProcessor { get; set; }
    public required LegalPartyDto TechnicalSupport { get; set; }
    public required string ImmediatePerformanceRequestTextDe { get; set; }
    public required string ImmediatePerformanceRequestTextEn { get; set; }
    /// <summary>
    /// Has the same type as the LegalCommerceConfigVersion string on
    /// CheckoutSessionCreateRequestDto.
    /// </summary>
    public required string ConfigVersion { get; set; }
}

/// <summary>
/// Shared shape for every party role above; name, address and email are all required strings.
/// </summary>
public class LegalPartyDto
{
    public required string Name { get; set; }
    public required string Address { get; set; }
    public required string Email { get; set; }
}
