using System;

namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 重置邮箱
/// </summary>
public class ResetEmailDto
{
    /// <summary>
    /// 用户 Id
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// 邮箱
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// 验证码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 状态码
    /// </summary>
    public string State { get; set; }
}
