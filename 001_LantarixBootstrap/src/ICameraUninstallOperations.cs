/*
 * Declares the operations to copy a directory and to launch an installer executable with a local
 * app-data camera root.
 */
namespace Lantarix.Bootstrap;

public interface ICameraUninstallOperations
{
    void CopyDirectory(string sourceDir, string targetDir);
    void Launch(string installerExePath, string localAppDataCameraRoot);
}
