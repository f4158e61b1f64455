using System.Runtime.Versioning;

namespace LantaRix.VirtualCamera.Install;

/// <summary>Registers a same-bitness filter COM DLL the same way regsvr32 does: the DLL's
/// DllRegisterServer/DllUnregisterServer exports, called in-process.</summary>
[SupportedOSPlatform("windows")]
public static class ComRegistrar
{
    /// <summary>
    /// Registers the virtual-camera filter DLL by calling its DllRegisterServer export
    /// in-process, after first calling its DllUnregisterServer export.
    /// </summary>
    /// <param name="dllPath">The filter DLL to register.</param>
    /// <returns>The HRESULT returned by DllRegisterServer (0 = success).</returns>
    public static int Register(string dllPath)
    {
        // The module stays loaded until the using scope ends, so both exports run against the same
        // load and FreeLibrary runs afterwards.
        using var exports = new LoadedDllExports(dllPath);
        return RegisterViaExports(exports);
    }

    internal static int RegisterViaExports(IDllExports exports)
    {
        // Clear a stale registration from an interrupted earlier session before registering.
        exports.Unregister();
        // The HRESULT from Unregister is discarded, so a first install with nothing registered yet
        // still goes on to register.
        return exports.Register();
    }
}
