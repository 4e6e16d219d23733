// Stand-in for Volo.Abp.VirtualFileSystem's file extensions (not served here).
using Microsoft.Extensions.FileProviders;

namespace Volo.Abp.VirtualFileSystem;

public static class FileInfoExtensions
{
    public static string ReadAsString(this IFileInfo fileInfo)
    {
        using var reader = new StreamReader(fileInfo.CreateReadStream());
        return reader.ReadToEnd();
    }
}
