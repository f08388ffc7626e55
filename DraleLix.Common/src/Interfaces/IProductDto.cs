/*
 * Product DTO contract that combines tare, incoming and available quantities, measuring values and
 * generic attributes with read-only average weight figures.
 */
using DraleLix.Common.Dtos;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Interfaces;
using Mango.Nop.Core.Interfaces.ForeignKeys;

namespace DraleLix.Common.Interfaces;

public interface IProductDto : IMgProductDto, ITare, IIncomingQuantity, IAvailableQuantity, IMeasuringAttributeValues, IMeasuringNetWeight, IMeasurable, IGenericAttributeForeignCollection<List<GenericAttributeDto>>
{
    double AverageWeight { get; }
    double AverageWeightTreshold { get; }
}
