namespace TaldeLix.Interfaces;

/// <summary>
/// Marks a transfer object; ToModelDto builds one through a constructor that takes the entity.
/// </summary>
public interface IAcModelDtoBaseEmpty { }

/// <summary>
/// A transfer object the data layers load by entity: GetModelDtoById and GetAllModelDto.
/// </summary>
public interface IAcModelDtoBase : IAcModelDtoBaseEmpty { }
