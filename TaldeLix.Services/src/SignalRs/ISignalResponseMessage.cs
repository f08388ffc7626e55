/*
 * Extends the base response contract with a typed, nullable ResponseData payload.
 */
namespace TaldeLix.Services.SignalRs;

public interface ISignalResponseMessage<TResponseData> : ISignalResponseMessage
{
    public TResponseData? ResponseData { get; set; }
}
