/*
 * Assigns the $id strings that a Newtonsoft.Json serializer writes for shared objects, and maps
 * them back when reading. Objects are matched by reference, not by Equals, in two dictionaries
 * built on first use. An object with a nonzero Id property gets an id built from its type and Id
 * and encoded in Base-62; any other object gets a negative running number. A repeated request for
 * an already known object is recorded in ReferencedIds unless IsForMerge is set.
 */
using System.Collections.Concurrent;
using System.Reflection;
using TaldeLix.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Serializers.Jsons;

public class HybridReferenceResolver : IReferenceResolver
{
    /// <summary>
    /// Shared across instances and threads and keyed by runtime type, so the reflection lookup of
    /// the Id property runs once per type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Func<object, object?>> IdGetterCache = new();

    internal Dictionary<string, object?>? _idToObject;
    internal Dictionary<object, string>? _objectToId;
    internal HashSet<string>? _referencedIds;
    public bool IsForMerge { get; }
    /// <summary>
    /// Counter for generated ids. It is negated before encoding, so the first generated id is "-1"
    /// and the 62nd is "-10".
    /// </summary>
    private int _nextNumericId = 1;
    private readonly int _estimatedObjectCount;

    public HybridReferenceResolver(bool isForMerge = false, int estimatedObjectCount = 64)
    {
        IsForMerge = isForMerge;
        _estimatedObjectCount = estimatedObjectCount;
    }

    /// <summary>
    /// Capacity is a quarter of the estimate, for example 16 for the default 64.
    /// </summary>
    internal HashSet<string> ReferencedIds => _referencedIds ??= new HashSet<string>(_estimatedObjectCount / 4, StringComparer.Ordinal);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Dictionary<string, object?> GetIdToObject() => _idToObject ??= new Dictionary<string, object?>(_estimatedObjectCount, StringComparer.Ordinal);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Dictionary<object, string> GetObjectToId() => _objectToId ??= new Dictionary<object, string>(_estimatedObjectCount, ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Overwrites any earlier mapping for the same id or the same object without removing the old
    /// counterpart.
    /// </summary>
    public void AddReference(object context, string reference, object value)
    {
        GetIdToObject()[reference] = value;
        GetObjectToId()[value] = reference;
    }

    public string GetReference(object context, object value)
    {
        var objectToId = GetObjectToId();

        if (objectToId.TryGetValue(value, out var existingRef))
        {
            // A second request for the same object marks its id as referenced; merge mode skips
            // this bookkeeping.
            if (!IsForMerge) ReferencedIds.Add(existingRef);
            return existingRef;
        }

        string encodedId;
        var runtimeType = value.GetType();
        var (hasId, idType) = JsonUtilities.GetIdInfo(in runtimeType);

        if (hasId && idType != null)
        {
            var idGetter = GetOrCreateIdGetter(runtimeType);
            var realId = idGetter(value);

            // Ha van érvényes Id (nem null és nem alapértelmezett érték, pl: 0)
            if (realId != null && !JsonUtilities.IsDefaultValue(in realId, in idType))
            {
                var typeId = TypeCache.GetTypeId(runtimeType);
                var numericId = TypeCache.IdToLong(realId);

                // 2. Létrehozzuk a súgó ID-t (ezt ismeri a motor)
                var semanticId = TypeCache.CreateSemanticId(typeId, numericId);

                // 3. ÉS KÓDOLJUK! Ez lesz a JSON-ba írt string.
                encodedId = Base62.Encode(semanticId);
            }
            else
            {
                // Id="0" vagy null -> Csak generált azonosító
                encodedId = Base62.Encode(-_nextNumericId++);
            }
        }
        else
        {
            // ID nélküli árva rekord -> Csak generált azonosító
            encodedId = Base62.Encode(-_nextNumericId++);
        }

        GetIdToObject()[encodedId] = value;
        objectToId[value] = encodedId;

        return encodedId;
    }



    /// <summary>
    /// True for any object that already has an id, whether it came through GetReference or
    /// AddReference.
    /// </summary>
    public bool IsReferenced(object context, object value)
        => _objectToId?.ContainsKey(value) ?? false;

    /// <summary>
    /// Returns null for an unknown id, or when nothing has been registered yet.
    /// </summary>
    public object ResolveReference(object context, string reference)
        => _idToObject != null && _idToObject.TryGetValue(reference, out var value) ? value! : null!;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Func<object, object?> GetOrCreateIdGetter(Type type)
        => IdGetterCache.GetOrAdd(type, static t =>
        {
            var prop = t.GetProperty("Id");
            if (prop == null) return _ => null;
            var getMethod = prop.GetGetMethod();
            if (getMethod == null) return _ => null;
            return obj => getMethod.Invoke(obj, null);
        });
}
