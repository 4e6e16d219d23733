using System;

namespace IxvoLio.Abp.Account;

/// <summary>
/// 用户注册事件
/// </summary>
public class IdentityUserRegisterEto
{
    /// <summary>
    /// 用户 Id
    /// </summary>
    public Guid Id { get; set; }
}
