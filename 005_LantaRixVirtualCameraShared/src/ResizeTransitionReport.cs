namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// Immutable audit report of one resolution transition.
/// Null fields mean query not invoked, never zero success or diagnostic padding.
/// Negative surviving query values are real preserved evidence.
/// </summary>
internal sealed record ResizeTransitionReport(
    int Index,
    ulong PublicationSequence,
    uint ResolutionGeneration,
    ushort Width,
    ushort Height,
    int? DynamicQueryAcceptResult,
    int? QueryAcceptResult,
    int? SetMediaTypeResult,
    bool Accepted,
    bool Committed,
    bool StickyFailure);
