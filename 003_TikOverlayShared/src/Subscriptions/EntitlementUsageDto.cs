/*
 * Current storage and profile usage, each paired with its plan maximum.
 */
namespace TikOverlay.Shared.Subscriptions;

public class EntitlementUsageDto
{
    public long StorageBytesUsed { get; set; }
    public long StorageBytesMax { get; set; }
    public int ProfileCount { get; set; }
    public int ProfileMax { get; set; }
}
