/*
 * Sends account-related emails by rendering a registered text template and mailing the result with
 * a localized subject. Each of the three methods builds an anonymous model, has the template
 * renderer fill the matching template from AccountEmailTemplates, and then hands the text to the
 * email sender. Rendering always finishes before sending starts. The template names must match the
 * definitions registered by AccountEmailTemplateDefinitionProvider. The constructor passes every
 * dependency on to the base emailer and also keeps its own references for these methods.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Account.Localization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Emailing;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.TextTemplating;
using IxvoLio.Abp.Account.Emailing.Templates;
namespace IxvoLio.Abp.Account.Emailing;
/// <summary>
/// 账户邮件发送
/// </summary>
public class AccountEmailer : Volo.Abp.Account.Emailing.AccountEmailer, IAccountEmailer
{
    /// <summary>
    /// Kept here so the added methods can send mail without going through the base class.
    /// </summary>
    private readonly IEmailSender _emailSender;
    private readonly ITemplateRenderer _templateRenderer;
    private readonly IStringLocalizer<AccountResource> _stringLocalizer;
    public AccountEmailer(IEmailSender emailSender,
        ITemplateRenderer templateRenderer,
        IStringLocalizer<AccountResource> stringLocalizer,
        Volo.Abp.UI.Navigation.Urls.IAppUrlProvider appUrlProvider,
        ICurrentTenant currentTenant)
        : base(emailSender, templateRenderer, stringLocalizer, appUrlProvider,
              currentTenant)
    {
        _emailSender = emailSender;
        _templateRenderer = templateRenderer;
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// 发送验证邮箱验证码
    /// </summary>
    /// <param name="user"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    public async Task SendVerifyEmailCodeAsync([NotNull] IdentityUser user, [NotNull] string code)
    {
        // The anonymous member name "code" is what the template reads, so renaming it stops the
        // value from reaching the rendered text.
        string emailContent = await _templateRenderer
          .RenderAsync(
                AccountEmailTemplates.SendVerifyEmailCode,
              new
              {
                  code = code
              }).ConfigureAwait(false);
        // The recipient is the address stored on the user, and the subject is looked up under the
        // key "SendVerifyEmailCodeSubject" in AccountResource for the current culture.
        await _emailSender.SendAsync(
           user.Email,
           _stringLocalizer["SendVerifyEmailCodeSubject"],
          emailContent).ConfigureAwait(false);
    }
    /// <summary>
    /// 发送重置邮件验证码
    /// </summary>
    /// <param name="email"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    public async Task SendResetEmailCodeAsync([NotNull] string email, [NotNull] string code)
    {
        // The model shape is the same as in SendVerifyEmailCodeAsync, but it uses the reset
        // template.
        string emailContent = await _templateRenderer
            .RenderAsync(
                AccountEmailTemplates.SendResetEmailCode,
                new
                {
                    code = code
                }).ConfigureAwait(false);
        // The address comes straight from the caller rather than from a user record, so a code can
        // go to an address not yet saved on the account.
        await _emailSender.SendAsync(
           email,
           _stringLocalizer["SendResetEmailCodeSubject"],
           emailContent).ConfigureAwait(false);
    }
    /// <summary>
    /// 发送邮箱认证验证码
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="email"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task SendEmailConfirmedCodeAsync(
        [NotNull] string userName,
        [NotNull] string email,
        [NotNull] string token)
    {
        // The member names userName and token become the names the confirmation template reads.
        string emailContent = await _templateRenderer.RenderAsync(
            AccountEmailTemplates.SendEmailConfirmed,
            new
            {
                userName,
                token
            }).ConfigureAwait(false);
        await _emailSender.SendAsync(
           email,
           _stringLocalizer["SendEmailConfirmedCodeSubject"],
           emailContent).ConfigureAwait(false);
    }
}
