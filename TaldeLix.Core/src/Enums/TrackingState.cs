namespace TaldeLix.Core.Enums;

/// <summary>
/// What happened to a tracked item. Names that mean the same state share one value.
/// </summary>
public enum TrackingState : byte
{
    None = 0,
    Unchanged = 1,
    Get = 2,
    List = 3,
    Created = 4,
    Added = 5,
    Add = Added,
    Updated = 6,
    Modified = Updated,
    Update = Updated,
    Deleted = 7,
    Remove = Deleted,
}
