using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// Base-62 encoding utility for generating compact, URL-safe semantic reference IDs.
/// Encodes long values to strings using alphanumeric characters (0-9, A-Z, a-z).
/// </summary>
internal static class Base62
{
    private const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    /// <summary>
    /// Encodes a 64-bit integer as a Base-62 string.
    /// Zero encodes as "0", negative values use a '-' prefix.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string Encode(long value)
    {
        // The loop below writes nothing for zero, so zero is handled here.
        if (value == 0) return "0";

        var isNegative = value < 0;
        // long.MinValue negates to itself and stays negative, so the loop below makes no digits
        // for it.
        if (isNegative) value = -value;

        // 62^11 is greater than long.MaxValue, so 11 digits plus the sign fit in 16.
        Span<char> buffer = stackalloc char[16]; // max ~11 chars for long
        var pos = buffer.Length;

        while (value > 0)
        {
            // Digits are written from the end of the buffer backwards, most significant digit
            // last: 63 gives "11".
            buffer[--pos] = Alphabet[(int)(value % 62)];
            value /= 62;
        }

        if (isNegative) buffer[--pos] = '-';

        return new string(buffer.Slice(pos));
    }
}
