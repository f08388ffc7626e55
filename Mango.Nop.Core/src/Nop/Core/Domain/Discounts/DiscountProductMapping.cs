namespace Nop.Core.Domain.Discounts
{
    /// <summary>
    /// Represents a discount-product mapping
    /// </summary>
    public class DiscountProductMapping : DiscountMapping
    {
        /// <summary>
        /// Here EntityId is the product side of the discount-product pair.
        /// </summary>
        public override int EntityId { get; set; }
    }
}
