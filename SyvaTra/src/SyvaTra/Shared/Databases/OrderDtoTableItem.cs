/*
 * An OrderDto subclass that adds only a parameterless constructor.
 */
using DraleLix.Common.Dtos;

namespace SyvaTra.Shared.Databases;

public class OrderDtoTableItem : OrderDto
{
    public OrderDtoTableItem()
    {
    }
}
