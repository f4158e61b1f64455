using System.Text.Json;

namespace Lantarix.Bootstrap;

/// <summary>
/// Reads the user's settings.json in the app's data folder under LocalApplicationData.
/// </summary>
public static class SettingsReader
{
    private const string DefaultChannel = "stable";

    /// <summary>
    /// The app's data folder, created where it is missing; the settings, the failure marker and
    /// the log live here.
    /// </summary>
    public static string DataDirectory
        => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "Lantarix")).FullName;

    private static string SettingsPath => Path.Combine(DataDirectory, "settings.json");

    /// <summary>
    /// The channel the settings name, or "stable" when they name none or cannot be read, because
    /// the caller reads it outside any try.
    /// </summary>
    public static string ReadChannel()
    {
        try
        {
            var channel = Load().Channel;
            return string.IsNullOrWhiteSpace(channel) ? DefaultChannel : channel;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return DefaultChannel;
        }
    }

    /// <summary>
    /// The stored install id; where none is stored, a new one is stored first, so every report of
    /// one install carries the same id.
    /// </summary>
    public static string ReadInstallId()
    {
        var settings = Load();
        if (!string.IsNullOrWhiteSpace(settings.InstallId))
        {
            return settings.InstallId;
        }

        var installId = Guid.NewGuid().ToString();
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings with { InstallId = installId }));
        return installId;
    }

    private static UserSettings Load()
        => File.Exists(SettingsPath)
            ? JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(SettingsPath)) ?? new UserSettings()
            : new UserSettings();

    private sealed record UserSettings(string? Channel = null, string? InstallId = null);
}
