namespace TaldeLix.Services.SignalRs;

/// <summary>
/// Message tag constants that are resolved to names for logging through ConstHelper.NameByValue.
/// </summary>
public class AcSignalRTags
{
    /// <summary>
    /// STATIC! PLEASE DON'T USE SignalRTags.None! Use ConstHelper.NameByValue(TagsName, messageTag) for NO TAGS IDs!
    /// </summary>
    public const int None = 0;

    public const int PingTag = 90001;
    public const int EchoTag = 90002;
}
