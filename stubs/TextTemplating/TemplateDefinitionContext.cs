// Stand-in for Volo.Abp.TextTemplating's TemplateDefinitionContext (not served here).
namespace Volo.Abp.TextTemplating;

public class TemplateDefinitionContext : ITemplateDefinitionContext
{
    public Dictionary<string, TemplateDefinition> Templates { get; } = new();

    public void Add(params TemplateDefinition[] definitions)
    {
        foreach (var definition in definitions)
        {
            Templates[definition.Name] = definition;
        }
    }
}
