// Stand-in for Volo.Abp.Json's System.Text.Json serializer (not served here).
using System.Text.Json;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Json;

public class SystemTextJsonSerializer : IJsonSerializer, ITransientDependency
{
    public string Serialize(object obj)
    {
        return JsonSerializer.Serialize(obj);
    }
}
