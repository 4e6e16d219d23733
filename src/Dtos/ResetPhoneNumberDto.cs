using System;

namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 重置手机号
/// </summary>
public class ResetPhoneNumberDto
{
    /// <summary>
    /// 用户 Id
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// 手机号
    /// </summary>
    public string PhoneNumber { get; set; }

    /// <summary>
    /// 验证码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 状态码
    /// </summary>
    public string State { get; set; }
}
