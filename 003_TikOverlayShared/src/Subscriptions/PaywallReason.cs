/*
 * Holds string codes naming why a paywall applies: limits on profiles, overlays, reactions,
 * storage and uploads, Pro-only features, and an expired token. As consts, the values are compiled
 * into each caller.
 */
namespace TikOverlay.Shared.Subscriptions
{
    public static class PaywallReason
    {
        public const string ProfileLimit         = "profile-limit";
        public const string OverlayLimit         = "overlay-limit";
        public const string ReactionLimit        = "reaction-limit";
        /// <summary>
        /// Feature codes share the "pro-feature:" prefix followed by the feature name.
        /// </summary>
        public const string ProFeatureMultiInstance = "pro-feature:multi_instance";
        public const string ProFeatureTtsProvider   = "pro-feature:tts-provider";
        public const string StorageLimit         = "storage-limit";
        public const string UploadLimit          = "upload-limit";
        public const string TokenExpired         = "token-expired";
    }
}
