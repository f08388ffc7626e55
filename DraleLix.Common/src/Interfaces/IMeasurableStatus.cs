/*
 * Exposes a read-only measuring status from the shared status enum.
 */
using DraleLix.Common.Enums;

namespace DraleLix.Common.Interfaces;

public interface IMeasurableStatus
{
    MeasuringStatus MeasuringStatus { get; }
}
