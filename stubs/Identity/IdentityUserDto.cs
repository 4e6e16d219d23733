// Stand-in for Volo.Abp.Identity.Application.Contracts' IdentityUserDto (not served here): what a
// caller gets of a user.
namespace Volo.Abp.Identity;

public class IdentityUserDto
{
    public Guid Id { get; set; }

    public Guid? TenantId { get; set; }

    public string UserName { get; set; }

    public string Name { get; set; }

    public string Email { get; set; }

    public bool EmailConfirmed { get; set; }

    public string PhoneNumber { get; set; }

    public bool PhoneNumberConfirmed { get; set; }
}
