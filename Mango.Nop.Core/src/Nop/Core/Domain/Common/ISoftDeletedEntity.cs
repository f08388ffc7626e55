using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Tax;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Discounts;

namespace Nop.Core.Domain.Common;

/// <summary>
/// Provides the property for soft deletable entities
/// </summary>
public interface ISoftDeletedEntity
{
    /// <summary>
    /// Gets or sets value indicating whether the entity has been deleted
    /// </summary>
    public bool Deleted { get; set; }
}
