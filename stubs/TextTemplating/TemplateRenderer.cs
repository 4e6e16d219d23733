// Stand-in for Volo.Abp.TextTemplating.Scriban's renderer (not served here): renders a defined
// template's virtual file with Scriban, the model as `model` and its member names as written, then
// its layout around the output as `content`.
using Scriban;
using Scriban.Runtime;
using Volo.Abp.DependencyInjection;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.TextTemplating;

public class TemplateRenderer : ITemplateRenderer, ISingletonDependency
{
    private readonly IVirtualFileProvider _virtualFileProvider;
    private readonly TemplateDefinitionContext _definitions = new();

    public TemplateRenderer(IVirtualFileProvider virtualFileProvider,
        IEnumerable<ITemplateDefinitionProvider> definitionProviders)
    {
        _virtualFileProvider = virtualFileProvider;
        foreach (var provider in definitionProviders)
        {
            provider.Define(_definitions);
        }
    }

    /// <summary>
    /// This stub takes no culture and offers no localization, while ABP's renderer also accepts a
    /// culture name and gives templates an L function for localized texts.
    /// </summary>
    public async Task<string> RenderAsync(string templateName, object model = null)
    {
        if (!_definitions.Templates.TryGetValue(templateName, out var definition))
        {
            throw new AbpException("Undefined template: " + templateName);
        }
        var content = await RenderFileAsync(definition, "model", model);
        return definition.Layout == null
            ? content
            : await RenderFileAsync(_definitions.Templates[definition.Layout], "content", content);
    }

    private async Task<string> RenderFileAsync(TemplateDefinition definition, string name, object value)
    {
        var file = _virtualFileProvider.GetFileInfo(definition.VirtualFilePath);
        if (!file.Exists)
        {
            throw new AbpException($"No virtual file {definition.VirtualFilePath} for template {definition.Name}.");
        }
        var globals = new ScriptObject { [name] = value };
        var templateContext = new TemplateContext { MemberRenamer = member => member.Name };
        templateContext.PushGlobal(globals);
        return await Template.Parse(file.ReadAsString(), definition.VirtualFilePath).RenderAsync(templateContext);
    }
}
