/*
 * Pallet type with a required name, an optional size and weight, and timestamps.
 */
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;

namespace DraleLix.Common.Interfaces;

public interface IPallet : IEntityInt, ITimeStampInfo
{
    string Name { get; set; }
    string? Size { get; set; }
    double? Weight { get; set; }
}
