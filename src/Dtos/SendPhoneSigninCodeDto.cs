using System;

namespace IxvoLio.Abp.Account.Dtos;

/// <summary>
/// 发送手机登录验证码
/// </summary>
public class SendPhoneSigninCodeDto
{
    /// <summary>
    /// 图形验证码令牌
    /// </summary>
    public Guid? Token { get; set; }

    /// <summary>
    /// 图形验证码校验点
    /// </summary>
    public string Checker { get; set; }

    /// <summary>
    /// 手机号
    /// </summary>
    public string PhoneNumber { get; set; }
}
