/*
 * Declares the install and uninstall steps behind one interface; UninstallOrchestrator calls its
 * unregister, registry-key, directory and self-delete members in a fixed order.
 */
using LantaRix.VirtualCamera.Shared;

namespace LantaRix.VirtualCamera.Install;

public interface IInstallOperations
{
    bool VerifySignature(string path);
    string? ComputeSha256IfExists(string path);
    void Copy(string sourceDll, string targetDirectory, string targetDll);
    void DeleteFile(string path);
    int Register(string targetDll);
    FilterRegistrationState ReadRegistrationState();
    void RemoveStaleVersionDirectories(string programFiles, string keepVersion);
    IReadOnlyList<string> FindInstalledFilterDlls(string cameraRoot);
    bool Unregister(string dll);
    void DeleteRegistryKeys();
    /// <summary>
    /// Null means the directory was fully removed; any other value is the reason the uninstall
    /// reports UninstallIncomplete.
    /// </summary>
    string? DeleteDirectory(string path);
    void ScheduleSelfDelete(string dir);
    void DeleteRememberedFormatKey();
}
