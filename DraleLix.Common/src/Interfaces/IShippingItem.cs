/*
 * Describes one line of a shipping document. It carries the quantities and weights printed on the
 * document alongside those measured for it. It links to its document, an optional pallet and an
 * optional product, and holds its per-pallet measurement rows.
 */
using TaldeLix.Interfaces.Entities;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;

namespace DraleLix.Common.Interfaces;

public partial interface IShippingItem : IEntityInt, IMeasurable, IMeasured
{
    int ShippingDocumentId { get; set; }
    int? PalletId { get; set; }
    int? ProductId { get; set; }

    string Name { get; set; }
    string NameOnDocument { get; set; }
    string HungarianName { get; set; }
    int PalletsOnDocument { get; set; }
    int QuantityOnDocument { get; set; }
    double NetWeightOnDocument { get; set; }
    double GrossWeightOnDocument { get; set; }

    /// <summary>
    /// These are the measured counterparts of the OnDocument quantity and weights above, plus a
    /// count of measurements taken.
    /// </summary>
    int MeasuringCount { get; set; }
    int MeasuredQuantity { get; set; }
    double MeasuredNetWeight { get; set; }
    double MeasuredGrossWeight { get; set; }

    ProductDto? ProductDto { get; set; }

    ShippingDocument? ShippingDocument { get; set; }
    List<ShippingItemPallet> ShippingItemPallets { get; set; }

    bool IsValidMeasuringValues();
}
