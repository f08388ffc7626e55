/*
 * A ProductDto subclass that adds only a parameterless constructor.
 */
using DraleLix.Common.Dtos;

namespace SyvaTra.Shared.Databases;

public class ProductDtoTableItem : ProductDto
{
    public ProductDtoTableItem()
    {
        
    }
}
