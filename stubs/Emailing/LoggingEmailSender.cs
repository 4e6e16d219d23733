// Stand-in for a mail server behind Volo.Abp.Emailing (not served here): it logs the address, the
// subject and the body of each e-mail instead of sending it.
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Emailing;

public class LoggingEmailSender : IEmailSender, ITransientDependency
{
    private readonly ILogger<LoggingEmailSender> _logger;

    public LoggingEmailSender(ILogger<LoggingEmailSender> logger)
    {
        _logger = logger;
    }

    public Task SendAsync(string to, string subject, string body)
    {
        _logger.LogInformation("E-mail to {To}: {Subject}\n{Body}", to, subject, body);
        return Task.CompletedTask;
    }
}
