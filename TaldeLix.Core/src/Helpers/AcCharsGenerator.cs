/*
 * Builds random strings from fixed character sets, drawing both the length and each character from
 * RandomNumberGenerator. The public NewToken and NewPassword methods go through private overloads
 * into one core routine, which first picks a length and then fills it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace TaldeLix.Core.Helpers;

public static class AcCharsGenerator
{
    public static readonly char[] Letters;
    public static readonly char[] Numbers;
    public static readonly char[] LettersAndNumbers;

    static AcCharsGenerator()
    {
        Numbers = "0123456789".ToCharArray();
        Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        LettersAndNumbers = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray();
    }

    private static char[] GetRandomChars() => GetRandomChars(LettersAndNumbers, 8, 12);

    private static char[] GetRandomChars(int length) => GetRandomChars(LettersAndNumbers, length, length);

    private static char[] GetRandomChars(int minLength, int maxLength) => GetRandomChars(LettersAndNumbers, minLength, maxLength);

    private static char[] GetRandomChars(char[] sourceChars, int minLength, int maxLength)
    {
        if (minLength < 1) throw new ArgumentOutOfRangeException(nameof(minLength), @"must have length greater than or equal to 1");

        // The upper bound of RandomNumberGenerator.GetInt32 is exclusive, so min 8 and max 12 give
        // lengths 8 to 11. When min is not below max, the length is exactly minLength.
        var length = minLength < maxLength ? RandomNumberGenerator.GetInt32(minLength, maxLength) : minLength;
        // Repeats the same source array length times and picks an independent uniform index into
        // it for each position.
        return Enumerable.Repeat(sourceChars, length).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray();
    }

    public static string NewToken()
    {
        return new string(GetRandomChars());
    }

    /// <summary>
    /// The length is minLength to maxLength - 1, or exactly minLength when min is not below max.
    /// </summary>
    public static string NewPassword(int minLength = 6, int maxLength = 32)
    {
        return new string(GetRandomChars(minLength, maxLength));
    }
}
