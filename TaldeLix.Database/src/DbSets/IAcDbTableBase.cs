namespace TaldeLix.Database.DbSets;

/// <summary>
/// Marks a table set of the data layer.
/// </summary>
public interface IAcDbTableBase
{
}
