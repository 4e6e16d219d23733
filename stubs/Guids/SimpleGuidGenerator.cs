// Stand-in for Volo.Abp.Guids' SimpleGuidGenerator (not served here).
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Guids;

public class SimpleGuidGenerator : IGuidGenerator, ITransientDependency
{
    public Guid Create()
    {
        return Guid.NewGuid();
    }
}
