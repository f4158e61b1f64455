namespace LantaRix.VirtualCamera.Install;

// Exit codes of the installer command line.
public enum InstallExitCode
{
    /// <summary>
    /// The numeric values are the process exit codes, so existing values must not be renumbered.
    /// </summary>
    Ok = 0,
    Usage = 1,
    SignatureRejected = 2,
    CopyFailed = 3,
    RegisterFailed = 4,
    VerifyFailed = 5,
    Unexpected = 6,
    UninstallIncomplete = 7,
}
