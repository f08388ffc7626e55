/*
 * Generic stock-taking line for one product, holding the quantity before counting and the counted
 * quantity, with LinqToDB associations to its stock taking and its product through two integer
 * keys.
 */
using TaldeLix.Interfaces.Entities;
using LinqToDB.Mapping;
using Mango.Nop.Core.Interfaces;

namespace Mango.Nop.Core.Entities;

public abstract class MgStockTakingItem<TStockTaking, TProduct> : MgEntityBase, IMgStockTakingItem  
    where TStockTaking : class, IMgStockTaking
    where TProduct : class, IMgProductDto
{
    /// <summary>
    /// Foreign key matched against the stock taking's Id, both by this item's StockTaking
    /// association and by the header's StockTakingItems association.
    /// </summary>
    public int StockTakingId { get; set; }

    public int ProductId { get; set; }
    
    /// <summary>
    /// Leltározott termék
    /// </summary>
    public bool IsMeasured { get; set; }

    /// <summary>
    /// Eredeti készlet 
    /// </summary>
    public int OriginalStockQuantity { get; set; }
    
    /// <summary>
    /// Leltározott készlet
    /// </summary>
    public int MeasuredStockQuantity { get; set; }

    #region [Mapping]

    /// <summary>
    /// Leltárazás
    /// </summary>
    [Association(ThisKey = nameof(StockTakingId), OtherKey = nameof(Entities.IMgStockTaking.Id), CanBeNull = true)]
    public TStockTaking StockTaking { get; set; }

    /// <summary>
    /// The product is resolved by matching ProductId to the product DTO's Id; CanBeNull lets an
    /// item load without a matching product.
    /// </summary>
    [Association(ThisKey = nameof(ProductId), OtherKey = nameof(IMgProductDto.Id), CanBeNull = true)]
    public TProduct Product { get; set; }

    #endregion [Mapping]

    #region [TimeStampInfo]

    public DateTime Created { get; set; }
    public DateTime Modified { get; set; }

    #endregion [TimeStampInfo]
}
