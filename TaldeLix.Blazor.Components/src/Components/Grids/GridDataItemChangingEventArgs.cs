using TaldeLix.Core.Enums;

namespace TaldeLix.Blazor.Components.Components.Grids
{
    /// <summary>
    /// Event arguments for data item state change synchronization.
    /// </summary>
    /// <typeparam name="TDataItem">The type of grid data items.</typeparam>
    public class GridDataItemChangingEventArgs<TDataItem> : GridDataItemChangedEventArgs<TDataItem>
        where TDataItem : class
    {
        /// <summary>
        /// Only code in this assembly can create these arguments; all three values go to the base
        /// constructor unchanged.
        /// </summary>
        internal GridDataItemChangingEventArgs(IMgGridBase grid, TDataItem dataItem, TrackingState trackingState)
        : base(grid, dataItem, trackingState)
        { }

        /// <summary>
        /// Set this to true to cancel the pending change.
        /// </summary>
        public bool IsCanceled { get; set; }
    }
}
