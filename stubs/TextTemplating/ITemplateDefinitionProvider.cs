// Stand-in for Volo.Abp.TextTemplating's ITemplateDefinitionProvider (not served here).
namespace Volo.Abp.TextTemplating;

public interface ITemplateDefinitionProvider
{
    void Define(ITemplateDefinitionContext context);
}
