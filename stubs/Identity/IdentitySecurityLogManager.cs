// Stand-in for Volo.Abp.Identity.Domain's IdentitySecurityLogManager (not served here): only handed
// to the base account service's constructor.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Identity;

public class IdentitySecurityLogManager : ITransientDependency
{
}
