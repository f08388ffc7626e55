/*
 * Marks an entity that refers to a customer through CustomerId.
 */
using TaldeLix.Core.Interfaces;

namespace Mango.Nop.Core.Interfaces.ForeignKeys;

public interface ICustomerForeignKey : IForeignKey
{
    public int CustomerId { get; set; }
}
