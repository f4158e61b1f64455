namespace LantaRix.VirtualCamera.Install;

/// <summary>
/// Every step after validation runs through the injected operations, so the sequence and the exit
/// codes can be tested with a fake.
/// </summary>
public static class UninstallOrchestrator
{
    /// <summary>
    /// Tears the LantaRix Virtual Camera Source down. Order of operations:
    /// (1) enumerate the filter DLL(s) under the install tree, unregister each,
    ///     then delete the filter registry keys and the remembered format key;
    /// (2) delete the install tree under <paramref name="programFiles"/> via
    ///     <see cref="IInstallOperations.DeleteDirectory"/>; a non-null return is
    ///     UninstallIncomplete;
    /// (3) when <paramref name="localAppDataPath"/> is given, delete it too via
    ///     <see cref="IInstallOperations.DeleteDirectory"/>;
    /// (4) when <paramref name="selfDeleteDirectory"/> is given, schedule its removal.
    /// </summary>
    /// <param name="programFiles">
    /// The machine-wide install tree root.
    /// </param>
    /// <param name="localAppDataPath">
    /// Optional per-user mirror directory; validated with
    /// <see cref="InstallPlan.IsSafeUserRuntimeDir"/>. Pass <c>null</c> to skip the
    /// mirror cleanup entirely. An unsafe path is rejected up front as a usage error
    /// rather than handed to <see cref="IInstallOperations.DeleteDirectory"/>.
    /// </param>
    /// <param name="selfDeleteDirectory">
    /// Optional: directory to schedule for removal; pass <c>null</c> to skip.
    /// </param>
    /// <returns>
    /// <c>(Ok, "")</c> on success, <c>(UninstallIncomplete, reason)</c> when the tree
    /// removal left something behind, or <c>(Usage, reason)</c> on an unsafe
    /// <paramref name="localAppDataPath"/>.
    /// </returns>
    public static (InstallExitCode Code, string Reason) Run(
        IInstallOperations ops,
        string programFiles,
        string? localAppDataPath,
        string? selfDeleteDirectory)
    {
        // Validate the per-user mirror path BEFORE any destructive operation: a malformed
        // path (traversal or root/share walk-up) would otherwise let an elevated caller
        // escape the fixed Camera tree and erase unrelated directories.
        if (localAppDataPath is not null && !InstallPlan.IsSafeUserRuntimeDir(localAppDataPath))
            return (InstallExitCode.Usage, $"local-app-data path '{localAppDataPath}' does not resolve to a LantaRix\\Camera directory");

        // Everything below works on this fixed Camera subtree, never on programFiles itself.
        var cameraRoot = InstallPlan.CameraRoot(programFiles);
        var dlls = ops.FindInstalledFilterDlls(cameraRoot);
        // The Unregister result is ignored, so one DLL that fails to unregister still lets the
        // rest of the teardown run.
        foreach (var dll in dlls)
            ops.Unregister(dll);
        // Registry cleanup runs after unregistration and before the files are deleted, so the DLLs
        // still exist while their entries are removed.
        ops.DeleteRegistryKeys();
        ops.DeleteRememberedFormatKey();
        // Only this error decides the exit code; it is held until the optional cleanups have run.
        var directoryError = ops.DeleteDirectory(cameraRoot);
        if (localAppDataPath is not null)
        {
            // LocalAppData mirror: best-effort removal.
            ops.DeleteDirectory(localAppDataPath);
        }
        // Self-deletion is scheduled even when the camera tree removal failed.
        if (selfDeleteDirectory is not null)
        {
            ops.ScheduleSelfDelete(selfDeleteDirectory);
        }
        // A failed per-user mirror removal never changes the result; only the install tree counts.
        if (directoryError is not null)
            return (InstallExitCode.UninstallIncomplete,
                $"camera install directory could not be fully removed: {directoryError}");
        return (InstallExitCode.Ok, string.Empty);
    }
}
