using DraleLix.Common.Services;

namespace SyvaTra.Shared.Services;

/// <summary>
/// The app's measurement service.
/// </summary>
public interface IMeasurementService : IMeasurementServiceBase
{
}
