namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Header bytes of the binary format: the version byte, then a marker whose high nibble (0x30)
/// says little-endian var-int encoding and whose low bits list the optional tables.
/// </summary>
internal static class BinaryFormatFlags
{
    public const byte CurrentVersion = AcBinarySerializerOptions.FormatVersion;
    public const byte LittleEndian = 0x10;
    public const byte VarIntEncoding = 0x20;
    public const byte UsePropertyMetadata = BinaryTypeCode.HeaderFlag_Metadata;
    public const byte UseReferenceHandling = BinaryTypeCode.HeaderFlag_ReferenceHandling;
    public const byte UseStringInterning = BinaryTypeCode.HeaderFlag_StringInternTable;
}
