using System;

namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 发送验证邮箱验证码
/// </summary>
public class SendVerifyEmailCodeDto
{
    /// <summary>
    /// 图形验证码令牌
    /// </summary>
    public Guid Token { get; set; }

    /// <summary>
    /// 图形验证码校验点
    /// </summary>
    public string Checker { get; set; }

    /// <summary>
    /// 用户 Id
    /// </summary>
    public Guid UserId { get; set; }
}
