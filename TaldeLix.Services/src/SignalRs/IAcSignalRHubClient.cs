namespace TaldeLix.Services.SignalRs;

/// <summary>
/// A SignalR kliensre érvényes publikusan elérhető művelet(ek).
/// Ezek a műveletek elérhetőek a másik oldalon a hubon keresztül.
/// </summary>
public interface IAcSignalRHubClient : IAcSignalRHubBase
{
    /// <summary>
    /// Üzenet küldése a szerverre SignalR-en keresztül.
    /// </summary>
    /// <param name="messageTag">Üzenet típusa (AcMessageTags, de bővíthető custom enummal is).</param>
    /// <param name="message">Üzenet tartalma, ami SignalR-en keresztül cluster-re küldésre kerül. Javasolt használni a Message Request átadás módszert!</param>
    /// <param name="requestId">Azonosító, ami egy üzenetre való válaszadáshoz szükséges.</param>
    Task SendMessageToServerAsync(int messageTag, ISignalRMessage message, int? requestId);
}
