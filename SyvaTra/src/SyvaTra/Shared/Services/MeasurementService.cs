/*
 * Static helpers that the calendar and grid UI use to style and validate measuring data, plus
 * factories that create new pallet records; the constructor only wraps the injected log writers in
 * a logger client for the base class. The date helpers compare values by calendar day and scan a
 * list of measuring dates to decide whether a calendar day is selectable and which CSS classes it
 * gets. Every pallet factory goes through one generic builder that sets the foreign key, tare and
 * creator and modifier ids, and then adds its own parent link and defaults. The status helpers map
 * a MeasuringStatus to badge classes, text classes and labels, and derive a shipping's status from
 * its items.
 */
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using SyvaTra.Shared.Models;
using DevExpress.Blazor;
using Nop.Core.Domain.Orders;
using SyvaTra.Shared.Extensions;
using Mango.Nop.Core.Dtos;
using Microsoft.Extensions.Configuration;
using DraleLix.Common.Services;
using SyvaTra.Shared.Services.Loggers;
using System;
using System.Collections.Generic;
using DraleLix.Common.Enums;
using System.Linq;

namespace SyvaTra.Shared.Services;

public class MeasurementService : MeasurementServiceBase<LoggerClient>, IMeasurementService
{
    /// <summary>
    /// The logger is built once per service instance from every registered writer; ToArray fixes
    /// that set of writers at construction.
    /// </summary>
    public MeasurementService(IEnumerable<IAcLogWriterClientBase> logWriters)
        : base(new LoggerClient<MeasurementService>(logWriters.ToArray()))
    {
    }

    /// <summary>
    /// Only the calendar day counts, not the time: 08:00 and 23:59 on the same day are equal, but
    /// the same DayOfYear in different years is not.
    /// </summary>
    public static bool DaysEqual(DateTime date1, DateTime date2)
    {
        return date1.Year == date2.Year && date1.DayOfYear == date2.DayOfYear;
    }

    /// <summary>
    /// A day is selectable only when some measuring date falls on it, so a null or empty list
    /// disables every day.
    /// </summary>
    public static void OnCustomDisabledDate(CalendarCustomDisabledDateEventArgs args, List<MeasuringDateSelectorModel>? measuringDates)
    {
        args.IsDisabled = measuringDates == null || !measuringDates.Exists(shippingDateModel =>
        {
            return DaysEqual(shippingDateModel.DateTime, args.Date);
        });
    }

    /// <summary>
    /// The checks run in priority order, so an unmeasured entry dated today or earlier makes the
    /// day red even if a measured entry shares that day. A measured entry gives green, and an
    /// unmeasured future entry gives bold only.
    /// </summary>
    public static string GetShippingDateCssClassNames(DateTime date, List<MeasuringDateSelectorModel>? measuringDates)
    {
        if (measuringDates == null)
        {
            return string.Empty;
        }

        // Ha nem van megmérve, de óra kisebb mint a jelenlegi akkor lesz piros a textje

        var isLateMeasurable = measuringDates.Exists(shipping =>
        {
            if (!shipping.IsMeasured)
            {
                // Only the date parts are compared, so an unmeasured entry for today already
                // counts as late whatever its time.
                if (shipping.DateTime.Date <= DateTime.Now.Date)
                {
                    return DaysEqual(shipping.DateTime, date);
                }
            }
            return false;
        });
        if (isLateMeasurable)
        {
            return "fw-bold text-danger";
        }

        var isMeasured = measuringDates.Exists(shipping =>
        {
            return shipping.IsMeasured && DaysEqual(shipping.DateTime, date);
        });
        if (isMeasured)
        {
            return "fw-bold text-success";
        }

        var exists = measuringDates.Exists(shipping =>
        {
            return !shipping.IsMeasured && DaysEqual(shipping.DateTime, date);
        });
        if (exists)
        {
            return "fw-bold";
        }

        return string.Empty;
    }

