/*
 * Mutable holder that pairs a shipping id with a date and a flag saying whether it has been
 * measured.
 */
namespace SyvaTra.Shared.Models;

public class MeasuringDateSelectorModel(int shippingId, DateTime dateTime, bool isMeasured)
{
  #region Public properties

  public int ShippingId { get; set; } = shippingId;
  public DateTime DateTime { get; set; } = dateTime;
  public bool IsMeasured { get; set; } = isMeasured;

  #endregion
}
