// Stand-in for Volo.Abp.Settings' ISettingDefinitionProvider (not served here).
namespace Volo.Abp.Settings;

public interface ISettingDefinitionProvider
{
    void Define(ISettingDefinitionContext context);
}
