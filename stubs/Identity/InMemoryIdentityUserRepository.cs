// Stand-in for the database behind Volo.Abp.Identity's user repository (not served here): the users
// live in memory for as long as the application runs.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Identity;

public class InMemoryIdentityUserRepository : IIdentityUserRepository, ISingletonDependency
{
    private readonly ConcurrentDictionary<Guid, IdentityUser> _users = new();

    public Task<IdentityUser> InsertAsync(IdentityUser user, CancellationToken cancellationToken = default)
    {
        if (!_users.TryAdd(user.Id, user))
        {
            throw new AbpException($"There is already a user with id {user.Id}.");
        }
        return Task.FromResult(user);
    }

    public Task<IdentityUser> UpdateAsync(IdentityUser user, CancellationToken cancellationToken = default)
    {
        _users[user.Id] = user;
        return Task.FromResult(user);
    }

    public Task DeleteAsync(IdentityUser user, CancellationToken cancellationToken = default)
    {
        _users.TryRemove(user.Id, out _);
        return Task.CompletedTask;
    }

    public Task<IdentityUser> FindAsync(Expression<Func<IdentityUser, bool>> predicate, bool includeDetails = true,
        CancellationToken cancellationToken = default)
    {
        // When several users match, this stub gives the first one, while ABP's repository throws
        // InvalidOperationException on more than one match.
        return Task.FromResult(_users.Values.AsQueryable().FirstOrDefault(predicate));
    }
}
