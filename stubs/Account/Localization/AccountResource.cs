// Stand-in for Volo.Abp.Account.Application.Contracts' AccountResource (not served here): the texts'
// resource; the stand-in module gives it the texts in en.json beside this file.
namespace Volo.Abp.Account.Localization;

public class AccountResource
{
}
