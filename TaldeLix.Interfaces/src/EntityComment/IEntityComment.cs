namespace TaldeLix.Interfaces.EntityComment;

/// <summary>
/// Marks an entity that carries a free-text comment.
/// </summary>
public interface IEntityComment { }
