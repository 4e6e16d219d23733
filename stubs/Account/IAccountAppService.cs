// Stand-in for Volo.Abp.Account.Application.Contracts' IAccountAppService (not served here).
namespace Volo.Abp.Account;

public interface IAccountAppService
{
}
