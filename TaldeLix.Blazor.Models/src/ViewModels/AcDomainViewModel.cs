/*
 * Abstract root of a hierarchy separate from AcViewModelBase; AcSiteViewModel extends it.
 */
namespace TaldeLix.Blazor.Models.ViewModels;

public abstract class AcDomainViewModel
{
    /// <summary>
    /// Protected, so instances exist only through derived classes.
    /// </summary>
    protected AcDomainViewModel()
    {
    }
}
