using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using TaldeLix.Core.Extensions;

namespace TaldeLix.Core.Helpers;

/// <summary>
/// Observable collection whose members lock SyncRoot. Nested BeginUpdate/EndUpdate calls hold back
/// change events and raise one Reset at the outermost EndUpdate.
/// </summary>
public class AcObservableCollection<T> : ObservableCollection<T>, IAcObservableCollection<T>
{
    private int _updateCount;

    /// <summary>
    /// Returns whether the observable collection is currently being updated.
    /// </summary>
    public bool IsUpdating
    {
        get { lock(_syncRoot) { return _updateCount > 0; } }
    }
    
    public object SyncRoot { get => _syncRoot; }
    private readonly object _syncRoot = new();

    #region ctor
    public AcObservableCollection() { }
    public AcObservableCollection(List<T> list) : base(list) { }
    public AcObservableCollection(IEnumerable<T> collection) : base(collection) { }
    #endregion

    #region Update
    /// <summary>
    /// Begins a collection update
    /// </summary>
    public void BeginUpdate()
    {
        lock(_syncRoot)
            _updateCount++;
    }

    /// <summary>
    /// Ends a collection update and raises CollectionChanged event of type <see cref="NotifyCollectionChangedAction.Reset"/>
    /// </summary>
    public void EndUpdate()
    {
        var shouldNotifyReset = false;

        lock (_syncRoot)
        {
            // An unmatched EndUpdate is ignored, so the counter never goes negative.
            if (_updateCount == 0) return;

            _updateCount--;
            shouldNotifyReset = _updateCount == 0;
        }

        // Reset is raised outside the lock so handlers that read the collection do not run while
        // it is held.
        if (shouldNotifyReset) NotifyReset();
    }

    /// <summary>
    /// Notifies listeners about the RESET action
    /// </summary>
    public void NotifyReset()
    {
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
    }
    #endregion

    #region ObservableCollection overrides
    /// <summary>Выполнение базовой операции интерфейса ICollection</summary>
    /// <param name="item">Новый добавляемый элемент</param>
    public new void Add(T item) { lock (_syncRoot) { base.Add(item); } }

    /// <summary>Выполнение базовой операции интерфейса ICollection</summary>
    /// <param name="item">Удаляемый элемент</param>
    /// <returns>True или false</returns>
    public new bool Remove(T item) { lock (_syncRoot) { return base.Remove(item); } }

    /// <summary>Выполнение базовой операции интерфейса IList</summary>
    /// <param name="index">Позиция вставляемого элемента</param>
    /// <param name="item">Вставляемый элемент</param>
    public new void Insert(int index, T item) { lock (_syncRoot) { base.Insert(index, item); } }

    /// <summary>Выполнение базовой операции интерфейса IList</summary>
    /// <param name="index">Индекс удаляемого элемента</param>
    public new void RemoveAt(int index) { lock (_syncRoot) { base.RemoveAt(index); } }

    /// <summary>Выполнение базовой операции интерфейса ICollection</summary>
    public new void Clear() { lock (_syncRoot) { base.Clear(); } }

    /// <summary>Выполнение базовой операции интерфейса IList</summary>
    /// <param name="oldIndex">Индекс перемещаемого элемента</param>
    /// <param name="newIndex">Позиция перемещения элемента</param>
    public new void Move(int oldIndex, int newIndex) { lock (_syncRoot) { base.Move(oldIndex, newIndex); } }
    #endregion

    #region ICollection/IList/IEnumerable interface
    /// <summary>
    /// These members hide the base ones with "new", so they lock only when called through this
    /// class type; calls through IList&lt;T&gt; or the base class skip the lock.
    /// </summary>
    public new T this[int index] { get { lock(_syncRoot) { return base[index]; } } set { lock(_syncRoot) { base[index] = value; } } }
    public new int Count { get { lock(_syncRoot) { return base.Count; } } }
    public new bool Contains(T item) { lock(_syncRoot) { return base.Contains(item); } }
    public new int IndexOf(T item) { lock(_syncRoot) { return base.IndexOf(item); } }
    public new void CopyTo(T[] array, int arrayIndex) { lock(_syncRoot) { base.CopyTo(array, arrayIndex); } }

    public List<T> ToList()
    {
        lock (_syncRoot) { return Items.ToList(); }
    }
    #endregion

