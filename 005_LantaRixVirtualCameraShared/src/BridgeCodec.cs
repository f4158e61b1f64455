/*
 * Encodes and decodes the fixed little-endian binary layout of a shared bridge mapping: a main
 * header, resize transition records, per-buffer video headers and per-unit audio headers, each at
 * fixed offsets. Writers check the destination length and then write fields. The main-header
 * writers also validate the value first, and they write the magic word last and only on request.
 * Readers check the length first; the main-header reader also checks the identity fields and
 * validation before building a record. TryReadStableResizeTransition wraps the resize-record
 * reader in a read, copy, reread sequence check, using delegates the caller supplies.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// Stateless: every method works only on the spans or delegates passed in, so callers own the
/// memory and any synchronisation around it.
/// </summary>
internal static class BridgeCodec
{
    /// <summary>
    /// Writes 32 bytes: the sequence at 0 and the generation at 8. Width and height go as 16-bit
    /// values at 12 and 14, the three signed results at 16, 20 and 24, and the flags at 28. Nothing
    /// is cleared first, so any bytes from 32 up to ResizeTransitionBytes keep their old contents.
    /// </summary>
    public static void WriteResizeTransition(
        ResizeTransitionRecordV1 value,
        Span<byte> destination)
    {
        ArgumentNullException.ThrowIfNull(value);

        Require(destination, BridgeAbi.ResizeTransitionBytes);

        // The publication sequence goes first. TryReadStableResizeTransition compares this stored
        // copy against a separately read sequence, and treats 0 as unpublished.
        BinaryPrimitives.WriteUInt64LittleEndian(
            destination,
            value.PublicationSequence);

        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[8..],
            value.ResolutionGeneration);

        BinaryPrimitives.WriteUInt16LittleEndian(
            destination[12..],
            value.Width);

        BinaryPrimitives.WriteUInt16LittleEndian(
            destination[14..],
            value.Height);

        BinaryPrimitives.WriteInt32LittleEndian(
            destination[16..],
            value.DynamicQueryAcceptResult);

        BinaryPrimitives.WriteInt32LittleEndian(
            destination[20..],
            value.QueryAcceptResult);

        BinaryPrimitives.WriteInt32LittleEndian(
            destination[24..],
            value.SetMediaTypeResult);

        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[28..],
            (uint)value.Flags);
    }

    /// <summary>
    /// Mirror of WriteResizeTransition at the same offsets. The flags cast is unchecked, so bits
    /// not named in ResizeTransitionFlags come through unchanged.
    /// </summary>
    public static ResizeTransitionRecordV1 ReadResizeTransition(
        ReadOnlySpan<byte> source)
    {
        Require(source, BridgeAbi.ResizeTransitionBytes);

        return new ResizeTransitionRecordV1(
            BinaryPrimitives.ReadUInt64LittleEndian(source),
            BinaryPrimitives.ReadUInt32LittleEndian(source[8..]),
            BinaryPrimitives.ReadUInt16LittleEndian(source[12..]),
            BinaryPrimitives.ReadUInt16LittleEndian(source[14..]),
            BinaryPrimitives.ReadInt32LittleEndian(source[16..]),
            BinaryPrimitives.ReadInt32LittleEndian(source[20..]),
            BinaryPrimitives.ReadInt32LittleEndian(source[24..]),
            (ResizeTransitionFlags)BinaryPrimitives.ReadUInt32LittleEndian(source[28..]));
    }

    /// <summary>
    /// Reads one resize record without a lock by reading the sequence, copying the record, then
    /// reading the sequence again. It succeeds only when both reads give the same nonzero value and
    /// the copy carries that value. For example, reads of 7, copy 7, reread 7 succeed, while 7,
    /// copy 7, reread 8 fail because a new publication happened in between. A zero first read
    /// returns false without calling copyRecord. Any failure sets record to null, and the method
    /// never retries by itself.
    /// </summary>
    public static bool TryReadStableResizeTransition(
        Func<ulong> readSequence,
        Func<byte[]> copyRecord,
        out ResizeTransitionRecordV1? record)
    {
        ArgumentNullException.ThrowIfNull(readSequence);
        ArgumentNullException.ThrowIfNull(copyRecord);

        ulong first = readSequence();
        if (first == 0)
        {
            record = null;
            return false;
        }

        // A copy shorter than ResizeTransitionBytes, or a null array (which converts to an empty
        // span), throws InvalidDataException from Require instead of returning false.
        ResizeTransitionRecordV1 copied = ReadResizeTransition(copyRecord());
        ulong second = readSequence();
        // Equal sequence reads alone are not enough: the copied bytes must carry the same
        // sequence, so a copy holding a different record's sequence is rejected.
        if (first != second || second == 0 || copied.PublicationSequence != first)
        {
            record = null;
            return false;
        }

        record = copied;
        return true;
    }

    /// <summary>
    /// Reads all ResizeTransitionCount records from a full header. Record i starts at
    /// ResizeTransitionBase + i * ResizeTransitionBytes, so index 2 begins two record sizes past
    /// the base. No sequence or zero check is made, so unpublished or half-written slots come back
    /// exactly as read.
    /// </summary>
    public static ResizeTransitionRecordV1[] ReadResizeTransitions(
        ReadOnlySpan<byte> header)
    {
        Require(
            header,
            BridgeAbi.HeaderBytes);

        ResizeTransitionRecordV1[] transitions =
            new ResizeTransitionRecordV1[BridgeAbi.ResizeTransitionCount];

        for (int index = 0; index < transitions.Length; index++)
        {
            int offset = BridgeAbi.ResizeTransitionBase + index * BridgeAbi.ResizeTransitionBytes;
            transitions[index] = ReadResizeTransition(header[offset..]);
        }

        return transitions;
    }

    /// <summary>
    /// Full header write: producer fields, then all four consumer fields taken from value, then
    /// optionally the magic. Require and Validate run before any byte changes, so a rejected value
    /// leaves destination untouched.
    /// </summary>
    public static void WriteHeader(
        BridgeHeaderV2 value,
        Span<byte> destination,
        bool publishMagic)
    {
        ArgumentNullException.ThrowIfNull(value);
        Require(destination, BridgeAbi.HeaderBytes);
        Validate(value);

        WriteProducerFields(value, destination);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[BridgeAbi.ConsumerFpsOffset..], value.ConsumerFps);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[BridgeAbi.ConsumerActiveOffset..], value.ConsumerActive);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[BridgeAbi.ConsumerWidthOffset..], value.ConsumerWidth);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[BridgeAbi.ConsumerHeightOffset..], value.ConsumerHeight);
        PublishMagic(destination, publishMagic);
    }

    /// <summary>
    /// Same as WriteHeader, but skips the consumer fields. Whatever the consumer last stored at
    /// those offsets in destination survives, which depends on WriteProducerFields not clearing
    /// that range.
    /// </summary>
    public static void WriteHeaderPreservingConsumerState(
        BridgeHeaderV2 value,
        Span<byte> destination,
        bool publishMagic)
    {
        ArgumentNullException.ThrowIfNull(value);
        Require(destination, BridgeAbi.HeaderBytes);
        Validate(value);

        WriteProducerFields(value, destination);
        PublishMagic(destination, publishMagic);
    }

    /// <summary>
    /// Both writers call this last, so the magic is the final field written. Passing false lets a
    /// caller fill the header now and publish it in a separate call.
    /// </summary>
    private static void PublishMagic(
        Span<byte> destination,
        bool publishMagic)
    {
        if (publishMagic)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(destination,
                BridgeAbi.Magic);
        }
    }

    /// <summary>
    /// Clears bytes 0..172, 188..256 and 352..512 but never touches 172..188, where the consumer
    /// fields live, nor the resize records at 256..352. The first gap is what lets
    /// WriteHeaderPreservingConsumerState keep the consumer's values. The clear also zeroes the
    /// magic at offset 0, so the header is unrecognised until PublishMagic runs.
    /// </summary>
    private static void WriteProducerFields(
        BridgeHeaderV2 value,
        Span<byte> destination)
    {
        // Zeroing the reserved areas up to 512 keeps the unused bytes at zero. The resize records
        // at 256..352, which ReadResizeTransitions reads, are skipped, so a header write keeps them.
        destination[..BridgeAbi.ConsumerFpsOffset].Clear();
        // Starting this clear at ReservedAfterConsumerStateOffset rather than ConsumerFpsOffset is
        // what leaves the consumer fields alone. Widening either cleared range would erase data
        // the preserving writer must keep.
        destination[BridgeAbi.ReservedAfterConsumerStateOffset..BridgeAbi.ResizeTransitionBase].Clear();
        destination[BridgeAbi.ReservedAfterTransitionsOffset..BridgeAbi.HeaderBytes].Clear();

        // Version, header size and mapping size are fixed ABI constants, the same ones ReadHeader
        // demands at 4, 6 and 8. A header written here therefore passes that identity check once
        // its magic is set.
        BinaryPrimitives.WriteUInt16LittleEndian(destination[4..],
            BridgeAbi.Version);
        BinaryPrimitives.WriteUInt16LittleEndian(destination[6..],
            BridgeAbi.HeaderBytes);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[8..],
            BridgeAbi.MappingBytes);
        BinaryPrimitives.WriteInt32LittleEndian(destination[12..],
            value.SlotIndex);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[16..], BridgeAbi.VideoBufferCount);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[20..],
            BridgeAbi.MaxVideoPixels);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[24..],
            BridgeAbi.AudioUnitCount);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[28..],
            BridgeAbi.AudioFramesPerUnit);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[32..],
            BridgeAbi.AudioChannels);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[36..],
            BridgeAbi.AudioSampleRate);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[40..],
            BridgeAbi.AudioBitsPerSample);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[44..],
            1u);
        // Checked casts throw OverflowException for a negative value instead of writing a wrapped
        // unsigned number.
        BinaryPrimitives.WriteUInt32LittleEndian(destination[BridgeAbi.WidthOffset..],
            checked((uint)value.Width));
        BinaryPrimitives.WriteUInt32LittleEndian(destination[BridgeAbi.HeightOffset..],
            checked((uint)value.Height));
        BinaryPrimitives.WriteUInt32LittleEndian(destination[BridgeAbi.StrideOffset..],
            checked((uint)value.Stride));
        BinaryPrimitives.WriteUInt32LittleEndian(destination[BridgeAbi.FpsOffset..],
            checked((uint)value.FramesPerSecond));
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.ResolutionGenerationOffset..],
            value.ResolutionGeneration);
        BinaryPrimitives.WriteInt64LittleEndian(destination[72..],
            value.QpcFrequency);
        BinaryPrimitives.WriteInt64LittleEndian(destination[80..],
            value.EpochQpc);
        BinaryPrimitives.WriteInt64LittleEndian(destination[88..],
            value.EpochUnixMilliseconds);
        // Publication words, audio frame positions and counters are copied from value with no
        // checks, because Validate looks only at the canvas, timing, slot and activity fields.
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.VideoPublicationWordOffset..],
            value.VideoPublicationWord);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.AudioWriteFrameOffset..],
            value.AudioWriteFrame);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.AudioFloorFrameOffset..],
            value.AudioFloorFrame);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.AudioReadFrameOffset..],
            value.AudioReadFrame);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.SourceDropCountOffset..],
            value.SourceDropCount);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.ProducerOverrunCountOffset..],
            value.ProducerOverrunCount);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.TornReadCountOffset..],
            value.TornReadCount);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.FilterUnderrunCountOffset..],
            value.FilterUnderrunCount);
        BinaryPrimitives.WriteUInt64LittleEndian(destination[BridgeAbi.ProducerHeartbeatQpcOffset..],
            value.ProducerHeartbeatQpc);
        BinaryPrimitives.WriteUInt32LittleEndian(destination[BridgeAbi.ProducerActiveOffset..],
            value.ProducerActive);
    }

    /// <summary>
    /// Parses a full header and throws InvalidDataException unless the identity fields match and
    /// Validate passes. A stored width, height, stride or fps above int.MaxValue throws
    /// OverflowException from the checked cast before validation runs. Consumer fields and counters
    /// are returned as stored, without range checks.
    /// </summary>
    public static BridgeHeaderV2 ReadHeader(ReadOnlySpan<byte> source)
    {
        Require(source, BridgeAbi.HeaderBytes);

        // All four fixed fields (magic, version 2, size 512, and the mapping size at offset 8) must
        // match exactly, or the header is rejected before any other field is read.
        if (!(
            BinaryPrimitives.ReadUInt32LittleEndian(source)
                == BridgeAbi.Magic
            && BinaryPrimitives.ReadUInt16LittleEndian(source[4..])
                == BridgeAbi.Version
            && BinaryPrimitives.ReadUInt16LittleEndian(source[6..])
                == BridgeAbi.HeaderBytes
            && BinaryPrimitives.ReadUInt32LittleEndian(source[8..])
                == BridgeAbi.MappingBytes))
        {
            throw new InvalidDataException("Unknown bridge header.");
        }

        // Arguments follow the constructor's positional order and must line up field for field
        // with WriteProducerFields and the consumer offsets. Reordering either side swaps values
        // without any error.
        BridgeHeaderV2 header = new(
            BinaryPrimitives.ReadInt32LittleEndian(source[12..]),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.WidthOffset..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.HeightOffset..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.StrideOffset..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.FpsOffset..])),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.ResolutionGenerationOffset..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[72..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[80..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[88..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.VideoPublicationWordOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.AudioWriteFrameOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.AudioFloorFrameOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.AudioReadFrameOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.SourceDropCountOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.ProducerOverrunCountOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.TornReadCountOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.FilterUnderrunCountOffset..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[BridgeAbi.ProducerHeartbeatQpcOffset..]),
            BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.ProducerActiveOffset..]),
            BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.ConsumerFpsOffset..]),
            BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.ConsumerActiveOffset..]),
            BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.ConsumerWidthOffset..]),
            BinaryPrimitives.ReadUInt32LittleEndian(source[BridgeAbi.ConsumerHeightOffset..]));
        // Validation runs on the decoded value, so a header with correct identity fields but, say,
        // SlotIndex 3 or fps 25 is still rejected.
        Validate(header);

        return header;
    }

    /// <summary>
    /// Clears the first VideoHeaderBytes, then writes fields filling bytes 0 to 120 (flags end at
    /// 120). Any bytes from 120 up to VideoHeaderBytes are therefore zero rather than stale.
    /// </summary>
    public static void WriteVideoHeader(
        VideoBufferHeaderV1 value,
        Span<byte> destination)
    {
        ArgumentNullException.ThrowIfNull(value);

        Require(
            destination,
            BridgeAbi.VideoHeaderBytes);

        destination[..BridgeAbi.VideoHeaderBytes]
            .Clear();
        BinaryPrimitives.WriteUInt64LittleEndian(
            destination, value.BufferGeneration);
        BinaryPrimitives.WriteUInt64LittleEndian(
            destination[8..], value.ResolutionGeneration);
        BinaryPrimitives.WriteUInt64LittleEndian(
            destination[16..], value.PublicationToken);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[24..], value.RequestIdentity);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[32..], value.DeadlineQpc);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[40..], value.SourceMediaStart100ns);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[48..], value.CallbackQpc);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[56..], value.ProducerPublishedQpc);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[64..], value.MappingPublishedQpc);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[72..], value.OwnedSequence);
        BinaryPrimitives.WriteInt32LittleEndian(
            destination[80..], value.SlotIndex);
        // Checked casts throw OverflowException for a negative width, height, stride, fps or byte
        // count rather than storing a wrapped value.
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[84..], checked((uint)value.Width));
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[88..], checked((uint)value.Height));
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[92..], checked((uint)value.Stride));
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[96..], checked((uint)value.FramesPerSecond));
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[100..], checked((uint)value.ByteCount));
        // Enum values are stored as their raw uint bits, with no check that they are defined
        // members.
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[104..], (uint)value.PixelFormat);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[108..], (uint)value.AlphaMode);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[112..], (uint)value.Orientation);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[116..], (uint)value.Flags);
    }

    /// <summary>
    /// Reads the same offsets WriteVideoHeader writes. Unlike ReadHeader it makes no identity or
    /// range check, so a zeroed buffer decodes to an all-zero header. Unsigned fields above
    /// int.MaxValue throw OverflowException.
    /// </summary>
    public static VideoBufferHeaderV1 ReadVideoHeader(
        ReadOnlySpan<byte> source)
    {
        Require(
            source,
            BridgeAbi.VideoHeaderBytes);

        return new VideoBufferHeaderV1(
            BinaryPrimitives.ReadUInt64LittleEndian(source),
            BinaryPrimitives.ReadUInt64LittleEndian(source[8..]),
            BinaryPrimitives.ReadUInt64LittleEndian(source[16..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[24..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[32..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[40..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[48..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[56..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[64..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[72..]),
            BinaryPrimitives.ReadInt32LittleEndian(source[80..]),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[84..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[88..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[92..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[96..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[100..])),
            (BridgeVideoFormat)BinaryPrimitives.ReadUInt32LittleEndian(
                source[104..]),
            (BridgeAlphaMode)BinaryPrimitives.ReadUInt32LittleEndian(
                source[108..]),
            (BridgeOrientation)BinaryPrimitives.ReadUInt32LittleEndian(
                source[112..]),
            (BridgeVideoFlags)BinaryPrimitives.ReadUInt32LittleEndian(
                source[116..]));
    }

    /// <summary>
    /// Same pattern as the video header: clear AudioHeaderBytes, then write fields filling bytes 0
    /// to 48, with the flags last at 44.
    /// </summary>
    public static void WriteAudioHeader(
        AudioUnitHeaderV1 value,
        Span<byte> destination)
    {
        ArgumentNullException.ThrowIfNull(value);

        Require(
            destination,
            BridgeAbi.AudioHeaderBytes);

        destination[..BridgeAbi.AudioHeaderBytes].Clear();
        BinaryPrimitives.WriteUInt64LittleEndian(
            destination, value.UnitGeneration);
        BinaryPrimitives.WriteUInt64LittleEndian(
            destination[8..], value.AbsoluteStartFrame);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[16..], value.SourceMediaStart100ns);
        BinaryPrimitives.WriteInt64LittleEndian(
            destination[24..], value.PresentationTime100ns);
        BinaryPrimitives.WriteInt32LittleEndian(
            destination[32..], value.SlotIndex);
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[36..], checked((uint)value.FrameCount));
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[40..], checked((uint)value.SampleCount));
        BinaryPrimitives.WriteUInt32LittleEndian(
            destination[44..], (uint)value.Flags);
    }

    /// <summary>
    /// Inverse of WriteAudioHeader with no validation. Frame or sample counts above int.MaxValue
    /// throw OverflowException.
    /// </summary>
    public static AudioUnitHeaderV1 ReadAudioHeader(
        ReadOnlySpan<byte> source)
    {
        Require(
            source,
            BridgeAbi.AudioHeaderBytes);

        return new AudioUnitHeaderV1(
            BinaryPrimitives.ReadUInt64LittleEndian(source),
            BinaryPrimitives.ReadUInt64LittleEndian(source[8..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[16..]),
            BinaryPrimitives.ReadInt64LittleEndian(source[24..]),
            BinaryPrimitives.ReadInt32LittleEndian(source[32..]),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[36..])),
            checked((int)BinaryPrimitives.ReadUInt32LittleEndian(source[40..])),
            (BridgeAudioFlags)BinaryPrimitives.ReadUInt32LittleEndian(
                source[44..]));
    }

    /// <summary>
    /// Checks the canonical values. Slot must be 0, 1 or 2, and width and height must fall within
    /// the canvas limits. Stride must equal exactly Width * 4, so width 1920 needs stride 7680. Fps
    /// must be 30 or 60 and the generation nonzero. QPC frequency, epoch QPC and epoch milliseconds
    /// must be positive, and ProducerActive must be 0 or 1. Consumer fields and counters are not
    /// checked. Because the conditions short-circuit, the checked stride product is computed only
    /// once width is already in range.
    /// </summary>
    private static void Validate(BridgeHeaderV2 value)
    {
        bool invalid =
            value.SlotIndex is < 0 or >= 3
            || value.Width is < BridgeAbi.MinCanvasPx
                or > BridgeAbi.MaxCanvasPx
            || value.Height is < BridgeAbi.MinCanvasPx
                or > BridgeAbi.MaxCanvasPx
            || value.Stride != checked(value.Width * 4)
            || value.FramesPerSecond is not
                (30 or 60)
            || value.ResolutionGeneration == 0
            || value.QpcFrequency <= 0
            || value.EpochQpc <= 0
            || value.EpochUnixMilliseconds <= 0
            || value.ProducerActive
                is not (
                    0
                    or 1);

        if (invalid)
        {
            throw new InvalidDataException(
                "Bridge header contains invalid canonical values.");
        }
    }

    /// <summary>
    /// Read-side size check: shorter input counts as bad data and throws InvalidDataException.
    /// Longer input is allowed, and only its prefix is read.
    /// </summary>
    private static void Require(ReadOnlySpan<byte> source, int size)
    {
        if (source.Length < size)
        {
            throw new InvalidDataException(
                $"Bridge value requires {size} bytes.");
        }
    }

    /// <summary>
    /// Write-side twin: a destination that is too small is a caller error, so it throws
    /// ArgumentException naming destination. Larger spans are accepted.
    /// </summary>
    private static void Require(Span<byte> destination, int size)
    {
        if (destination.Length < size)
        {
            throw new ArgumentException(
                $"Bridge value requires {size} bytes.",
                nameof(destination));
        }
    }
}
