/*
 * Implements ISmsSender, IEmailSender and IDistributedEventBus by appending each SMS, e-mail and
 * published event to a public list and completing at once, so tests can read in order what the
 * module sent.
 */
using Volo.Abp.Emailing;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Sms;

namespace IxvoLio.Abp.Account.Tests;

/// <summary>
/// The test host's SMS gateway, mail server and event broker: keeps what the module sends.
/// </summary>
public class SentMessages : ISmsSender, IEmailSender, IDistributedEventBus
{
    public List<SmsMessage> Sms { get; } = new();

    public List<(string To, string Subject, string Body)> Emails { get; } = new();

    public List<object> Events { get; } = new();

    public Task SendAsync(SmsMessage smsMessage)
    {
        Sms.Add(smsMessage);
        return Task.CompletedTask;
    }

    public Task SendAsync(string to, string subject, string body)
    {
        Emails.Add((to, subject, body));
        return Task.CompletedTask;
    }

    public Task PublishAsync<TEvent>(TEvent eventData)
        where TEvent : class
    {
        // Only the event data is kept, not its type argument.
        Events.Add(eventData);
        return Task.CompletedTask;
    }
}
