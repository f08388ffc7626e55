/*
 * Abstract root shared by AcGridViewModelBase and AcPageViewModelBase; it holds no state.
 */
namespace TaldeLix.Blazor.Models.ViewModels;

public abstract class AcViewModelBase
{
    protected AcViewModelBase()
    {
    }
}
