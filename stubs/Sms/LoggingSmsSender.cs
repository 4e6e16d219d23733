// Stand-in for an SMS gateway behind Volo.Abp.Sms (not served here): it logs the number, the text
// and the properties of each message instead of sending it.
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Sms;

public class LoggingSmsSender : ISmsSender, ITransientDependency
{
    private readonly ILogger<LoggingSmsSender> _logger;

    public LoggingSmsSender(ILogger<LoggingSmsSender> logger)
    {
        _logger = logger;
    }

    public Task SendAsync(SmsMessage smsMessage)
    {
        _logger.LogInformation("SMS to {PhoneNumber}: {Text} {Properties}", smsMessage.PhoneNumber, smsMessage.Text,
            string.Join(", ", smsMessage.Properties.Select(p => $"{p.Key}={p.Value}")));
        return Task.CompletedTask;
    }
}
