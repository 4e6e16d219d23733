// Stand-in for Volo.Abp.Localization's string localizer (not served here): a missing text gives its
// key.
using Microsoft.Extensions.Localization;

namespace Volo.Abp.Localization;

public class JsonStringLocalizer : IStringLocalizer
{
    private readonly Dictionary<string, string> _texts;

    public JsonStringLocalizer(Dictionary<string, string> texts)
    {
        _texts = texts;
    }

    public LocalizedString this[string name] => _texts.TryGetValue(name, out var text)
        ? new LocalizedString(name, text)
        : new LocalizedString(name, name, resourceNotFound: true);

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var text = this[name];
            return new LocalizedString(name, string.Format(text.Value, arguments), text.ResourceNotFound);
        }
    }

    /// <summary>
    /// Ignores includeParentCultures, whereas ABP's localizer also adds parent cultures' texts when
    /// it is true.
    /// </summary>
    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        return _texts.Select(t => new LocalizedString(t.Key, t.Value));
    }
}
