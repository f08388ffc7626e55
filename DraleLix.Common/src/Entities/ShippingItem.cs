/*
 * One line of a shipping document in fbShippingItem, holding what the document states (pallets,
 * quantity, weights, unit price) next to what was measured on arrival. Each item links to its
 * document, an optional pallet and product, and its measured pallets. Its status comes from its
 * own finished flag and those pallets, and IsValidMeasuringValues checks the measured figures
 * before they count.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Dtos;
using DraleLix.Common.Enums;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using Newtonsoft.Json;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbShippingItem")]
[LinqToDB.Mapping.Table("fbShippingItem")]
public class ShippingItem: MgEntityBase, IShippingItem
{
    public int ShippingDocumentId { get; set; }
    public int? PalletId { get; set; }
    public int? ProductId { get; set; }
    public string? Name { get; set; }
    public string? NameOnDocument { get; set; }
    public string? HungarianName { get; set; }
    /// <summary>
    /// Prefers the linked product's name and falls back to Name when the product is not loaded or
    /// has no name.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public string? ProductName => ProductDto?.Name ?? Name;
    public int PalletsOnDocument { get; set; }
    public int QuantityOnDocument { get; set; }
    [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal)] public double NetWeightOnDocument { get; set; }
    [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal)] public double GrossWeightOnDocument { get; set; }
    [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal)] public double UnitPriceOnDocument { get; set; }
    /// <summary>
    /// Starts at 1, so a fresh item already passes the MeasuringCount check; the Range limits apply
    /// only when data-annotation validation is run.
    /// </summary>
    [Range(1, 100000, ErrorMessage = "The MeasuringCount value should be a number between 1 and 100,000.")] public int MeasuringCount { get; set; } = 1;
    [Range(1, 100000, ErrorMessage = "The MeasuredQuantity value should be a number between 1 and 100,000.")] public int MeasuredQuantity { get; set; }
    [Range(1, 100000, ErrorMessage = "The MeasuredNetWeight value should be a number between 1 and 100,000.")] [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal, CanBeNull = false)] public double MeasuredNetWeight { get; set; }
    [Range(1, 100000, ErrorMessage = "The MeasuredGrossWeight value should be a number between 1 and 100,000.")] [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal, CanBeNull = false)] public double MeasuredGrossWeight { get; set; }
    /// <summary>
    /// When false, IsValidMeasuringValues does not require the measured weights.
    /// </summary>
    public bool IsMeasurable { get; set; }
    public bool IsMeasured { get; set; }

    #region LinqToDb

    [LinqToDB.Mapping.Association(OtherKey = nameof(Entities.Pallet.Id), ThisKey = nameof(PalletId), CanBeNull = true)]
    public Pallet? Pallet { get; set; }

    [LinqToDB.Mapping.Association(OtherKey = nameof(DraleLix.Common.Dtos.ProductDto.Id), ThisKey = nameof(ProductId), CanBeNull = true)]
    public ProductDto? ProductDto { get; set; }

    [LinqToDB.Mapping.Association(OtherKey = nameof(DraleLix.Common.Entities.ShippingDocument.Id), ThisKey = nameof(ShippingDocumentId), CanBeNull = true)]
    public ShippingDocument? ShippingDocument { get; set; }
    [LinqToDB.Mapping.Association(OtherKey = nameof(ShippingItemPallet.ShippingItemId), ThisKey = nameof(Id), CanBeNull = true)]
    public List<ShippingItemPallet>? ShippingItemPallets { get; set; }

    #endregion

    [SkipValuesOnUpdate] public DateTime Created { get; set; }
    public DateTime Modified { get; set; }

    #region Calculated properties
    
    /// <summary>
    /// A finished flag wins; otherwise any saved pallet (started or already measured) marks the
    /// item started. Pallets not loaded count as not started.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public MeasuringStatus MeasuringStatus => IsMeasured ? MeasuringStatus.Finnished : ShippingItemPallets?.Any(oip => oip.MeasuringStatus >= MeasuringStatus.Started) == true ? MeasuringStatus.Started : MeasuringStatus.NotStarted;
    /// <summary>
    /// Count and quantity must be positive, and the two weights must also be positive only for
    /// measurable items. Example: MeasuringCount 1, MeasuredQuantity 5 and both weights 0 passes
    /// when IsMeasurable is false and fails when it is true.
    /// </summary>
    public bool IsValidMeasuringValues() => MeasuringCount > 0 && MeasuredQuantity > 0 && (!IsMeasurable || MeasuredNetWeight > 0 && MeasuredGrossWeight > 0);
    
    #endregion
}
