// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core;

/// <summary>
/// Base of every stored entity: its int key.
/// </summary>
public abstract class BaseEntity
{
    public int Id { get; set; }
}
