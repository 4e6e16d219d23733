// Stand-in for Volo.Abp.Identity.Domain's IIdentityUserRepository (not served here): the members
// that the user store and the module's repository extensions call.
using System.Linq.Expressions;

namespace Volo.Abp.Identity;

public interface IIdentityUserRepository
{
    Task<IdentityUser> InsertAsync(IdentityUser user, CancellationToken cancellationToken = default);

    Task<IdentityUser> UpdateAsync(IdentityUser user, CancellationToken cancellationToken = default);

    Task DeleteAsync(IdentityUser user, CancellationToken cancellationToken = default);

    Task<IdentityUser> FindAsync(Expression<Func<IdentityUser, bool>> predicate, bool includeDetails = true,
        CancellationToken cancellationToken = default);
}
