/*
 * Common shape of a measured pallet. It joins an Id, weights, tray quantity, timestamps, a custom
 * foreign key and a status with tare and pallet weights and optional creator and modifier Ids. Net
 * weight calculation and validity checks are part of the contract.
 */
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;
using System.Diagnostics.CodeAnalysis;

namespace DraleLix.Common.Interfaces;

public interface IMeasuringItemPalletBase : IEntityInt,
    IMeasuringValues,
    IMeasuringWeights,
    IMeasuringGrossWeight,
    IMeasuringNetWeight,
    IMeasuringQuantity,
    IMeasured,

    ITimeStampInfo, ICustomForeignKeyInt, IMeasurableStatus
{
    double TareWeight { get; set; }
    double PalletWeight { get; set; }

    int? CreatorId { get; set; }
    int? ModifierId { get; set; }

    void SetParentPropToNull();
    double CalculateNetWeight();
    bool IsValidSafeMeasuringValues();

    /// <summary>
    /// These take the measurable flag as an argument, so their result depends on what the caller
    /// passes and not on stored state.
    /// </summary>
    bool IsValidMeasuringValues(bool isMeasurable);
    bool IsMeasuredAndValid(bool isMeasurable);
    void SetupCustomItemPalletMeauringValues(bool isMeasurable);
}
