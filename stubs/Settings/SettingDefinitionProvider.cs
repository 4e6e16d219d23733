// Stand-in for Volo.Abp.Settings' SettingDefinitionProvider (not served here): ABP's conventions
// register each provider as ISettingDefinitionProvider, by its name.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Settings;

public abstract class SettingDefinitionProvider : ISettingDefinitionProvider, ITransientDependency
{
    public abstract void Define(ISettingDefinitionContext context);
}
