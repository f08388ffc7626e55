/*
 * Tests the JSON, binary and TOON serializers through their static entry points. The round-trip
 * tests serialize the object graph from Graph.Build and pass the result to Graph.AssertSameGraph,
 * which checks values, shared references and cycles. The populate tests start from live objects
 * and check that list items are matched by Id: matched items are updated in place, target items
 * the input lacks are kept, and new ones are appended.
 */
using TaldeLix.Core.Serializers.Binaries;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Core.Serializers.Toons;

namespace TaldeLix.Core.Tests;

public class SerializerTests
{
    [Fact]
    public void Json_round_trip_keeps_values_sharing_and_cycles()
    {
        var json = AcJsonSerializer.Serialize(Graph.Build());

        Graph.AssertSameGraph(AcJsonDeserializer.Deserialize<List<Order>>(json));
    }

    [Fact]
    public void Json_populate_merges_list_items_by_id()
    {
        var kept = new Order { Id = 1, Note = "old", Total = 1m };
        var customer = new Customer { Id = 7, Name = "old", Orders = [kept, new() { Id = 3, Note = "untouched" }] };

        // Id 1 matches the kept order and is updated in place. Id 3 is absent from the text but
        // stays. Id 2 is new and is appended, giving the order 1, 3, 2.
        AcJsonDeserializer.Populate("""{"Name":"new","Orders":[{"Id":1,"Note":"new","Total":5},{"Id":2,"Note":"added"}]}""", customer);

        Assert.Equal("new", customer.Name);
        Assert.Equal([1, 3, 2], customer.Orders.Select(x => x.Id));
        Assert.Same(kept, customer.Orders[0]);
        Assert.Equal(("new", 5m), (kept.Note, kept.Total));
        Assert.Equal("added", customer.Orders[2].Note);

        // Read straight off the reader: an item's property the text leaves out keeps its value.
        AcJsonDeserializer.Populate("""{"Orders":[{"Id":1,"Note":"again"}]}""", customer, AcJsonSerializerOptions.WithoutReferenceHandling());
        Assert.Equal(("again", 5m), (kept.Note, kept.Total));
    }

    [Fact]
    public void Json_array_into_a_plain_class_is_rejected()
    {
        // A JSON array cannot fill a single Order object, so deserializing must throw rather than
        // return a partly built object.
        Assert.Throws<AcJsonDeserializationException>(() => AcJsonDeserializer.Deserialize<Order>("[1,2]"));
    }

    [Fact]
    public void Binary_round_trip_keeps_values_sharing_and_cycles()
    {
        var bytes = AcBinarySerializer.Serialize(Graph.Build());

        Graph.AssertSameGraph(AcBinaryDeserializer.Deserialize<List<Order>>(bytes));
    }

    [Fact]
    public void Binary_populate_merge_updates_items_by_id()
    {
        var kept = new Order { Id = 1, Note = "old" };
        var target = new List<Order> { kept };
        var bytes = AcBinarySerializer.Serialize(new List<Order> { new() { Id = 1, Note = "new", Total = 2m }, new() { Id = 2, Note = "added" } });

        // This works like the JSON merge: the item with Id 1 keeps its instance and takes the
        // serialized values, and Id 2 is added after it.
        AcBinaryDeserializer.PopulateMerge(bytes.AsSpan(), target);

        Assert.Equal([1, 2], target.Select(x => x.Id));
        Assert.Same(kept, target[0]);
        Assert.Equal(("new", 2m), (kept.Note, kept.Total));
    }

    [Theory]
    [InlineData(new byte[] { 9, 0x30 })]
    [InlineData(new byte[] { 1, 0x77 })]
    [InlineData(new byte[] { 1 })]
    public void Binary_bad_header_is_rejected(byte[] data)
    {
        // Each of these short byte sequences must be refused with the deserializer's own exception
        // type, not some other exception.
        Assert.Throws<AcBinaryDeserializationException>(() => AcBinaryDeserializer.Deserialize<Order>(data));
    }

    [Fact]
    public void Toon_writes_metadata_and_data_of_described_type()
    {
        // The output must hold both the type's descriptive metadata and the customer's own data
        // values.
        var toon = AcToonSerializer.Serialize(Graph.Build()[0].Customer!);

        Assert.Contains("A customer who places orders", toon);
        Assert.Contains("Max 50 characters", toon);
        Assert.Contains("Kovács", toon);
        Assert.Contains("first", toon);
        Assert.Contains("Property Note of type String", toon);
    }
}
