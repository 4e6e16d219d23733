// Stand-in for Volo.Abp.Localization's string localizer factory (not served here): reads a
// resource's texts from its JSON files ({"culture": ..., "texts": {key: text}}), later files winning.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.Localization;

public class AbpStringLocalizerFactory : IStringLocalizerFactory
{
    private readonly AbpLocalizationOptions _options;
    private readonly IVirtualFileProvider _virtualFileProvider;
    private readonly ConcurrentDictionary<Type, JsonStringLocalizer> _localizers = new();

    public AbpStringLocalizerFactory(IOptions<AbpLocalizationOptions> options, IVirtualFileProvider virtualFileProvider)
    {
        _options = options.Value;
        _virtualFileProvider = virtualFileProvider;
    }

    public IStringLocalizer Create(Type resourceSource)
    {
        return _localizers.GetOrAdd(resourceSource, type => new JsonStringLocalizer(ReadTexts(_options.Resources[type])));
    }

    public IStringLocalizer Create(string baseName, string location)
    {
        throw new NotSupportedException("Texts are looked up by resource type.");
    }

    private Dictionary<string, string> ReadTexts(LocalizationResource resource)
    {
        var texts = new Dictionary<string, string>();
        foreach (var path in resource.VirtualJsonPaths)
        {
            // Only the default culture's file is read, whatever the current UI culture is, while
            // ABP's localizer picks texts by the current culture and falls back to the default.
            var file = _virtualFileProvider.GetFileInfo($"{path}/{resource.DefaultCultureName}.json");
            using var json = JsonDocument.Parse(file.ReadAsString());
            foreach (var text in json.RootElement.GetProperty("texts").EnumerateObject())
            {
                texts[text.Name] = text.Value.GetString();
            }
        }
        return texts;
    }
}
