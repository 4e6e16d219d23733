using System;

namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 发送重置邮箱验证码
/// </summary>
public class SendResetEmailCodeDto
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

    /// <summary>
    /// 邮箱
    /// </summary>
    public string Email { get; set; }
}
