// Stand-in for Volo.Abp.EventBus' IDistributedEventBus (not served here).
namespace Volo.Abp.EventBus.Distributed;

public interface IDistributedEventBus
{
    Task PublishAsync<TEvent>(TEvent eventData)
        where TEvent : class;
}
