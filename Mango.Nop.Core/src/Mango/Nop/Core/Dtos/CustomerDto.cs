/*
 * Copies a customer's username, e-mail, names, home store and deleted flag between this DTO and a
 * nopCommerce Customer entity. Each copy override calls the base first, so the Id moves along with
 * the other fields.
 */
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Mango.Nop.Core.Entities;

namespace Mango.Nop.Core.Dtos
{
    public class CustomerDto : ModelDtoBase<Customer>, ISoftDeletedEntity
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Last name comes first: LastName "L" and FirstName "F" give "L F". A null part becomes
        /// empty, so a missing LastName gives " F".
        /// </summary>
        public string FullName => LastName + " " + FirstName;
        public int RegisteredInStoreId { get; set; }
        public bool Deleted { get; set; }

        public CustomerDto() : base()
        {
        }

        public CustomerDto(int customerId) : base(customerId)
        {
        }
        
        /// <summary>
        /// The base constructor makes a virtual call to CopyEntityValuesToDto, so the override
        /// below runs before this constructor's body does.
        /// </summary>
        public CustomerDto(Customer customer) : base(customer)
        {
        }
        
        public override void CopyDtoValuesToEntity(Customer entity)
        {
            base.CopyDtoValuesToEntity(entity);
            entity.Username = Username;
            entity.FirstName = FirstName;
            entity.LastName = LastName;
            entity.Email = Email;
            entity.RegisteredInStoreId = RegisteredInStoreId;
            entity.Deleted = Deleted;
        }
        public override void CopyEntityValuesToDto(Customer entity)
        {
            base.CopyEntityValuesToDto(entity);
            Username = entity.Username;
            FirstName = entity.FirstName;
            LastName = entity.LastName;
            Email = entity.Email;
            RegisteredInStoreId = entity.RegisteredInStoreId;
            Deleted = entity.Deleted;
        }
    }
}
