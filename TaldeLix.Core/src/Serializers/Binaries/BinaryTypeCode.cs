/*
 * Defines the one-byte type tags of the binary format and helpers for two compact encodings.
 * FixStr codes carry a UTF-8 string length of 0 to 31 bytes in the tag itself. Tiny-int codes
 * carry an integer from -16 to 47.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Type code constants for binary serialization.
/// </summary>
internal static class BinaryTypeCode
{
    /// <summary>
    /// Codes 0x00 to 0x21 lie below both the FixStr range and the tiny-int range, so IsFixStr and
    /// IsTinyInt return false for all of them.
    /// </summary>
    public const byte Null = 0x00;
    public const byte True = 0x01;
    public const byte False = 0x02;
    public const byte Int8 = 0x03;
    public const byte UInt8 = 0x04;
    public const byte Int16 = 0x05;
    public const byte UInt16 = 0x06;
    public const byte Int32 = 0x07;
    public const byte UInt32 = 0x08;
    public const byte Int64 = 0x09;
    public const byte UInt64 = 0x0A;
    public const byte Float32 = 0x0B;
    public const byte Float64 = 0x0C;
    public const byte Decimal = 0x0D;
    public const byte Char = 0x0E;
    public const byte String = 0x10;
    public const byte StringInterned = 0x11;
    public const byte StringEmpty = 0x12;
    public const byte StringInternNew = 0x13;
    public const byte DateTime = 0x14;
    public const byte DateTimeOffset = 0x15;
    public const byte TimeSpan = 0x16;
    public const byte Guid = 0x17;
    public const byte Enum = 0x18;
    public const byte Object = 0x19;
    public const byte ObjectEnd = 0x1A;
    public const byte ObjectRef = 0x1B;
    public const byte Array = 0x1C;
    public const byte Dictionary = 0x1D;
    public const byte ByteArray = 0x1E;
    public const byte MetadataHeader = 0x20;
    public const byte NoMetadataHeader = 0x21;

    // FixStr: combined type+length, 0x22-0x41 = 0-31 byte UTF-8 string
    public const byte FixStrBase = 0x22;
    public const byte FixStrMax = 0x41;

    // Header flags: combined version+flags, 0x30-0x37 = supported versions 0-7
    public const byte HeaderFlagsBase = 0x30;
    /// <summary>
    /// Each flag is a single bit, so the flags can be combined with bitwise OR.
    /// </summary>
    public const byte HeaderFlag_Metadata = 0x01;
    public const byte HeaderFlag_ReferenceHandling = 0x02;
    public const byte HeaderFlag_StringInternTable = 0x04;

    // tiny ints: 0xC0–0xFF = -16..47
    public const byte Int32Tiny = 0xC0;      // -16 + code
    public const byte Int32TinyMax = 0xFF;   // +47

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsReference(byte code) => code is StringInterned or ObjectRef;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsFixStr(byte code) => code >= FixStrBase && code <= FixStrMax;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int DecodeFixStrLength(byte code) => code - FixStrBase;

    /// <summary>
    /// Has no range check of its own; CanEncodeAsFixStr accepts 0 to 31, that is 0x41 − 0x22. A
    /// 5-byte string gives 0x27, and DecodeFixStrLength(0x27) returns 5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte EncodeFixStr(int byteLength) => (byte)(FixStrBase + byteLength);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool CanEncodeAsFixStr(int byteLength) => byteLength >= 0 && byteLength <= (FixStrMax - FixStrBase);

    /// <summary>
    /// No upper bound is needed because 0xFF is the largest byte value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsTinyInt(byte code) => code >= Int32Tiny; // 0xC0–0xFF

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int DecodeTinyInt(byte code) => (int)code - 0xC0 - 16; // maps to -16..47

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryEncodeTinyInt(int value, out byte code)
    {
        // Adds 16 and 0xC0 to land in 0xC0–0xFF, so 0 becomes 0xD0, -16 becomes 0xC0 and 47
        // becomes 0xFF; DecodeTinyInt subtracts the same amounts. Out of range, code is set to 0
        // and the method returns false.
        if (value is >= -16 and <= 47)
        {
            code = (byte)(value + 16 + 0xC0);
            return true;
        }

        code = 0;
        return false;
    }
}
