namespace TaldeLix.Services.SignalRs;

/// <summary>
/// A szerver oldali hub (CalneToSignalRHubBase): a kliensek üzenetei az OnReceiveMessage-be érkeznek.
/// </summary>
public interface IAcSignalRHubServer : IAcSignalRHubBase { }

/// <summary>
/// Amit a szerver a klienseken hív (Hub&lt;IAcSignalRHubItemServer&gt;): az OnReceiveMessage a kliens oldalon.
/// </summary>
public interface IAcSignalRHubItemServer : IAcSignalRHubBase { }
