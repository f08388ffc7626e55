namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Decides whether a property is written; returning false skips it.
/// </summary>
public delegate bool BinaryPropertyFilter(BinaryPropertyFilterContext context);
