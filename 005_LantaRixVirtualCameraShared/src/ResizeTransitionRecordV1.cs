namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// Immutable positional record of one resolution transition as reported by the backend.
/// Preserves provenance required for camera-loop ownership and failure attribution.
/// </summary>
internal sealed record ResizeTransitionRecordV1(
    ulong PublicationSequence,
    uint ResolutionGeneration,
    ushort Width,
    ushort Height,
    int DynamicQueryAcceptResult,
    int QueryAcceptResult,
    int SetMediaTypeResult,
    ResizeTransitionFlags Flags)
{
    /// <summary>
    /// Converts positional backend evidence to one immutable audit-report record.
    /// Invocation, acceptance, commit and sticky failure stay distinct.
    /// </summary>
    public ResizeTransitionReport ToReport(int index)
    {
        bool dynamicQueryInvoked = Flags.HasFlag(ResizeTransitionFlags.DynamicQueryInvoked);
        // Acceptance needs the dynamic query both invoked and returning zero; the Accepted flag
        // alone is not enough.
        bool accepted = dynamicQueryInvoked && DynamicQueryAcceptResult == 0 &&
                        Flags.HasFlag(ResizeTransitionFlags.Accepted);
        bool stickyFailure = Flags.HasFlag(ResizeTransitionFlags.StickyFailure);
        // Commit requires a successful acceptance, an invoked and zero SetMediaType result, the
        // Committed flag, and no sticky failure; a sticky failure overrides every other commit
        // evidence.
        bool committed = accepted && Flags.HasFlag(ResizeTransitionFlags.SetMediaTypeInvoked) &&
                         SetMediaTypeResult == 0 && Flags.HasFlag(ResizeTransitionFlags.Committed) && !stickyFailure;
        // Results of queries whose invoked flag is clear become null, so zero never stands in for
        // "not run".
        return new ResizeTransitionReport(index, PublicationSequence, ResolutionGeneration, Width, Height,
            dynamicQueryInvoked ? DynamicQueryAcceptResult : null,
            Flags.HasFlag(ResizeTransitionFlags.QueryAcceptInvoked) ? QueryAcceptResult : null,
            Flags.HasFlag(ResizeTransitionFlags.SetMediaTypeInvoked) ? SetMediaTypeResult : null,
            accepted, committed, stickyFailure);
    }
}
