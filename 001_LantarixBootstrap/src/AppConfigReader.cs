using System.Text.Json;

namespace Lantarix.Bootstrap;

/// <summary>
/// Reads the configuration file shipped beside the program, appsettings.json.
/// </summary>
public static class AppConfigReader
{
    /// <summary>
    /// Throws when the file or its BackendBaseUrl is missing; the caller reads it inside its try.
    /// </summary>
    public static string ReadBackendBaseUrl()
    {
        using var document = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
        var url = document.RootElement.TryGetProperty("BackendBaseUrl", out var value) ? value.GetString() : null;
        return string.IsNullOrWhiteSpace(url)
            ? throw new InvalidOperationException("BackendBaseUrl is missing from appsettings.json.")
            : url;
    }
}
