/*
 * Exercises the shared camera bridge contract: the binary codec for the mapped header, video,
 * audio and resize-transition records, the mapping layout constants, the aligned atomic accessors,
 * the named-pipe line server, slot-state JSON, filter registration reading and the signer subject
 * check. Most codec tests start from one canonical header written with the magic published. They
 * then mutate bytes or re-read them, so each assertion isolates a single rule of ReadHeader or
 * WriteHeader. The pipe test starts a real server on a fresh name and talks to it over separate
 * client connections. The registration tests read from an in-memory stub registry.
 */
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using LantaRix.VirtualCamera.Shared;
using LantaRix.VirtualCamera.Shared.Pipe;
using LantaRixServer.Shared;

namespace Tests;

public class CameraSharedTests
{
    /// <summary>
    /// Canonical header for every codec test; it must pass WriteHeader's own validation, since the
    /// refusal tests change only one field or a few bytes and rely on everything else being valid.
    /// </summary>
    private static readonly BridgeHeaderV2 Header = new(
        1, 1920, 1080, 7680, 60, 5, 10_000_000, 123, 1_700_000_000_000,
        7, 8, 9, 10, 11, 12, 13, 14, 15, 1, 30, 1, 1280, 720);

    /// <summary>
    /// Record with all four step flags set, so ToReport on it gives an accepted, committed report;
    /// the report tests derive their variants from it with with-expressions.
    /// </summary>
    private static readonly ResizeTransitionRecordV1 Transition = new(
        42, 3, 1280, 720, 0, -5, 0,
        ResizeTransitionFlags.DynamicQueryInvoked | ResizeTransitionFlags.SetMediaTypeInvoked
        | ResizeTransitionFlags.Accepted | ResizeTransitionFlags.Committed);

    /// <summary>
    /// Returns a fresh header-sized buffer on each call, so tests that corrupt bytes never share
    /// state.
    /// </summary>
    private static byte[] WrittenHeader()
    {
        var buffer = new byte[BridgeAbi.HeaderBytes];
        BridgeCodec.WriteHeader(Header, buffer, publishMagic: true);
        return buffer;
    }

    /// <summary>
    /// Record equality compares every field, so any field the codec loses or reorders fails this
    /// test.
    /// </summary>
    [Fact]
    public void HeaderRoundTrips() => Assert.Equal(Header, BridgeCodec.ReadHeader(WrittenHeader()));

    [Fact]
    public void ReadHeaderRefusesAnUnpublishedOrWrongMagic()
    {
        // Writing without the magic leaves a header that is not yet published, so ReadHeader must
        // throw rather than return its fields.
        var unpublished = new byte[BridgeAbi.HeaderBytes];
        BridgeCodec.WriteHeader(Header, unpublished, publishMagic: false);
        Assert.Throws<InvalidDataException>(() => BridgeCodec.ReadHeader(unpublished));

        var wrongMagic = WrittenHeader();
        // Flipping every bit of the first byte corrupts the magic while every other field stays
        // valid.
        wrongMagic[0] ^= 0xFF;
        Assert.Throws<InvalidDataException>(() => BridgeCodec.ReadHeader(wrongMagic));
    }

    [Theory]
    [InlineData(12, 3u)]
    [InlineData(48, 15u)]
    [InlineData(52, 4097u)]
    [InlineData(56, 7681u)]
    [InlineData(60, 25u)]
    [InlineData(64, 0u)]
    public void ReadHeaderRefusesInvalidCanonicalValues(int offset, uint value)
    {
        // Each case overwrites four bytes at the given offset with a value ReadHeader must reject;
        // the other fields stay canonical, so only that value can cause the throw.
        var buffer = WrittenHeader();
        BitConverter.TryWriteBytes(buffer.AsSpan(offset), value);
        // Writing 0u clears only four bytes, and this case needs all eight bytes from this offset
        // zeroed, so 0UL is written over them.
        if (offset == 64)
        {
            BitConverter.TryWriteBytes(buffer.AsSpan(offset), 0UL);
        }

        Assert.Throws<InvalidDataException>(() => BridgeCodec.ReadHeader(buffer));
    }

