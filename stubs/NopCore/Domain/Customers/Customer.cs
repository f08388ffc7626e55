// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core.Domain.Customers;

public class Customer : BaseEntity
{
    public string Username { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Company { get; set; }
    public int RegisteredInStoreId { get; set; }
    public bool Deleted { get; set; }
}

/// <summary>
/// A role a customer holds; SystemName is the fixed name the code checks.
/// </summary>
public class CustomerRole
{
    public string Name { get; set; }
    public string SystemName { get; set; }
}
