/*
 * Edits serialized JSON as text to strip "$id" entries. With no referenced set, all entries go;
 * with a set, only those whose value is not in it. CollectReferencedIds builds such a set from the
 * "$ref" values in the same text. The scanners look for the literal marker and skip only spaces
 * and colons before a value. They read the value up to the next double quote, then drop the
 * following spaces and commas together with the entry.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace TaldeLix.Core.Serializers.Jsons;

internal static class JsonReferencePostProcessor
{
    private const string IdMarker = "\"$id\"";

    public static string RemoveUnreferencedIds(string json, HashSet<string>? referencedIds)
    {
        // Fast path: returns the same instance unchanged when the marker never occurs.
        if (!json.Contains(IdMarker)) return json;

        return referencedIds == null || referencedIds.Count == 0
            ? RemoveAllIdsSpan(json)
            : RemoveUnreferencedIdsSpan(json, referencedIds);
    }

    private static string RemoveAllIdsSpan(string json)
    {
        var sb = new StringBuilder(json.Length);
        var lastCopyPos = 0;
        var pos = 0;

        while (pos < json.Length)
        {
            var idIndex = json.IndexOf(IdMarker, pos, StringComparison.Ordinal);
            if (idIndex < 0) break;

            if (idIndex > lastCopyPos)
                sb.Append(json, lastCopyPos, idIndex - lastCopyPos);

            // For {"$id":"a1","b":2} the entry and its comma are skipped from index 1 to 12,
            // leaving {"b":2}.
            var end = SkipIdEntry(json, idIndex);
            lastCopyPos = end;
            pos = end;
        }

        if (lastCopyPos < json.Length)
            sb.Append(json, lastCopyPos, json.Length - lastCopyPos);

        // Each removal drops at least the marker, so an equal length means nothing changed and the
        // input instance is returned.
        return sb.Length == json.Length ? json : sb.ToString();
    }

    private static string RemoveUnreferencedIdsSpan(string json, HashSet<string> referencedIds)
    {
        var sb = new StringBuilder(json.Length);
        var lastCopyPos = 0;
        var pos = 0;

        while (pos < json.Length)
        {
            var idIndex = json.IndexOf(IdMarker, pos, StringComparison.Ordinal);
            if (idIndex < 0) break;

            // Skip past "$id" to find the value
            var valueStart = idIndex + IdMarker.Length;
            // Skip whitespace and colon
            while (valueStart < json.Length && (json[valueStart] == ' ' || json[valueStart] == ':'))
                valueStart++;
            // Skip opening quote
            string? idValue = null;
            var valueEnd = valueStart;
            // A value that is not quoted leaves idValue null, so the entry counts as unreferenced.
            if (valueStart < json.Length && json[valueStart] == '"')
            {
                valueStart++;
                valueEnd = valueStart;
                while (valueEnd < json.Length && json[valueEnd] != '"')
                    valueEnd++;
                idValue = json.Substring(valueStart, valueEnd - valueStart);
                valueEnd++; // skip closing quote
            }
            
            // Skip trailing comma and whitespace after $id value
            while (valueEnd < json.Length && (json[valueEnd] == ' ' || json[valueEnd] == ','))
                valueEnd++;

            // Kept entries stay between lastCopyPos and the next removed entry, so they reach the
            // output with the next append or the final one.
            if (idValue != null && referencedIds.Contains(idValue))
            {
                // Keep this $id block — advance pos past entire block but don't copy yet
                pos = valueEnd;
            }
            else
            {
                // Not referenced — copy everything up to idIndex, then skip the block
                if (idIndex > lastCopyPos)
                    sb.Append(json, lastCopyPos, idIndex - lastCopyPos);
                lastCopyPos = valueEnd;
                pos = valueEnd;
            }
        }

        // Any removal moves lastCopyPos past its entry, so 0 means every entry was kept and the
        // input is returned.
        if (lastCopyPos == 0) return json; // no changes at all

        if (lastCopyPos < json.Length) // append only if lastCopyPos < json.Length
            sb.Append(json, lastCopyPos, json.Length - lastCopyPos);

        return sb.ToString();
    }

    /// <summary>
    /// Skips an entire "$id":"value", entry including trailing comma/whitespace.
    /// Returns the position after the comma and whitespace.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int SkipIdEntry(string json, int idIndex)
    {
        var pos = idIndex + IdMarker.Length;

        // Skip : and whitespace
        while (pos < json.Length && (json[pos] == ' ' || json[pos] == ':'))
            pos++;

        // Skip "value"
        if (pos < json.Length && json[pos] == '"')
        {
            pos++;
            while (pos < json.Length && json[pos] != '"')
                pos++;
            // Without a closing quote the scan stops at the end of the text, so the rest is
            // treated as part of the value.
            if (pos < json.Length) pos++; // closing "
        }

        // Skip comma and whitespace
        while (pos < json.Length && (json[pos] == ' ' || json[pos] == ','))
            pos++;

        return pos;
    }

    /// <summary>
    /// Collects every non-empty quoted "$ref" value with ordinal comparison; the result has the
    /// shape that the referencedIds parameter of RemoveUnreferencedIds takes.
    /// </summary>
    public static HashSet<string> CollectReferencedIds(string json)
    {
        var referencedIds = new HashSet<string>(StringComparer.Ordinal);

        const string refMarker = "\"$ref\"";
        var pos = 0;
        while (pos < json.Length)
        {
            var refIndex = json.IndexOf(refMarker, pos, StringComparison.Ordinal);
            if (refIndex < 0) break;

            var start = refIndex + refMarker.Length;
            while (start < json.Length && (json[start] == ' ' || json[start] == ':')) start++;
            if (start < json.Length && json[start] == '"')
            {
                start++; // skip opening "
                var end = start;
                while (end < json.Length && json[end] != '"') end++;
                if (end > start)
                    referencedIds.Add(json.Substring(start, end - start));
                pos = end + 1;
            }
            else
            {
                // An unquoted value resumes the search just after the colon, so the loop always
                // moves forward.
                pos = start;
            }
        }

        return referencedIds;
    }
}
