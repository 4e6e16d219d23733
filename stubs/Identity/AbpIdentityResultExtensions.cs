// Stand-in for Volo.Abp.Identity.Domain's IdentityResult extensions (not served here).
using Microsoft.AspNetCore.Identity;

namespace Volo.Abp.Identity;

public static class AbpIdentityResultExtensions
{
    public static void CheckErrors(this IdentityResult identityResult)
    {
        if (!identityResult.Succeeded)
        {
            // ABP throws AbpIdentityResultException here, but this stub throws
            // UserFriendlyException with the descriptions joined.
            throw new UserFriendlyException(string.Join(" ", identityResult.Errors.Select(e => e.Description)));
        }
    }
}
