/*
 * Wraps a stock quantity history row in a DTO that also carries an optional extension record,
 * joined by the record's StockQuantityHistoryId. The extra properties read and write through that
 * record. They are kept out of column mapping and out of both JSON serializers. CreateMainEntity
 * builds a new entity and fills it through CopyDtoValuesToEntity, and CopyEntityValuesToDto copies
 * the same eight base fields back.
 */
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Entities;
using Newtonsoft.Json;
using Nop.Core.Domain.Catalog;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Dtos;

public class StockQuantityHistoryDto : MgStockQuantityHistoryDto<ProductDto>, IStockQuantityHistoryDto, IMgStockQuantityHistory
{
    //DraleLix StockQuantityHistory extra adatok
    [NotColumn, NotMapped, JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public int? StockQuantityHistoryId
    {
        // Getters return null when no extension record is attached. Setters need the record to be
        // present, and this setter also needs a non-null value.
        get => StockQuantityHistoryExt?.StockQuantityHistoryId;
        set => StockQuantityHistoryExt!.StockQuantityHistoryId = value!.Value;
    }

    [NotColumn, NotMapped, JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double? NetWeightAdjustment
    {
        get => StockQuantityHistoryExt?.NetWeightAdjustment;
        set => StockQuantityHistoryExt!.NetWeightAdjustment = value;
    }

    [NotColumn, NotMapped, JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double? NetWeight
    {
        get => StockQuantityHistoryExt?.NetWeight;
        set => StockQuantityHistoryExt!.NetWeight = value;
    }

    [NotColumn, NotMapped, JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsInconsistent
    {
        // Without an extension record this reads as false instead of null.
        get => StockQuantityHistoryExt?.IsInconsistent ?? false;
        set => StockQuantityHistoryExt!.IsInconsistent = value;
    }

    /// <summary>
    /// Joins this DTO's Id to the extension's StockQuantityHistoryId. CanBeNull allows a history
    /// row that has no extension.
    /// </summary>
    [Association(ThisKey = nameof(Id), OtherKey = nameof(StockQuantityHistoryExt.StockQuantityHistoryId), CanBeNull = true)]
    public StockQuantityHistoryExt? StockQuantityHistoryExt { get; set; }

    public override StockQuantityHistory CreateMainEntity()
    {
        var entity = new StockQuantityHistory();
        CopyDtoValuesToEntity(entity);
        return entity;
    }

    /// <summary>
    /// Only the base history fields are copied. Extension values such as weights and the
    /// inconsistency flag are not written to the entity.
    /// </summary>
    public override void CopyDtoValuesToEntity(StockQuantityHistory entity)
    {
        entity.Id = Id;
        entity.ProductId = ProductId;
        entity.QuantityAdjustment = QuantityAdjustment;
        entity.StockQuantity = StockQuantity;
        entity.Message = Message;
        entity.CombinationId = CombinationId;
        entity.WarehouseId = WarehouseId;
        entity.CreatedOnUtc = CreatedOnUtc;
    }

    public override void CopyEntityValuesToDto(StockQuantityHistory entity)
    {
        Id = entity.Id;
        ProductId = entity.ProductId;
        QuantityAdjustment = entity.QuantityAdjustment;
        StockQuantity = entity.StockQuantity;
        Message = entity.Message;
        CombinationId = entity.CombinationId;
        WarehouseId = entity.WarehouseId;
        CreatedOnUtc = entity.CreatedOnUtc;
    }
}
