// Stand-in for Volo.Abp.Account.Application.Contracts' AccountSettingNames (not served here).
namespace Volo.Abp.Account.Settings;

public static class AccountSettingNames
{
    public const string IsSelfRegistrationEnabled = "Abp.Account.IsSelfRegistrationEnabled";
}
