// Stand-in for Volo.Abp.Emailing's IEmailSender (not served here).
namespace Volo.Abp.Emailing;

public interface IEmailSender
{
    Task SendAsync(string to, string subject, string body);
}
