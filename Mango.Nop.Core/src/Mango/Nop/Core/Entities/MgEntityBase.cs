/*
 * Base entity types for the Mango layer on top of nopCommerce's BaseEntity: a common ToString, and
 * a generic stock-taking header whose items LinqToDB links through their StockTakingId.
 */
using TaldeLix.Interfaces.Entities;
using LinqToDB.Mapping;
using Nop.Core;

namespace Mango.Nop.Core.Entities;

public abstract class MgEntityBase : BaseEntity, IEntityInt
{
    public override string ToString()
    {
        // GetType() gives the runtime type, so a subclass named Foo with Id 7 yields "Foo; Id: 7".
        return $"{GetType().Name}; Id: {Id}";
    }

}

public abstract class MgStockTaking<TStockTakingItem> : MgEntityBase, IMgStockTaking where TStockTakingItem : class, IMgStockTakingItem
{
    /// <summary>
    /// Each concrete stock taking decides when it may be closed; nothing here sets IsClosed from
    /// this result.
    /// </summary>
    public abstract bool IsReadyForClose();

    /// <summary>
    /// Leltárazás kezdete
    /// </summary>
    public DateTime StartDateTime { get; set; }

    /// <summary>
    /// Leltárazás zárva - befejezőtt
    /// </summary>
    public bool IsClosed { get; set; }

    /// <summary>
    /// Leltározott tételek
    /// </summary>
    [Association(ThisKey = nameof(Id), OtherKey = nameof(IMgStockTakingItem.StockTakingId), CanBeNull = true)]
    public List<TStockTakingItem> StockTakingItems { get; set; }

    #region [TimeStampInfo]

    public int Creator { get; set; }
    public DateTime Created { get; set; }
    public DateTime Modified { get; set; }

    #endregion [TimeStampInfo]
}
