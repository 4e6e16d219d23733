// Stand-in for Volo.Abp.Identity.Domain's AbpIdentityOptionsManager (not served here): it makes
// IOptions<IdentityOptions> dynamic, so that IOptions<IdentityOptions>.SetAsync() of Volo.Abp.Core
// works. ABP's Identity settings are not defined here: the options stand as the host configures them.
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Volo.Abp.Options;

namespace Volo.Abp.Identity;

public class AbpIdentityOptionsManager : AbpDynamicOptionsManager<IdentityOptions>
{
    public AbpIdentityOptionsManager(IOptionsFactory<IdentityOptions> factory)
        : base(factory)
    {
    }

    protected override Task OverrideOptionsAsync(string name, IdentityOptions options)
    {
        return Task.CompletedTask;
    }
}
