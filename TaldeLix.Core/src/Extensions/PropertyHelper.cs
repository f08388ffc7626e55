/*
 * Copies readable public instance property values onto same-named writable public properties of
 * another object by reflection, returning that object.
 */
using System.Linq;
using System.Reflection;

namespace TaldeLix.Core.Extensions
{
    public static class PropertyHelper
    {
        public static TDestination CopyPublicValueTypeProperties<TSource, TDestination>(TSource src, TDestination dest)
        {
            // With either side null nothing is copied and dest comes back unchanged.
            if (src == null || dest == null) return dest;

            // Reads the compile-time TSource, so properties only on a runtime subtype are ignored.
            var sourceProperties = typeof(TSource).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead);

            foreach (var sourceProperty in sourceProperties)
            {
                var destinationProperty = typeof(TDestination).GetProperty(sourceProperty.Name, BindingFlags.Instance | BindingFlags.Public);
                // Unmatched or read-only names are skipped.
                if (destinationProperty == null || !destinationProperty.CanWrite) continue;

                destinationProperty.SetValue(dest, sourceProperty.GetValue(src));
            }

            return dest;
        }
    }
}
