/*
 * Declares the account settings: the resend interval, SMS signature and templates, and the captcha
 * switch. Only the first and last have defaults.
 */
using Volo.Abp.Settings;

namespace IxvoLio.Abp.Account.Settings;

/// <summary>
/// 账户设置：短信重发间隔、短信签名与模板、登录图形验证码
/// </summary>
public class AccountSettingDefinitionProvider : SettingDefinitionProvider
{
    /// <summary>
    /// 设置定义；短信签名与模板由宿主配置
    /// </summary>
    /// <param name="context"></param>
    public override void Define(ISettingDefinitionContext context)
    {
        // Settings with no default read as null until the host sets them. Defaults are strings, so
        // "1" and "true" are parsed by whoever reads them.
        context.Add(
            new SettingDefinition("Abp.Identity.User.SmsResetInterval", "1"),
            new SettingDefinition("Abp.Identity.SmsSignName"),
            new SettingDefinition("Abp.Identity.User.SmsUserSigninOrRegister"),
            new SettingDefinition("Abp.Identity.User.SmsNewUserRegister"),
            new SettingDefinition("Abp.Identity.User.SmsUserSignin"),
            new SettingDefinition("Abp.Identity.User.SmsResetPassword"),
            new SettingDefinition("Abp.Identity.User.VerifyPhoneNumberCode"),
            new SettingDefinition("Abp.Identity.SignIn.VerifyCaptcha", "true"));
    }
}
