using JetBrains.Annotations;
using System.Threading.Tasks;
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Account.Emailing;

public interface IAccountEmailer : Volo.Abp.Account.Emailing.IAccountEmailer
{
    /// <summary>
    /// 发送验证邮箱
    /// </summary>
    /// <param name="user"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    Task SendVerifyEmailCodeAsync([NotNull] IdentityUser user, [NotNull] string code);
    /// <summary>
    /// 重置邮箱
    /// </summary>
    /// <param name="email"></param>
    /// <param name="code"></param>
    /// <returns></returns>
    Task SendResetEmailCodeAsync([NotNull] string email, [NotNull] string code);
    /// <summary>
    /// 认证邮箱
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="email"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    Task SendEmailConfirmedCodeAsync([NotNull] string userName, [NotNull] string email, [NotNull] string token);
}
