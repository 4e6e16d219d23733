using System;
using System.Threading.Tasks;
using IxvoLio.Abp.Account.Dtos;
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Account;

/// <summary>
/// 账户服务：短信、邮件验证码的登录、注册、重置密码与更换邮箱、手机号
/// </summary>
public interface IAccountAppService : Volo.Abp.Account.IAccountAppService
{
    /// <summary>
    /// 发送手机登录或注册验证码
    /// </summary>
    Task SendPhoneSigninOrRegisterCodeAsync(SendPhoneSigninOrRegisterCodeDto input);

    /// <summary>
    /// 手机验证码登录，未注册时注册
    /// </summary>
    Task<IdentityUserDto> SigninOrRegisterAsync(PhoneSigninOrRegisterDto input);

    /// <summary>
    /// 发送手机注册验证码
    /// </summary>
    Task SendPhoneRegisterCodeAsync(SendPhoneRegisterCodeDto input);

    /// <summary>
    /// 手机验证码注册
    /// </summary>
    Task<IdentityUserDto> RegisterAsync(PhoneRegisterDto input);

    /// <summary>
    /// 发送手机登录验证码
    /// </summary>
    Task SendPhoneSigninCodeAsync(SendPhoneSigninCodeDto input);

    /// <summary>
    /// 发送手机重置密码验证码
    /// </summary>
    Task SendPhoneResetPasswordCodeAsync(SendPhoneResetPasswordCodeDto input);

    /// <summary>
    /// 手机验证码重置密码
    /// </summary>
    Task ResetPasswordAsync(PhoneResetPasswordDto input);

    /// <summary>
    /// 设置标准化用户名
    /// </summary>
    Task SetNormalizedUserNameAsync(Guid id, string name);

    /// <summary>
    /// 发送验证邮箱验证码
    /// </summary>
    Task SendVerifyEmailCodeAsync(SendVerifyEmailCodeDto input);

    /// <summary>
    /// 校验邮箱验证码，返回状态码
    /// </summary>
    Task<string> VerifyEmailCodeAsync(VerifyEmailCodeDto input);

    /// <summary>
    /// 发送验证手机号验证码
    /// </summary>
    Task SendVerifyPhoneNumberCodeAsync(SendVerifyPhoneNumberCodeDto input);

    /// <summary>
    /// 校验手机号验证码，返回状态码
    /// </summary>
    Task<string> VerifyPhoneNumberCodeAsync(VerifyPhoneNumberCodeDto input);

    /// <summary>
    /// 发送重置邮箱验证码
    /// </summary>
    Task SendResetEmailCodeAsync(SendResetEmailCodeDto input);

    /// <summary>
    /// 发送重置手机号验证码
    /// </summary>
    Task SendResetPhoneNumberCodeAsync(SendResetPhoneNumberCodeDto input);

    /// <summary>
    /// 重置邮箱
    /// </summary>
    Task ResetEmailAsync(ResetEmailDto input);

    /// <summary>
    /// 重置手机号
    /// </summary>
    Task ResetPhoneNumberAsync(ResetPhoneNumberDto input);

    /// <summary>
    /// 校验状态码
    /// </summary>
    Task<bool> VerifyStateAsync(Guid userId, string state, int actionWay);
}
