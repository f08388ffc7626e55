/*
 * Exposes an entity's generic attributes as a collection whose enumerable type the implementer
 * chooses.
 */
using TaldeLix.Core.Interfaces;
using Nop.Core.Domain.Common;

namespace Mango.Nop.Core.Interfaces.ForeignKeys;

public interface IGenericAttributeForeignCollection<T> : IForeignCollection<T> where T : IEnumerable<GenericAttribute>
{
    public T GenericAttributes { get; }
}
