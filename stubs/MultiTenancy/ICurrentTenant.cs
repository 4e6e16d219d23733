// Stand-in for Volo.Abp.MultiTenancy's ICurrentTenant (not served here).
namespace Volo.Abp.MultiTenancy;

public interface ICurrentTenant
{
    Guid? Id { get; }

    string Name { get; }
}
