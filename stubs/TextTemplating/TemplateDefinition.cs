// Stand-in for Volo.Abp.TextTemplating's TemplateDefinition (not served here).
using Volo.Abp.Localization;

namespace Volo.Abp.TextTemplating;

public class TemplateDefinition
{
    /// <summary>
    /// Only the name and layout are kept here, while ABP's definition also keeps the resource,
    /// display name and layout flag.
    /// </summary>
    public TemplateDefinition(string name, Type localizationResource = null, LocalizableString displayName = null,
        bool isLayout = false, string layout = null)
    {
        Name = name;
        Layout = layout;
    }

    public string Name { get; }

    public string Layout { get; }

    public string VirtualFilePath { get; private set; }

    public TemplateDefinition WithVirtualFilePath(string virtualPath, bool isInlineLocalized)
    {
        VirtualFilePath = virtualPath;
        return this;
    }
}
