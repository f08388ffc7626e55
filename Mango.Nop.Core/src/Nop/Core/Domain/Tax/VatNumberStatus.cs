using Nop.Core;
using Nop.Core.Domain.Tax;

namespace Nop.Core.Domain.Tax
{
    /// <summary>
    /// Status of a VAT number check. Unknown is 0, which is also the default value of this enum.
    /// </summary>
    public enum VatNumberStatus
    {
        /// <summary>
        /// Unknonw
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Empty
        /// </summary>
        Empty = 10,

        /// <summary>
        /// Valid
        /// </summary>
        Valid = 20,

        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = 30
    }
}
