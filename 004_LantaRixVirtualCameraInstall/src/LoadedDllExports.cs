/*
 * Loads a DLL with LoadLibraryW when constructed, keeps the module handle, and runs its
 * DllRegisterServer or DllUnregisterServer export by resolving the address with GetProcAddress and
 * calling it through a parameterless stdcall delegate that returns the HRESULT. Failures come back
 * as HRESULTs rather than exceptions: a failed load gives the module-not-found code and a missing
 * export gives the procedure-not-found code. Dispose frees the module, so Register and Unregister
 * must be called before it.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace LantaRix.VirtualCamera.Install;

/// <summary>The real in-process exports seam of <see cref="ComRegistrar"/>: loads a DLL and
/// resolves its DllRegisterServer/DllUnregisterServer exports.</summary>
[SupportedOSPlatform("windows")]
public sealed class LoadedDllExports : IDllExports, IDisposable
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint LoadLibraryW(string lpLibFileName);

    /// <summary>
    /// GetProcAddress has no wide-character form and takes an ANSI export name, hence Ansi with
    /// ExactSpelling.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
    private static extern nint GetProcAddress(nint hModule, string lpProcName);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool FreeLibrary(nint hLibModule);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int DllExportDelegate();

    // HRESULT_FROM_WIN32(ERROR_PROC_NOT_FOUND) / HRESULT_FROM_WIN32(ERROR_MOD_NOT_FOUND).
    private const int HResultFromWin32ErrorProcNotFound = unchecked((int)0x8007007F);
    private const int HResultFromWin32ErrorModNotFound = unchecked((int)0x8007007E);

    private const string DllRegisterServerExport = "DllRegisterServer";
    private const string DllUnregisterServerExport = "DllUnregisterServer";

    private readonly nint module;

    public LoadedDllExports(string dllPath)
    {
        // A failed load leaves zero here instead of throwing; IsLoaded then turns each later call
        // into the module-not-found HRESULT.
        module = LoadLibraryW(dllPath);
    }

    private bool IsLoaded => module != nint.Zero;

    public int Register() => IsLoaded ? InvokeExport(DllRegisterServerExport) : HResultFromWin32ErrorModNotFound;

    public int Unregister() => IsLoaded ? InvokeExport(DllUnregisterServerExport) : HResultFromWin32ErrorModNotFound;

    public void Dispose()
    {
        if (IsLoaded)
        {
            FreeLibrary(module);
        }
    }

    private int InvokeExport(string exportName)
    {
        var procAddress = GetProcAddress(module, exportName);
        if (procAddress == nint.Zero)
        {
            return HResultFromWin32ErrorProcNotFound;
        }

        // The export's own return value is passed through unchanged, so 0 means success.
        return Marshal.GetDelegateForFunctionPointer<DllExportDelegate>(procAddress)();
    }
}
