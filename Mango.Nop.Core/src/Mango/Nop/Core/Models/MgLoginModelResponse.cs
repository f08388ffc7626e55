/*
 * Carries a login result: the customer as a DTO and an error message.
 */
using TaldeLix.Interfaces;
using TaldeLix.Utils.Extensions;
using Mango.Nop.Core.Dtos;
using Nop.Core.Domain.Customers;

namespace Mango.Nop.Core.Models;

public class MgLoginModelResponse : IAcModelDtoBaseEmpty
{
    public MgLoginModelResponse()    
    {      
    }

    /// <summary>
    /// The Customer is wrapped in a new CustomerDto before storing.
    /// </summary>
    public MgLoginModelResponse(Customer customer, string errorMessage) : this(new CustomerDto(customer), errorMessage)
    {
    }

    public MgLoginModelResponse(CustomerDto customerDto, string errorMessage)    
    {    
        CustomerDto = customerDto;
        ErrorMessage = errorMessage;
    }

    public CustomerDto CustomerDto { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// Success needs both a customer and no message, so a customer with an error message still
    /// fails.
    /// </summary>
    public bool IsSuccesLogin => CustomerDto != null && ErrorMessage.IsNullOrWhiteSpace();
}
