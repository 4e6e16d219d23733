/*
 * Each method runs one FindAsync with a predicate. The phone lookup can require a confirmed
 * number. The two used-checks skip detail loading, ignore confirmation and only test whether any
 * user matches.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Account;

/// <summary>
/// 用户仓储的手机号、邮箱查询
/// </summary>
public static class IdentityUserRepositoryExtensions
{
    /// <summary>
    /// 按手机号查找用户
    /// </summary>
    /// <param name="repository"></param>
    /// <param name="phoneNumber">手机号</param>
    /// <param name="isConfirmed">只找手机号已确认的用户</param>
    /// <param name="includeDetails"></param>
    /// <returns></returns>
    public static Task<IdentityUser> FindByPhoneNumberAsync(this IIdentityUserRepository repository,
        string phoneNumber, bool isConfirmed = true, bool includeDetails = true)
    {
        // When isConfirmed is false, the right side is always true, so an unconfirmed number
        // matches as well. The number must match exactly.
        return repository.FindAsync(u => u.PhoneNumber == phoneNumber && (!isConfirmed || u.PhoneNumberConfirmed),
            includeDetails);
    }

    /// <summary>
    /// 手机号是否已被使用
    /// </summary>
    public static async Task<bool> IsPhoneNumberUsedAsync(this IIdentityUserRepository repository, string phoneNumber)
    {
        // This is also true when the only holder of the number has not confirmed it.
        return await repository.FindAsync(u => u.PhoneNumber == phoneNumber, false) != null;
    }

    /// <summary>
    /// 邮箱是否已被使用
    /// </summary>
    public static async Task<bool> IsEmailUsedAsync(this IIdentityUserRepository repository, string email)
    {
        return await repository.FindAsync(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase),
            false) != null;
    }
}
