// Stand-in for Volo.Abp.Uow's IUnitOfWork (not served here).
namespace Volo.Abp.Uow;

public interface IUnitOfWork
{
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