    [Fact]
    public void WriteHeaderRefusesAnInvalidHeaderBeforeWriting()
    {
        var buffer = new byte[BridgeAbi.HeaderBytes];
        // FramesPerSecond 25 is refused, and the buffer left all zeros shows that validation runs
        // before any byte is written.
        Assert.Throws<InvalidDataException>(() => BridgeCodec.WriteHeader(Header with { FramesPerSecond = 25 }, buffer, true));
        Assert.All(buffer, value => Assert.Equal(0, value));
    }

    [Fact]
    public void OnlyThePreservingWriteKeepsTheConsumerFields()
    {
        var buffer = WrittenHeader();
        // Zeroes every consumer field and changes AudioWriteFrame, so the two writes below can be
        // told apart by which values survive.
        var producerOnly = Header with { ConsumerFps = 0, ConsumerActive = 0, ConsumerWidth = 0, ConsumerHeight = 0, AudioWriteFrame = 99 };

        // The preserving write takes the consumer fields from the bytes already in the buffer and
        // everything else from producerOnly, so the read-back equals the original header with only
        // AudioWriteFrame changed.
        BridgeCodec.WriteHeaderPreservingConsumerState(producerOnly, buffer, publishMagic: true);
        Assert.Equal(Header with { AudioWriteFrame = 99 }, BridgeCodec.ReadHeader(buffer));

        // The plain write stores the consumer fields as given, here all zeros.
        BridgeCodec.WriteHeader(producerOnly, buffer, publishMagic: true);
        Assert.Equal(producerOnly, BridgeCodec.ReadHeader(buffer));
    }

    [Fact]
    public void ResizeTransitionsRoundTripAndAHeaderWriteKeepsThem()
    {
        var buffer = WrittenHeader();
        // Writes into the second record slot, one record length past the base, and leaves slot
        // zero untouched.
        BridgeCodec.WriteResizeTransition(Transition, buffer.AsSpan(BridgeAbi.ResizeTransitionBase + BridgeAbi.ResizeTransitionBytes));

        var transitions = BridgeCodec.ReadResizeTransitions(buffer);
        // Slot zero was never written, so its sequence is still zero.
        Assert.Equal(0UL, transitions[0].PublicationSequence);
        Assert.Equal(Transition, transitions[1]);

        // Rewriting the header must leave the transition area alone, so the records read
        // afterwards equal those read before.
        BridgeCodec.WriteHeader(Header, buffer, publishMagic: true);
        Assert.Equal(transitions, BridgeCodec.ReadResizeTransitions(buffer));
    }

    [Fact]
    public void VideoAndAudioHeadersRoundTrip()
    {
        var video = new VideoBufferHeaderV1(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 2, 1920, 1080, 7680, 30, 8_294_400,
            BridgeVideoFormat.Bgra8, BridgeAlphaMode.Straight, BridgeOrientation.BottomUp, BridgeVideoFlags.Discontinuity);
        // The buffer is exactly the ABI record size, so any write past it would throw instead of
        // passing silently.
        var videoBytes = new byte[BridgeAbi.VideoHeaderBytes];
        BridgeCodec.WriteVideoHeader(video, videoBytes);
        Assert.Equal(video, BridgeCodec.ReadVideoHeader(videoBytes));

        var audio = new AudioUnitHeaderV1(1, 480, 100, 200, 0, 480, 960, BridgeAudioFlags.SourceDrop | BridgeAudioFlags.ProducerOverrun);
        var audioBytes = new byte[BridgeAbi.AudioHeaderBytes];
        BridgeCodec.WriteAudioHeader(audio, audioBytes);
        Assert.Equal(audio, BridgeCodec.ReadAudioHeader(audioBytes));
    }

