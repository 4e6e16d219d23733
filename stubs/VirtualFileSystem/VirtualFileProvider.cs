// Stand-in for Volo.Abp.VirtualFileSystem's VirtualFileProvider (not served here): the embedded files
// of the registered assemblies, through Microsoft.Extensions.FileProviders.Embedded; a later
// assembly's file wins over an earlier one's.
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.VirtualFileSystem;

public class VirtualFileProvider : IVirtualFileProvider, ISingletonDependency
{
    private readonly EmbeddedFileProvider[] _providers;

    public VirtualFileProvider(IOptions<AbpVirtualFileSystemOptions> options)
    {
        _providers = options.Value.FileSets.Select(assembly => new EmbeddedFileProvider(assembly, "")).Reverse().ToArray();
    }

    public IFileInfo GetFileInfo(string subpath)
    {
        return _providers.Select(p => p.GetFileInfo(subpath)).FirstOrDefault(f => f.Exists) ?? new NotFoundFileInfo(subpath);
    }
}
