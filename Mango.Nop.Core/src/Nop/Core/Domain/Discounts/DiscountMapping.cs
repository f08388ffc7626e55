namespace Nop.Core.Domain.Discounts
{
    /// <summary>
    /// Represents a discount mapping
    /// </summary>
    public abstract class DiscountMapping : BaseEntity
    {
        /// <summary>
        /// Identifier of the mapped entity; each concrete mapping decides which entity this refers
        /// to.
        /// </summary>
        public abstract int EntityId { get; set; }

        /// <summary>
        /// Hides the inherited Id with a getter-only property, so the mapping exposes no settable
        /// Id of its own.
        /// </summary>
        public new int Id { get; }

        /// <summary>
        /// Gets or sets the discount identifier
        /// </summary>
        public int DiscountId { get; set; }
    }
}
