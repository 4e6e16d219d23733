// Stand-in for Volo.Abp.Sms' ISmsSender (not served here).
namespace Volo.Abp.Sms;

public interface ISmsSender
{
    Task SendAsync(SmsMessage smsMessage);
}
