namespace DraleLix.Common.Interfaces;

/// <summary>
/// The net and gross weights of a measuring.
/// </summary>
public interface IMeasuringWeights : IMeasuringNetWeight, IMeasuringGrossWeight
{
}
