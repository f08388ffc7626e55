namespace TaldeLix.Core.Interfaces;

/// <summary>
/// An item identified by an Id of type T; collections are merged and tracked by it.
/// </summary>
public interface IId<T>
{
    T Id { get; set; }
}

/// <summary>
/// Marks a type whose instances may be written to JSON as a collection.
/// </summary>
public interface IAcSerializableToJson { }

/// <summary>
/// Marks a type that refers to another entity by a foreign key.
/// </summary>
public interface IForeignKey { }

/// <summary>
/// Marks a type that holds a collection of related entities.
/// </summary>
public interface IForeignCollection<T> { }
