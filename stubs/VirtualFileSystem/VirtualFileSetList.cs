// Stand-in for Volo.Abp.VirtualFileSystem's VirtualFileSetList (not served here): the assemblies whose
// embedded files are served, an embedded file's path being its resource name with dots as slashes.
using System.Reflection;

namespace Volo.Abp.VirtualFileSystem;

public class VirtualFileSetList : List<Assembly>
{
    public void AddEmbedded<T>()
    {
        Add(typeof(T).Assembly);
    }
}
