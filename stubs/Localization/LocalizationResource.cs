// Stand-in for Volo.Abp.Localization's LocalizationResource (not served here): a resource's texts are
// the JSON files <culture>.json in the virtual folders added to it.
namespace Volo.Abp.Localization;

public class LocalizationResource
{
    public LocalizationResource(string defaultCultureName)
    {
        DefaultCultureName = defaultCultureName;
    }

    public string DefaultCultureName { get; }

    public List<string> VirtualJsonPaths { get; } = new();

    public LocalizationResource AddVirtualJson(string virtualPath)
    {
        VirtualJsonPaths.Add(virtualPath);
        return this;
    }
}
