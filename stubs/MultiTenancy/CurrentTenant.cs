// Stand-in for Volo.Abp.MultiTenancy's CurrentTenant (not served here): multi-tenancy is not set up
// here, so every call runs for the host, which has no tenant id and no name.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy;

public class CurrentTenant : ICurrentTenant, ITransientDependency
{
    public Guid? Id => null;

    public string Name => null;
}
