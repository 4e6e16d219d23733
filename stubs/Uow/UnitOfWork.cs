// Stand-in for Volo.Abp.Uow's UnitOfWork (not served here): the in-memory user repository writes
// every change through at once, so there is nothing left to save.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Uow;

public class UnitOfWork : IUnitOfWork, ITransientDependency
{
    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
