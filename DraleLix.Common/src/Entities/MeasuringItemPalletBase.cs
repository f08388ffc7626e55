using DraleLix.Common.Enums;
using DraleLix.Common.Interfaces;
using TaldeLix.Interfaces.Entities;
using DraleLix.Common;
using LinqToDB;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using DraleLix.Common.Helpers;

namespace DraleLix.Common.Entities;

public abstract class MeasuringItemPalletBase : MgEntityBase, IMeasuringItemPalletBase
{
    private double _palletWeight;
    private double _grossWeight;
    private double _tareWeight;

    /// <summary>
    /// Not mapped itself; each subclass maps its parent-id column through its association
    /// attribute.
    /// </summary>
    [NotColumn] protected int ForeignItemId;
    [NotColumn]
    public int ForeignKey => ForeignItemId;

    #region Measured properties

    public int TrayQuantity { get; set; }

    [Column(DataType = DataType.Decimal)]
    public double TareWeight
    {
        get => _tareWeight;
        // Stored to one decimal, e.g. 0.46 becomes 0.5.
        set => _tareWeight = Math.Round(value, 1);
    }

    [Column(DataType = DataType.Decimal)]
    public double PalletWeight
    {
        get => _palletWeight;
        // Rounded to whole kilograms, e.g. 24.6 becomes 25.
        set => _palletWeight = Math.Round(value);
    }

    [NotColumn]
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public double NetWeight
    {
        // Computed on every read. The setter throws, so serializers and mappers must skip this
        // property, which the ignore attributes ensure.
        get => CalculateNetWeight();
        set => throw new Exception($"{nameof(MeasuringItemPalletBase)}.{nameof(NetWeight)} not set");
    }

    [Column(DataType = DataType.Decimal, CanBeNull = false)]
    public double GrossWeight
    {
        get => _grossWeight;
        set => _grossWeight = Math.Round(value, 1);
    }

    public bool IsMeasured { get; set; }

    #endregion

    [SkipValuesOnUpdate]
    public int? CreatorId { get; set; }

    public int? ModifierId { get; set; }

    [SkipValuesOnUpdate]
    public DateTime Created { get; set; }

    public DateTime Modified { get; set; }

    /// <summary>
    /// Sets the reference to the parent item to null.
    /// </summary>
    public abstract void SetParentPropToNull();

    [NotColumn]
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual MeasuringStatus MeasuringStatus => !IsMeasured ? Id > 0 ? MeasuringStatus.Started : MeasuringStatus.NotStarted : MeasuringStatus.Finnished;

    public void SetForeignKey(int foreignKey) => ForeignItemId = foreignKey;

    /// <summary>
    /// Example: gross 520.0 - pallet 25 - tare 0.5 × 40 trays (20) = 475.0.
    /// </summary>
    public virtual double CalculateNetWeight() => Math.Round(GrossWeight - PalletWeight - TareWeight * TrayQuantity, 1);

    /// <summary>
    /// Determines whether the measured pallet contains non-negative weighing data.
    /// 
    /// - Tray quantity must be greater than zero.
    /// - Tare weight, pallet weight, net weight and gross weight must be greater than or equal to zero (stored in kg).
    /// 
    /// This is a looser variant of <see cref="IsValidMeasuringValues"/>, which does not depend on whether the pallet is measurable.
    /// </summary>
    /// <returns>
    /// Returns <c>true</c> if the measured pallet has valid weighing data; otherwise <c>false</c>.
    /// </returns>
    public virtual bool IsValidSafeMeasuringValues() => TrayQuantity > 0 && TareWeight >= 0 && PalletWeight >= 0 && NetWeight >= 0 && GrossWeight >= 0;

    /// <summary>
    /// Determines whether the measured pallet contains valid measurable weighing data.
    ///
    /// For non-measurable pallets:
    /// - Tray quantity must be greater than zero.
    /// - All weight values (net weight, gross weight, pallet weight, tare weight) must be zero.
    ///
    /// For measurable pallets:
    /// - Tray quantity must be greater than zero.
    /// - Net weight and gross weight must be greater than zero (stored in kg).
    /// - Pallet weight and tare weight must be greater than or equal to zero (stored in kg).
    /// </summary>
    /// <param name="isMeasurable">Indicates whether the pallet should have measurable values (true) or be a standard, non-measurable box (false).</param>
    /// <returns>True if the measured pallet has valid weighing data; otherwise, false.</returns>
    public virtual bool IsValidMeasuringValues(bool isMeasurable) => TrayQuantity > 0 && ((!isMeasurable && NetWeight == 0 && GrossWeight == 0 && PalletWeight == 0 && TareWeight == 0) || (isMeasurable && NetWeight > 0 && GrossWeight > 0 && PalletWeight >= 0 && TareWeight >= 0));
    /// <summary>
    /// Also requires a saved row (Id &gt; 0) and the IsMeasured flag.
    /// </summary>
    public bool IsMeasuredAndValid(bool isMeasurable) => Id > 0 && IsMeasured && IsValidMeasuringValues(isMeasurable);

    /// <summary>
    /// Resets the weights of a non-measurable pallet and sets IsMeasured from the validity of the values.
    /// </summary>
    public virtual void SetupCustomItemPalletMeauringValues(bool isMeasurable)
    {
        // The weights must be zeroed before validating, because a non-measurable pallet is only
        // valid when every weight, including the derived NetWeight, is zero.
        if (!isMeasurable)
        {
            TareWeight = 0;
            PalletWeight = 0;
            GrossWeight = 0;
        }

        IsMeasured = IsValidMeasuringValues(isMeasurable);
    }

    /// <summary>
    /// Returns a string that includes the base description, the foreign item ID, and all measured values.
    /// </summary>
    public override string ToString()
    {
        return $"{base.ToString()} [ForeignItemId: {ForeignItemId}; IsMeasured: {IsMeasured}; PalletWeight: {PalletWeight}; TareWeight: {TareWeight}; Quantity: {TrayQuantity}; NetWeight: {NetWeight}; GrossWeight: {GrossWeight}]";
    }
}
