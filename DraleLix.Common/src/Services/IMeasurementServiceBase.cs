namespace DraleLix.Common.Services;

/// <summary>
/// A measurement service, built on MeasurementServiceBase.
/// </summary>
public interface IMeasurementServiceBase
{
}
