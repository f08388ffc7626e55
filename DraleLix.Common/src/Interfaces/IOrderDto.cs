/*
 * Order DTO contract that adds receipt dates, a revisor, a measurement owner, completion and
 * measuring state to the base order with its items, products and generic attributes.
 */
using DraleLix.Common.Dtos;
using DraleLix.Common.Models;
using Mango.Nop.Core.Interfaces;
using Mango.Nop.Core.Interfaces.ForeignKeys;
using Nop.Core.Domain.Common;

namespace DraleLix.Common.Interfaces;

public interface IOrderDto : IMgOrderDto<OrderItemDto, ProductDto>, IGenericAttributeForeignCollection<List<GenericAttributeDto>>, IMeasured, IMeasurable, IMeasurableStatus
{
    DateTime? DateOfReceipt { get; }
    DateTime DateOfReceiptOrCreated { get; }
    string TimeOfReceiptText { get; }
    int RevisorId { get; }
    int MeasurementOwnerId { get; }
    bool IsComplete { get; }

    /// <summary>
    /// Both take a nullable customer Id. The access check also takes an optional revisor flag that
    /// defaults to false.
    /// </summary>
    bool HasMeasuringAccess(int? customerId, bool isRevisorUser = false);
    bool IsOtherMeasuringInProgress(int? customerId);
}
