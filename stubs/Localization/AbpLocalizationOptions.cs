// Stand-in for Volo.Abp.Localization's AbpLocalizationOptions (not served here).
namespace Volo.Abp.Localization;

public class AbpLocalizationOptions
{
    public LocalizationResourceDictionary Resources { get; } = new();
}
