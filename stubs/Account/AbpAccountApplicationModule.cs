// Stand-in for the module of Volo.Abp.Account.Application and of the ABP modules under it (not served
// here): ABP's conventions register the stand-ins of this assembly; this class sets up the rest.
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Volo.Abp.Account.Localization;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.Account;

public class AbpAccountApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddIdentityCore<IdentityUser>()
            .AddUserStore<IdentityUserStore>()
            .AddUserManager<IdentityUserManager>()
            .AddTokenProvider<PhoneNumberTokenProvider<IdentityUser>>(TokenOptions.DefaultPhoneProvider)
            .AddTokenProvider<EmailTokenProvider<IdentityUser>>(TokenOptions.DefaultProvider);
        context.Services.AddAbpDynamicOptions<IdentityOptions, AbpIdentityOptionsManager>();

        context.Services.AddDistributedMemoryCache();
        context.Services.AddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));

        context.Services.Replace(ServiceDescriptor.Singleton<IStringLocalizerFactory, AbpStringLocalizerFactory>());
        context.Services.TryAddTransient(typeof(IStringLocalizer<>), typeof(StringLocalizer<>));

        Configure<AbpVirtualFileSystemOptions>(options => options.FileSets.AddEmbedded<AbpAccountApplicationModule>());
        Configure<AbpLocalizationOptions>(options =>
            options.Resources.Add<AccountResource>("en").AddVirtualJson("/Volo/Abp/Account/Localization"));
    }

    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        // Volo.Abp.Core does no property injection: each application service is created with the
        // container's lazy service provider, from which it takes its base services.
        var services = context.Services;
        for (var i = 0; i < services.Count; i++)
        {
            var descriptor = services[i];
            var type = descriptor.IsKeyedService ? null : descriptor.ImplementationType;
            if (type == null || !typeof(ApplicationService).IsAssignableFrom(type))
            {
                continue;
            }
            services[i] = new ServiceDescriptor(descriptor.ServiceType, provider =>
            {
                var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, type);
                service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                return service;
            }, descriptor.Lifetime);
        }
    }
}
