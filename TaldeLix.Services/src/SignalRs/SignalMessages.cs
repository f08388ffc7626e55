namespace TaldeLix.Services.SignalRs;

#region SendToClientType

/// <summary>
/// Values are spaced by ten, leaving room for entries in between without renumbering.
/// </summary>
public enum SendToClientType
{
    None = 0,
    Others = 10,
    Caller = 20,
    All = 30,
}

#endregion


#region SignalResponseStatus

/// <summary>
/// Stored as a byte to keep the status small on the wire; only 0 and 5 are defined.
/// </summary>
public enum SignalResponseStatus : byte
{
    Error = 0,
    Success = 5,
}

#endregion

#region ISignalRMessages

/// <summary>
/// Alapvető message üzenet amit szerver/kliens betud küldeni.
/// </summary>
public interface ISignalRMessage
{
}

/// <summary>
/// Ez a message üzenet segít kiküldeni a paramétereket sender oldalon (kliensre küldés esetén).
/// </summary>
/// <typeparam name="TPostData">Generikus paraméter típus a kliens felől.</typeparam>
public interface ISignalPostMessage<TPostData> : ISignalRMessage
{
    /// <summary>
    /// Paraméter.
    /// </summary>
    TPostData PostData { get; }
}

/// <summary>
/// Üzenet válaszadásához szükséges absztrakt általános id.
/// </summary>
/// <typeparam name="TRequestId">Tetszőleges típus.</typeparam>
public interface ISignalRequestMessage<TRequestId> : ISignalRMessage
{
    /// <summary>
    /// Választadásához szükséges ID.
    /// </summary>
    TRequestId Id { get; set; }
}

/// <summary>
/// Üzenetre azonosítóval leválaszolás.
/// </summary>
public interface ISignalResponseMessage : ISignalRMessage
{
    /// <summary>
    /// Visszalépett üzenetnek az azonosítója.
    /// </summary>
    int MessageTag { get; set; }

    /// <summary>
    /// Válasz státusza.
    /// </summary>
    SignalResponseStatus Status { get; set; }
}
#endregion
