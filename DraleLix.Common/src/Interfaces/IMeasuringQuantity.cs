/*
 * Exposes a settable, whole-number tray quantity.
 */
namespace DraleLix.Common.Interfaces;

public interface IMeasuringQuantity
{
    int TrayQuantity { get; set; }
}
