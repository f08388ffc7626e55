/*
 * Order-item DTO contract that adds a link back to its order, its pallets and a measuring status
 * to the base item.
 */
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Interfaces;
using Mango.Nop.Core.Interfaces.ForeignKeys;
using System.Text.Json.Serialization;

namespace DraleLix.Common.Interfaces;

public interface IOrderItemDto : IMgOrderItemDto<ProductDto>, IMeasuringValues, IGenericAttributeForeignCollection<List<GenericAttributeDto>>, IMeasurableStatus
{
    OrderDto? OrderDto { get; set; }
    List<OrderItemPallet> OrderItemPallets { get; set; }

    bool IsOtherMeasuringInProgress(int? customerId);
    /// <summary>
    /// Takes the item's pallet list as an argument to set up its pallets.
    /// </summary>
    void InitializeOrderItemPallets(List<OrderItemPallet> orderItemPallets);
}
