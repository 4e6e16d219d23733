// Stand-in for Volo.Abp.Account.Application's setting definitions (not served here).
using Volo.Abp.Settings;

namespace Volo.Abp.Account.Settings;

public class AccountSettingDefinitionProvider : SettingDefinitionProvider
{
    public override void Define(ISettingDefinitionContext context)
    {
        context.Add(new SettingDefinition(AccountSettingNames.IsSelfRegistrationEnabled, "true"));
    }
}
