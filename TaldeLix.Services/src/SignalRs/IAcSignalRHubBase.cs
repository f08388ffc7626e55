namespace TaldeLix.Services.SignalRs;

/// <summary>
/// Alapvető SignalR hub művelet, amit mindkét oldal megvalósít (server és kliens).
/// </summary>
public interface IAcSignalRHubBase
{
    /// <summary>
    /// Üzenet érkezésének kezelése SignalR-en keresztül.
    /// Ezt a metódust implementálni és megfelelően inicializálni szükséges! (Nem az interface inicializálja a metódus meghívását.)
    /// </summary>
    /// <param name="messageTag"> Üzenet típusa (AcMessageTags, de bővíthető custom enummal is).</param>
    /// <param name="messageBytes"> Serialized szerializált bájtok (compressed AcBinarySerializerOptions).</param>
    /// <param name="requestId">Ha az üzenetre válaszolni kell, akkor ezen a paraméteren keresztül van lehetőség a válaszolásra.</param>
    Task OnReceiveMessage(int messageTag, byte[] messageBytes, int? requestId);
}
