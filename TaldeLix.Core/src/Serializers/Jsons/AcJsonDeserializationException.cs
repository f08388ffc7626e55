using System;

namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// JSON deserialization exception with detailed error information.
/// </summary>
public class AcJsonDeserializationException : Exception
{
    /// <summary>
    /// The JSON string that failed to deserialize
    /// </summary>
    public string? Json { get; }
    
    /// <summary>
    /// Target type for deserialization
    /// </summary>
    public Type? TargetType { get; }
    
    /// <summary>
    /// Only the message and inner exception reach the base; json and targetType are kept as
    /// properties.
    /// </summary>
    public AcJsonDeserializationException(
        string message,
        string? json = null,
        Type? targetType = null,
        Exception? innerException = null)
        : base(message, innerException)
    {
        // Truncate long JSON for exception message
        Json = json?.Length > 500 ? json[..500] + "..." : json;
        // Json over 500 characters keeps the first 500 plus "...", so a 600-character input stores
        // 503.
        TargetType = targetType;
    }
}
