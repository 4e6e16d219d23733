// Stand-in for Volo.Abp.VirtualFileSystem's IVirtualFileProvider (not served here).
using Microsoft.Extensions.FileProviders;

namespace Volo.Abp.VirtualFileSystem;

public interface IVirtualFileProvider
{
    IFileInfo GetFileInfo(string subpath);
}
