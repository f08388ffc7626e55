/*
 * Order-item pallet contract that adds the owning order item, by Id and by DTO, plus a revisor Id
 * and a read-only audited flag.
 */
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Mango.Nop.Core.Dtos;
using DraleLix.Common.Dtos;

namespace DraleLix.Common.Interfaces;

public interface IOrderItemPallet : IMeasuringItemPalletBase
{
    int OrderItemId { get; set; }
    bool IsAudited { get; }
    int RevisorId { get; set; }
    OrderItemDto OrderItemDto { get; set; }
}
