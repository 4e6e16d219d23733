namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 手机验证码重置密码
/// </summary>
public class PhoneResetPasswordDto
{
    /// <summary>
    /// 手机号
    /// </summary>
    public string PhoneNumber { get; set; }

    /// <summary>
    /// 验证码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 新密码
    /// </summary>
    public string NewPassword { get; set; }
}
