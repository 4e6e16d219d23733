// Stand-in for Volo.Abp.Account.Application's AccountAppService (not served here): the base class
// with the constructor that the module's account service calls.
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Volo.Abp.Account.Emailing;
using Volo.Abp.Account.Localization;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;

namespace Volo.Abp.Account;

public class AccountAppService : ApplicationService, IAccountAppService
{
    public AccountAppService(
        IdentityUserManager userManager,
        IIdentityRoleRepository roleRepository,
        IAccountEmailer accountEmailer,
        IdentitySecurityLogManager identitySecurityLogManager,
        IOptions<IdentityOptions> identityOptions)
    {
        LocalizationResource = typeof(AccountResource);
    }
}