    [Fact]
    public void StableResizeReadNeedsAPublishedUntornRecord()
    {
        var bytes = new byte[BridgeAbi.ResizeTransitionBytes];
        BridgeCodec.WriteResizeTransition(Transition, bytes);

        var copied = false;
        // A sequence of zero means the record is unpublished. The false result, with copied still
        // false, shows that the copy is skipped entirely and the out value is null.
        Assert.False(BridgeCodec.TryReadStableResizeTransition(() => 0, () => { copied = true; return bytes; }, out var none));
        Assert.False(copied);
        Assert.Null(none);

        // The sequence reads return 42 and then 43, as if a writer republished during the copy, so
        // the copy is treated as torn and refused.
        var sequences = new Queue<ulong>([42, 43]);
        Assert.False(BridgeCodec.TryReadStableResizeTransition(sequences.Dequeue, () => bytes, out var torn));
        Assert.Null(torn);

        // Both sequence reads agree on a nonzero value, so the copied bytes are decoded and
        // returned.
        Assert.True(BridgeCodec.TryReadStableResizeTransition(() => 42, () => bytes, out var stable));
        Assert.Equal(Transition, stable);
    }

    [Fact]
    public void ResizeReportSeparatesAcceptanceCommitAndStickyFailure()
    {
        // With all flags set and a zero dynamic query result, the report is accepted and
        // committed; DynamicQueryAcceptResult reads 0 while QueryAcceptResult stays null.
        var committed = Transition.ToReport(1);
        Assert.True(committed.Accepted);
        Assert.True(committed.Committed);
        Assert.Equal(0, committed.DynamicQueryAcceptResult);
        Assert.Null(committed.QueryAcceptResult);

        // StickyFailure keeps Accepted true but clears Committed, even though the Committed flag
        // is still set.
        var sticky = (Transition with { Flags = Transition.Flags | ResizeTransitionFlags.StickyFailure }).ToReport(1);
        Assert.True(sticky.Accepted);
        Assert.False(sticky.Committed);
        Assert.True(sticky.StickyFailure);

        // A nonzero dynamic query result makes the report refused and uncommitted despite the
        // Accepted and Committed flags.
        var refused = (Transition with { DynamicQueryAcceptResult = 1 }).ToReport(1);
        Assert.False(refused.Accepted);
        Assert.False(refused.Committed);

        // Without the invoked flags, all three results are null and Accepted is false, so the
        // Accepted flag alone is not enough.
        var notInvoked = (Transition with { Flags = ResizeTransitionFlags.Accepted | ResizeTransitionFlags.Committed }).ToReport(2);
        Assert.Equal((null, null, null, false), (notInvoked.DynamicQueryAcceptResult, notInvoked.QueryAcceptResult, notInvoked.SetMediaTypeResult, notInvoked.Accepted));
    }

    [Fact]
    public void MappingLayoutHoldsTogether()
    {
        // Valid unit indexes run from 0 to AudioUnitCount - 1, and the neighbours on both sides of
        // that range throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => BridgeAbi.AudioUnitBase(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => BridgeAbi.AudioUnitBase(BridgeAbi.AudioUnitCount));
        // The last audio unit ends exactly at MappingBytes, so the units fill the end of the
        // mapping with no slack after them.
        Assert.Equal(BridgeAbi.MappingBytes, BridgeAbi.AudioUnitBase(BridgeAbi.AudioUnitCount - 1) + BridgeAbi.AudioUnitStride);
        // Every 64-bit atomic field must sit on an 8-byte boundary for the accessors to accept its
        // offset.
        Assert.All(BridgeAbi.Atomic64Offsets, offset => Assert.Equal(0, offset % 8));
    }

