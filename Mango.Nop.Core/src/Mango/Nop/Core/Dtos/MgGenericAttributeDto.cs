/*
 * Mirrors a nopCommerce GenericAttribute by inheriting from it, so the DTO already holds every
 * column and only has to copy them to or from a separate entity instance.
 */
using System;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Domain.Common;

namespace Mango.Nop.Core.Dtos
{
    public abstract class MgGenericAttributeDto : GenericAttribute, IGenericAttributeDto
    {
        public GenericAttribute CreateMainEntity()
        {
            var newMainEntity = new GenericAttribute();
            CopyDtoValuesToEntity(newMainEntity);
            // The copy above sets the timestamp from the DTO, and this line overwrites it. A newly
            // built entity therefore carries the current UTC time, not the DTO's value.
            newMainEntity.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
            return newMainEntity;
        }

        public void CopyDtoValuesToEntity(GenericAttribute entity)
        {
            entity.Id = Id;
            entity.Key = Key;
            entity.Value = Value;
            entity.EntityId = EntityId;
            entity.KeyGroup = KeyGroup;
            entity.StoreId = StoreId;
            entity.CreatedOrUpdatedDateUTC = CreatedOrUpdatedDateUTC;
        }

        public void CopyEntityValuesToDto(GenericAttribute entity)
        {
            Id = entity.Id;
            Key = entity.Key;
            Value = entity.Value;
            EntityId = entity.EntityId;
            KeyGroup = entity.KeyGroup;
            StoreId = entity.StoreId;
            CreatedOrUpdatedDateUTC = entity.CreatedOrUpdatedDateUTC;
        }
    }
}
