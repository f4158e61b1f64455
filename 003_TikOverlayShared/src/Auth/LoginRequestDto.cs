/*
 * Defines the login request a client sends and the session status returned for it. The status
 * bundles whether a session is active, entitlements, a conflicting device name, user identity, the
 * active profile and subscription usage.
 */
using System;
using TikOverlay.Shared.Profiles;

namespace TikOverlay.Shared.Auth
{
    public class LoginRequestDto
    {
        /// <summary>
        /// Marked required, so every object initializer must set this and ClientVersion; the other
        /// request fields may stay unset.
        /// </summary>
        public required string EntraToken { get; set; }
        public string? DeviceName { get; set; }
        public required string ClientVersion { get; set; }
        public bool ForceSession { get; set; }
        public string? Language { get; set; }
    }

    public class SessionStatusDto
    {
        public bool Active { get; set; }
        public EntitlementDto? Entitlements { get; set; }
        public string? ConflictDeviceName { get; set; }
        // User-Informationen
        public string? DisplayName { get; set; }
        public string? Email { get; set; }
        public string? UserId { get; set; }
        public Guid? ActiveProfileId { get; set; }
        
        public TikOverlay.Shared.Subscriptions.SubscriptionSummaryDto? Subscription { get; set; }
        public TikOverlay.Shared.Subscriptions.EntitlementUsageDto? Usage { get; set; }
    }
}
