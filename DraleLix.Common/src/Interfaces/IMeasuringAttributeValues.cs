/*
 * Entity with a net weight and a measurable flag that can report whether it holds measuring
 * values.
 */
using TaldeLix.Interfaces.Entities;

namespace DraleLix.Common.Interfaces;

public interface IMeasuringAttributeValues : IEntityInt, IMeasuringNetWeight, IMeasurable
{
    bool HasMeasuringValues();
}
