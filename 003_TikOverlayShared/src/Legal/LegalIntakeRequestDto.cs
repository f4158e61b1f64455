namespace TikOverlay.Shared.Legal;

/// <summary>
/// Body for POST /api/legal/intake (EU cancellation / withdrawal intake,
/// provider-neutral). All fields optional.
/// </summary>
public class LegalIntakeRequestDto
{
    /// <summary>
    /// Every field is optional, so the server must accept a body with all of them null.
    /// </summary>
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? ContractReference { get; set; }

    /// <summary>
    /// "immediateWithdrawal" | "endOfPeriod"; null is the unclassified case.
    /// </summary>
    public string? CancellationType { get; set; }

    public string? Reason { get; set; }
    /// <summary>
    /// EndDate is a plain string, not a parsed date.
    /// </summary>
    public string? EndDate { get; set; }
    public bool? EarliestPossible { get; set; }

    /// <summary>de|en.</summary>
    public string? Language { get; set; }

    /// <summary>
    /// IdempotencyKey lets a repeated submission be recognized; Website is just another optional
    /// string.
    /// </summary>
    public string? IdempotencyKey { get; set; }
    public string? Website { get; set; }
}
