/*
 * Abstract subclass of AcViewModelBase that adds no members or state.
 */
namespace TaldeLix.Blazor.Models.ViewModels;

public abstract class AcGridViewModelBase : AcViewModelBase
{
    protected AcGridViewModelBase()
    {
    }
}
