/*
 * Error body shape: an outer object whose Error holds a required code and message.
 */
namespace TikOverlay.Shared.Common;

public class ApiErrorDto
{
    public required ErrorDetailDto Error { get; set; }
}

public class ErrorDetailDto
{
    public required string Code { get; set; }
    public required string Message { get; set; }
}
