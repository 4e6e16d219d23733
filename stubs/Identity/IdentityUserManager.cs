// Stand-in for Volo.Abp.Identity.Domain's IdentityUserManager (not served here): the user manager of
// Microsoft.Extensions.Identity.Core, with the look-up by id that the module calls.
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Volo.Abp.Identity;

public class IdentityUserManager : UserManager<IdentityUser>
{
    public IdentityUserManager(
        IUserStore<IdentityUser> store,
        IOptions<IdentityOptions> optionsAccessor,
        IPasswordHasher<IdentityUser> passwordHasher,
        IEnumerable<IUserValidator<IdentityUser>> userValidators,
        IEnumerable<IPasswordValidator<IdentityUser>> passwordValidators,
        ILookupNormalizer keyNormalizer,
        IdentityErrorDescriber errors,
        IServiceProvider services,
        ILogger<IdentityUserManager> logger)
        : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors,
            services, logger)
    {
    }

    public virtual async Task<IdentityUser> GetByIdAsync(Guid id)
    {
        // A missing user throws a plain AbpException in this stub, while ABP's manager throws
        // EntityNotFoundException for IdentityUser and the id.
        return await FindByIdAsync(id.ToString()) ?? throw new AbpException($"There is no user with id {id}.");
    }
}
