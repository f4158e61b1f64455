namespace LantaRix.VirtualCamera.Shared.Pipe;

/// <summary>
/// One-line reply of the camera pipe; Error carries the reason when Ok is false.
/// </summary>
public sealed class CameraPipeResponse
{
    public bool Ok { get; set; }
    public string? Error { get; set; }
}
