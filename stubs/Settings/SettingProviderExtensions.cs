// Stand-in for Volo.Abp.Settings' SettingProviderExtensions (not served here).
using System.Globalization;

namespace Volo.Abp.Settings;

public static class SettingProviderExtensions
{
    public static async Task<bool> IsTrueAsync(this ISettingProvider settingProvider, string name)
    {
        return string.Equals(await settingProvider.GetOrNullAsync(name), "true", StringComparison.OrdinalIgnoreCase);
    }

    public static async Task<T> GetAsync<T>(this ISettingProvider settingProvider, string name, T defaultValue = default)
        where T : struct
    {
        var value = await settingProvider.GetOrNullAsync(name);
        // Convert.ChangeType cannot make a Guid or an enum, while ABP's conversion parses both.
        return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
