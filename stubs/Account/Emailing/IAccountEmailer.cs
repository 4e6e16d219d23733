// Stand-in for Volo.Abp.Account.Application's IAccountEmailer (not served here).
namespace Volo.Abp.Account.Emailing;

public interface IAccountEmailer
{
}
