/*
 * Abstract subclass of AcViewModelBase, parallel to AcGridViewModelBase, adding nothing.
 */
namespace TaldeLix.Blazor.Models.ViewModels;

public abstract class AcPageViewModelBase : AcViewModelBase
{
    protected AcPageViewModelBase()
    {
    }
}
