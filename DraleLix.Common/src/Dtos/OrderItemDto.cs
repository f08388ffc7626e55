using DraleLix.Common.Entities;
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

public class OrderItemDto : MgOrderItemDto<ProductDto>, IOrderItemDto
{
    #region ForeignKeys

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private static Expression<Func<OrderItemDto, GenericAttributeDto, bool>> RelationWithGenericAttribute =>
        (orderItemDto, genericAttributeDto) => orderItemDto.Id == genericAttributeDto.EntityId && genericAttributeDto.KeyGroup == nameof(OrderItem);

    [Association(ThisKey = nameof(Id), OtherKey = nameof(GenericAttributeDto.EntityId), ExpressionPredicate = nameof(RelationWithGenericAttribute), CanBeNull = true)]
    public List<GenericAttributeDto> GenericAttributes { get; set; }

    [Association(ThisKey = nameof(Id), OtherKey = nameof(OrderItemPallet.OrderItemId), CanBeNull = true)]
    public List<OrderItemPallet> OrderItemPallets { get; set; }

    [Association(ThisKey = nameof(OrderId), OtherKey = nameof(OrderDto.Id), CanBeNull = false)]
    public OrderDto OrderDto { get; set; } = null!;
    #endregion

    #region Properties

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsMeasured { get => IsMeasuredAndValid(); set => throw new Exception($"{nameof(OrderItemDto)}.{nameof(IsMeasured)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsMeasurable { get => ProductDto.IsMeasurable; set => throw new Exception($"{nameof(OrderItemDto)}.{nameof(IsMeasurable)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public int TrayQuantity { get => OrderItemPallets.Sum(x => x.TrayQuantity); set => throw new Exception($"{nameof(OrderItemDto)}.{nameof(TrayQuantity)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double NetWeight { get => Math.Round(OrderItemPallets.Sum(x => x.NetWeight), 1); set => throw new Exception($"{nameof(OrderItemDto)}.{nameof(NetWeight)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double GrossWeight { get => Math.Round(OrderItemPallets.Sum(x => x.GrossWeight), 1); set => throw new Exception($"{nameof(OrderItemDto)}.{nameof(GrossWeight)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double AverageWeight => IsMeasurable && OrderItemPallets.Count > 0 ? Math.Round(OrderItemPallets.Sum(oip => oip.AverageWeight) / OrderItemPallets.Count, 1) : 0;

    //Átlagtól való eltérés
    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double AverageWeightDifference => IsMeasurable ? Math.Round(ProductDto.AverageWeight - AverageWeight, 1) : 0;

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool AverageWeightIsValid => !IsMeasurable || (ProductDto.AverageWeight > 0 && Math.Abs((AverageWeightDifference / ProductDto.AverageWeight) * 100) < ProductDto.AverageWeightTreshold);

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsAudited => OrderItemPallets.Count > 0 && OrderItemPallets.All(oip => oip.IsAudited);

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public Common.Enums.MeasuringStatus MeasuringStatus
    {
        get
        {
            if (IsAudited)
                return Common.Enums.MeasuringStatus.Audited;

            if (IsMeasured)
                return Common.Enums.MeasuringStatus.Finnished;

            if (!OrderItemPallets.Any(oip => oip.MeasuringStatus >= Common.Enums.MeasuringStatus.Started))
                return Common.Enums.MeasuringStatus.NotStarted;

            return Common.Enums.MeasuringStatus.Started;
        }
    }

    #endregion

    public OrderItemDto() { }
    public OrderItemDto(int orderItemId) : base(orderItemId) { }
    public OrderItemDto(OrderItem orderItem) : base(orderItem) { }

    public void CopyEntityValuesToDto(OrderItem entity, ProductDto productDto, List<OrderItemPallet> orderItemPallets)
    {
        base.CopyEntityValuesToDto(entity, productDto);
        InitializeOrderItemPallets(orderItemPallets);
    }

    public void InitializeOrderItemPallets(List<OrderItemPallet> orderItemPallets) => OrderItemPallets = orderItemPallets;
    public bool IsMeasuredAndValid() => Id > 0 && IsValidMeasuringValues() && OrderItemPallets.All(oip => oip.IsMeasuredAndValid(IsMeasurable));
    public bool IsValidMeasuringValues() => OrderItemPallets.Count > 0 && (!IsMeasurable || NetWeight > 0) && TrayQuantity == Quantity;
    public bool IsOtherMeasuringInProgress(int? customerId) => customerId.GetValueOrDefault() != 0 && OrderItemPallets.Any(oip => oip.Id > 0 && oip.CreatorId.GetValueOrDefault() != customerId);
}
