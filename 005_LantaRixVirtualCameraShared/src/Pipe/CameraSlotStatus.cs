/*
 * Holds the reported status of one camera slot: its state (Stopped by default), an optional reason
 * and frame size, the consumer's frame rate, and whether a consumer is connected.
 */
namespace LantaRix.VirtualCamera.Shared.Pipe;

public sealed class CameraSlotStatus
{
    public int Slot { get; set; }
    public CameraSlotState State { get; set; } = CameraSlotState.Stopped;
    public string? Reason { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public int? ConsumerFps { get; set; }
    public bool ConsumerConnected { get; set; }
}
