/*
 * Reads the Id property of a JSON object as TId, returning default when it is missing, null or
 * unreadable, which the merge converter treats as having no Id.
 */
using TaldeLix.Core.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Serializers.Jsons;

public static class IdExtractor
{
    private static readonly string IdPropertyName = "Id";

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static TId GetIdFromJToken<TId>(JObject obj) where TId : struct
    {
        // The lookup ignores case, so "id" and "ID" match as well.
        var idToken = obj.GetValue(IdPropertyName, StringComparison.OrdinalIgnoreCase);
        if (idToken == null || idToken.Type == JTokenType.Null) return default;

        // Fast-track primitives using Value<T> (more robust for type conversion)
        if (typeof(TId) == typeof(int))
        {
            if (idToken.Type == JTokenType.Integer) { int v = (int)idToken; return Unsafe.As<int, TId>(ref v); }
            // Non-integer tokens, such as the string "5", go through Value<int> conversion.
            return (TId)(object)idToken.Value<int>();
        }
        if (typeof(TId) == typeof(long))
        {
            if (idToken.Type == JTokenType.Integer) { long v = (long)idToken; return Unsafe.As<long, TId>(ref v); }
            return (TId)(object)idToken.Value<long>();
        }
        
        // Handle Guid specifically
        if (typeof(TId) == typeof(Guid))
        {
            string guidStr = idToken.Type == JTokenType.String ? (string)idToken : idToken.Value<string>();
            if (string.IsNullOrEmpty(guidStr)) return default;
            // A Guid string that fails to parse yields default rather than throwing.
            if (Guid.TryParse(guidStr, out var g)) return Unsafe.As<Guid, TId>(ref g);
            return default;
        }

        // Any other struct type relies on Json.NET conversion; any exception is swallowed and
        // becomes default.
        try { return idToken.Value<TId>(); }
        catch { return default; }
    }
}
