// Stand-in for Volo.Abp.Account.Application's AccountEmailer (not served here): the base class
// with the constructor that the module's emailer calls.
using Microsoft.Extensions.Localization;
using Volo.Abp.Account.Localization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Emailing;
using Volo.Abp.MultiTenancy;
using Volo.Abp.TextTemplating;
using Volo.Abp.UI.Navigation.Urls;

namespace Volo.Abp.Account.Emailing;

public class AccountEmailer : IAccountEmailer, ITransientDependency
{
    public AccountEmailer(
        IEmailSender emailSender,
        ITemplateRenderer templateRenderer,
        IStringLocalizer<AccountResource> stringLocalizer,
        IAppUrlProvider appUrlProvider,
        ICurrentTenant currentTenant)
    {
    }
}
