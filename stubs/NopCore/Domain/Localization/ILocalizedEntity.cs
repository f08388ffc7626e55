// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core.Domain.Localization;

/// <summary>
/// Marks an entity that has localized values.
/// </summary>
public interface ILocalizedEntity
{
}
