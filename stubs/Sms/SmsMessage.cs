// Stand-in for Volo.Abp.Sms' SmsMessage (not served here).
namespace Volo.Abp.Sms;

public class SmsMessage
{
    public SmsMessage(string phoneNumber, string text)
    {
        // Unlike ABP's constructor, this one accepts a blank number or text.
        PhoneNumber = phoneNumber;
        Text = text;
    }

    public string PhoneNumber { get; }

    public string Text { get; }

    public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
}
