// Stand-in for Volo.Abp.Json's IJsonSerializer (not served here).
namespace Volo.Abp.Json;

public interface IJsonSerializer
{
    string Serialize(object obj);
}
