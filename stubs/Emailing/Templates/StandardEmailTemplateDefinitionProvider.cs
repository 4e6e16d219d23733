// Stand-in for Volo.Abp.Emailing's standard template definitions (not served here): the e-mail
// layout, Layout.tpl beside this file, which puts a template's output where it says content.
using Volo.Abp.TextTemplating;

namespace Volo.Abp.Emailing.Templates;

public class StandardEmailTemplateDefinitionProvider : TemplateDefinitionProvider
{
    public override void Define(ITemplateDefinitionContext context)
    {
        context.Add(new TemplateDefinition(StandardEmailTemplates.Layout, isLayout: true)
            .WithVirtualFilePath("/Volo/Abp/Emailing/Templates/Layout.tpl", isInlineLocalized: true));
    }
}
