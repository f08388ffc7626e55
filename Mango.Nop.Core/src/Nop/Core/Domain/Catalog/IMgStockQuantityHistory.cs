using System;

namespace Nop.Core.Domain.Catalog
{
    /// <summary>
    /// Represents a stock quantity history entry
    /// </summary>
    public interface IMgStockQuantityHistory
    {
        /// <summary>
        /// Gets or sets the product ID
        /// </summary>
        int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the quantity adjustment
        /// </summary>
        int QuantityAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the stock quantity
        /// </summary>
        int StockQuantity { get; set; }

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Gets or sets the combination ID
        /// </summary>
        int? CombinationId { get; set; }

        /// <summary>
        /// Gets or sets the warehouse identifier
        /// </summary>
        int? WarehouseId { get; set; }

        /// <summary>
        /// Gets or sets the date and time of instance creation
        /// </summary>
        DateTime CreatedOnUtc { get; set; }
    }
}
