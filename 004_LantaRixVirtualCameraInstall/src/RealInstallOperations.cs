using System.Runtime.Versioning;
using LantaRix.VirtualCamera.Shared;
using Microsoft.Win32;

namespace LantaRix.VirtualCamera.Install;

/// <summary>Production <see cref="IInstallOperations"/>.</summary>
[SupportedOSPlatform("windows")]
public sealed class RealInstallOperations : IInstallOperations
{
    /// <summary>Checks the DLL's Authenticode signature via <see cref="AuthenticodeVerifier"/>.</summary>
    public bool VerifySignature(string path) => AuthenticodeVerifier.IsTrusted(path);

    /// <summary>SHA-256 of the existing file at <paramref name="path"/>, or null when the file does not exist.</summary>
    public string? ComputeSha256IfExists(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        // FileShare.Read lets other readers continue but blocks writers while the hash is being
        // computed.
        using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(stream));
    }

    /// <summary>Copies the source DLL into the per-version directory, creating it first.</summary>
    public void Copy(string sourceDll, string targetDirectory, string targetDll)
    {
        Directory.CreateDirectory(targetDirectory);
        using var source = File.Open(sourceDll, FileMode.Open, FileAccess.Read, FileShare.Read);
        // FileMode.Create truncates an older DLL of the same version, and FileShare.None blocks
        // access during the write.
        using var destination = File.Open(targetDll, FileMode.Create, FileAccess.Write, FileShare.None);
        source.CopyTo(destination);
    }

    /// <summary>Best-effort removal of a file.</summary>
    public void DeleteFile(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (IOException)
        {
            // Best-effort cleanup only.
        }
        catch (UnauthorizedAccessException)
        {
            // Best-effort cleanup only.
        }
    }

    /// <summary>Registers the DLL in-process via <see cref="ComRegistrar"/>, returning its HRESULT.</summary>
    public int Register(string targetDll) => ComRegistrar.Register(targetDll);

    /// <summary>Reads the filter's registration state from the registry (Shared).</summary>
    public FilterRegistrationState ReadRegistrationState() => FilterRegistration.Read(new Win32RegistryView());

    /// <summary>Deletes every version-shaped directory left under the Camera root except the keep
    /// version's (best-effort, per-directory ordinary-vs-reparse delete); sibling non-version
    /// directories are never touched.</summary>
    public void RemoveStaleVersionDirectories(string programFiles, string keepVersion)
    {
        // The parent of the keep version's directory is the Camera root for this programFiles.
        var versionsParent = Path.GetDirectoryName(InstallPlan.TargetDirectory(programFiles, keepVersion));
        if (versionsParent is null || !Directory.Exists(versionsParent))
        {
            return;
        }

        // Name-shaped dirs only: an arbitrary user-placed directory under the Camera root
        // must survive the stale-version sweep.
        var existing = Directory.EnumerateDirectories(versionsParent).Where(dir => InstallPlan.IsVersionShapedDirectoryName(Path.GetFileName(dir)));
        foreach (var staleDirectory in InstallPlan.StaleVersionDirectories(existing, keepVersion))
        {
            try
            {
                // Reparse points are unlinked, never traversed.
                if ((File.GetAttributes(staleDirectory) & FileAttributes.ReparsePoint) != 0)
                {
                    // A non-recursive delete removes only the link, so a junction that points
                    // elsewhere cannot have its target contents deleted.
                    Directory.Delete(staleDirectory);
                }
                else
                {
                    Directory.Delete(staleDirectory, recursive: true);
                }
            }
            catch (IOException)
            {
                // Best-effort cleanup only.
            }
            catch (UnauthorizedAccessException)
            {
                // Best-effort cleanup only.
            }
        }
    }

    public IReadOnlyList<string> FindInstalledFilterDlls(string cameraRoot)
    {
        // The set ignores case, so the registered path and the same file found on disk are counted
        // only once.
        var candidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The registered DLL is included even when it lies outside cameraRoot, so a registration
        // elsewhere still gets unregistered.
        var registered = FilterRegistration.Read(new Win32RegistryView()).DllPath;
        if (registered is not null)
        {
            candidates.Add(registered);
        }

        if (Directory.Exists(cameraRoot))
        {
            foreach (var versionDir in Directory.EnumerateDirectories(cameraRoot))
            {
                var candidate = Path.Combine(versionDir, InstallPlan.FilterDllFileName);
                if (File.Exists(candidate))
                {
                    candidates.Add(candidate);
                }
            }
        }

        return candidates.ToList();
    }

    /// <summary>Loads the filter DLL and calls its DllUnregisterServer in-process; false on any failure.</summary>
    public bool Unregister(string dll)
    {
        if (!File.Exists(dll))
        {
            return false;
        }

        try
        {
            using var exports = new LoadedDllExports(dll);
            // Only an HRESULT of 0 counts as success; a missing export or a failed load returns
            // false.
            return exports.Unregister() == 0;
        }
        catch (Exception exception) when (exception is DllNotFoundException or BadImageFormatException)
        {
            return false;
        }
    }

    /// <summary>Deletes, in the 64-bit HKLM view, the CLSID key and both filter-category instance
    /// keys of every fixed camera CLSID (best-effort).</summary>
    public void DeleteRegistryKeys()
    {
        using var key64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        foreach (var clsid in CameraNames.Clsids)
        {
            DeleteKeyBestEffort(key64, $"SOFTWARE\\Classes\\CLSID\\{clsid:B}");
            // Both category instance keys are deleted for each CLSID; a missing key is not an
            // error.
            DeleteKeyBestEffort(key64, FilterRegistration.CategoryInstanceKey(FilterRegistration.VideoInputDeviceCategory, clsid));
            DeleteKeyBestEffort(key64, FilterRegistration.CategoryInstanceKey("{33D9A762-90C8-11D0-BD43-00A0C911CE86}", clsid));
        }
    }

    private static void DeleteKeyBestEffort(RegistryKey baseKey, string keyPath)
    {
        try
        {
            baseKey.DeleteSubKeyTree(keyPath, throwOnMissingSubKey: false);
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // Best-effort cleanup.
            Console.Error.WriteLine($"UninstallIncomplete: could not delete registry key '{keyPath}': {exception.Message}");
        }
    }

    /// <summary>Removes the directory tree with File/Directory deletes, reparse links via
    /// Directory.Delete (never traversed); returns the first path that could not be removed,
    /// or null.</summary>
    public string? DeleteDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            return null;
        }

        FileAttributes attributes;
        try
        {
            attributes = File.GetAttributes(path);
        }
        catch (IOException exception)
        {
            Console.Error.WriteLine($"UninstallIncomplete: could not read attributes of '{path}': {exception.Message}");
            // An IOException on the attribute read is only logged and treated as nothing left to
            // delete, unlike the access-denied case below.
            return null;
        }
        catch (UnauthorizedAccessException exception)
        {
            Console.Error.WriteLine($"UninstallIncomplete: could not read attributes of '{path}': {exception.Message}");
            // A denied ancestor/root ACL must not let the caller report a clean uninstall.
            return path;
        }

        if ((attributes & FileAttributes.ReparsePoint) != 0)
        {
            try
            {
                Directory.Delete(path);
                return null;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"UninstallIncomplete: locked reparse point '{path}': {exception.Message}");
                return path;
            }
        }

        // Only the first failure is kept, so it can be reported while deletion of the remaining
        // entries continues.
        string? firstFailure = null;
        foreach (var filePath in Directory.EnumerateFiles(path))
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"UninstallIncomplete: locked file '{filePath}': {exception.Message}");
                firstFailure ??= filePath;
            }
        }

        foreach (var subDirectory in Directory.EnumerateDirectories(path))
        {
            // Attribute reads happen inside the child's own guard, not here.
            var failure = DeleteDirectory(subDirectory);
            firstFailure ??= failure;
        }

        try
        {
            // This is non-recursive, so it fails with a logged error if anything was left inside.
            Directory.Delete(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"UninstallIncomplete: locked directory '{path}': {exception.Message}");
            firstFailure ??= path;
        }

        return firstFailure;
    }

    /// <summary>Deletes the per-user remembered-format key HKCU\Software\LantaRix\Camera best-effort.</summary>
    public void DeleteRememberedFormatKey()
    {
        try
        {
            // Only this per-user key is removed; the parent LantaRix key is left in place.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\LantaRix\Camera", throwOnMissingSubKey: false);
        }
        catch (Exception exception)
        {
            Console.Error.WriteLine($"UninstallIncomplete: could not delete registry key 'HKCU\\Software\\LantaRix\\Camera': {exception.Message}");
        }
    }

    /// <summary>Starts a detached cmd that waits briefly for the uninstaller process to exit, then
    /// deletes the directory tree.</summary>
    public void ScheduleSelfDelete(string dir)
    {
        // The directory is pasted into a cmd command line: refuse characters cmd would interpret.
        if (dir.Contains('"') || dir.Contains('%'))
        {
            Console.Error.WriteLine($"UninstallIncomplete: could not schedule self-delete of '{dir}': unsupported characters in path");
            return;
        }

        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cmd.exe")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                // cmd reads its own command line, not C-runtime escapes, so the line is passed as is.
                Arguments = $"/c ping -n 3 127.0.0.1 >nul & rmdir /s /q \"{dir}\"",
            });
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Console.Error.WriteLine($"UninstallIncomplete: could not schedule self-delete of '{dir}': {exception.Message}");
        }
    }
}
