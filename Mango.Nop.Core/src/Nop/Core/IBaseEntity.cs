namespace Nop.Core
{
    /// <summary>
    /// Minimal id contract. Association mappings refer to the Id column through this interface.
    /// </summary>
    public interface IBaseEntity
    {
        /// <summary>
        /// Gets or sets the entity identifier
        /// </summary>
        int Id { get; set; }
    }
}
