using System;
using TaldeLix.Core.Enums;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace TaldeLix.Blazor.Components.Components.Grids
{
    /// <summary>
    /// Event arguments for data item state change synchronization.
    /// </summary>
    /// <typeparam name="TDataItem">The type of grid data items.</typeparam>
    public class GridDataItemChangedEventArgs<TDataItem>
        where TDataItem : class
    {
        /// <summary>
        /// Only code in this assembly can create these arguments, so handlers receive them and
        /// never build them.
        /// </summary>
        internal GridDataItemChangedEventArgs(IMgGridBase grid, TDataItem dataItem, TrackingState trackingState)
        {
            // A grid is required and a null one throws, but the data item may be null.
            Grid = grid ?? throw new ArgumentNullException(nameof(grid));
            DataItem = dataItem;
            TrackingState = trackingState;
        }

        /// <summary>
        /// Gets the grid instance that triggered the change.
        /// </summary>
        public IMgGridBase Grid { get; }

        /// <summary>
        /// Gets the changed data item.
        /// </summary>
        public TDataItem DataItem { get; }

        /// <summary>
        /// Gets the new tracking state.
        /// </summary>
        public TrackingState TrackingState { get; }

        /// <summary>
        /// Gets or sets whether invoking the state change should be canceled.
        /// </summary>
        public bool CancelStateChangeInvoke { get; set; }
    }
}
