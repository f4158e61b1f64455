namespace Lantarix.Bootstrap;

/// <summary>
/// Appends warnings to bootstrap.log in the app's data folder.
/// </summary>
public static class BootstrapLog
{
    public static void Warn(string code) => Warn(code, null);

    /// <summary>Never throws: it is called from catch blocks whose method must still return Launch.</summary>
    public static void Warn(string code, Exception? exception)
    {
        try
        {
            var line = $"{DateTimeOffset.UtcNow:O} WARN {code}"
                + (exception is null ? "" : $" {exception.GetType().Name}: {exception.Message}");
            File.AppendAllText(Path.Combine(SettingsReader.DataDirectory, "bootstrap.log"), line + Environment.NewLine);
        }
        catch
        {
            // Logging is best-effort.
        }
    }
}
