/*
 * Builds a MessagePack response whose payload is held as a string. The object constructor stores
 * strings as they are and turns any other value into JSON through ToJson.
 */
using TaldeLix.Core.Extensions;
using MessagePack;
using Newtonsoft.Json;

namespace TaldeLix.Services.SignalRs;

[MessagePackObject]
public sealed class SignalResponseJsonMessage : ISignalResponseMessage<string>
{
    /// <summary>
    /// Keys 0 to 2 fix each property's MessagePack slot, so changing them alters the serialized
    /// layout.
    /// </summary>
    [Key(0)] public int MessageTag { get; set; }
    [Key(1)] public SignalResponseStatus Status { get; set; }
    /// <summary>
    /// The null! initializer only hides the nullable warning: the parameterless and two-argument
    /// constructors leave this null.
    /// </summary>
    [Key(2)] public string ResponseData { get; set; } = null!;

    public SignalResponseJsonMessage() { }

    public SignalResponseJsonMessage(int messageTag, SignalResponseStatus status)
    {
        Status = status;
        MessageTag = messageTag;
    }

    public SignalResponseJsonMessage(int messageTag, SignalResponseStatus status, object responseData) : this(messageTag, status)
    {
        // A string is taken as already-serialized JSON and is not passed to ToJson.
        if (responseData is string strResponseData)
            ResponseData = strResponseData;
        else
            ResponseData = responseData.ToJson();
    }

    public SignalResponseJsonMessage(int messageTag, SignalResponseStatus status, string responseDataJson) : this(messageTag, status)
    {
        ResponseData = responseDataJson;
    }
}
