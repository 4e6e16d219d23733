// Stand-in for Volo.Abp.Identity.Domain's IdentityUser (not served here): the user, with the
// constructor and the properties that the module and the user store use.
namespace Volo.Abp.Identity;

public class IdentityUser
{
    public IdentityUser(Guid id, string userName, string email, Guid? tenantId = null)
    {
        Id = id;
        UserName = userName;
        Email = email;
        TenantId = tenantId;
    }

    public Guid Id { get; set; }

    public Guid? TenantId { get; set; }

    public string UserName { get; set; }

    public string NormalizedUserName { get; set; }

    public string Name { get; set; }

    public string Email { get; set; }

    public string NormalizedEmail { get; set; }

    public bool EmailConfirmed { get; set; }

    public string PhoneNumber { get; set; }

    public bool PhoneNumberConfirmed { get; set; }

    public string PasswordHash { get; set; }

    public string SecurityStamp { get; set; }
}
