using System.Globalization;

namespace Mango.Nop.Core.Utils;

public static class ConvertExtensions
{
    /// <summary>
    /// Converts a value, e.g. a stored attribute text, to T with the invariant culture, so "1.5"
    /// reads as 1.5 whatever the machine's culture. A Nullable T converts to its underlying type.
    /// </summary>
    public static T To<T>(this object value)
    {
        if (value is T typedValue) return typedValue;

        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
