// Stand-in for a message broker behind Volo.Abp.EventBus (not served here): it logs each published
// event, its type and its data as JSON.
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.EventBus.Distributed;

public class LoggingDistributedEventBus : IDistributedEventBus, ISingletonDependency
{
    private readonly ILogger<LoggingDistributedEventBus> _logger;

    public LoggingDistributedEventBus(ILogger<LoggingDistributedEventBus> logger)
    {
        _logger = logger;
    }

    public Task PublishAsync<TEvent>(TEvent eventData)
        where TEvent : class
    {
        _logger.LogInformation("Event {EventType}: {EventData}", typeof(TEvent).FullName, JsonSerializer.Serialize(eventData));
        return Task.CompletedTask;
    }
}
