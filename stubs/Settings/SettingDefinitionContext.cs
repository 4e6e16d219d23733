// Stand-in for Volo.Abp.Settings' SettingDefinitionContext (not served here).
namespace Volo.Abp.Settings;

public class SettingDefinitionContext : ISettingDefinitionContext
{
    public Dictionary<string, SettingDefinition> Definitions { get; } = new();

    public void Add(params SettingDefinition[] definitions)
    {
        foreach (var definition in definitions)
        {
            Definitions[definition.Name] = definition;
        }
    }
}
