using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace TaldeLix.Core.Serializers.Jsons;

public static class JsonPopulateExtensions
{
    // Cache of ID-aware converters for root collection elements
    private static readonly ConcurrentDictionary<(Type, Type), JsonConverter> RootConverterCache = new();
    /// <summary>
    /// One resolver is shared so its contract caches serve every call.
    /// </summary>
    private static readonly UnifiedMergeContractResolver SharedContractResolver = new();
    private static readonly JsonSerializer CachedMergeSerializer = CreateMergeSerializer();

    private static JsonSerializer CreateMergeSerializer()
    {
        return JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = SharedContractResolver,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
        });
    }

    public static void DeepPopulateWithMerge<T>(this T target, string json, JsonSerializerSettings? settings = null) 
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(json);
        // The text is unwrapped before the null check would matter, so only a null reference is
        // rejected, not empty content.
        json = JsonUtilities.UnwrapJsonString(json);

        // 1. Állítsunk be egy HybridReferenceResolver-t a külső szintűek számára
        var resolver = new HybridReferenceResolver(true, 32);

        // The caller's settings object is modified in place when it has no resolver.
        if (settings != null && settings.ContractResolver == null)
            settings.ContractResolver = SharedContractResolver;

        // 2. Használjuk a gyorsítótárazott szerializálót, ha nincs egyedi beállítás
        var serializer = settings == null ? CachedMergeSerializer : JsonSerializer.Create(new JsonSerializerSettings(settings)
        {
            ReferenceResolverProvider = () => resolver
        });

        // 3. A gyökérelemhez is állítsunk be ilyet (csak úgy injektáljuk, hogy akkor ne írja felül)
        Monitor.Enter(serializer);
        var originalResolver = serializer.ReferenceResolver;
        // The resolver is swapped on the shared serializer for the duration of the call, so
        // calls using CachedMergeSerializer hold its lock until the field is restored.
        serializer.ReferenceResolver = resolver;

        try
        {
            // Ellenőrizzük, hogy a gyökér elem `IList` és az elem típusának van azonosítója.
            if (target is IList && JsonUtilities.GetCollectionElementType(target.GetType()) is { } elementType)
            {
                var (isId, idType) = JsonUtilities.GetIdInfo(elementType);
                if (isId && idType != null)
                {
                    // A root list is merged directly through the converter, because Populate would
                    // otherwise append to it instead of matching by id.
                    var converter = RootConverterCache.GetOrAdd((elementType, idType), k => (JsonConverter)Activator.CreateInstance(typeof(IdAwareCollectionMergeConverter<,>).MakeGenericType(k.Item1, k.Item2))!);
                    var jToken = JToken.Parse(json);
                    using (var subReader = jToken.CreateReader())
                    {
                        // Direktül az IdAwareCollectionMergeConverter-t hívjuk
                        converter.ReadJson(subReader, target.GetType(), target, serializer);
                        // A fixed-size root such as an array gets a new array back from the
                        // converter, which is discarded here, so the target array itself is not
                        // changed.
                        return;
                    }
                }
            }

            // Fallback: Szabvány deserializálás, ami a beállított resolvert használja (amiben ott van a HybridReferenceResolver)
            using var stringReader = new StringReader(json);
            using var jsonReader = new JsonTextReader(stringReader);
            // Objects and lists without id-bearing elements are populated normally, with nested id
            // collections still merged by the resolver.
            serializer.Populate(jsonReader, target);
        }
        finally
        {
            // Visszaállítjuk az eredetit, hogy ne maradjon a gyorsítótárazott szerializálóban az adott kör hivatkozásai
            serializer.ReferenceResolver = originalResolver;
            Monitor.Exit(serializer);
        }
    }
}
