// Stand-in for Volo.Abp.TextTemplating's TemplateDefinitionProvider (not served here): ABP's
// conventions register each provider as ITemplateDefinitionProvider, by its name.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.TextTemplating;

public abstract class TemplateDefinitionProvider : ITemplateDefinitionProvider, ITransientDependency
{
    public abstract void Define(ITemplateDefinitionContext context);
}
