namespace TaldeLix.Interfaces;

/// <summary>
/// Marks an entity that refers to its parent row by an int key of its own choosing.
/// </summary>
public interface ICustomForeignKeyInt { }
