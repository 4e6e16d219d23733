// Stand-in for Volo.Abp.Identity's role repository (not served here): nothing here reads roles.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Identity;

public class InMemoryIdentityRoleRepository : IIdentityRoleRepository, ISingletonDependency
{
}
