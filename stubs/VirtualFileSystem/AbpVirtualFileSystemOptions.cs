// Stand-in for Volo.Abp.VirtualFileSystem's AbpVirtualFileSystemOptions (not served here).
namespace Volo.Abp.VirtualFileSystem;

public class AbpVirtualFileSystemOptions
{
    public VirtualFileSetList FileSets { get; } = new();
}
