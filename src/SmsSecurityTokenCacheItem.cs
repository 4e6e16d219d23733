/*
 * Cache entry for an SMS verification, holding an SMS provider token and a security token. It also
 * has a static helper that builds the cache key from the phone number and purpose.
 */
using System.Security.Cryptography;
using Volo.Abp.Threading;
using JetBrains.Annotations;
namespace IxvoLio.Abp.Account;
/// <summary>
/// 短信验证码缓存项目
/// </summary>
public class SmsSecurityTokenCacheItem
{
    /// <summary>
    /// 第三方短信的token
    /// </summary>
    [CanBeNull]
    public string Token { get; set; }
    [CanBeNull]
    public string SecurityToken { get; set; }
    [NotNull]
    public static string CalculateCacheKey([NotNull] string phoneNumber, string purpose)
    {
        // For example, purpose "Reset" and phone "12345" give "Totp:Reset;p:12345"; a null purpose
        // gives "Totp:;p:12345".
        return $"Totp:{purpose};p:{phoneNumber}";
    }
    /// <summary>
    /// 短信验证码缓存内容
    /// </summary>
    public SmsSecurityTokenCacheItem()
    {
    }
    public SmsSecurityTokenCacheItem(
    string token,
    string securityToken)
    {
        Token = token;
        SecurityToken = securityToken;
    }
}
