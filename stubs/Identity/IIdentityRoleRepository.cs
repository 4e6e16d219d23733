// Stand-in for Volo.Abp.Identity.Domain's IIdentityRoleRepository (not served here): only handed to
// the base account service's constructor.
namespace Volo.Abp.Identity;

public interface IIdentityRoleRepository
{
}
