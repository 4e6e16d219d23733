// Stand-in for Volo.Abp.TextTemplating's ITemplateRenderer (not served here).
namespace Volo.Abp.TextTemplating;

public interface ITemplateRenderer
{
    Task<string> RenderAsync(string templateName, object model = null);
}
