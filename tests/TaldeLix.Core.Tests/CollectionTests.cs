/*
 * Tests for AcObservableCollection's batched change notifications and for the UpdateCollection
 * extension that merges one item into a list by id. Each test records only the action kind of
 * every CollectionChanged event, so assertions check how many events fire and of which kind, not
 * their item payloads.
 */
using System.Collections.Specialized;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;

namespace TaldeLix.Core.Tests;

public class CollectionTests
{
    [Fact]
    public void Batch_update_raises_one_reset()
    {
        var collection = new AcObservableCollection<Order>();
        var actions = new List<NotifyCollectionChangedAction>();
        collection.CollectionChanged += (_, e) => actions.Add(e.Action);

        // Updates nest: the two BeginUpdate calls need two EndUpdate calls before anything fires,
        // and the third EndUpdate is expected to add no further event.
        collection.BeginUpdate();
        collection.BeginUpdate();
        // AddRange takes objects; the string is not an Order, and the count of 2 shows it is
        // skipped.
        collection.AddRange(new object[] { new Order { Id = 1 }, "not an order", new Order { Id = 2 } });
        collection.EndUpdate();
        Assert.Empty(actions);
        collection.EndUpdate();
        collection.EndUpdate();

        Assert.Equal([NotifyCollectionChangedAction.Reset], actions);
        Assert.Equal(2, collection.Count);
    }

    [Fact]
    public void Populate_from_json_refills_with_one_reset()
    {
        var collection = new AcObservableCollection<Order>([new Order { Id = 9 }]);
        var actions = new List<NotifyCollectionChangedAction>();
        collection.CollectionChanged += (_, e) => actions.Add(e.Action);

        // The existing item with id 9 is replaced rather than kept, and the whole refill raises a
        // single Reset instead of one Remove and two Adds.
        collection.PopulateFromJson("""[{"Id":1,"Note":"a"},{"Id":2}]""");

        Assert.Equal([1, 2], collection.Select(x => x.Id));
        Assert.Equal("a", collection[0].Note);
        Assert.Equal([NotifyCollectionChangedAction.Reset], actions);
    }

    [Fact]
    public void Update_collection_adds_updates_and_removes_by_id()
    {
        var list = new List<Order> { new() { Id = 1, Note = "a" }, new() { Id = 2 } };

        // A known id updates in place (index 0's Note becomes "b"), an unknown id is appended, and
        // passing true with a known id removes it, leaving ids 1 and 3.
        Assert.Equal(TrackingState.Update, list.UpdateCollection(new Order { Id = 1, Note = "b" }));
        Assert.Equal(TrackingState.Add, list.UpdateCollection(new Order { Id = 3 }));
        Assert.Equal(TrackingState.Remove, list.UpdateCollection(new Order { Id = 2 }, true));

        Assert.Equal([1, 3], list.Select(x => x.Id));
        Assert.Equal("b", list[0].Note);
    }

    [Fact]
    public void Guid_update_collection_rejects_an_empty_id()
    {
        var list = new List<GuidItem>();

        // A Guid.Empty id throws instead of being added; a real Guid is added.
        Assert.Throws<ArgumentNullException>(() => list.UpdateCollection(new GuidItem()));
        Assert.Equal(TrackingState.Add, list.UpdateCollection(new GuidItem { Id = Guid.NewGuid() }));
    }

    public class GuidItem : Interfaces.IId<Guid>
    {
        public Guid Id { get; set; }
    }
}
