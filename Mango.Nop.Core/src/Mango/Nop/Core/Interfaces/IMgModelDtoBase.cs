using TaldeLix.Interfaces;
using Nop.Core;

namespace Mango.Nop.Core.Interfaces;

/// <summary>
/// Marks a DTO of a shop entity, whatever the entity's type.
/// </summary>
public interface IMgModelDtoBase
{
}

/// <summary>
/// Declared covariant, so a DTO for a derived entity can be used where a DTO for its base entity is
/// expected.
/// </summary>
public interface IMgModelDtoBase<out TMainEntity> : IMgModelDtoBase, IAcModelDtoBaseEmpty where TMainEntity : BaseEntity
{
    public TMainEntity CreateMainEntity();
}
