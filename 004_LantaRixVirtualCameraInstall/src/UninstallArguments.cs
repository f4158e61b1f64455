namespace LantaRix.VirtualCamera.Install;

/// <summary>The uninstall helper's validated command line: <c>--uninstall
/// [--local-app-data &lt;path&gt;] [--self-delete]</c>. The per-user runtime directory is an
/// operator/environment-supplied input.</summary>
public sealed record UninstallArguments(string? LocalAppDataPath, bool SelfDelete)
{
    /// <summary>Parses the command line into uninstall arguments; returns <c>null</c> for malformed
    /// or duplicate flag combinations.</summary>
    public static UninstallArguments? Parse(string[] args)
    {
        if (args.Length == 0 || !string.Equals(args[0], "--uninstall", StringComparison.Ordinal))
        {
            return null;
        }

        string? localAppDataPath = null;
        var selfDelete = false;
        var index = 1;
        while (index < args.Length)
        {
            switch (args[index])
            {
                case "--local-app-data":
                    // The path is the flag's dedicated token: a value that begins with "--" is
                    // legitimate, and a missing value is always malformed.
                    if (localAppDataPath is not null || index + 1 >= args.Length)
                    {
                        return null;
                    }

                    // The next token is always taken as the value, even if it looks like a flag.
                    localAppDataPath = args[index + 1];
                    index += 2;
                    break;
                case "--self-delete":
                    if (selfDelete)
                    {
                        return null;
                    }

                    selfDelete = true;
                    // Flags may come in any order; any unknown token returns null rather than
                    // being ignored.
                    index++;
                    break;
                default:
                    return null;
            }
        }

        // An empty or whitespace-only path is rejected here; whether the path itself is safe is
        // checked later by IsSafeUserRuntimeDir.
        if (localAppDataPath is not null && string.IsNullOrWhiteSpace(localAppDataPath))
        {
            return null;
        }

        return new UninstallArguments(localAppDataPath, selfDelete);
    }
}
