/*
 * Gives every DTO an int Id. For DTOs tied to an entity type it adds virtual copy methods in both
 * directions; overrides call the base so the Id is copied too. CreateMainEntity builds a blank
 * entity and fills it through the DTO-to-entity copy.
 */
using System;
using TaldeLix.Core.Interfaces;
using Nop.Core;

namespace Mango.Nop.Core.Dtos
{
    public abstract class ModelDtoBase : IModelDtoBase
    {
        public int Id { get; set; }

        protected ModelDtoBase()
        {
        }
        
        protected ModelDtoBase(int id) => Id = id;
    }

    public abstract class ModelDtoBase<TMainEntity> : ModelDtoBase, IModelDtoBase<TMainEntity> where TMainEntity : BaseEntity
    {
        protected ModelDtoBase()
        {
        }
        
        protected ModelDtoBase(int id) : base(id)
        {
        }
        
        protected ModelDtoBase(TMainEntity mainEntity)
        {
            // This virtual call runs the most derived override before any derived constructor
            // body, so overrides see only the values this copy sets.
            CopyEntityValuesToDto(mainEntity);
        }
        
        public virtual TMainEntity CreateMainEntity()
        {
            // This needs a public parameterless constructor on the entity type and throws
            // MissingMethodException without one.
            var newEntity = Activator.CreateInstance<TMainEntity>();
            CopyDtoValuesToEntity(newEntity);
            return newEntity;
        }

        public virtual void CopyDtoValuesToEntity(TMainEntity entity)
        {
            entity.Id = Id;
        }

        public virtual void CopyEntityValuesToDto(TMainEntity entity)
        {
            Id = entity.Id;
        }
    }
    
    /// <summary>
    /// A DTO identified by the Id of the entity it copies.
    /// </summary>
    public interface IModelDtoBase : IId<int>
    {
    }

    public interface IModelDtoBase<TMainEntity> : IModelDtoBase where TMainEntity : BaseEntity
    {
        TMainEntity CreateMainEntity();
        void CopyDtoValuesToEntity(TMainEntity entity);
        void CopyEntityValuesToDto(TMainEntity entity);
    }
}
