namespace Nop.Core.Domain.Stores
{
    /// <summary>
    /// Represents an entity that supports store mapping
    /// </summary>
    public interface IStoreMappingSupported
    {
        /// <summary>
        /// Gets or sets a value indicating whether the entity is limited/restricted to certain stores
        /// </summary>
        bool LimitedToStores { get; set; }
    }
}
