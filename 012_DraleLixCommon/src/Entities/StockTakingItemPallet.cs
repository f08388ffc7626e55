using Mango.Nop.Core.Entities;
using LinqToDB.Mapping;
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Interfaces;

namespace DraleLix.Common.Entities;

[LinqToDB.Mapping.Table(Name = DraleLixConstClient.StockTakingItemPalletDbTableName)]
[System.ComponentModel.DataAnnotations.Schema.Table(DraleLixConstClient.StockTakingItemPalletDbTableName)]
public class StockTakingItemPallet : MeasuringItemPalletBase
{
    //N:1
    [LinqToDB.Mapping.Column(DraleLixConstClient.StockTakingItemDbTableName + "Id"), Association(ThisKey = nameof(ForeignItemId), OtherKey = nameof(Id), IsBackReference = true)]
    [ForeignKey(nameof(ForeignItemId))]
    public StockTakingItem? StockTakingItem { get; set; }

    /// <summary>
    /// Clears only the parent reference; ForeignItemId keeps the key.
    /// </summary>
    public override void SetParentPropToNull()
    {
        StockTakingItem = null;
    }
}
