// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core.Domain.Seo;

/// <summary>
/// Marks an entity that has a URL slug.
/// </summary>
public interface ISlugSupported
{
}
