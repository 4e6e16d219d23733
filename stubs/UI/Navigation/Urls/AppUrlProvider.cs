// Stand-in for Volo.Abp.UI.Navigation's AppUrlProvider (not served here): nothing here asks it for a URL.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.UI.Navigation.Urls;

public class AppUrlProvider : IAppUrlProvider, ITransientDependency
{
}
