// Stand-in for Volo.Abp.Ddd.Application's ApplicationService (not served here): the base services
// of an application service, taken lazily from the container that the stand-in module hands it.
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Settings;
using Volo.Abp.Uow;

namespace Volo.Abp.Application.Services;

public abstract class ApplicationService : ITransientDependency
{
    private IStringLocalizer _localizer;

    public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

    protected Type LocalizationResource { get; set; }

    protected IStringLocalizer L => _localizer ??= LazyServiceProvider
        .LazyGetRequiredService<IStringLocalizerFactory>().Create(LocalizationResource);

    protected ISettingProvider SettingProvider => LazyServiceProvider.LazyGetRequiredService<ISettingProvider>();

    protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();

    protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();

    protected IUnitOfWork CurrentUnitOfWork => LazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

    protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();
}
