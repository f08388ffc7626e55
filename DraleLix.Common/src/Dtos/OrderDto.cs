using DraleLix.Common.Interfaces;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Extensions;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using System.Linq.Expressions;
using LinqToDB.Mapping;
#if NET
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
#else
using TaldeLix.Core;
#endif

namespace DraleLix.Common.Dtos;

public class OrderDto : MgOrderDto<OrderItemDto, ProductDto>, IOrderDto
{
    #region ForeignKeys

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private static Expression<Func<OrderDto, GenericAttributeDto, bool>> RelationWithGenericAttribute =>
        (orderDto, genericAttributeDto) => orderDto.Id == genericAttributeDto.EntityId && genericAttributeDto.KeyGroup == nameof(Order);

    [Association(ThisKey = nameof(Id), OtherKey = nameof(GenericAttributeDto.EntityId), ExpressionPredicate = nameof(RelationWithGenericAttribute), CanBeNull = true)]
    public List<GenericAttributeDto> GenericAttributes { get; set; } = default!;

    #endregion

    #region Properties

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsMeasured { get => IsMeasuredAndValid(); set => throw new Exception($"{nameof(OrderDto)}.{nameof(IsMeasured)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsMeasurable { get => OrderItemDtos.Any(oi => oi.IsMeasurable); set => throw new Exception($"{nameof(OrderDto)}.{nameof(IsMeasurable)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public string TimeOfReceiptText => $"{(IsComplete ? "[AUDITED]" : IsMeasured ? "[KÉSZ]" : MeasurementOwnerId > 0 ? "[FOLYAMATBAN]" : string.Empty)} {DateOfReceiptOrCreated:H:mm} - {Customer.Company}";

    //NOT LINKED TO DB
    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime DateOfReceiptOrCreated => DateOfReceipt ?? CreatedOnUtc;

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime? DateOfReceipt => GenericAttributes.GetValueOrNull<DateTime>(nameof(DateOfReceipt));

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public int RevisorId => GenericAttributes.GetValueOrDefault<int>(nameof(RevisorId));

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public int MeasurementOwnerId => GenericAttributes.GetValueOrDefault<int>(nameof(MeasurementOwnerId));

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsAllOrderItemAudited => OrderItemDtos.Count > 0 && OrderItemDtos.All(oi => oi.IsAudited);

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsAllOrderItemAvgWeightValid => OrderItemDtos.All(oi => oi.AverageWeightIsValid);

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public Common.Enums.MeasuringStatus MeasuringStatus
    {
        get
        {
            if (IsComplete)
                return Common.Enums.MeasuringStatus.Audited;

            if (IsMeasured)
                return Common.Enums.MeasuringStatus.Finnished;

            if (!OrderItemDtos.Any(oip => oip.MeasuringStatus >= Common.Enums.MeasuringStatus.Started))
                return Common.Enums.MeasuringStatus.NotStarted;

            return Common.Enums.MeasuringStatus.Started;
        }
    }

    #endregion

    public OrderDto() : base() { }
    public OrderDto(int orderId) : base(orderId) { }
    public OrderDto(Order order) : base(order) { }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsComplete => OrderStatus == OrderStatus.Complete;

    public bool HasMeasuringAccess(int? customerId, bool isRevisorUser = false)
        => isRevisorUser || (customerId != null && !IsComplete && (customerId.Value == MeasurementOwnerId || MeasurementOwnerId == 0));

    public bool IsMeasuredAndValid() => Id > 0 && OrderItemDtos.Count > 0 && OrderItemDtos.All(x => x.IsMeasured);
    public bool IsValidMeasuringValues() => OrderItemDtos.Count > 0 && OrderItemDtos.All(x => x.IsValidMeasuringValues());
    public bool IsOtherMeasuringInProgress(int? customerId) => customerId.GetValueOrDefault() != 0 && OrderItemDtos.Any(oi => oi.IsOtherMeasuringInProgress(customerId));
}
