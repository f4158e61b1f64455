namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// DllPath is the DLL registered for the camera CLSIDs, or null where none is; IsComplete holds
/// only when every CLSID names that same DLL and is listed as a video input device.
/// </summary>
public sealed record FilterRegistrationState(string? DllPath, bool IsComplete);

/// <summary>
/// Reads the camera filters' COM and DirectShow category registration through an
/// <see cref="IRegistryView"/>; every key is relative to HKLM.
/// </summary>
public static class FilterRegistration
{
    public const string VideoInputDeviceCategory = "{860BB310-5D01-11D0-BD3B-00A0C911CE86}";

    public static string CategoryInstanceKey(string categoryClsid, Guid clsid)
        => $"SOFTWARE\\Classes\\CLSID\\{categoryClsid}\\Instance\\{clsid:B}";

    public static FilterRegistrationState Read(IRegistryView registry)
    {
        string? dllPath = null;
        var complete = true;
        foreach (var clsid in CameraNames.Clsids)
        {
            var registered = registry.ReadDefaultValue($"SOFTWARE\\Classes\\CLSID\\{clsid:B}\\InprocServer32");
            if (string.IsNullOrWhiteSpace(registered))
            {
                complete = false;
            }
            else if (dllPath is null)
            {
                dllPath = registered;
            }
            else if (!SamePath(dllPath, registered))
            {
                complete = false;
            }

            complete &= registry.KeyExists(CategoryInstanceKey(VideoInputDeviceCategory, clsid));
        }

        // Every CLSID needs a value for the registration to be complete, so a complete one has a DllPath.
        return new FilterRegistrationState(dllPath, complete);
    }

    /// <summary>
    /// True only for a complete registration whose DLL is <paramref name="dllPath"/>, full paths
    /// compared ignoring case.
    /// </summary>
    public static bool IsRegisteredAt(FilterRegistrationState state, string dllPath)
        => state.IsComplete && state.DllPath is not null && SamePath(state.DllPath, dllPath);

    private static bool SamePath(string a, string b)
        => string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
}
