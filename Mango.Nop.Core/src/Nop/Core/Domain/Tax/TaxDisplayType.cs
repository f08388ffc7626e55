namespace Nop.Core.Domain.Tax
{
    /// <summary>
    /// Represents a tax display type enumeration
    /// </summary>
    public enum TaxDisplayType
    {
        /// <summary>
        /// Including tax
        /// </summary>
        IncludingTax = 0,

        /// <summary>
        /// Excluding tax
        /// </summary>
        ExcludingTax = 10
    }
}
