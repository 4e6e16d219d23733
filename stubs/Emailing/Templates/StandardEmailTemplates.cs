// Stand-in for Volo.Abp.Emailing's StandardEmailTemplates (not served here).
namespace Volo.Abp.Emailing.Templates;

public static class StandardEmailTemplates
{
    public const string Layout = "Abp.StandardEmailTemplates.Layout";
}
