// Stand-in for Volo.Abp.Settings' SettingProvider (not served here): a setting's value is the
// configuration's Settings:<name>, else its definition's default; an undefined name throws.
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Settings;

public class SettingProvider : ISettingProvider, ISingletonDependency
{
    private readonly IConfiguration _configuration;
    private readonly SettingDefinitionContext _definitions = new();

    public SettingProvider(IConfiguration configuration, IEnumerable<ISettingDefinitionProvider> definitionProviders)
    {
        _configuration = configuration;
        foreach (var provider in definitionProviders)
        {
            provider.Define(_definitions);
        }
    }

    public Task<string> GetOrNullAsync(string name)
    {
        if (!_definitions.Definitions.TryGetValue(name, out var definition))
        {
            throw new AbpException("Undefined setting: " + name);
        }
        return Task.FromResult(_configuration["Settings:" + name] ?? definition.DefaultValue);
    }
}
