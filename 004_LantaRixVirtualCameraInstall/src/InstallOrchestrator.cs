using LantaRix.VirtualCamera.Shared;

namespace LantaRix.VirtualCamera.Install;

/// <summary>Drives one install session (probe → copy → register → verify → cleanup) through
/// <see cref="IInstallOperations"/>, so every path/sequencing edge is test-coverable.</summary>
public static class InstallOrchestrator
{
    public static (InstallExitCode Code, string Reason) Run(
        IInstallOperations ops,
        InstallArguments arguments,
        string programFiles,
        bool skipSignatureVerification)
    {
        // Both paths come from the same programFiles and version, so the DLL always sits directly
        // inside the directory that is checked below.
        var targetDirectory = InstallPlan.TargetDirectory(programFiles, arguments.Version);
        var targetDll = InstallPlan.TargetDll(programFiles, arguments.Version);

        // The version must keep its own identity as a path leaf through every normalization
        // the OS applies; the containment and leaf checks below guard against a version that
        // normalizes to a different directory.
        if (!InstallPlan.IsWithinCameraRoot(programFiles, targetDirectory))
        {
            return (InstallExitCode.Usage, $"version '{arguments.Version}' resolves outside the camera install root");
        }

        if (!InstallPlan.TargetLeafMatchesVersion(targetDirectory, arguments.Version))
        {
            return (InstallExitCode.Usage, $"version '{arguments.Version}' does not round-trip through path normalization as its own directory leaf");
        }

        // The signature is checked before anything is written, so an untrusted source never
        // creates a version directory.
        if (!skipSignatureVerification && !ops.VerifySignature(arguments.SourceDll))
        {
            return (InstallExitCode.SignatureRejected, $"source DLL '{arguments.SourceDll}' is not Authenticode-trusted");
        }

        var sourceHash = ops.ComputeSha256IfExists(arguments.SourceDll);
        if (sourceHash is null)
        {
            return (InstallExitCode.CopyFailed, $"source DLL '{arguments.SourceDll}' was not found");
        }

        // Idempotency: already installed, same content, registered → no-op.
        var targetHash = ops.ComputeSha256IfExists(targetDll);
        // All three conditions must hold for the no-op; matching content with a stale or foreign
        // registration still falls through to copy and re-register.
        if (targetHash is not null
            && InstallPlan.SameContent(sourceHash, targetHash)
            && FilterRegistration.IsRegisteredAt(ops.ReadRegistrationState(), targetDll))
        {
            return (InstallExitCode.Ok, string.Empty);
        }

        try
        {
            ops.Copy(arguments.SourceDll, targetDirectory, targetDll);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return (InstallExitCode.CopyFailed, exception.Message);
        }

        // Re-hash + re-verify the TARGET: the file may have changed between our check and registration.
        var installedHash = ops.ComputeSha256IfExists(targetDll);
        var installedTrusted = skipSignatureVerification || ops.VerifySignature(targetDll);
        if (!installedTrusted || installedHash is null || !InstallPlan.SameContent(sourceHash, installedHash))
        {
            // Only the file is removed; the version directory created by Copy is left in place.
            ops.DeleteFile(targetDll);
            return (InstallExitCode.SignatureRejected, "installed DLL failed verification at the target after copy; removed");
        }

        // A nonzero HRESULT such as 0x8007007E (module not found) maps to RegisterFailed with the
        // code formatted as eight hex digits.
        var registerResult = ops.Register(targetDll);
        if (registerResult != 0)
        {
            return (InstallExitCode.RegisterFailed, $"DllRegisterServer returned 0x{registerResult:X8}");
        }

        // The registry is read back because a zero HRESULT alone does not prove the registration
        // points at this DLL path.
        if (!FilterRegistration.IsRegisteredAt(ops.ReadRegistrationState(), targetDll))
        {
            return (InstallExitCode.VerifyFailed, "filter registration did not match the installed DLL after registering");
        }

        // Stale versions are removed only after the new registration is verified, so a failed
        // install never leaves the machine without the previous version.
        ops.RemoveStaleVersionDirectories(programFiles, arguments.Version);
        return (InstallExitCode.Ok, string.Empty);
    }
}
