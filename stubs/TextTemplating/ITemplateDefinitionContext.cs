// Stand-in for Volo.Abp.TextTemplating's ITemplateDefinitionContext (not served here).
namespace Volo.Abp.TextTemplating;

public interface ITemplateDefinitionContext
{
    void Add(params TemplateDefinition[] definitions);
}