    [Fact]
    public void AtomicsReadWhatWasWrittenAndExchangeReturnsTheOldValue()
    {
        // Backing the span with 64 ulongs gives 512 bytes on an 8-byte aligned base, so ABI
        // offsets that are multiples of 8 are really aligned in memory.
        var memory = MemoryMarshal.AsBytes(new ulong[64].AsSpan());

        BridgeAtomics.WriteUInt64Release(memory, BridgeAbi.AudioWriteFrameOffset, 123_456_789_012);
        BridgeAtomics.WriteUInt32Release(memory, BridgeAbi.ConsumerFpsOffset, 60);

        Assert.Equal(123_456_789_012UL, BridgeAtomics.ReadUInt64Acquire(memory, BridgeAbi.AudioWriteFrameOffset));
        Assert.Equal(60u, BridgeAtomics.ReadUInt32Acquire(memory, BridgeAbi.ConsumerFpsOffset));
        // Exchange returns the previous value and stores the new one, which the following read
        // confirms.
        Assert.Equal(123_456_789_012UL, BridgeAtomics.ExchangeUInt64FullFence(memory, BridgeAbi.AudioWriteFrameOffset, 7));
        Assert.Equal(7UL, BridgeAtomics.ReadUInt64Acquire(memory, BridgeAbi.AudioWriteFrameOffset));
    }

    [Fact]
    public void AtomicsRefuseMisalignedAndOutOfRangeOffsets()
    {
        // This is a 16-byte buffer. Offsets 4 and 2 are misaligned for their widths, 16 is past
        // the end, -4 is negative and the empty span has no room at all.
        var memory = new ulong[2];
        Assert.Throws<ArgumentException>(() => BridgeAtomics.ReadUInt64Acquire(MemoryMarshal.AsBytes(memory.AsSpan()), 4));
        Assert.Throws<ArgumentException>(() => BridgeAtomics.WriteUInt32Release(MemoryMarshal.AsBytes(memory.AsSpan()), 2, 1));
        Assert.Throws<ArgumentException>(() => BridgeAtomics.ExchangeUInt64FullFence(MemoryMarshal.AsBytes(memory.AsSpan()), 16, 1));
        Assert.Throws<ArgumentException>(() => BridgeAtomics.ReadUInt32Acquire(MemoryMarshal.AsBytes(memory.AsSpan()), -4));
        Assert.Throws<ArgumentException>(() => BridgeAtomics.ReadUInt64Acquire(Span<byte>.Empty, 0));
    }

