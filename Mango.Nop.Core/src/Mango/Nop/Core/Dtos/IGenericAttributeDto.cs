/*
 * Lists the fields of a generic-attribute DTO: a key and value stored per entity, key group and
 * store, with an optional timestamp.
 */
using Nop.Core;
using Nop.Core.Domain.Common;

namespace Mango.Nop.Core.Dtos;

public interface IGenericAttributeDto : IModelDtoBase<GenericAttribute>
{
    public int EntityId { get; set; }
    
    public string KeyGroup { get; set; }
    
    public string Key { get; set; }
    
    public string Value { get; set; }
    
    public int StoreId { get; set; }

    public DateTime? CreatedOrUpdatedDateUTC { get; set; }
}
