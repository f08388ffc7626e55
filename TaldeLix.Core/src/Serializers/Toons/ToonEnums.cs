namespace TaldeLix.Core.Serializers.Toons;

/// <summary>
/// What a TOON document holds: schema and data, schema only, or data only.
/// </summary>
public enum ToonSerializationMode : byte
{
    Full = 0,
    MetaOnly = 1,
    DataOnly = 2,
}

/// <summary>
/// The kind of relation a navigation property describes.
/// </summary>
public enum ToonRelationType : byte
{
    ManyToOne = 0,
    OneToMany = 1,
    OneToOne = 2,
    ManyToMany = 3,
}
