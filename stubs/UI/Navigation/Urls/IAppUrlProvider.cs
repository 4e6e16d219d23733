// Stand-in for Volo.Abp.UI.Navigation's IAppUrlProvider (not served here): only handed to the base
// emailer's constructor.
namespace Volo.Abp.UI.Navigation.Urls;

public interface IAppUrlProvider
{
}
