using JetBrains.Annotations;
using System.Threading.Tasks;
namespace IxvoLio.Abp.Account.Smsing;
public interface IAccountSmsSender
{
    /// <summary>
    /// 前台忘记密码发送验证码
    /// </summary>
    /// <param name="phone"></param>
    /// <param name="template"></param>
    /// <param name="signName"></param>
    /// <returns></returns>
    Task SendPhoneConfirmedCodeAsync(string phone, string code, [NotNull] string template, [NotNull] string signName);
}
