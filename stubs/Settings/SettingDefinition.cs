// Stand-in for Volo.Abp.Settings' SettingDefinition (not served here).
namespace Volo.Abp.Settings;

public class SettingDefinition
{
    public SettingDefinition(string name, string defaultValue = null)
    {
        Name = name;
        DefaultValue = defaultValue;
    }

    public string Name { get; }

    public string DefaultValue { get; }
}
