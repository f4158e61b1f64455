using System.Runtime.Versioning;
using LantaRix.VirtualCamera.Shared;
using Microsoft.Win32;

namespace LantaRix.VirtualCamera.Install;

/// <summary>
/// Scoped camera-filter installer helper.
///
/// <code>
/// LantaRix.VirtualCamera.Install.exe --install &lt;dll-path&gt; &lt;version&gt; [--allow-unsigned]
/// LantaRix.VirtualCamera.Install.exe --uninstall [--local-app-data &lt;path&gt;] [--self-delete]
/// </code>
///
/// Installs a verified filter DLL into the per-version camera directory
/// <c>%ProgramFiles%\LantaRix\Camera\&lt;version&gt;\</c>, registers it in-process by calling its
/// own <c>DllRegisterServer</c> export (the same call regsvr32 makes), and verifies the
/// registration before cleaning up stale version directories. Registration deliberately happens
/// <em>after</em> every fallible step (signature, copy, version path). Must run in a 64-bit process.
/// </summary>
[SupportedOSPlatform("windows")]
public static class Program
{
    public static int Main(string[] args) => Execute(args, new RealInstallOperations());

    /// <summary>Testable entry point: argument validation, plan/orchestrator sequencing over
    /// <see cref="IInstallOperations"/> seams, exit-code mapping.</summary>
    internal static int Execute(string[] args, IInstallOperations ops)
    {
        try
        {
            // The uninstall form is checked before install parsing so that its flags never reach
            // InstallArguments.Parse.
            if (args.Length > 0 && string.Equals(args[0], "--uninstall", StringComparison.Ordinal))
            {
                return ExecuteUninstall(args, ops);
            }

            var arguments = InstallArguments.Parse(args);
            if (arguments is null)
            {
                return Fail(InstallExitCode.Usage, "usage: --install <dll> <version> [--allow-unsigned]");
            }

            // The check runs after parsing, so a malformed command line is reported as a usage
            // error even in a 32-bit process.
            if (!InstallPlan.IsSupportedProcessArchitecture(Environment.Is64BitProcess))
            {
                return Fail(InstallExitCode.Usage, "this installer requires a 64-bit process");
            }

            // Fixed at false, so release builds always verify signatures; the parsed AllowUnsigned
            // flag has no effect on this.
            const bool SkipSignatureVerification = false;

            // ProgramFiles of the 64-bit process (64-bit view).
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var (code, reason) = InstallOrchestrator.Run(ops, arguments, programFiles, SkipSignatureVerification);
            return code == InstallExitCode.Ok ? 0 : Fail(code, reason);
        }
        catch (Exception exception)
        {
            // Any exception not handled elsewhere becomes the Unexpected exit code with its
            // message, instead of an unhandled crash.
            return Fail(InstallExitCode.Unexpected, exception.Message);
        }
    }

    private static int ExecuteUninstall(string[] args, IInstallOperations ops)
    {
        var arguments = UninstallArguments.Parse(args);
        if (arguments is null)
        {
            return Fail(InstallExitCode.Usage, "usage: --uninstall [--local-app-data <path>] [--self-delete]");
        }

        if (!InstallPlan.IsSupportedProcessArchitecture(Environment.Is64BitProcess))
        {
            return Fail(InstallExitCode.Usage, "this installer requires a 64-bit process");
        }

        // ProgramFiles of the 64-bit process (64-bit view).
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        // If the self-delete request is refused, the uninstall still runs and only the
        // self-removal is dropped.
        var selfDeleteDir = arguments.SelfDelete
            ? (InstallPlan.IsSelfDeletable(AppContext.BaseDirectory, Path.GetTempPath()) ? AppContext.BaseDirectory : null)
            : null;
        if (arguments.SelfDelete && selfDeleteDir is null)
        {
            Console.Error.WriteLine($"--self-delete ignored: '{AppContext.BaseDirectory}' is not a contained LantaRixCameraUninstall-* temp directory");
        }

        var (code, reason) = UninstallOrchestrator.Run(ops, programFiles, arguments.LocalAppDataPath, selfDeleteDir);
        return code == InstallExitCode.Ok ? 0 : Fail(code, reason);
    }

    private static int Fail(InstallExitCode code, string reason)
    {
        Console.Error.WriteLine($"{code}: {reason}");
        // The exit code is the enum's numeric value; success is always 0 and never goes through
        // Fail.
        return (int)code;
    }
}
