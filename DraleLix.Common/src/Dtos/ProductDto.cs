using TaldeLix.Interfaces.Entities;
using DraleLix.Common.Interfaces;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Extensions;
using Nop.Core.Domain.Common;
using System.Linq.Expressions;
using LinqToDB.Mapping;
#if NET
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
#else
using TaldeLix.Core;
#endif

namespace DraleLix.Common.Dtos;

public class ProductDto : MgProductDto, IProductDto
{
    #region ForeignKeys

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private static Expression<Func<ProductDto, GenericAttributeDto, bool>> RelationWithGenericAttribute =>
        (orderItemDto, genericAttributeDto) => orderItemDto.Id == genericAttributeDto.EntityId && genericAttributeDto.KeyGroup == "Product";

    [Association(ThisKey = nameof(Id), OtherKey = nameof(GenericAttributeDto.EntityId), ExpressionPredicate = nameof(RelationWithGenericAttribute), CanBeNull = false)]
    public List<GenericAttributeDto> GenericAttributes { get; set; }

    #endregion

    #region Properties

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsMeasurable { get => GenericAttributes.GetValueOrDefault<bool>(nameof(IsMeasurable)); set => throw new Exception($"{nameof(ProductDto)}.{nameof(IsMeasurable)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double Tare { get => GenericAttributes.GetValueOrDefault<double>(nameof(Tare)); set => throw new Exception($"{nameof(ProductDto)}.{nameof(Tare)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double NetWeight { get => GenericAttributes.GetValueOrDefault<double>(nameof(NetWeight)); set => throw new Exception($"{nameof(ProductDto)}.{nameof(NetWeight)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public int IncomingQuantity { get => GenericAttributes.GetValueOrDefault<int>(nameof(IncomingQuantity)); set => throw new Exception($"{nameof(ProductDto)}.{nameof(IncomingQuantity)} not set"); }

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public int AvailableQuantity => StockQuantity + IncomingQuantity;

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double AverageWeight => GenericAttributes.GetValueOrDefault<double>(nameof(AverageWeight));

    [NotColumn]
    [NotMapped]
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double AverageWeightTreshold => GenericAttributes.GetValueOrDefault<double>(nameof(AverageWeightTreshold));


    #endregion

    public ProductDto() : base() { }
    public ProductDto(int productId) : base(productId) { }

    public bool HasMeasuringValues() => Id > 0 && NetWeight != 0 && IsMeasurable;
}
