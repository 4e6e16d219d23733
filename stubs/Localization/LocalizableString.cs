// Stand-in for Volo.Abp.Localization's LocalizableString (not served here).
namespace Volo.Abp.Localization;

/// <summary>
/// Unlike ABP's class, this stub has no Localize method.
/// </summary>
public class LocalizableString
{
    public LocalizableString(Type resourceType, string name)
    {
        ResourceType = resourceType;
        Name = name;
    }

    public Type ResourceType { get; }

    public string Name { get; }

    public static LocalizableString Create<TResource>(string name)
    {
        return new LocalizableString(typeof(TResource), name);
    }
}
