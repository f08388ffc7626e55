/*
 * Holds one customer's credit limit, keyed by CustomerId, with an optional comment exposed through
 * IEntityComment and UTC creation and update times.
 */
using TaldeLix.Interfaces.EntityComment;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Entities;

public class CustomerCredit : MgEntityBase, IEntityComment
{
    public int CustomerId { get; set; }
    public decimal CreditLimit { get; set; }
    public string? Comment { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}
