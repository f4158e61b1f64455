/*
 * Feedback submission with a required message and an optional category.
 */
namespace TikOverlay.Shared.Feedback;

public class FeedbackCreateDto
{
    public string? Category { get; set; }
    public required string Message { get; set; }
}
