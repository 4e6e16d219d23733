/*
 * Sends a verification code to a phone as an SMS, and is registered as a transient service. The
 * message text is the code serialized as JSON. Code, template code and sign name are also attached
 * as message properties for the SMS provider.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.Extensions.Localization;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Json;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Sms;
namespace IxvoLio.Abp.Account.Smsing;
public class AccountSmsSender : IAccountSmsSender, ITransientDependency
{
    private readonly ISmsSender _smsSender;
    private readonly IJsonSerializer _jsonSerializer;
    public AccountSmsSender(
        ISmsSender smsSender,
        IJsonSerializer jsonSerializer)
    {
        _smsSender = smsSender;
        _jsonSerializer = jsonSerializer;
    }
    public async Task SendPhoneConfirmedCodeAsync([NotNull] string phone, string code, [NotNull] string template, [NotNull] string signName)
    {
        // Only the template is checked, so a null or blank template throws here before anything is
        // sent.
        Check.NotNullOrWhiteSpace(template, nameof(template));
        // With code "1234", the message text becomes a JSON object with a single code member
        // holding "1234".
        var smsMessage = new SmsMessage(phone, _jsonSerializer.Serialize(new { code }));
        // Dictionary Add throws on a duplicate key, but this is a fresh message, so these three
        // keys cannot clash.
        smsMessage.Properties.Add("code", code);
        smsMessage.Properties.Add("TemplateCode", template);
        smsMessage.Properties.Add("SignName", signName);
        await _smsSender.SendAsync(smsMessage).ConfigureAwait(false);
    }
}