    #region IAcObservableCollection<T> methods impementation
    public void Replace(IEnumerable<T> other)
    {
        // BeginUpdate comes before the lock and EndUpdate runs in finally, so a throwing
        // enumeration still raises Reset and does not leave the collection stuck in updating mode.
        BeginUpdate();

        try
        {
            lock(_syncRoot)
            {
                base.Clear();
                foreach (var item in other) base.Add(item);
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    public void Replace(IEnumerable other)
    {
        BeginUpdate();

        try
        {
            lock (_syncRoot)
            {
                base.Clear();
                // Each item is cast to T; an element of another type throws InvalidCastException
                // partway through, leaving the collection partly filled.
                foreach (T item in other) base.Add(item);    
            }
        }
        finally
        {
            EndUpdate();
        }
    }


    public void AddRange(IEnumerable other)
    {
        BeginUpdate();
        T newItem = default!;

        try
        {
            lock (_syncRoot)
            {
                foreach (var item in other)
                {
                    // Items that are not of type T are skipped without error, as are nulls, since
                    // "is" fails on null.
                    if (item is T castedItem)
                    {
                        newItem = castedItem;
                        base.Add(newItem);
                    }
                }
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    public void RemoveRange(IEnumerable other)
    {
        BeginUpdate();
        T otherItem = default!;

        try
        {
            lock (_syncRoot)
            {
                foreach (var item in other)
                {
                    if (item is T castedItem)
                    {
                        otherItem = castedItem;
                        base.Remove(otherItem);
                    }
                }
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    /// <summary>
    /// Sources that are not enumerable, including null, leave the collection unchanged.
    /// </summary>
    public void PopulateFrom(object? source) // for BINDING
    {
        switch (source)
        {
            case IEnumerable<T> enumerableT:
                Replace(enumerableT);
                break;
            case IEnumerable enumerable:
                Replace(enumerable);
                break;
        }
    }

    public void PopulateFromJson(string json, bool clearAll = false)
    {
        BeginUpdate();
        try
        {
            lock (_syncRoot)
            {
                if (clearAll) base.Clear();
                // Items are deserialized into the inner list directly; without clearAll they are
                // appended to the existing items.
                json.JsonTo(Items);
            }
        }
        finally
        {
            EndUpdate();
        }

    }

    /// <summary>
    /// Sorts and Replaces collected object with a sorted one.
    /// Raises a single Reset notification when done.
    /// </summary>
    /// <param name="other">Object to copy items from.</param>
    /// <param name="comparer">An implementation for IComparer to use when sorting.</param>
    public void SortAndReplace(IEnumerable<T> other, IComparer<T> comparer)
    {
        var sortedList = new List<T>(other);
        sortedList.Sort(comparer);

        Replace(sortedList);
    }

    /// <summary>
    /// Sorts the collection with given comparer.
    /// Raises a single Reset notification when done.
    /// </summary>
    /// <param name="comparer">An implementation for IComparer to use when sorting.</param>
    public void Sort(IComparer<T> comparer)
    {
        List<T> itemList;

        // The snapshot is sorted outside the lock; changes made by other threads between the copy
        // and Replace are overwritten.
        lock (_syncRoot) { itemList = new List<T>(Items); }

        itemList.Sort(comparer);
        Replace(itemList);
    }

    /// <summary>
    /// Syncs the items in this <see cref="AcObservableCollection{T}"/> object
    /// with another collection based on <see cref="NotifyCollectionChangedEventArgs"/>.
    /// </summary>
    /// <param name="args">Instance of arguments detailing the changes performed on the collection.</param>
    public void Synchronize(NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add when args.NewItems != null:
                AddRange(args.NewItems);
                break;
            case NotifyCollectionChangedAction.Remove when args.OldItems != null:
                RemoveRange(args.OldItems);
                break;
            // The source's Reset carries no items, so this copy is just cleared, not rebuilt.
            case NotifyCollectionChangedAction.Reset:
                Clear();
                break;
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Move:
                //can be ignored for sync purposes
                break;

            default:
                // Any action not listed above throws, including Add or Remove whose item list is
                // null.
                throw new ArgumentOutOfRangeException();
        }
    }
    #endregion

    #region On[Changed] overrides
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // While an update is in progress all notifications are swallowed; listeners only see the
        // final Reset.
        if(IsUpdating) return;
        
        try
        {
            base.OnPropertyChanged(e);
        }
        catch (ObjectDisposedException) { }
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if(IsUpdating) return;
        
        try
        {
            base.OnCollectionChanged(e);
        }
        catch (ObjectDisposedException) { }
    }
    #endregion
}
