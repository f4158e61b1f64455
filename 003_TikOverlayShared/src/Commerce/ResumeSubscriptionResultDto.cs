/*
 * Result of a resume request, reporting only whether it was queued.
 */
namespace TikOverlay.Shared.Commerce;

public class ResumeSubscriptionResultDto
{
    public bool Queued { get; set; }
}
