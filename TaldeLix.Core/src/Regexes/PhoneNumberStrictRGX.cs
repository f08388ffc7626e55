/*
 * Exposes a source-generated regex that matches a plus sign, one listed calling-code prefix, then
 * further digits.
 */
using System.Text.RegularExpressions;

namespace TaldeLix.Core.Regexes
{
    public static partial class PhoneNumberStrictRGX
    {
        /// <summary>
        /// After the prefix it needs two to fifteen digits, each optionally preceded by non-word
        /// characters such as spaces or dashes; the pattern is unanchored, so it also matches
        /// inside longer text.
        /// </summary>
        [GeneratedRegex("\\+(9[976]\\d|8[987530]\\d|6[987]\\d|5[90]\\d|42\\d|3[875]\\d|2[98654321]\\d|9[8543210]|8[6421]|6[6543210]|5[87654321]|4[987654310]|3[9643210]|2[70]|7|1)\\W*\\d(\\W*\\d){1,14}")]
        public static partial Regex Get();
    }
}
