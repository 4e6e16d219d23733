// Stand-in for Volo.Abp.Settings' ISettingProvider (not served here).
namespace Volo.Abp.Settings;

public interface ISettingProvider
{
    Task<string> GetOrNullAsync(string name);
}