    /// <summary>
    /// fieldName is matched against property names through nameof, and any other name yields an
    /// empty string. For weight fields, a pallet that is measured and valid is green; otherwise a
    /// negative value is red. The -1 defaults set by CreateNewStockTakingItemPallet therefore show
    /// red until they are replaced.
    /// </summary>
    public static string GetCustomItemPalletsCssClassNames(string fieldName, IMeasuringItemPalletBase shippingItemPallet, bool isMeasurable, int? maxTrayQuantity = null)
    {
        switch (fieldName)
        {
            case nameof(shippingItemPallet.TareWeight):
                if (IsCustomItemPalletMeasuredAndValid(shippingItemPallet,isMeasurable))
                {
                    return "text-success";
                }
                else
                {
                    // Tare is also shown red when the net weight is negative, not only when the
                    // tare itself is.
                    if (shippingItemPallet.TareWeight >= 0 && shippingItemPallet.NetWeight >= 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "text-danger";
                    }
                }
            case nameof(shippingItemPallet.PalletWeight):
                if (IsCustomItemPalletMeasuredAndValid(shippingItemPallet, isMeasurable))
                {
                    return "text-success";
                }
                else
                {
                    if (shippingItemPallet.PalletWeight >= 0 && shippingItemPallet.NetWeight >= 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "text-danger";
                    }
                }
            case nameof(shippingItemPallet.TrayQuantity):
                // The range is checked before validity: a value that is negative or above
                // maxTrayQuantity is red even on a measured pallet. For example, 12 with a max of
                // 10 is red, and a null max means no upper limit.
                if (shippingItemPallet.TrayQuantity >= 0 && (maxTrayQuantity == null || shippingItemPallet.TrayQuantity <= maxTrayQuantity.Value))
                {
                    if (IsCustomItemPalletMeasuredAndValid(shippingItemPallet, isMeasurable))
                    {
                        return "text-success";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return "text-danger";
                }
            case nameof(shippingItemPallet.GrossWeight):
                if (IsCustomItemPalletMeasuredAndValid(shippingItemPallet, isMeasurable))
                {
                    return "text-success";
                }
                else
                {
                    if (shippingItemPallet.GrossWeight >= 0 && shippingItemPallet.NetWeight >= 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "text-danger";
                    }
                }
            case nameof(shippingItemPallet.NetWeight):
                if (IsCustomItemPalletMeasuredAndValid(shippingItemPallet, isMeasurable))
                {
                    return "text-success";
                }
                else
                {
                    // Net weight depends only on its own sign, unlike the other weight fields,
                    // which also check NetWeight.
                    if (shippingItemPallet.NetWeight >= 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "text-danger";
                    }

                }
            default:
                return string.Empty;
        }
    }

    /// <summary>
    ///  Returns a new ShippingItemPallet object for the given shipping item.
    /// </summary>
    public static ShippingItemPallet CreateNewShippingItemPallet(ShippingItem shippingItem, CustomerDto customerDto)
    {
        var result = CreatePalletItemBase<ShippingItemPallet>(shippingItem.Id, shippingItem.ProductDto?.Tare, shippingItem.IsMeasurable, customerDto);
        result.ShippingItem = shippingItem;
        // Pallet weight comes from the shipping item's pallet only for measurable items; a missing
        // pallet or a non-measurable item gives 0.
        result.PalletWeight = shippingItem.IsMeasurable ? (shippingItem.Pallet?.Weight ?? 0) : 0;
        return result;
    }

    /// <summary>
    ///  Returns a new OrderItemPallet object for the given order item.
    /// </summary>
    public static OrderItemPallet CreateNewOrderItemPallet(OrderItemDto orderItemDto, CustomerDto customerDto)
    {
        // Unlike shipping pallets, no pallet weight is set here, so it keeps its default.
        var result = CreatePalletItemBase<OrderItemPallet>(orderItemDto.Id, orderItemDto.ProductDto?.Tare, orderItemDto.IsMeasurable, customerDto);
        result.OrderItemDto = orderItemDto;
        return result;
    }

    /// <summary>
    ///  Returns a new StockTakingItemPallet object for the given stock taking item.
    /// </summary>
    public static StockTakingItemPallet CreateNewStockTakingItemPallet(StockTakingItem stockTakingItem, CustomerDto customerDto)
    {
        var result = CreatePalletItemBase<StockTakingItemPallet>(stockTakingItem.Id, stockTakingItem.Product?.Tare, stockTakingItem.IsMeasurable, customerDto);
        // A measurable item starts with a gross weight of -1 and a non-measurable one with 0,
        // while the tray quantity always starts at -1, so these fields show red until they are
        // filled in.
        result.GrossWeight = stockTakingItem.IsMeasurable ? -1 : 0;
        result.TrayQuantity = -1;
        result.StockTakingItem = stockTakingItem;
        return result;
    }

    /// <summary>
    /// The ternary groups as isMeasurable ? (tare ?? 0) : 0, so a missing product tare or a
    /// non-measurable item gives a tare of 0. A null customerDto leaves CreatorId and ModifierId
    /// null.
    /// </summary>
    private static TPalletItem CreatePalletItemBase<TPalletItem>(int foreignKey, double? tare, bool isMeasurable, CustomerDto customerDto)
        where TPalletItem : MeasuringItemPalletBase, new()
    {
        var result = new TPalletItem();
        result.SetForeignKey(foreignKey);

        result.TareWeight = isMeasurable ? tare ?? 0 : 0;
        result.CreatorId = customerDto?.Id;
        result.ModifierId = customerDto?.Id;
        return result;
    }

    /// <summary>
    /// Passes straight to the pallet's own IsMeasuredAndValid, so every CSS check uses the same
    /// validity rule.
    /// </summary>
    public static bool IsCustomItemPalletMeasuredAndValid(IMeasuringItemPalletBase customItemPallet, bool isMeasurable)
    {
        return customItemPallet.IsMeasuredAndValid(isMeasurable);
    }

    public static string? GetOrderNote(IEnumerable<OrderNote>? orderNotes)
    {
        // Returns the text of the last note, in enumeration order, that starts with '*'; it
        // returns null when there is no such note or the collection is null.
        return orderNotes?.LastOrDefault(x => x.Note.StartsWith('*'))?.Note;
    }

    /// <summary>
    /// Returns Bootstrap badge CSS class for the given measuring status
    /// </summary>
    public static string GetMeasuringStatusBadgeCssClass(MeasuringStatus status, bool hasAuditedStage = true)
    {
        // Finnished gets the same green as Audited only when hasAuditedStage is false; otherwise
        // it gets primary, so Audited stays distinct. Any other value, NotStarted included, falls
        // back to secondary.
        return status switch
        {
            MeasuringStatus.Finnished => hasAuditedStage ? "bg-primary" : "bg-success",
            MeasuringStatus.Started => "bg-warning text-dark",
            MeasuringStatus.Audited => "bg-success",
            _ => "bg-secondary"
        };
    }

    /// <summary>
    /// Returns Hungarian text representation for the given measuring status
    /// </summary>
    public static string GetMeasuringStatusText(MeasuringStatus status)
    {
        // Each of the three handled statuses maps to a fixed label; any other value gets the
        // not-started label.
        return status switch
        {
            MeasuringStatus.Finnished => "Kész",
            MeasuringStatus.Started => "Folyamatban",
            MeasuringStatus.Audited => "Lezárva",
            _ => "Nem kezdett"
        };
    }

    /// <summary>
    /// Returns text CSS class for measuring status display
    /// </summary>
    public static string GetMeasuringStatusCssClass(MeasuringStatus status, bool hasAuditedStage = true)
    {
        // Follows the same Finnished and hasAuditedStage rule as the badge classes, so text and
        // badge colours match.
        return status switch
        {
            MeasuringStatus.Finnished => hasAuditedStage ? "text-primary" : "text-success",
            MeasuringStatus.Started => "text-warning",
            MeasuringStatus.Audited => "text-success",
            _ => "text-muted"
        };
    }

    /// <summary>
    /// Estimates the measuring status of a shipping based on child item statuses.
    /// </summary>
    public static MeasuringStatus GetShippingMeasuringStatus(Shipping shipping)
    {
        // Flattens the items of all documents and skips documents whose item list is null; if
        // ShippingDocuments is null, items stays null.
        var items = shipping.ShippingDocuments?
            .Where(sd => sd.ShippingItems != null)
            .SelectMany(sd => sd.ShippingItems!);

        if (items == null || !items.Any())
            return MeasuringStatus.NotStarted;

        // When every item is measured the result is Finnished; this method never returns Audited.
        if (items.All(si => si.IsMeasured))
            return MeasuringStatus.Finnished;

        // One measured or started item is enough: with three items and one measured, the result is
        // Started.
        if (items.Any(si => si.MeasuringStatus == MeasuringStatus.Started || si.IsMeasured))
            return MeasuringStatus.Started;

        return MeasuringStatus.NotStarted;
    }
}
