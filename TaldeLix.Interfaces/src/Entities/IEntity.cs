using TaldeLix.Core.Interfaces;

namespace TaldeLix.Interfaces.Entities;

/// <summary>
/// Marks a type stored as an entity.
/// </summary>
public interface IEntity { }

/// <summary>
/// An entity keyed by an int Id.
/// </summary>
public interface IEntityInt : IEntity, IId<int> { }

/// <summary>
/// An entity keyed by a Guid Id; the safe updates of the data layers look rows up by it.
/// </summary>
public interface IEntityGuid : IEntity, IId<Guid> { }
