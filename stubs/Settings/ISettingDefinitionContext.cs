// Stand-in for Volo.Abp.Settings' ISettingDefinitionContext (not served here).
namespace Volo.Abp.Settings;

public interface ISettingDefinitionContext
{
    void Add(params SettingDefinition[] definitions);
}
