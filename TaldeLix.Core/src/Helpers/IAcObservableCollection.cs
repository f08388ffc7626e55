using System.Collections;

namespace TaldeLix.Core.Helpers;

/// <summary>
/// A collection whose change notifications can be batched; the deserializers and data sources
/// fill it between BeginUpdate and EndUpdate.
/// </summary>
public interface IAcObservableCollection
{
    void BeginUpdate();
    void EndUpdate();
    void AddRange(IEnumerable other);
    void PopulateFromJson(string json, bool clearAll = false);
}

/// <summary>
/// The typed form of IAcObservableCollection.
/// </summary>
public interface IAcObservableCollection<T> : IAcObservableCollection { }
