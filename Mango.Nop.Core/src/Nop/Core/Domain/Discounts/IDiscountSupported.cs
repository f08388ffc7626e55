using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Nop.Core.Domain.Discounts
{
    /// <summary>
    /// Represents an entity which interacts with discounts
    /// </summary>
    public interface IDiscountSupported<T> where T : DiscountMapping
    {
        /// <summary>
        /// Gets or sets the entity identifier
        /// </summary>
        int Id { get; set; }
    }
}
