/*
 * Extra weight data for one stock quantity history row, linked by StockQuantityHistoryId: an
 * optional net weight and an optional net-weight adjustment, both nullable decimal columns, plus
 * an inconsistency flag.
 */
using TaldeLix.Interfaces.Entities;
using LinqToDB;
using LinqToDB.Mapping;
using DraleLix.Common;

namespace Mango.Nop.Core.Entities;

[LinqToDB.Mapping.Table(Name = DraleLixConstClient.StockQuantityHistoryExtDbTableName)]
[System.ComponentModel.DataAnnotations.Schema.Table(DraleLixConstClient.StockQuantityHistoryExtDbTableName)]
public class StockQuantityHistoryExt : MgEntityBase, IStockQuantityHistoryExt
{
    public int StockQuantityHistoryId { get; set; }

    [Column(DataType = DataType.Decimal, CanBeNull = true)]
    public double? NetWeightAdjustment { get; set; }
    /// <summary>
    /// This column attribute belongs to NetWeight below it.
    /// </summary>
    [Column(DataType = DataType.Decimal, CanBeNull = true)]

    public double? NetWeight { get; set; }
    public bool IsInconsistent { get; set; }
}
