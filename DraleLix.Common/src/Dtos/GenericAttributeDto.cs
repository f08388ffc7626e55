/*
 * Generic-attribute DTO for this namespace, adding no members to its base.
 */
using Mango.Nop.Core.Dtos;

namespace DraleLix.Common.Dtos;

public class GenericAttributeDto : MgGenericAttributeDto
{
    
}
