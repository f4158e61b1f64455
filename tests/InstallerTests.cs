/*
 * Drives the installer's Program.Execute and its helpers against a recording fake of
 * IInstallOperations. Every side effect becomes an ordered string in Calls, so tests assert both
 * the exit code and the exact sequence of steps. A file exists only where Hashes has an entry, and
 * the fake's init properties switch single steps to failure. Execute swaps Console.Error for a
 * StringWriter to capture messages, which is process-wide state. The later tests call the
 * InstallPlan path rules directly and check that ComRegistrar unregisters before it registers.
 */
using LantaRix.VirtualCamera.Install;
using LantaRix.VirtualCamera.Shared;

namespace Tests;

public class InstallerTests
{
    private static readonly string ProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
    private static readonly string CameraRoot = Path.Combine(ProgramFiles, "LantaRix", "Camera");
    /// <summary>
    /// Expected target: the install version 1.2.0 becomes a directory under the camera root in
    /// Program Files, as the call lists below assert.
    /// </summary>
    private static readonly string TargetDll = Path.Combine(CameraRoot, "1.2.0", "LantaRix.VirtualCamera.dll");
    private static readonly string SourceDll = Path.Combine(Path.GetTempPath(), "build", "LantaRix.VirtualCamera.dll");
    private static readonly string[] InstallArgs = ["--install", SourceDll, "1.2.0"];

    /// <summary>Records every call; files exist where Hashes holds their hash.</summary>
    private sealed class RecordingOperations : IInstallOperations
    {
        public List<string> Calls { get; } = [];
        public Dictionary<string, string> Hashes { get; } = [];
        /// <summary>
        /// Defaults to true, so only tests that set it false see a signature rejection.
        /// </summary>
        public bool Trusted { get; init; } = true;
        public Exception? CopyFailure { get; init; }
        public string? HashAfterCopy { get; init; }
        public int RegisterResult { get; init; }
        public string? RegistersAt { get; init; }
        public FilterRegistrationState Registration { get; set; } = new(null, false);
        public string[] InstalledDlls { get; init; } = [];
        public string? CameraRootError { get; init; }

        public bool VerifySignature(string path) { Calls.Add("verify " + path); return Trusted; }
        public string? ComputeSha256IfExists(string path) => Hashes.GetValueOrDefault(path);

        public void Copy(string sourceDll, string targetDirectory, string targetDll)
        {
            Calls.Add("copy " + targetDll);
            // The target takes the source's hash unless HashAfterCopy stands for a file that
            // changed on disk. The hash is stored before any failure is thrown, so a failed copy
            // still leaves a target file behind.
            Hashes[targetDll] = HashAfterCopy ?? Hashes[sourceDll];
            if (CopyFailure is not null) throw CopyFailure;
        }

        public void DeleteFile(string path) { Calls.Add("delete " + path); Hashes.Remove(path); }

        public int Register(string targetDll)
        {
            Calls.Add("register " + targetDll);
            // Registration then reads back as complete and pointing at RegistersAt when that is
            // set, otherwise at the target; the installer's check after registering reads this
            // back.
            Registration = new FilterRegistrationState(RegistersAt ?? targetDll, true);
            return RegisterResult;
        }

        public FilterRegistrationState ReadRegistrationState() => Registration;
        public void RemoveStaleVersionDirectories(string programFiles, string keepVersion) => Calls.Add("remove-stale " + keepVersion);
        public IReadOnlyList<string> FindInstalledFilterDlls(string cameraRoot) => InstalledDlls;
        /// <summary>
        /// Reports failure for every DLL, so the uninstall tests show that a failed unregister does
        /// not stop teardown.
        /// </summary>
        public bool Unregister(string dll) { Calls.Add("unregister " + dll); return false; }
        public void DeleteRegistryKeys() => Calls.Add("delete-registry-keys");
        /// <summary>
        /// Only the camera root can fail, and only when CameraRootError is set.
        /// </summary>
        public string? DeleteDirectory(string path) { Calls.Add("delete-dir " + path); return path == CameraRoot ? CameraRootError : null; }
        public void ScheduleSelfDelete(string dir) => Calls.Add("self-delete " + dir);
        public void DeleteRememberedFormatKey() => Calls.Add("delete-format-key");
    }

