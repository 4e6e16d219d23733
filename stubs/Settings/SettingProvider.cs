// Stand-in for Volo.Abp.Settings' SettingProvider (not served here): a setting's value is the
// configuration's Settings:<name>, else its definition's default; an undefined name throws.
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Settings;

public class SettingProvider : ISettingProvider, ITransientDependency
{
    private readonly IConfiguration _configuration;
    private readonly IEnumerable<ISettingDefinitionProvider> _definitionProviders;

    public SettingProvider(IConfiguration configuration, IEnumerable<ISettingDefinitionProvider> definitionProviders)
    {
        _configuration = configuration;
        _definitionProviders = definitionProviders;
    }

    public Task<string> GetOrNullAsync(string name)
    {
        var context = new SettingDefinitionContext();
        foreach (var provider in _definitionProviders)
        {
            provider.Define(context);
        }
        if (!context.Definitions.TryGetValue(name, out var definition))
        {
            throw new AbpException("Undefined setting: " + name);
        }
        return Task.FromResult(_configuration["Settings:" + name] ?? definition.DefaultValue);
    }
}
