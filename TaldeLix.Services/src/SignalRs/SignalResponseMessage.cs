/*
 * Defines a MessagePack response with a tag, a status and a typed payload in keys 0 to 2, the same
 * slots the JSON-string variant uses, plus a separate status-only message.
 */
using MessagePack;

namespace TaldeLix.Services.SignalRs;

[MessagePackObject]
public sealed class SignalResponseMessage<TResponseData> : ISignalResponseMessage<TResponseData>
{
    [Key(0)] public int MessageTag { get; set; }
    [Key(1)] public SignalResponseStatus Status { get; set; }
    [Key(2)] public TResponseData? ResponseData { get; set; }
}

public sealed class SignalResponseStatusMessage(SignalResponseStatus status) : ISignalRMessage
{
    public SignalResponseStatus Status { get; set; } = status;
}