    private static (int Code, string Error) Execute(RecordingOperations ops, params string[] args)
    {
        var error = new StringWriter();
        var original = Console.Error;
        // Console.Error is process-wide. The finally block restores it even if Execute throws, and
        // test parallelization is disabled for the assembly, so no other test writes into this
        // capture.
        Console.SetError(error);
        try
        {
            return (Program.Execute(args, ops), error.ToString());
        }
        finally
        {
            Console.SetError(original);
        }
    }

    private static RecordingOperations WithSource(RecordingOperations ops)
    {
        // Gives the source DLL a hash, which is how the fake says the file exists.
        ops.Hashes[SourceDll] = "ABCD";
        return ops;
    }

    [Fact]
    public void InstallCopiesRegistersVerifiesAndRemovesStaleVersions()
    {
        var ops = WithSource(new RecordingOperations());

        Assert.Equal(0, Execute(ops, InstallArgs).Code);
        // The source is verified, copied, the target is verified and registered, and stale
        // versions are removed only after registration succeeds.
        Assert.Equal(
            ["verify " + SourceDll, "copy " + TargetDll, "verify " + TargetDll, "register " + TargetDll, "remove-stale 1.2.0"],
            ops.Calls);
    }

    [Fact]
    public void InstallOfTheSameRegisteredDllChangesNothing()
    {
        var ops = WithSource(new RecordingOperations { Registration = new FilterRegistrationState(TargetDll, true) });
        // A lower-case hash is compared against the upper-case source hash and the comparison
        // ignores case. The existing target therefore counts as identical, and with registration
        // already pointing there, nothing runs after the source check.
        ops.Hashes[TargetDll] = "abcd";

        Assert.Equal(0, Execute(ops, InstallArgs).Code);
        Assert.Equal(["verify " + SourceDll], ops.Calls);
    }

    [Fact]
    public void UntrustedSourceIsRefusedBeforeAnythingIsWritten()
    {
        var ops = WithSource(new RecordingOperations { Trusted = false });

        // The source is checked before anything is copied, so a rejection leaves no target behind.
        Assert.Equal((int)InstallExitCode.SignatureRejected, Execute(ops, InstallArgs).Code);
        Assert.Equal(["verify " + SourceDll], ops.Calls);
    }

    [Fact]
    public void MissingSourceAndFailedCopyAreCopyFailures()
    {
        // No source hash means the source does not exist, which is also reported as a copy
        // failure.
        Assert.Equal((int)InstallExitCode.CopyFailed, Execute(new RecordingOperations(), InstallArgs).Code);

        var ops = WithSource(new RecordingOperations { CopyFailure = new IOException("disk full") });
        var (code, error) = Execute(ops, InstallArgs);
        Assert.Equal((int)InstallExitCode.CopyFailed, code);
        // The exception message reaches standard error, and registration is never attempted after
        // a failed copy.
        Assert.Contains("disk full", error);
        Assert.DoesNotContain(ops.Calls, call => call.StartsWith("register", StringComparison.Ordinal));
    }

    [Fact]
    public void ChangedTargetAfterCopyIsDeletedAndRejected()
    {
        // The copied file hashes differently from the source, so the installer deletes the target
        // as its last step and rejects it.
        var ops = WithSource(new RecordingOperations { HashAfterCopy = "EEEE" });

        Assert.Equal((int)InstallExitCode.SignatureRejected, Execute(ops, InstallArgs).Code);
        Assert.Equal("delete " + TargetDll, ops.Calls[^1]);
    }

    [Fact]
    public void FailedRegistrationReportsItsHResult()
    {
        // The HRESULT is printed in hexadecimal, here 0x8007007E, and stale directories are kept
        // when registration fails.
        var ops = WithSource(new RecordingOperations { RegisterResult = unchecked((int)0x8007007E) });

        var (code, error) = Execute(ops, InstallArgs);

        Assert.Equal((int)InstallExitCode.RegisterFailed, code);
        Assert.Contains("0x8007007E", error);
        Assert.DoesNotContain("remove-stale 1.2.0", ops.Calls);
    }

