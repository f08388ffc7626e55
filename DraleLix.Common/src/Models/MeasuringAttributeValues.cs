/*
 * Carries one entity's net weight and measurable flag, and reports whether real measuring values
 * were set.
 */
using DraleLix.Common.Interfaces;
using TaldeLix.Interfaces.Entities;

namespace DraleLix.Common.Models;

public class MeasuringAttributeValues : IEntityInt, IMeasuringAttributeValues
{
    public int Id { get; set; }
    /// <summary>
    /// int.MinValue marks an unset weight. A new instance fails HasMeasuringValues, while
    /// Initialize(5, 0, true) passes because 0 is above the marker.
    /// </summary>
    public double NetWeight { get; set; } = int.MinValue;
    public bool IsMeasurable { get; set; }

    public MeasuringAttributeValues()
    {
    }

    public MeasuringAttributeValues(int entityId, double netWeight, bool isMeasurable)
    {
        Initialize(entityId, netWeight, isMeasurable);
    }

    public void Initialize(int entityId, double netWeight, bool isMeasurable)
    {
        Id = entityId;
        NetWeight = netWeight;
        IsMeasurable = isMeasurable;
    }

    public bool HasMeasuringValues() => Id > 0 && NetWeight > int.MinValue && IsMeasurable;

    public override string ToString()
    {
        return $"EntityId: {Id}; NetWeight: {NetWeight}; IsMeasurable: {IsMeasurable}";
    }
}
