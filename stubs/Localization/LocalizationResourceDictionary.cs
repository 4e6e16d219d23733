// Stand-in for Volo.Abp.Localization's LocalizationResourceDictionary (not served here).
namespace Volo.Abp.Localization;

public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
{
    public LocalizationResource Add<TResource>(string defaultCultureName)
    {
        var resource = new LocalizationResource(defaultCultureName);
        Add(typeof(TResource), resource);
        return resource;
    }

    public LocalizationResource Get<TResource>()
    {
        // A type that was never added throws KeyNotFoundException here; ABP throws AbpException.
        return this[typeof(TResource)];
    }
}