    [Fact]
    public void RegistrationPointingElsewhereFailsVerification()
    {
        // Register succeeds, but the registration read back names another file, so the check after
        // registering fails and stale versions stay.
        var ops = WithSource(new RecordingOperations { RegistersAt = Path.Combine(Path.GetTempPath(), "other.dll") });

        Assert.Equal((int)InstallExitCode.VerifyFailed, Execute(ops, InstallArgs).Code);
        Assert.DoesNotContain("remove-stale 1.2.0", ops.Calls);
    }

    [Fact]
    public void UninstallTearsDownInOrder()
    {
        var localAppData = Path.Combine(Path.GetTempPath(), "user", "LantaRix", "Camera");
        var ops = new RecordingOperations { InstalledDlls = ["a.dll", "b.dll"] };

        // Each installed DLL is unregistered first. Then the registry keys, the remembered format
        // key, the camera root and the user runtime directory are removed, in that order.
        Assert.Equal(0, Execute(ops, "--uninstall", "--self-delete", "--local-app-data", localAppData).Code);
        // The test host does not run from a LantaRixCameraUninstall-* temp folder, so no self-delete.
        Assert.Equal(
            ["unregister a.dll", "unregister b.dll", "delete-registry-keys", "delete-format-key", "delete-dir " + CameraRoot, "delete-dir " + localAppData],
            ops.Calls);

        var selfDeleting = new RecordingOperations();
        // Calling the orchestrator directly with a helper directory skips the temp-folder check,
        // so self-delete is scheduled as the last step.
        UninstallOrchestrator.Run(selfDeleting, ProgramFiles, localAppData, "helper-dir");
        Assert.Equal("self-delete helper-dir", selfDeleting.Calls[^1]);
    }

    [Fact]
    public void UninstallIsIncompleteWhileTheCameraRootStays()
    {
        // A camera root that fails to delete turns an otherwise finished uninstall into
        // UninstallIncomplete.
        var ops = new RecordingOperations { CameraRootError = CameraRoot };

        Assert.Equal((int)InstallExitCode.UninstallIncomplete, Execute(ops, "--uninstall").Code);
    }

    [Fact]
    public void UnsafeLocalAppDataIsRefusedBeforeAnythingIsDeleted()
    {
        var ops = new RecordingOperations { InstalledDlls = ["a.dll"] };

        // The temp directory itself does not end in the required runtime folder names, so the
        // command line is a usage error before any unregister or delete happens.
        Assert.Equal((int)InstallExitCode.Usage, Execute(ops, "--uninstall", "--local-app-data", Path.GetTempPath()).Code);
        Assert.Empty(ops.Calls);
    }

    [Theory]
    [InlineData("")]
    [InlineData("--install|a.dll")]
    [InlineData("--install|a.dll|1.0|--force")]
    [InlineData("--install|a.dll|1.0|--allow-unsigned|x")]
    [InlineData("--setup|a.dll|1.0")]
    [InlineData("--install|a.dll|..")]
    [InlineData("--install|a.dll|a/b")]
    [InlineData("--install|a.dll|1.0 beta")]
    [InlineData("--uninstall|--bogus")]
    [InlineData("--uninstall|--self-delete|--self-delete")]
    [InlineData("--uninstall|--local-app-data")]
    [InlineData("--uninstall|--local-app-data|a|--local-app-data|b")]
    [InlineData("--uninstall|--local-app-data| ")]
    public void MalformedCommandLinesAreUsageErrors(string line)
    {
        var ops = new RecordingOperations();

        // Splitting on '|' with RemoveEmptyEntries turns the empty case into no arguments at all,
        // while the single space stays a whitespace-only argument.
        var (code, error) = Execute(ops, line.Split('|', StringSplitOptions.RemoveEmptyEntries));

        Assert.Equal((int)InstallExitCode.Usage, code);
        // Usage errors print the usage text after this fixed prefix.
        Assert.StartsWith("Usage: usage:", error);
        Assert.Empty(ops.Calls);
    }

