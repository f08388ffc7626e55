/*
 * Stock-taking line in fbStockTakingItem that adds net weights and an in-process order quantity to
 * its base item. From these it derives, without storing them, the quantity and weight differences,
 * validity and the display label used while counting stock.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Dtos;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using Newtonsoft.Json;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbStockTakingItem")]
[LinqToDB.Mapping.Table("fbStockTakingItem")]
public class StockTakingItem : MgStockTakingItem<StockTaking, ProductDto>
{
    public bool IsMeasurable { get; set; }
    [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal, CanBeNull = false)] public double OriginalNetWeight { get; set; }
    [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal, CanBeNull = false)] public double MeasuredNetWeight { get; set; }
    public int InProcessOrdersQuantity { get; set; }
    /// <summary>
    /// Example: OriginalStockQuantity 10 plus InProcessOrdersQuantity 3 gives 13; a measured 12
    /// then gives QuantityDiff -1, and any unmeasured item gives 0.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public int TotalOriginalQuantity => OriginalStockQuantity + InProcessOrdersQuantity;
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public int QuantityDiff => IsMeasured ? MeasuredStockQuantity - TotalOriginalQuantity : 0;
    /// <summary>
    /// Rounded to one decimal, so measured 25.37 against original 25.0 gives 0.4; the result is
    /// zero unless the item is both measurable and measured.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public double NetWeightDiff => (IsMeasurable && IsMeasured) ? double.Round(MeasuredNetWeight - OriginalNetWeight, 1) : 0;
    [Association(ThisKey = nameof(Id), OtherKey = nameof(StockTakingItemPallet.StockTakingItemId), CanBeNull = true)]public List<StockTakingItemPallet>? StockTakingItemPallets { get; set; }
    
    /// <summary>
    /// An item is required when its expected quantity or weight is non-zero, but an invalid item
    /// never is.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public bool IsRequiredForMeasuring => !IsInvalid && (TotalOriginalQuantity != 0 || OriginalNetWeight != 0);
    /// <summary>
    /// A negative total, such as stock -5 with 2 in process giving -3, marks the item invalid.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public bool IsInvalid => TotalOriginalQuantity < 0;
    /// <summary>
    /// The prefix is chosen in the order invalid, then measured, then required, so an invalid item
    /// never shows as finished.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public string DisplayText => IsInvalid ? "[HIBA] " + Product.Name : IsMeasured ? "[KÉSZ] " + Product.Name : (IsRequiredForMeasuring ? "[KÖT] " : "") + Product.Name;
}
