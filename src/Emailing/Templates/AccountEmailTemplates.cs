namespace IxvoLio.Abp.Account.Emailing.Templates;
/// <summary>
/// 账号的邮件模板
/// </summary>
public class AccountEmailTemplates
{
    /// <summary>
    /// 发送验证邮箱的验证码
    /// </summary>
    public const string SendVerifyEmailCode = "IxvoLio.Account.SendVerifyEmailCode";
    /// <summary>
    /// 发送重置邮箱验证码
    /// </summary>
    public const string SendResetEmailCode = "IxvoLio.Account.SendResetEmailCode";
    /// <summary>
    /// 邮箱认证
    /// </summary>
    public const string SendEmailConfirmed = "Abp.Identity.EmailConfirmed";
}
