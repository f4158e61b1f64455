using System.Runtime.Versioning;
using Microsoft.Win32;

namespace LantaRix.VirtualCamera.Shared;

/// <summary>Production <see cref="IRegistryView"/> over HKLM in the 64-bit registry view.</summary>
[SupportedOSPlatform("windows")]
public sealed class Win32RegistryView : IRegistryView
{
    /// <summary>The key's default value, or "" when the key or the value is missing.</summary>
    public string ReadDefaultValue(string keyPath)
    {
        using var key = Open(keyPath);
        return key?.GetValue(null) as string ?? string.Empty;
    }

    public bool KeyExists(string keyPath)
    {
        using var key = Open(keyPath);
        return key is not null;
    }

    private static RegistryKey? Open(string keyPath)
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        return baseKey.OpenSubKey(keyPath);
    }
}
