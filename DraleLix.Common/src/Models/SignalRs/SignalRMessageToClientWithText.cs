/*
 * Generic holder that pairs a text message with a typed content value; the parameterless
 * constructor leaves both unset.
 */
using TaldeLix.Core.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace DraleLix.Common.Models.SignalRs;

public class SignalRMessageToClientWithText<T>
{
    public SignalRMessageToClientWithText()
    {
    }
    public SignalRMessageToClientWithText(string message, T content) : this()
    {
        Message = message;
        Content = content;
    }

    public string Message { get; set; }

    public T? Content { get; set; }
}
