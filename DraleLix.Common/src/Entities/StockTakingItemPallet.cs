/*
 * Measured pallet of a stock-taking item in fbStockTakingItemPallet, built on the shared
 * measuring-pallet base and overriding its validity checks for this parent type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbStockTakingItemPallet")]
[LinqToDB.Mapping.Table("fbStockTakingItemPallet")]
public class StockTakingItemPallet : MeasuringItemPalletBase, IStockTakingItemPallet
{
    /// <summary>
    /// Alias of the base ForeignItemId, so reads and writes reach the same value under a name the
    /// LinqToDB association can key on.
    /// </summary>
    public int StockTakingItemId { get => ForeignItemId; set => ForeignItemId = value; }
    [LinqToDB.Mapping.Association(OtherKey = nameof(DraleLix.Common.Entities.StockTakingItem.Id), ThisKey = nameof(DraleLix.Common.Entities.StockTakingItemPallet.StockTakingItemId), CanBeNull = true)]//Reverse! Same as many to many
    public StockTakingItem? StockTakingItem { get; set; }
    public override double CalculateNetWeight()
    {
        return base.CalculateNetWeight();
    }
    public override bool IsValidSafeMeasuringValues()
    {
        // Requires only a parent id and no negative figures, whatever the item's measurability.
        return StockTakingItemId > 0 && TrayQuantity >= 0 && TareWeight >= 0 && PalletWeight >= 0 && NetWeight >= 0 && GrossWeight >= 0;
    }

    public override bool IsValidMeasuringValues(bool isMeasurable)
    {
        // A non-measurable pallet must carry all four weights at exactly zero, while a measurable
        // one accepts any non-negative weights, zero included; for example, NetWeight 1.5 fails
        // when isMeasurable is false.
        return  StockTakingItemId > 0 && TrayQuantity >= 0 && 
                ((!isMeasurable && NetWeight == 0 && GrossWeight == 0 && PalletWeight == 0 && TareWeight == 0) ||
                 (isMeasurable && NetWeight >= 0 && GrossWeight >= 0 && PalletWeight >= 0 && TareWeight >= 0));
    }

    public override void SetParentPropToNull()
    {
        // Clears only the navigation; StockTakingItemId still holds the link by key.
        StockTakingItem = null;
    }
}
