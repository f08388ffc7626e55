/*
 * Abstract subclass of AcDomainViewModel with no members, constructible only by subclasses.
 */
namespace TaldeLix.Blazor.Models.ViewModels;

public abstract class AcSiteViewModel : AcDomainViewModel
{
    protected AcSiteViewModel()
    {
    }
}
