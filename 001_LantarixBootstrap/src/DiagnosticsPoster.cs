using System.Net.Http.Json;

namespace Lantarix.Bootstrap;

/// <summary>
/// Sends an update failure report to the backend, which reads it as its UpdateFailureDto.
/// </summary>
public static class DiagnosticsPoster
{
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>POSTs the payload as JSON; a status other than success throws.</summary>
    public static async Task PostAsync(UpdateFailurePayload payload, string backendBaseUrl, CancellationToken ct)
    {
        using var response = await Client.PostAsJsonAsync(
            backendBaseUrl.TrimEnd('/') + "/api/diagnostics/update-failure", payload, ct);
        response.EnsureSuccessStatusCode();
    }
}
