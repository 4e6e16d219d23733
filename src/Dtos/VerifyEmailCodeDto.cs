using System;

namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 校验邮箱验证码
/// </summary>
public class VerifyEmailCodeDto
{
    /// <summary>
    /// 用户 Id
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// 验证码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 操作方式：10 更换手机号，20 更换邮箱
    /// </summary>
    public int ActionWay { get; set; }
}