    private static async Task<string> ExchangeAsync(string pipeName, byte[] request)
    {
        // CurrentUserOnly makes the client refuse a pipe owned by another user.
        await using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        await client.ConnectAsync(5000);
        await client.WriteAsync(request);
        using var reader = new StreamReader(client);
        // Reading to the end finishes only when the server closes the connection, so this also
        // checks that the server answers once and hangs up. The timeout keeps a stuck server from
        // stalling the test.
        return await reader.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task PipeServerAnswersOneLinePerConnection()
    {
        // A fresh name for each run keeps any other server from answering these requests.
        var pipeName = "LantaRixCamera.test." + Guid.NewGuid().ToString("N");
        using var stop = new CancellationTokenSource();
        // The handler echoes each line, or throws for "fail" so that the server's error path can
        // be observed.
        var server = new CameraPipeServer(
            (line, _) => line == "fail" ? throw new InvalidOperationException("boom") : Task.FromResult("echo:" + line),
            pipeName,
            retryDelay: TimeSpan.FromMilliseconds(50));
        // Not awaited here; the server keeps accepting connections until the token is cancelled.
        var serving = server.RunAsync(stop.Token);

        // The request's CRLF is stripped before the handler sees the line, and the reply ends with
        // a single LF.
        Assert.Equal("echo:first\n", await ExchangeAsync(pipeName, Encoding.UTF8.GetBytes("first\r\n")));
        Assert.Equal("echo:again\n", await ExchangeAsync(pipeName, Encoding.UTF8.GetBytes("again\n")));
        // A handler exception becomes a JSON error object carrying the exception's message.
        Assert.Equal("{\"ok\":false,\"error\":\"boom\"}\n", await ExchangeAsync(pipeName, Encoding.UTF8.GetBytes("fail\n")));
        // 4097 bytes with no newline exceed the line limit, and the server answers with its own
        // error object.
        Assert.Equal("{\"ok\":false,\"error\":\"line too long\"}\n", await ExchangeAsync(pipeName, new byte[4097].Select(_ => (byte)'a').ToArray()));

        stop.Cancel();
        // After cancellation, RunAsync must finish on its own within five seconds.
        await serving.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void SlotStatesTravelAsCamelCaseNames()
    {
        // PipeProtocol.Json writes enum states as camelCase strings and refuses their numeric
        // form.
        Assert.Contains("\"state\":\"running\"", JsonSerializer.Serialize(new CameraSlotStatus { State = CameraSlotState.Running }, PipeProtocol.Json));
        Assert.Equal(CameraSlotState.Stopping, JsonSerializer.Deserialize<CameraSlotState>("\"stopping\"", PipeProtocol.Json));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<CameraSlotState>("2", PipeProtocol.Json));
    }

    private sealed class RegistryStub : IRegistryView
    {
        /// <summary>
        /// Both collections ignore case, as registry key paths do.
        /// </summary>
        public Dictionary<string, string> Values { get; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Keys { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing value reads as an empty string.
        /// </summary>
        public string ReadDefaultValue(string keyPath) => Values.GetValueOrDefault(keyPath, "");
        public bool KeyExists(string keyPath) => Keys.Contains(keyPath);
    }

    /// <summary>
    /// Builds a registry in which every camera CLSID has its InprocServer32 default value set to
    /// dllPath and its category Instance key present.
    /// </summary>
    private static RegistryStub RegisteredAt(string dllPath)
    {
        var registry = new RegistryStub();
        foreach (var clsid in CameraNames.Clsids)
        {
            registry.Values[$"SOFTWARE\\Classes\\CLSID\\{clsid:B}\\InprocServer32"] = dllPath;
            registry.Keys.Add($"SOFTWARE\\Classes\\CLSID\\{{860BB310-5D01-11D0-BD3B-00A0C911CE86}}\\Instance\\{clsid:B}");
        }

        return registry;
    }

    [Fact]
    public void FilterRegistrationProvesEveryCameraPointsAtTheDll()
    {
        var dll = Path.Combine(Path.GetTempPath(), "Camera", "1.0", "LantaRix.VirtualCamera.dll");
        var elsewhere = Path.Combine(Path.GetTempPath(), "Other", "LantaRix.VirtualCamera.dll");

        // A fully populated registry yields the DLL path and a complete flag.
        var complete = FilterRegistration.Read(RegisteredAt(dll));
        Assert.Equal(new FilterRegistrationState(dll, true), complete);
        // The path comparison ignores case, so the upper-cased path still matches.
        Assert.True(FilterRegistration.IsRegisteredAt(complete, dll.ToUpperInvariant()));
        Assert.False(FilterRegistration.IsRegisteredAt(complete, elsewhere));

        var split = RegisteredAt(dll);
        // Pointing just one camera elsewhere is enough to fail the check for the DLL.
        split.Values[$"SOFTWARE\\Classes\\CLSID\\{CameraNames.Clsids[2]:B}\\InprocServer32"] = elsewhere;
        Assert.False(FilterRegistration.IsRegisteredAt(FilterRegistration.Read(split), dll));

        var noCategory = RegisteredAt(dll);
        // Removing one camera's category key keeps the path but marks the registration incomplete.
        noCategory.Keys.Remove(FilterRegistration.CategoryInstanceKey(FilterRegistration.VideoInputDeviceCategory, CameraNames.Clsids[0]));
        Assert.Equal(new FilterRegistrationState(dll, false), FilterRegistration.Read(noCategory));

        // An empty registry yields no path at all.
        Assert.Equal(new FilterRegistrationState(null, false), FilterRegistration.Read(new RegistryStub()));
    }

    [Theory]
    [InlineData("CN=CM-LorvaLio, O=LantaRix, C=DE", true)]
    [InlineData("CN=cm-lorvalio", false)]
    [InlineData("CN=Someone Else", false)]
    [InlineData("CN=Someone Else, OU=CM-LorvaLio, O=CM-LorvaLio", false)]
    [InlineData("CN=CM-LorvaLio Imitation", false)]
    public void TrustedSubjectNeedsThePinnedFragment(string subject, bool trusted)
        => Assert.Equal(trusted, AuthenticodeVerifier.IsTrustedSubject(subject));
}
