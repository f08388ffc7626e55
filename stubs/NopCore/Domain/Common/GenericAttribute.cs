// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core.Domain.Common;

/// <summary>
/// A key/value pair stored for the entity EntityId of the kind KeyGroup in a store.
/// </summary>
public class GenericAttribute : BaseEntity
{
    public int EntityId { get; set; }
    public string KeyGroup { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
    public DateTime? CreatedOrUpdatedDateUTC { get; set; }
}
