// Stand-in for Volo.Abp.Guids' IGuidGenerator (not served here).
namespace Volo.Abp.Guids;

public interface IGuidGenerator
{
    Guid Create();
}
