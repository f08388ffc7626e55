namespace DraleLix.Common.Interfaces;

/// <summary>
/// Tray quantity with the net and gross weights, as a pallet or an order item holds them.
/// </summary>
public interface IMeasuringValues : IMeasuringQuantity, IMeasuringWeights
{
}
