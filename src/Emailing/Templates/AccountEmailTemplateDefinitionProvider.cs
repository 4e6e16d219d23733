/*
 * Registers the three account email templates with the ABP text templating system. Each definition
 * is keyed by a constant from AccountEmailTemplates and takes its display name from
 * AccountResource under "TextTemplate:" plus that key. Each is wrapped in the standard email
 * layout and loaded from an embedded virtual file. With isInlineLocalized set to true, one .tpl
 * file holds localization calls inline instead of having a separate file for each culture.
 */
using Volo.Abp.Account.Localization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Emailing.Templates;
using Volo.Abp.Localization;
using Volo.Abp.TextTemplating;
namespace IxvoLio.Abp.Account.Emailing.Templates;
/// <summary>
/// 邮件发送模板
/// </summary>
public class AccountEmailTemplateDefinitionProvider : TemplateDefinitionProvider
{
    /// <summary>
    /// 模板定义
    /// </summary>
    /// <param name="context"></param>
    public override void Define(ITemplateDefinitionContext context)
    {
        // For example, the display-name key here resolves to
        // "TextTemplate:IxvoLio.Account.SendVerifyEmailCode".
        context.Add(new TemplateDefinition[]
        {
            new TemplateDefinition(AccountEmailTemplates.SendVerifyEmailCode,
                    typeof(AccountResource),
                    LocalizableString.Create<AccountResource>("TextTemplate:"+AccountEmailTemplates.SendVerifyEmailCode), layout: StandardEmailTemplates.Layout)
                 .WithVirtualFilePath("/IxvoLio/Abp/Account/Emailing/Templates/SendVerifyEmailCode.tpl", isInlineLocalized: true)
        });
        context.Add(new TemplateDefinition[]
               {
            new TemplateDefinition(AccountEmailTemplates.SendResetEmailCode,
                    typeof(AccountResource),
                    LocalizableString.Create<AccountResource>("TextTemplate:"+AccountEmailTemplates.SendResetEmailCode), layout: StandardEmailTemplates.Layout)
                 .WithVirtualFilePath("/IxvoLio/Abp/Account/Emailing/Templates/SendResetEmailCode.tpl", isInlineLocalized: true)

               });
        // This one is keyed by "Abp.Identity.EmailConfirmed" and read from a path under Identity,
        // unlike the two Account paths above.
        context.Add(new TemplateDefinition[]
       {
            new TemplateDefinition(AccountEmailTemplates.SendEmailConfirmed,
                    typeof(AccountResource),
                    LocalizableString.Create<AccountResource>("TextTemplate:"+AccountEmailTemplates.SendEmailConfirmed), layout: StandardEmailTemplates.Layout)
                 .WithVirtualFilePath("/IxvoLio/Abp/Identity/Templates/EmailConfirmed.tpl", isInlineLocalized: true)

       });
    }
}
