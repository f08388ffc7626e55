namespace TaldeLix.Models.Server.SessionItems;

/// <summary>
/// An item of the session registry (AcSessionService), kept under its TId key.
/// </summary>
public interface IAcSessionItem<TId> { }
