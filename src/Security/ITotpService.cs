namespace Volo.Abp.Identity.Security;

/// <summary>
/// 基于时间的一次性验证码（RFC 6238）
/// </summary>
public interface ITotpService
{
    /// <summary>
    /// 生成六位验证码
    /// </summary>
    /// <param name="securityToken">安全令牌</param>
    /// <param name="modifier">用途，混入验证码</param>
    /// <returns></returns>
    string GenerateCode(byte[] securityToken, string modifier);

    /// <summary>
    /// 校验验证码：同一安全令牌与用途，前后几分钟内有效
    /// </summary>
    /// <param name="securityToken">安全令牌</param>
    /// <param name="code">验证码</param>
    /// <param name="modifier">用途</param>
    /// <returns></returns>
    bool ValidateCode(byte[] securityToken, int code, string modifier);
}