    [Fact]
    public void TargetMustLieInsideTheCameraRoot()
    {
        var root = Path.Combine(Path.GetTempPath(), "pf");
        // Only a directory strictly inside the camera root qualifies. The root itself, a sibling
        // that shares its prefix, and a path that climbs out through '..' are refused.
        Assert.True(InstallPlan.IsWithinCameraRoot(root, Path.Combine(root, "LantaRix", "Camera", "1.0")));
        Assert.False(InstallPlan.IsWithinCameraRoot(root, Path.Combine(root, "LantaRix", "Camera")));
        Assert.False(InstallPlan.IsWithinCameraRoot(root, Path.Combine(root, "LantaRix", "Camera2", "1.0")));
        Assert.False(InstallPlan.IsWithinCameraRoot(root, Path.Combine(root, "LantaRix", "Camera", "..", "Other")));
    }

    [Fact]
    public void StaleVersionsAreEveryVersionDirectoryButTheKeptOne()
    {
        var root = Path.Combine(Path.GetTempPath(), "Camera");
        string[] existing = [Path.Combine(root, "1.0"), Path.Combine(root, "1.1") + Path.DirectorySeparatorChar, Path.Combine(root, "1.2-RC")];

        // The kept version matches regardless of case and a trailing separator is tolerated. The
        // stale entries come back as given, in input order.
        Assert.Equal(existing[..2], InstallPlan.StaleVersionDirectories(existing, "1.2-rc"));
        // A pre-release suffix is accepted, while a trailing dot or a plain word is not
        // version-shaped.
        Assert.True(InstallPlan.IsVersionShapedDirectoryName("1.2.3-beta.1"));
        Assert.False(InstallPlan.IsVersionShapedDirectoryName("backup"));
        Assert.False(InstallPlan.IsVersionShapedDirectoryName("1."));
    }

    [Fact]
    public void UserRuntimeDirMustEndInLantaRixCamera()
    {
        var temp = Path.GetTempPath();
        // The last two segments must name the runtime folder, compared regardless of case. A lone
        // last segment, a path ending in '..', and a drive root are refused.
        Assert.True(InstallPlan.IsSafeUserRuntimeDir(Path.Combine(temp, "lantarix", "camera") + Path.DirectorySeparatorChar));
        Assert.False(InstallPlan.IsSafeUserRuntimeDir(Path.Combine(temp, "Camera")));
        Assert.False(InstallPlan.IsSafeUserRuntimeDir(Path.Combine(temp, "LantaRix", "Camera", "..")));
        Assert.False(InstallPlan.IsSafeUserRuntimeDir(Path.GetPathRoot(temp)!));
    }

    [Fact]
    public void OnlyAPrefixedTempFolderMayDeleteItself()
    {
        var temp = Path.GetTempPath();
        // The helper folder must be a direct child of temp with the case-sensitive prefix. A
        // lower-case name, a nested folder, and a folder under a sibling of temp whose name merely
        // begins like the temp path are refused.
        Assert.True(InstallPlan.IsSelfDeletable(Path.Combine(temp, "LantaRixCameraUninstall-1") + Path.DirectorySeparatorChar, temp));
        Assert.False(InstallPlan.IsSelfDeletable(Path.Combine(temp, "lantarixcamerauninstall-1"), temp));
        Assert.False(InstallPlan.IsSelfDeletable(Path.Combine(temp, "LantaRixCameraUninstall-1", "sub"), temp));
        Assert.False(InstallPlan.IsSelfDeletable(Path.Combine(temp.TrimEnd(Path.DirectorySeparatorChar) + "2", "LantaRixCameraUninstall-1"), temp));
    }

    private sealed class RecordingExports(List<string> calls) : IDllExports
    {
        /// <summary>
        /// Register returns 5 and Unregister returns -1, so the test can see which result the
        /// registrar passes on.
        /// </summary>
        public int Register() { calls.Add("register"); return 5; }
        public int Unregister() { calls.Add("unregister"); return -1; }
    }

    [Fact]
    public void RegistrarUnregistersFirstAndReturnsTheRegisterResult()
    {
        var calls = new List<string>();

        // The unregister result is ignored and the register result is returned as is.
        Assert.Equal(5, ComRegistrar.RegisterViaExports(new RecordingExports(calls)));
        Assert.Equal(["unregister", "register"], calls);
    }
}
