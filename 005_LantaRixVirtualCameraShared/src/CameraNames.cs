namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// Fixed identities of the camera filters; the CLSID at index n belongs to camera slot n, so the
/// list has one entry per slot the bridge header allows.
/// </summary>
public static class CameraNames
{
    public static IReadOnlyList<Guid> Clsids { get; } =
    [
        new("8DA109A0-A342-433D-BC16-9B759DFF2EE7"),
        new("5013883C-3F99-469A-A6C7-9A1CB7C36747"),
        new("A98466E7-75F7-4046-995C-2C1FBA08A679"),
    ];
}
