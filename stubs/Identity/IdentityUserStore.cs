// Stand-in for Volo.Abp.Identity.Domain's IdentityUserStore (not served here): the user, password,
// security-stamp, e-mail and phone stores of Microsoft.Extensions.Identity.Core over the repository.
using Microsoft.AspNetCore.Identity;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Identity;

public class IdentityUserStore :
    IUserPasswordStore<IdentityUser>,
    IUserSecurityStampStore<IdentityUser>,
    IUserEmailStore<IdentityUser>,
    IUserPhoneNumberStore<IdentityUser>,
    ITransientDependency
{
    private readonly IIdentityUserRepository _userRepository;

    public IdentityUserStore(IIdentityUserRepository userRepository)
    {
        _userRepository = userRepository;
    }

    public Task<string> GetUserIdAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.Id.ToString());

    public Task<string> GetUserNameAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.UserName);

    public Task SetUserNameAsync(IdentityUser user, string userName, CancellationToken cancellationToken = default)
        => Set(() => user.UserName = userName);

    public Task<string> GetNormalizedUserNameAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.NormalizedUserName);

    public Task SetNormalizedUserNameAsync(IdentityUser user, string normalizedName,
        CancellationToken cancellationToken = default)
        => Set(() => user.NormalizedUserName = normalizedName);

    /// <summary>
    /// Create, update and delete always return success here and ignore the token, while ABP's store
    /// turns a concurrency conflict on update or delete into a failed result.
    /// </summary>
    public async Task<IdentityResult> CreateAsync(IdentityUser user, CancellationToken cancellationToken = default)
    {
        await _userRepository.InsertAsync(user, cancellationToken);
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> UpdateAsync(IdentityUser user, CancellationToken cancellationToken = default)
    {
        await _userRepository.UpdateAsync(user, cancellationToken);
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> DeleteAsync(IdentityUser user, CancellationToken cancellationToken = default)
    {
        await _userRepository.DeleteAsync(user, cancellationToken);
        return IdentityResult.Success;
    }

    public Task<IdentityUser> FindByIdAsync(string userId, CancellationToken cancellationToken = default)
    {
        var id = Guid.Parse(userId);
        return _userRepository.FindAsync(u => u.Id == id, cancellationToken: cancellationToken);
    }

    public Task<IdentityUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken = default)
        => _userRepository.FindAsync(u => u.NormalizedUserName == normalizedUserName, cancellationToken: cancellationToken);

    public Task SetPasswordHashAsync(IdentityUser user, string passwordHash, CancellationToken cancellationToken = default)
        => Set(() => user.PasswordHash = passwordHash);

    public Task<string> GetPasswordHashAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.PasswordHash);

    public Task<bool> HasPasswordAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.PasswordHash != null);

    public Task SetSecurityStampAsync(IdentityUser user, string stamp, CancellationToken cancellationToken = default)
        => Set(() => user.SecurityStamp = stamp);

    public Task<string> GetSecurityStampAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.SecurityStamp);

    public Task SetEmailAsync(IdentityUser user, string email, CancellationToken cancellationToken = default)
        => Set(() => user.Email = email);

    public Task<string> GetEmailAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.Email);

    public Task<bool> GetEmailConfirmedAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.EmailConfirmed);

    public Task SetEmailConfirmedAsync(IdentityUser user, bool confirmed, CancellationToken cancellationToken = default)
        => Set(() => user.EmailConfirmed = confirmed);

    public Task<IdentityUser> FindByEmailAsync(string normalizedEmail, CancellationToken cancellationToken = default)
        => _userRepository.FindAsync(u => u.NormalizedEmail == normalizedEmail, cancellationToken: cancellationToken);

    public Task<string> GetNormalizedEmailAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.NormalizedEmail);

    public Task SetNormalizedEmailAsync(IdentityUser user, string normalizedEmail,
        CancellationToken cancellationToken = default)
        => Set(() => user.NormalizedEmail = normalizedEmail);

    public Task SetPhoneNumberAsync(IdentityUser user, string phoneNumber, CancellationToken cancellationToken = default)
        => Set(() => user.PhoneNumber = phoneNumber);

    public Task<string> GetPhoneNumberAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.PhoneNumber);

    public Task<bool> GetPhoneNumberConfirmedAsync(IdentityUser user, CancellationToken cancellationToken = default)
        => Task.FromResult(user.PhoneNumberConfirmed);

    public Task SetPhoneNumberConfirmedAsync(IdentityUser user, bool confirmed,
        CancellationToken cancellationToken = default)
        => Set(() => user.PhoneNumberConfirmed = confirmed);

    public void Dispose()
    {
    }

    /// <summary>
    /// The getters and setters in this stub neither check the token nor null-check the user, while
    /// ABP's store methods throw on a cancelled token or a null user first.
    /// </summary>
    private static Task Set(Action set)
    {
        set();
        return Task.CompletedTask;
    }
}
