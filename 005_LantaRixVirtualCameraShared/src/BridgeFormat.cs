/*
 * Declares the numeric codes shared by both sides of a frame bridge: the BGRA8 pixel format,
 * straight alpha, bottom-up row order, and flag bits for video frames, audio blocks and resize
 * transitions.
 */
namespace LantaRix.VirtualCamera.Shared;

internal enum BridgeVideoFormat : uint {
    Bgra8 = 1
}

internal enum BridgeAlphaMode : uint {
    Straight = 2
}

internal enum BridgeOrientation : uint {
    BottomUp = 2
}

/// <summary>
/// Each value is a distinct power of two, so several flags can be combined in one field.
/// </summary>
[Flags]
internal enum BridgeVideoFlags : uint {
    None = 0,
    Discontinuity = 1 << 0
}

[Flags]
internal enum BridgeAudioFlags : uint {
    None = 0,
    Discontinuity = 1 << 0,
    SourceDrop = 1 << 1,
    ProducerOverrun = 1 << 2
}

[Flags]
internal enum ResizeTransitionFlags : uint {
    None = 0,
    DynamicQueryInvoked = 1 << 0,
    QueryAcceptInvoked = 1 << 1,
    SetMediaTypeInvoked = 1 << 2,
    Accepted = 1 << 3,
    Committed = 1 << 4,
    StickyFailure = 1 << 5
}
