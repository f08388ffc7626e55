namespace TaldeLix.Interfaces.TimeStampInfo;

/// <summary>
/// An entity whose creation time the context sets (UTC) when it is first saved.
/// </summary>
public interface ITimeStampCreated
{
    DateTime Created { get; set; }
}

/// <summary>
/// An entity whose modification time the context sets (UTC) on every save.
/// </summary>
public interface ITimeStampModified
{
    DateTime Modified { get; set; }
}

/// <summary>
/// An entity with both the creation and the modification time.
/// </summary>
public interface ITimeStampInfo : ITimeStampCreated, ITimeStampModified { }

/// <summary>
/// Marks an entity whose time stamps the context leaves alone on save.
/// </summary>
public interface ITimeStampDisableAutoSet { }
