/*
 * Keeps a client-side list of Id-keyed items in step with a server through a SignalR client. It
 * loads the whole list or single items by message tag, and lets callers add, update and remove
 * items while a change tracker records each edit with its original value. It later posts those
 * edits and merges the server's replies. One private lock guards the list and tracker; async
 * methods take it only around synchronous steps, and a counter of running loads and saves drives
 * IsSyncing and OnSyncingStateChanged.
 */
using System.Diagnostics.CodeAnalysis;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Serializers.Jsons;
using System.Buffers;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Interfaces;
using TaldeLix.Services.SignalRs;

namespace TaldeLix.Services.Server.SignalRs;

/// <summary>
/// Generic over the item type, its Id (a struct whose default value means "no Id") and the concrete
/// list type held as InnerList, so a caller can supply an observable collection or a plain list.
/// Besides the plain IList members it offers overloads with autoSave that post the single change
/// right after applying it.
/// </summary>
[Serializable, DebuggerDisplay("Count = {Count}")]
public abstract class AcSignalRDataSource<TDataItem, TId, TIList> : IList<TDataItem>, IList, IReadOnlyList<TDataItem>
    where TDataItem : class, IId<TId>
    where TId : struct
    where TIList : class, IList<TDataItem>
{
    #region Fields, Properties

    /// <summary>
    /// Optional values sent ahead of FilterText as the parameters of the get-all request; see
    /// GetContextParams.
    /// </summary>
    public object[]? ContextIds;

    /// <summary>
    /// Client used for every network call; the data source only chooses message tags and
    /// parameters.
    /// </summary>
    public AcSignalRClientBase SignalRClient;


    /// <summary>
    /// Message tags for get-all, get-item and the per-TrackingState save messages. A tag of 0 means
    /// the operation is not configured, and the methods check for that before calling out.
    /// </summary>
    protected readonly SignalRCrudTags SignalRCrudTags;

    /// <summary>
    /// Awaited after LoadItem merges a fetched item, and invoked after a saved item is merged back,
    /// with the item and the TrackingState that was saved (or Get).
    /// </summary>
    public Func<ItemChangedEventArgs<TDataItem>, Task>? OnDataSourceItemChanged;
    /// <summary>
    /// Awaited after a load finishes and the lock is released, except when the load starts a
    /// background refresh; the refresh's own load then raises it.
    /// </summary>
    public Func<Task>? OnDataSourceLoaded;

    /// <summary>
    /// Number of load and save operations in flight, changed only through Interlocked in BeginSync
    /// and EndSync, so overlapping operations from several threads count correctly.
    /// </summary>
    private int _activeSyncOperations;
    /// <summary>
    /// Raised with true when the count goes from 0 to 1 and with false when it returns to 0. Two
    /// overlapping saves therefore give one true and one false, not two of each.
    /// </summary>
    public event Action<bool>? OnSyncingStateChanged;

    /// <summary>
    /// When not null it is appended as the last get-all parameter, after ContextIds.
    /// </summary>
    public string? FilterText { get; set; }

    // Public property - external code cannot increment/decrement the counter
    public bool IsSyncing => _activeSyncOperations > 0;

    // Private methods - only the class can manage the counter
    private void BeginSync()
    {
        // Only the call that moves the counter from 0 to 1 reports the start; nested or parallel
        // calls just add to it.
        var wasNotSyncing = Interlocked.Increment(ref _activeSyncOperations) == 1;
        if (wasNotSyncing)
            OnSyncingStateChanged?.Invoke(true);
    }

    private void EndSync()
    {
        // Only the decrement that brings the counter back to 0 reports the end. The load and save
        // methods call EndSync from a finally block, so an exception does not leave the counter
        // raised.
        var stillSyncing = Interlocked.Decrement(ref _activeSyncOperations) == 0;
        if (stillSyncing)
            OnSyncingStateChanged?.Invoke(false);
    }

    /// <summary>
    /// One lock guards InnerList and TrackingItems. Synchronous members take _syncRoot with lock,
    /// awaiting members with Monitor.Enter/Exit, and hold it only between two awaits, never across
    /// one.
    /// </summary>
    private readonly object _syncRoot = new();
    /// <summary>
    /// Default comparer for TId, so Id equality follows the struct's own Equals.
    /// </summary>
    private readonly EqualityComparer<TId> _equalityComparerId = EqualityComparer<TId>.Default;
    /// <summary>
    /// Created through Activator.CreateInstance, so TIList needs a public parameterless
    /// constructor. It may later be swapped for a caller's list by SetWorkingReferenceList or a
    /// load with setSourceToWorkingReferenceList.
    /// </summary>
    protected TIList InnerList = Activator.CreateInstance<TIList>();
    /// <summary>
    /// Holds the pending change state for each tracked Id with its current and original value;
    /// SaveChanges posts these entries and Rollback undoes them.
    /// </summary>
    protected readonly ChangeTracking<TDataItem, TId> TrackingItems = new();

    /// <summary>
    /// An item whose Id equals default(TId), for example 0 for int or Guid.Empty, counts as having
    /// no Id and is refused by Add, Insert and updates.
    /// </summary>
    protected bool HasIdValue(TDataItem dataItem) => !_equalityComparerId.Equals(dataItem.Id, default!);
    protected bool IdEquals(TId id1, TId id2) => _equalityComparerId.Equals(id1, id2);
    /// <summary>
    /// The *Unsafe helpers take no lock. Callers must already hold _syncRoot.
    /// </summary>
    protected int FindIndexInnerListUnsafe(TId id) => InnerList.FindIndex(x => IdEquals(x.Id, id));

    /// <summary>
    /// Linear scan like FindIndexInnerListUnsafe; returns null when no item has the Id.
    /// </summary>
    protected TDataItem? FirstOrDefaultInnerListUnsafe(TId id) => InnerList.FirstOrDefault(x => IdEquals(x.Id, id));

    #endregion


    #region Constructors

    /// <summary>
    /// Stores the arguments only; no data is fetched until a LoadDataSource method runs.
    /// </summary>
    public AcSignalRDataSource(AcSignalRClientBase signalRClient, SignalRCrudTags signalRCrudTags, object[]? contextIds = null)
    {
        ContextIds = contextIds;
        SignalRCrudTags = signalRCrudTags;
        SignalRClient = signalRClient;
    }

    #endregion

    #region Properties and methods of IList

    /// <summary>
    /// Reported as synchronized because the members take the lock; SyncRoot exposes that same lock,
    /// so outside code holding it blocks the members here.
    /// </summary>
    public bool IsSynchronized => true;
    public object SyncRoot => _syncRoot;
    public bool IsFixedSize => false;

    /// <summary>
    /// Becomes true once a caller's list has been adopted, by SetWorkingReferenceList or by a load
    /// with setSourceToWorkingReferenceList; nothing here sets it back to false.
    /// </summary>
    public bool HasWorkingReferenceList { get; private set; }

    /// <summary>
    /// Makes the caller's list the InnerList so edits here appear directly in it. A null list is
    /// ignored.
    /// </summary>
    public void SetWorkingReferenceList(TIList workingIList)
    {
        if (workingIList == null) return;

        lock (_syncRoot)
        {
            HasWorkingReferenceList = true;
            // Already using this list, so there is nothing to move.
            if (ReferenceEquals(InnerList, workingIList)) return;

            // An empty incoming list first receives the current items, so adopting it keeps the
            // data; a non-empty one replaces the data with its own items. Example: InnerList holds
            // A and B and workingIList is empty, so after the swap workingIList holds A and B.
            if (workingIList.Count == 0)
                AddRangeUnsafe(InnerList, workingIList);

            // Clears the old list and the change tracking before the swap, so tracked edits from
            // the old list do not carry over.
            ClearUnsafe(true);
            InnerList = workingIList;
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; reading or changing it bypasses the lock and the change
    /// tracking.
    /// </summary>
    public TIList GetReferenceInnerList() => InnerList;

    /// <summary>
    /// Builds the get-all parameters as ContextIds followed by FilterText. Example: ContextIds [7]
    /// and FilterText "ab" give [7, "ab"]; with neither set, or with an empty ContextIds and no
    /// filter, the result is null.
    /// </summary>
    private object[]? GetContextParams()
    {
        List<object>? result = null;

        if (ContextIds != null)
        {
            result = [];
            result.AddRange(ContextIds!);
        }
        if (FilterText != null)
        {
            result ??= [];
            result.Add(FilterText);
        }

        // An empty ContextIds array with no filter leaves an empty list, which becomes null so no
        // empty parameter array is sent.
        if (result?.Count == 0) result = null;

        return result?.ToArray();
    }

    /// <summary>
    /// Fetches the whole list as TIList and merges it into the existing InnerList through
    /// LoadDataSource(TIList, ...), without a background refresh or a list swap.
    /// </summary>
    public async Task LoadDataSource(bool clearChangeTracking = true)
    {
        // Tag 0 means no get-all message is configured. The check comes before BeginSync, so the
        // counter is not raised for a call that cannot run.
        if (SignalRCrudTags.GetAllMessageTag == 0) throw new ArgumentException("SignalRCrudTags.GetAllMessageTag == SignalRTags.None");
        BeginSync();
        try
        {
            var responseData = await SignalRClient.GetAllAsync<TIList>(SignalRCrudTags.GetAllMessageTag, GetContextParams());

            // A null response counts as a failure; EndSync still runs in the finally block.
            if (responseData == null) throw new NullReferenceException();

            await LoadDataSource(responseData, false, false, clearChangeTracking);
        }
        finally
        {
            EndSync();
        }
    }

    /// <summary>
    /// Same load as LoadDataSource, but the reply stays as raw SignalResponseDataMessage bytes and
    /// is decoded by LoadDataSourceFromResponseData with the serializer type the response names.
    /// </summary>
    public Task LoadDataSourceAsync(bool clearChangeTracking = true)
    {
        if (SignalRCrudTags.GetAllMessageTag == 0) throw new ArgumentException("SignalRCrudTags.GetAllMessageTag == SignalRTags.None");
        BeginSync();
        // ContinueWith with an async lambda yields a task of a task. Unwrap returns the inner one,
        // so callers await the whole load including the merge.
        return SignalRClient.GetAllAsync<SignalResponseDataMessage>(
            SignalRCrudTags.GetAllMessageTag,
            GetContextParams()
        ).ContinueWith(async task =>
        {
            try
            {
                // task.Result rethrows a failed or cancelled request as an exception, which still
                // reaches the finally below.
                var response = task.Result;
                // Any non-success status or missing data is treated as a failed load.
                if (response == null || response.Status != SignalResponseStatus.Success || response.ResponseData == null)
                    throw new NullReferenceException($"LoadDataSourceAsync; Status: {response?.Status}");

                await LoadDataSourceFromResponseData(response.ResponseData, response.DataSerializerType,
                    false, false, clearChangeTracking);
            }
            finally
            {
                // Ends the sync started before the request, whether the merge succeeded or threw.
                EndSync();
            }
        }).Unwrap();
    }

    /// <summary>
    /// Merge new data from a response data
    /// </summary>
    public async Task LoadDataSourceFromResponseData(byte[] responseData, AcSerializerType serializerType, bool refreshDataFromDbAsync = false,
        bool setSourceToWorkingReferenceList = false, bool clearChangeTracking = true)
    {
        // Held only across the synchronous decode and merge, and released before
        // OnDataSourceLoaded is awaited.
        Monitor.Enter(_syncRoot);

        try
        {
            // Default path: merge the reply into the existing InnerList so references to that list
            // stay valid.
            if (!setSourceToWorkingReferenceList)
            {
                if (serializerType == AcSerializerType.Binary)
                {
                    var innerList = InnerList;
                    if (innerList is IAcObservableCollection observable)
                    {
                        // BeginUpdate and EndUpdate bracket the binary merge. EndUpdate sits in
                        // finally, so the BeginUpdate is paired even if the merge throws.
                        observable.BeginUpdate();
                        try
                        {
                            responseData.BinaryToMerge(InnerList);
                        }
                        finally
                        {
                            observable.EndUpdate();
                        }
                    }
                    else
                    {
                        responseData.BinaryTo(InnerList);
                    }

                }
                else
                {
                    // Non-binary replies are GZip-compressed JSON text.
                    var json = DecompressJson(responseData);
                    var innerList = InnerList;
                    if (innerList is IAcObservableCollection observable)
                    {
                        observable.PopulateFromJson(json, false);
                    }
                    else
                    {
                        json.JsonTo(InnerList);
                    }
                }
            }
            else
            {
                // Swap path: decode a new TIList and adopt it as InnerList.
                TIList? resultFromjson;

                if (serializerType == AcSerializerType.Binary)
                    resultFromjson = responseData.BinaryTo<TIList>();
                else
                    resultFromjson = DecompressJson(responseData).JsonTo<TIList>();

                // If decoding yields null, the current list is left as it is; only the
                // clearChangeTracking step below still applies.
                if (resultFromjson != null)
                {
                    // Empties the old list first, so an empty decoded list stays empty after the
                    // swap. SetWorkingReferenceListUnsafe then clears the tracking again as part
                    // of the swap.
                    ClearUnsafe(clearChangeTracking);
                    SetWorkingReferenceListUnsafe(resultFromjson);
                }
            }
            if (clearChangeTracking) TrackingItems.Clear();

            // A requested refresh is started without awaiting, and the method returns inside the
            // try. The finally still releases the lock, but OnDataSourceLoaded is skipped here;
            // the refresh raises it when its own load completes.
            if (refreshDataFromDbAsync)
            {
                // Fire-and-forget refresh (not awaited)
                TaskHelper.Forget(LoadDataSourceAsync(false));
                return;
            }
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        // Runs after the lock is released, so the callback does not execute inside the lock.
        if (OnDataSourceLoaded != null) await OnDataSourceLoaded();
    }

    /// <summary>
    /// JSON responses arrive GZip-compressed (SignalResponseDataMessage); this gives their text.
    /// </summary>
    private static string DecompressJson(byte[] responseData)
    {
        // The decompressed bytes come in a buffer rented from ArrayPool. Only the first length
        // bytes are valid, since a rented array can be larger.
        var (buffer, length) = SignalRSerializationHelper.DecompressToRentedBuffer(responseData);
        try
        {
            return Encoding.UTF8.GetString(buffer, 0, length);
        }
        finally
        {
            // Returned in finally so the buffer goes back to the pool even if decoding throws; the
            // string has already been built from it by then.
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// Loads from an in-memory list. By default the items are copied into InnerList; when
    /// setSourceToWorkingReferenceList is true, fromSource is adopted as InnerList.
    /// </summary>
    public async Task LoadDataSource(TIList fromSource, bool refreshDataFromDbAsync = false, bool setSourceToWorkingReferenceList = false, bool clearChangeTracking = true)
    {
        Monitor.Enter(_syncRoot);
        try
        {
            // Passing the current InnerList itself copies nothing; only the tracking and callback
            // steps run.
            if (!ReferenceEquals(InnerList, fromSource))
            {
                if (!setSourceToWorkingReferenceList)
                {
                    // Copies the items into the existing InnerList rather than adopting
                    // fromSource.
                    fromSource!.CopyTo(InnerList);
                }
                else
                {
                    // Clears the old list first, so when fromSource is empty the swap leaves an
                    // empty list.
                    ClearUnsafe(clearChangeTracking);
                    SetWorkingReferenceListUnsafe(fromSource);
                }
            }
            // Runs on every branch, as after a load from a response.
            if (clearChangeTracking) TrackingItems.Clear();

            // As in LoadDataSourceFromResponseData, a requested refresh returns early and leaves
            // OnDataSourceLoaded to the refresh.
            if (refreshDataFromDbAsync)
            {
                // Fire-and-forget refresh (not awaited)
                TaskHelper.Forget(LoadDataSourceAsync(false));
                return;
            }
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        if (OnDataSourceLoaded != null) await OnDataSourceLoaded();
    }

    /// <summary>
    /// Fetches one item by Id and merges it. An existing entry with that Id receives its values
    /// through CopyTo and keeps its instance; otherwise the item is appended. Neither case is
    /// recorded in TrackingItems, so the fetch does not create a pending change.
    /// </summary>
    public async Task<TDataItem?> LoadItem(TId id)
    {
        if (SignalRCrudTags.GetItemMessageTag == 0) throw new ArgumentException("SignalRCrudTags.GetItemMessageTag == SignalRTags.None");

        var resultitem = await SignalRClient.GetByIdAsync<TDataItem>(SignalRCrudTags.GetItemMessageTag, id);

        // A null result from the server leaves the list unchanged and raises no event.
        if (resultitem == null) return null;

        Monitor.Enter(_syncRoot);
        try
        {
            var index = FindIndexInnerListUnsafe(id);
            if (index >= 0) resultitem.CopyTo(InnerList[index]);
            else InnerList.Add(resultitem);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        // The event carries the fetched instance, not the list entry it was copied into.
        var eventArgs = new ItemChangedEventArgs<TDataItem>(resultitem, TrackingState.Get);

        if (OnDataSourceItemChanged != null) await OnDataSourceItemChanged(eventArgs);

        return resultitem;
    }

    #region IList, ICollection

    public TDataItem this[int index]
    {
        get
        {
            lock (_syncRoot)
            {
                // Checked under the lock so the range test and the read see the same list.
                if (index < 0 || index >= InnerList.Count) throw new ArgumentOutOfRangeException(nameof(index));
                return InnerList[index];
            }
        }
        set
        {
            lock (_syncRoot)
            {
                // Setting by index records an Updated tracking entry and requires the new item to
                // keep the Id already at that index.
                UpdateUnsafe(index, value);
            }
        }
    }
    /// <summary>
    /// Adds without saving. The Id must be set and unique in the list, and the addition is tracked
    /// as Added.
    /// </summary>
    public void Add(TDataItem newValue)
    {
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "Add->HasIdValue(newValue) == false");
        lock (_syncRoot)
        {
            // The duplicate check and the add share one lock, so two threads cannot both add the
            // same Id.
            if (ContainsUnsafe(newValue)) throw new ArgumentException($"It already contains this Id! {newValue}", nameof(newValue));

            AddUnsafe(newValue);
        }
    }
    /// <summary>
    /// Same checks and tracking as Add. With autoSave the item is posted right away and the
    /// server's copy returned; otherwise newValue itself is returned.
    /// </summary>
    public async Task<TDataItem> Add(TDataItem newValue, bool autoSave)
    {
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "Add->HasIdValue(newValue) == false");

        Monitor.Enter(_syncRoot);
        try
        {
            if (ContainsUnsafe(newValue)) throw new ArgumentException($"It already contains this Id! {newValue}", nameof(newValue));

            AddUnsafe(newValue);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        // The save runs after the lock is released, because it awaits a network call.
        return autoSave ? await SaveItem(newValue, TrackingState.Added) : newValue;
    }

    /// <summary>
    /// Replaces the entry with the same Id or appends newValue. With autoSave it posts the item as
    /// Updated or Added, depending on which of the two happened.
    /// </summary>
    public async Task<TDataItem> AddOrUpdate(TDataItem newValue, bool autoSave)
    {
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "AddOrUpdate->newValue.Id.IsNullOrEmpty()");

        Monitor.Enter(_syncRoot);

        int index;
        try
        {
            index = FindIndexInnerListUnsafe(newValue.Id);
            if (index > -1)
            {
                UpdateUnsafe(index, newValue);
            }
            else
            {
                AddUnsafe(newValue);
            }
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }
        // index was set under the lock, and index > -1 means an existing entry was replaced.
        // Example: Id 5 found at index 2 saves as Updated; Id 9 not found (index -1) saves as
        // Added.
        return autoSave ? await SaveItem(newValue, index > -1 ? TrackingState.Updated : TrackingState.Added) : newValue;
    }

    private void AddUnsafe(TDataItem newValue)
    {
        // Added entries have no original value, hence null. Rolling back an Added entry removes
        // the item instead of restoring a value.
        TrackingItems.AddTrackingItem(TrackingState.Added, newValue, null!);
        InnerList.Add(newValue);
    }

    /// <summary>
    /// Adds many items in one call. Unlike Add, these items are not recorded in TrackingItems and
    /// their Ids are not checked.
    /// </summary>
    public void AddRange(IEnumerable<TDataItem> source)
    {
        lock (_syncRoot)
        {
            AddRangeUnsafe(source, InnerList);
        }
    }

    // not thread-safe
    private void AddRangeUnsafe(IEnumerable<TDataItem> source, TIList destination)
    {
        // Uses the bulk add the destination type offers, and falls back to adding items one by
        // one.
        switch (destination)
        {
            case IAcObservableCollection observable:
                observable.AddRange(source);
                break;
            case List<TDataItem> list:
                list.AddRange(source);
                break;
            default:
                foreach (var item in source)
                    destination.Add(item);
                break;
        }
    }

    /// <summary>
    /// Same rules and tracking as Add, but places the item at index.
    /// </summary>
    public void Insert(int index, TDataItem newValue)
    {
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "Insert->newValue.Id.IsNullOrEmpty()");
        lock (_syncRoot)
        {
            if (ContainsUnsafe(newValue)) throw new ArgumentException($"Insert; It already contains this Id! {newValue}", nameof(newValue));

            TrackingItems.AddTrackingItem(TrackingState.Added, newValue, null!);
            InnerList.Insert(index, newValue);
        }
    }
    /// <summary>
    /// Async form of Insert. With autoSave the item is posted as Added after the lock is released.
    /// </summary>
    public async Task<TDataItem> Insert(int index, TDataItem newValue, bool autoSave)
    {
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "Insert->newValue.Id.IsNullOrEmpty()");

        Monitor.Enter(_syncRoot);
        try
        {
            if (ContainsUnsafe(newValue)) throw new ArgumentException($"Insert; It already contains this Id! {newValue}", nameof(newValue));

            TrackingItems.AddTrackingItem(TrackingState.Added, newValue, null!);
            InnerList.Insert(index, newValue);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        return autoSave ? await SaveItem(newValue, TrackingState.Added) : newValue;
    }

    /// <summary>
    /// The index is looked up under the lock and applied under it again later. If the list changes
    /// in between, UpdateUnsafe can throw on a range or Id mismatch.
    /// </summary>
    public Task<TDataItem> Update(TDataItem newItem, bool autoSave)
    {
        // If no item has the Id, index is -1 and UpdateUnsafe throws ArgumentOutOfRangeException.
        int index;
        lock (_syncRoot)
        {
            index = FindIndexInnerListUnsafe(newItem.Id);
        }

        return Update(index, newItem, autoSave);
    }

    /// <summary>
    /// Replaces the item at index under the lock, then optionally posts it as Updated.
    /// </summary>
    public async Task<TDataItem> Update(int index, TDataItem newValue, bool autoSave)
    {
        Monitor.Enter(_syncRoot);
        try
        {
            UpdateUnsafe(index, newValue);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        return autoSave ? await SaveItem(newValue, TrackingState.Updated) : newValue;
    }

    /// <summary>
    /// Shared by the indexer, Update and AddOrUpdate; the caller holds the lock.
    /// </summary>
    private void UpdateUnsafe(int index, TDataItem newValue)
    {
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "UpdateUnsafe->newValue.Id.IsNullOrEmpty()");
        if (index < 0 || index >= InnerList.Count) throw new ArgumentOutOfRangeException(nameof(index));

        var currentItem = InnerList[index];
        // The index must still hold an item with the same Id, so a stale index cannot overwrite a
        // different item.
        if (!IdEquals(currentItem.Id, newValue.Id)) throw new ArgumentException($"UpdateUnsafe; currentItem.Id != item.Id! {newValue}", nameof(newValue));

        // The replaced instance becomes the original value, so a rollback can restore it.
        TrackingItems.AddTrackingItem(TrackingState.Updated, newValue, currentItem);
        // The new instance replaces the old one in the list; the old instance itself is not
        // modified.
        InnerList[index] = newValue;
    }
    /// <summary>
    /// Finds the entry by Id, not by reference, so any instance with the same Id removes it. The
    /// removal is tracked as Deleted.
    /// </summary>
    public bool Remove(TDataItem item)
    {
        lock (_syncRoot)
        {
            var index = FindIndexInnerListUnsafe(item.Id);
            if (index < 0) return false;

            RemoveAtUnsafe(index);

            return true;
        }
    }

    /// <summary>
    /// Removes by Id and, with autoSave, posts the removed item as Deleted after the lock is
    /// released.
    /// </summary>
    public async Task<bool> Remove(TId id, bool autoSave)
    {
        Monitor.Enter(_syncRoot);
        TDataItem item;
        try
        {
            item = FirstOrDefaultInnerListUnsafe(id)!;

            if (item == null) return true;

            var index = FindIndexInnerListUnsafe(id);
            if (index < 0) return false;

            RemoveAtUnsafe(index);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }
        if (autoSave)
        {
            await SaveItem(item, TrackingState.Deleted);
        }
        return true;
    }

    /// <summary>
    /// Returns false and saves nothing when no entry has the item's Id.
    /// </summary>
    public async Task<bool> Remove(TDataItem item, bool autoSave)
    {
        Monitor.Enter(_syncRoot);
        bool result;
        try
        {
            var index = FindIndexInnerListUnsafe(item.Id);
            if (index < 0)
            {
                result = false;
            }
            else
            {
                RemoveAtUnsafe(index);
                result = true;
            }
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        // The non-short-circuit & evaluates both flags; the save runs only when autoSave is set
        // and an entry was removed.
        if (autoSave & result)
        {
            await SaveItem(item, TrackingState.Deleted);
        }

        return result;
    }

    /// <summary>
    /// Removes by Id and hands back the removed instance; the removal is tracked like RemoveAt.
    /// </summary>
    public bool TryRemove(TId id, [NotNullWhen(true)] out TDataItem? item)
    {
        lock (_syncRoot)
        {
            item = FirstOrDefaultInnerListUnsafe(id)!;
            if (item == null) return false;
            var index = FindIndexInnerListUnsafe(id);
            if (index < 0) return false;

            RemoveAtUnsafe(index);
            return true;
        }
    }

    public void RemoveAt(int index)
    {
        lock (_syncRoot)
        {
            RemoveAtUnsafe(index);
        }
    }

    /// <summary>
    /// The caller holds the lock. The removed item is recorded as both current and original value,
    /// so a rollback can add it back.
    /// </summary>
    private void RemoveAtUnsafe(int index)
    {
        var currentItem = InnerList[index];
        // An item without an Id cannot be tracked by Id, so it is refused before anything changes.
        if (!HasIdValue(currentItem)) throw new ArgumentNullException(nameof(currentItem), $"RemoveAt->item.Id.IsNullOrEmpty(); index: {index}");

        TrackingItems.AddTrackingItem(TrackingState.Deleted, currentItem, currentItem);
        InnerList.RemoveAt(index);
    }

    public async Task RemoveAt(int index, bool autoSave)
    {
        Monitor.Enter(_syncRoot);
        TDataItem currentItem;
        try
        {
            // Read before removal so the removed instance can be posted as Deleted after the lock
            // is released.
            currentItem = InnerList[index];

            RemoveAtUnsafe(index);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        if (autoSave)
        {
            await SaveItem(currentItem, TrackingState.Deleted);
        }
    }

    /// <summary>
    /// Returns a snapshot list so callers can enumerate it without holding the lock.
    /// </summary>
    public List<TrackingItem<TDataItem, TId>> GetTrackingItems()
    {
        lock (_syncRoot)
        {
            return TrackingItems.ToList();
        }
    }

    /// <summary>
    /// Flags an item to be saved as Updated without replacing it in the list.
    /// </summary>
    public void SetTrackingStateToUpdate(TDataItem item)
    {
        lock (_syncRoot)
        {
            if (TrackingItems.TryGetTrackingItem(item.Id, out var trackingItem))
            {
                // An entry already tracked as Added stays Added, so it is still posted as an
                // insert; any other state becomes Updated.
                if (trackingItem.TrackingState != TrackingState.Added)
                    trackingItem.TrackingState = TrackingState.Updated;

                return;
            }

            // Items not in the list are ignored. Otherwise the list entry is recorded as the
            // original value.
            var currentItem = FirstOrDefaultInnerListUnsafe(item.Id);

            if (currentItem == null) return;

            TrackingItems.AddTrackingItem(TrackingState.Updated, item, currentItem);
        }
    }

    public bool TryGetTrackingItem(TId id, [NotNullWhen(true)] out TrackingItem<TDataItem, TId>? trackingItem)
    {
        lock (_syncRoot)
        {
            return TrackingItems.TryGetTrackingItem(id, out trackingItem);
        }
    }

    /// <summary>
    /// Posts every tracked change one at a time and returns the entries still tracked afterwards.
    /// </summary>
    public async Task<List<TrackingItem<TDataItem, TId>>> SaveChanges()
    {
        BeginSync();
        try
        {
            Monitor.Enter(_syncRoot);
            List<TrackingItem<TDataItem, TId>> itemsToSave;
            try
            {
                // Snapshot taken under the lock. The saves below await network calls and run
                // without it, so edits made during the save are not part of this pass.
                itemsToSave = TrackingItems.ToList();
            }
            finally
            {
                Monitor.Exit(_syncRoot);
            }

            foreach (var trackingItem in itemsToSave)
            {
                try
                {
                    // Awaited one at a time, in snapshot order; a failure in one save does not
                    // stop the rest.
                    await SaveTrackingItemUnsafe(trackingItem);
                }
                catch (Exception)
                {
                    // A failed save undoes that item locally and drops its tracking entry, so a
                    // later SaveChanges does not post it again.
                    TryRollbackItem(trackingItem.CurrentValue.Id, out _);
                }
            }

            // Saved entries are removed in ProcessSavedResponseItem and failed ones by rollback.
            // Entries left here include changes recorded while saving.
            lock (_syncRoot)
            {
                return TrackingItems.ToList();
            }
        }
        finally
        {
            EndSync();
        }
    }
    /// <summary>
    /// Same loop as SaveChanges, but through the callback-based post, and it returns nothing.
    /// </summary>
    public async Task SaveChangesAsync()
    {
        BeginSync();
        try
        {
            Monitor.Enter(_syncRoot);
            List<TrackingItem<TDataItem, TId>> itemsToSave;
            try
            {
                itemsToSave = TrackingItems.ToList();
            }
            finally
            {
                Monitor.Exit(_syncRoot);
            }

            foreach (var trackingItem in itemsToSave)
            {
                try
                {
                    // The merge of each reply happens in the response callback given to
                    // PostDataAsync.
                    await SaveTrackingItemUnsafeAsync(trackingItem);
                }
                catch (Exception)
                {
                    TryRollbackItem(trackingItem.CurrentValue.Id, out _);
                }
            }
        }
        finally
        {
            EndSync();
        }
    }

    /// <summary>
    /// Posts the tracked change for one Id in its tracked state; throws when the Id has no tracking
    /// entry.
    /// </summary>
    public async Task<TDataItem> SaveItem(TId id)
    {
        Monitor.Enter(_syncRoot);
        TrackingItem<TDataItem, TId> trackingItem;
        try
        {
            if (!TrackingItems.TryGetTrackingItem(id, out trackingItem)) throw new NullReferenceException($"SaveItem; trackingItem not found for id: {id}");
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }

        return await SaveTrackingItemUnsafe(trackingItem);
    }

    /// <summary>
    /// Posts the list entry with the given Id in the state the caller names, whether or not it is
    /// tracked.
    /// </summary>
    public async Task<TDataItem> SaveItem(TId id, TrackingState trackingState)
    {
        TDataItem? item;

        lock (_syncRoot)
        {
            item = FirstOrDefaultInnerListUnsafe(id);
        }

        if (item == null) throw new NullReferenceException($"SaveItem; item not found for id: {id}");

        return await SaveItem(item, trackingState);
    }

    /// <summary>
    /// Posts an item without taking the lock around the call; the reply is merged back by
    /// ProcessSavedResponseItem.
    /// </summary>
    public Task<TDataItem> SaveItem(TDataItem item, TrackingState trackingState) => SaveItemUnsafe(item, trackingState);

    private Task<TDataItem> SaveTrackingItemUnsafe(TrackingItem<TDataItem, TId> trackingItem) => SaveItemUnsafe(trackingItem.CurrentValue, trackingItem.TrackingState);

    private Task SaveTrackingItemUnsafeAsync(TrackingItem<TDataItem, TId> trackingItem) =>
        SaveItemUnsafeAsync(trackingItem.CurrentValue, trackingItem.TrackingState);

    /// <summary>
    /// Picks the message tag from the tracking state and posts the item. Tag 0 means that state has
    /// no save message, and the method throws before any call.
    /// </summary>
    private Task<TDataItem> SaveItemUnsafe(TDataItem item, TrackingState trackingState)
    {
        var messageTag = SignalRCrudTags.GetMessageTagByTrackingState(trackingState);
        if (messageTag == 0) throw new ArgumentException("SaveItemUnsafe; messageTag == SignalRTags.None");
        // ContinueWith on TaskScheduler.Default runs the merge on a pool thread rather than the
        // caller's context; task.Result rethrows a failed request.
        return SignalRClient.PostDataAsync<TDataItem>(messageTag, item).ContinueWith(task =>
        {
            if (task.Result == null)
            {
                // A null reply undoes the local change. If there was nothing tracked to undo, the
                // method throws.
                if (TryRollbackItem(item.Id, out _)) return item;
                throw new NullReferenceException("SaveItemUnsafe; result == null");
            }

            // The original Id is passed so the tracking entry and the list entry are found even if
            // the server's copy carries a different Id.
            ProcessSavedResponseItem(task.Result, trackingState, item.Id);
            return task.Result;
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Variant used by SaveChangesAsync: an unconfigured tag is skipped without throwing, and the
    /// reply is handled in the response callback.
    /// </summary>
    private Task SaveItemUnsafeAsync(TDataItem item, TrackingState trackingState)
    {
        var messageTag = SignalRCrudTags.GetMessageTagByTrackingState(trackingState);
        if (messageTag == 0) return Task.CompletedTask;
        return SignalRClient.PostDataAsync<TDataItem>(messageTag, item, response =>
        {
            TDataItem resultItem;
            // A non-success status or an empty payload is handled like a null reply in
            // SaveItemUnsafe.
            if (response.Status != SignalResponseStatus.Success || response.ResponseData == null)
            {
                if (TryRollbackItem(item.Id, out _)) return;
                throw new NullReferenceException($"SaveItemUnsafeAsync; Status: {response.Status}");
            }
            else
                resultItem = response.GetResponseData<TDataItem>()!;

            ProcessSavedResponseItem(resultItem, trackingState, item.Id);
        });
    }

    /// <summary>
    /// Drops the tracking entry for originalId and copies the server's item onto the list entry
    /// with that Id, keeping the list's instance. It then raises OnDataSourceItemChanged outside
    /// the lock.
    /// </summary>
    private Task ProcessSavedResponseItem(TDataItem resultItem, TrackingState trackingState, TId originalId)
    {
        // A null result leaves tracking and the list unchanged and raises nothing.
        if (resultItem == null) return Task.CompletedTask;

        ItemChangedEventArgs<TDataItem> eventArgs;

        lock (_syncRoot)
        {
            if (TrackingItems.TryGetTrackingItem(originalId, out var trackingItem))
                TrackingItems.Remove(trackingItem);

            var index = FindIndexInnerListUnsafe(originalId);
            if (index >= 0)
            {
                resultItem.CopyTo(InnerList[index]);
            }
        }

        eventArgs = new ItemChangedEventArgs<TDataItem>(resultItem, trackingState);

        return OnDataSourceItemChanged != null ? OnDataSourceItemChanged(eventArgs) : Task.CompletedTask;
    }

    /// <summary>
    /// The caller holds the lock. Reverses one tracked change: an Added item is removed, and an
    /// Updated or Deleted item gets its original values back. If that item is no longer in the
    /// list, its original is appended at the end rather than at its former index.
    /// </summary>
    private void RollbackItemUnsafe(TrackingItem<TDataItem, TId> trackingItem)
    {
        var index = FindIndexInnerListUnsafe(trackingItem.CurrentValue.Id);
        if (index >= 0)
        {
            if (trackingItem.TrackingState == TrackingState.Added)
                InnerList.RemoveAt(index);
            else
                trackingItem.OriginalValue.CopyTo(InnerList[index]);
        }
        else
        {
            if (trackingItem.TrackingState != TrackingState.Added)
                InnerList.Add(trackingItem.OriginalValue);
        }

        // The entry is dropped in every case, even when nothing was found to restore.
        TrackingItems.Remove(trackingItem);
    }

    /// <summary>
    /// Undoes the tracked change for one Id and hands back the original value. Returns false with
    /// null when the Id is not tracked.
    /// </summary>
    public bool TryRollbackItem(TId id, out TDataItem? originalValue)
    {
        lock (_syncRoot)
        {
            if (TrackingItems.TryGetTrackingItem(id, out var trackingItem))
            {
                originalValue = trackingItem.OriginalValue;
                RollbackItemUnsafe(trackingItem);
                return true;
            }

            originalValue = null;
            return false;
        }
    }

    public void Rollback()
    {
        lock (_syncRoot)
        {
            // Iterates a copy because RollbackItemUnsafe removes each entry from TrackingItems as
            // it goes.
            foreach (var currentItem in TrackingItems.ToList())
                RollbackItemUnsafe(currentItem);
        }
    }

    public int Count
    {
        get
        {
            lock (_syncRoot)
            {
                return InnerList.Count;
            }
        }
    }

    /// <summary>
    /// Plain Clear also discards all tracked changes.
    /// </summary>
    public void Clear() => Clear(true);

    /// <summary>
    /// With false the list is emptied but tracked changes remain. Rollback then re-adds the
    /// originals of entries that were not Added.
    /// </summary>
    public void Clear(bool clearChangeTracking)
    {
        lock (_syncRoot)
        {
            ClearUnsafe(clearChangeTracking);
        }
    }

    private void ClearUnsafe(bool clearChangeTracking)
    {
        if (clearChangeTracking) TrackingItems.Clear();
        InnerList.Clear();
    }

    /// <summary>
    /// Linear search by Id; returns -1 when the Id is absent.
    /// </summary>
    public int IndexOf(TId id)
    {
        lock (_syncRoot)
        {
            return FindIndexInnerListUnsafe(id);
        }
    }

    /// <summary>
    /// Matches by Id, not by reference.
    /// </summary>
    public int IndexOf(TDataItem item) => IndexOf(item.Id);

    /// <summary>
    /// The assignment inside the condition sets index to -1 when the Id is absent.
    /// </summary>
    public bool TryGetIndex(TId id, out int index) => (index = IndexOf(id)) > -1;

    public bool Contains(TDataItem item) => IndexOf(item) > -1;

    private bool ContainsUnsafe(TDataItem item) => FindIndexInnerListUnsafe(item.Id) > -1;

    public bool TryGetValue(TId id, [NotNullWhen(true)] out TDataItem? item)
    {
        lock (_syncRoot)
        {
            item = FirstOrDefaultInnerListUnsafe(id);
            return item != null;
        }
    }

    public void CopyTo(TDataItem[] array) => CopyTo(array, 0);

    public void CopyTo(TDataItem[] array, int arrayIndex)
    {
        lock (_syncRoot)
        {
            InnerList.CopyTo(array, arrayIndex);
        }
    }

    public int BinarySearch(int index, int count, TDataItem item, IComparer<TDataItem>? comparer)
    {
        throw new NotImplementedException(nameof(BinarySearch));
    }

    public int BinarySearch(TDataItem item) => BinarySearch(0, Count, item, null);

    public int BinarySearch(TDataItem item, IComparer<TDataItem>? comparer) => BinarySearch(0, Count, item, comparer);

    /// <summary>
    /// Enumerates a copy taken under the lock. Callers can enumerate while other threads change the
    /// list, and they see the contents as they were when the copy was taken.
    /// </summary>
    public IEnumerator<TDataItem> GetEnumerator()
    {
        lock (_syncRoot)
        {
            return InnerList.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// Wraps this data source itself, so reads go through its locked members and show later
    /// changes.
    /// </summary>
    public ReadOnlyCollection<TDataItem> AsReadOnly() => new(this);

    /// <summary>
    /// Null counts as compatible, so the non-generic members pass it on to the typed overloads.
    /// </summary>
    private static bool IsCompatibleObject(object value) => value is TDataItem || value == null;

    #region Non-Thread Unsafe methods

    /// <summary>
    /// Lock-free copy of SetWorkingReferenceList for callers that already hold the lock.
    /// </summary>
    private void SetWorkingReferenceListUnsafe(TIList workingIList)
    {
        HasWorkingReferenceList = true;
        if (ReferenceEquals(InnerList, workingIList)) return;

        if (workingIList.Count == 0)
            AddRangeUnsafe(InnerList, workingIList);

        ClearUnsafe(true);
        InnerList = workingIList;
    }

    #region Explicit interface implementations

    #region IList

    bool IList.IsReadOnly => false;

    object? IList.this[int index]
    {
        get => this[index];
        set
        {
            try
            {
                this[index] = (TDataItem)value!;
            }
            catch (InvalidCastException)
            {
                // Rethrown with the parameter name as its message; the original exception is not
                // kept as the inner exception.
                throw new InvalidCastException(nameof(value));
            }
        }
    }

    int IList.Add(object item)
    {
        try
        {
            Add((TDataItem)item);
        }
        catch (InvalidCastException)
        {
            throw new InvalidCastException(nameof(item));
        }

        // Assumes the new item sits at the end; Count is read again under its own lock.
        return Count - 1;
    }

    void IList.Clear() => Clear(true);

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    bool IList.Contains(object item) => IsCompatibleObject(item) && Contains((TDataItem)item);

    int IList.IndexOf(object item) => IsCompatibleObject(item) ? IndexOf((TDataItem)item) : -1;

    void IList.Insert(int index, object item)
    {
        try
        {
            Insert(index, (TDataItem)item);
        }
        catch (InvalidCastException)
        {
            throw new InvalidCastException(nameof(item));
        }
    }

    void IList.Remove(object item)
    {
        if (IsCompatibleObject(item))
            Remove((TDataItem)item);
    }

    #endregion

    #region ICollection<TDataItem>

    void ICollection<TDataItem>.Clear() => Clear(true);
    #endregion

    #region ICollection

    void ICollection.CopyTo(Array array, int arrayIndex)
    {
        // A null array passes this check and is rejected by Array.Copy.
        if (array is { Rank: not 1 }) throw new ArgumentException("Multi-dimensional arrays not supported");

        try
        {
            lock (_syncRoot)
            {
                // Copies from a snapshot array made under the lock.
                Array.Copy(InnerList.ToArray(), 0, array, arrayIndex, InnerList.Count);
            }
        }
        catch (ArrayTypeMismatchException)
        {
            throw new ArrayTypeMismatchException();
        }
    }

    int ICollection.Count => Count;
    int ICollection<TDataItem>.Count => Count;

    bool ICollection<TDataItem>.IsReadOnly => false;

    #endregion

    void IList<TDataItem>.RemoveAt(int index) => RemoveAt(index);

    int IReadOnlyCollection<TDataItem>.Count => Count;

    #endregion

    #endregion
    #endregion
    #endregion
}
