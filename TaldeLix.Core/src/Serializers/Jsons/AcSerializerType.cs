namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// The format an AcSerializerOptions instance selects.
/// </summary>
public enum AcSerializerType : byte
{
    Json = 0,
    Binary = 1,
    Toon = 2,
}
