/*
 * Exercises each IAccountAppService operation against a freshly started module whose SMS, e-mail
 * and event output is captured in Sent by the base class. Most tests first register a user with
 * RegisterAsync, then ask for a code, read it back from the last captured message through
 * LastSmsCode or LastEmailCode, and pass it to the matching operation. Changing an address or
 * number also needs a state string that a verify-code operation returns for a given action way;
 * GetStateByEmailAsync obtains one by e-mail. Each test calls StartAsync first, because Service
 * resolves from the application that StartAsync builds.
 */
using IxvoLio.Abp.Account.Dtos;
using Microsoft.AspNetCore.Identity;
using Volo.Abp;
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Account.Tests;

/// <summary>
/// One test for each operation of IAccountAppService.
/// </summary>
public class AccountAppServiceTests : AccountTestBase
{
    [Fact]
    public async Task SendPhoneSigninOrRegisterCode_texts_a_code()
    {
        // Must come first: Service and Get resolve from the application built here, which is still
        // null before this call.
        await StartAsync();
        await Service.SendPhoneSigninOrRegisterCodeAsync(new SendPhoneSigninOrRegisterCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone });

        // Single() also asserts that exactly one SMS went out.
        Assert.Equal(Phone, Sent.Sms.Single().PhoneNumber);
        // "SIGNIN_OR_REGISTER" is the template value StartAsync puts in the sign-in-or-register
        // setting, so this checks that the operation picks that setting.
        Assert.Equal("SIGNIN_OR_REGISTER", Sent.Sms[0].Properties["TemplateCode"]);
        // LastSmsCode reads the "code" property of the last SMS; the pattern demands exactly six
        // digits and nothing else.
        Assert.Matches(@"^\d{6}$", LastSmsCode);
    }

    [Fact]
    public async Task SigninOrRegister_registers_a_new_number_then_signs_it_in()
    {
        await StartAsync();

        // The first call finds no user with Phone and registers one; the second, with a freshly
        // texted code, signs the same user in.
        var registered = await SigninOrRegisterAsync();
        var signedIn = await SigninOrRegisterAsync();
        // The code consumed by the second call is reused here and must be refused.
        await Assert.ThrowsAsync<UserFriendlyException>(() => Service.SigninOrRegisterAsync(
            new PhoneSigninOrRegisterDto { PhoneNumber = Phone, Code = LastSmsCode }));

        Assert.Equal(Phone, registered.UserName);
        Assert.True(registered.PhoneNumberConfirmed);
        Assert.Equal(registered.Id, signedIn.Id);
        // Exactly one event is published across both calls, and it is the register event for the
        // new user, so the sign-in published none.
        Assert.Equal(registered.Id, Assert.IsType<IdentityUserRegisterEto>(Assert.Single(Sent.Events)).Id);
    }

    [Fact]
    public async Task SendPhoneRegisterCode_texts_a_register_code()
    {
        await StartAsync();
        await SendRegisterCodeAsync();

        Assert.Equal(Phone, Sent.Sms.Single().PhoneNumber);
        Assert.Equal("NEW_USER_REGISTER", Sent.Sms[0].Properties["TemplateCode"]);
    }

    [Fact]
    public async Task Register_creates_the_user_with_a_confirmed_number_and_the_password()
    {
        await StartAsync();
        var dto = await RegisterAsync();

        var user = await FindUserAsync(dto.Id);
        Assert.Equal(Phone, user.PhoneNumber);
        Assert.True(user.PhoneNumberConfirmed);
        // Checking the password against the stored user proves RegisterAsync set Password, not
        // just created the account.
        Assert.True(await Get<IdentityUserManager>().CheckPasswordAsync(user, Password));
    }

    [Fact]
    public async Task SendPhoneSigninCode_texts_a_two_factor_phone_token()
    {
        await StartAsync();
        var dto = await RegisterAsync();
        await Service.SendPhoneSigninCodeAsync(new SendPhoneSigninCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone });

        // Sms[^1] is the sign-in SMS, because RegisterAsync already sent a register SMS before it.
        Assert.Equal("USER_SIGNIN", Sent.Sms[^1].Properties["TemplateCode"]);
        var manager = Get<IdentityUserManager>();
        // Verifying with the default phone token provider shows that the texted code is an
        // Identity two-factor token for this user.
        Assert.True(await manager.VerifyTwoFactorTokenAsync(await FindUserAsync(dto.Id),
            TokenOptions.DefaultPhoneProvider, LastSmsCode));
    }

    [Fact]
    public async Task SendPhoneResetPasswordCode_and_ResetPassword_set_the_new_password()
    {
        await StartAsync();
        var dto = await RegisterAsync();
        await Service.SendPhoneResetPasswordCodeAsync(new SendPhoneResetPasswordCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone });
        Assert.Equal("RESET_PASSWORD", Sent.Sms[^1].Properties["TemplateCode"]);

        // The code comes from the reset SMS just sent; ResetPasswordAsync checks it against Phone
        // before setting the new password.
        await Service.ResetPasswordAsync(new PhoneResetPasswordDto
            { PhoneNumber = Phone, Code = LastSmsCode, NewPassword = "N3wPassw0rd!" });

        Assert.True(await Get<IdentityUserManager>().CheckPasswordAsync(await FindUserAsync(dto.Id), "N3wPassw0rd!"));
    }

    [Fact]
    public async Task SetNormalizedUserName_sets_it()
    {
        await StartAsync();
        var dto = await RegisterAsync();

        await Service.SetNormalizedUserNameAsync(dto.Id, "BOB");

        // The value is stored exactly as passed.
        Assert.Equal("BOB", (await FindUserAsync(dto.Id)).NormalizedUserName);
    }

    [Fact]
    public async Task SendVerifyEmailCode_and_VerifyEmailCode_give_a_state_that_VerifyState_holds()
    {
        await StartAsync();
        var dto = await RegisterAsync();

        // Action way 20 here; the same state is then checked with 20, since a state holds for the
        // action way it was issued for.
        var state = await GetStateByEmailAsync(dto.Id, 20);

        // RegisterAsync sends no e-mail, so the only one is the verify-email code, sent to the
        // user's own address.
        Assert.Equal(dto.Email, Sent.Emails.Single().To);
        Assert.True(await Service.VerifyStateAsync(dto.Id, state, 20));
    }

    [Fact]
    public async Task SendVerifyPhoneNumberCode_and_VerifyPhoneNumberCode_give_a_state_that_VerifyState_holds()
    {
        await StartAsync();
        var dto = await RegisterAsync();
        await Service.SendVerifyPhoneNumberCodeAsync(new SendVerifyPhoneNumberCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", UserId = dto.Id });
        Assert.Equal(("VERIFY_PHONE_NUMBER", Phone), ((string)Sent.Sms[^1].Properties["TemplateCode"], Sent.Sms[^1].PhoneNumber));

        var state = await Service.VerifyPhoneNumberCodeAsync(new VerifyPhoneNumberCodeDto
            { UserId = dto.Id, Code = LastSmsCode, ActionWay = 10 });

        Assert.True(await Service.VerifyStateAsync(dto.Id, state, 10));
        // The conditional picks a value sure to differ from state, so the check must fail for a
        // state that was never issued.
        Assert.False(await Service.VerifyStateAsync(dto.Id, state == "000000" ? "000001" : "000000", 10));
    }

    [Fact]
    public async Task SendResetEmailCode_and_ResetEmail_set_and_confirm_the_new_address()
    {
        await StartAsync();
        var dto = await RegisterAsync();
        // E-mail reset takes a state issued for action way 20; AccountRuleTests shows a state for
        // 10 is refused.
        var state = await GetStateByEmailAsync(dto.Id, 20);
        await Service.SendResetEmailCodeAsync(new SendResetEmailCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", UserId = dto.Id, Email = "new@example.com" });
        Assert.Equal("new@example.com", Sent.Emails[^1].To);
        await Assert.ThrowsAsync<UserFriendlyException>(() => Service.ResetEmailAsync(new ResetEmailDto
            { UserId = dto.Id, Email = "other@example.com", Code = LastEmailCode, State = state }));

        await Service.ResetEmailAsync(new ResetEmailDto
            { UserId = dto.Id, Email = "new@example.com", Code = LastEmailCode, State = state });

        var user = await FindUserAsync(dto.Id);
        Assert.Equal("new@example.com", user.Email);
        // The address ends up confirmed, since the code proved it can receive mail.
        Assert.True(user.EmailConfirmed);
    }

    [Fact]
    public async Task SendResetPhoneNumberCode_and_ResetPhoneNumber_set_the_number_and_the_user_name()
    {
        await StartAsync();
        var dto = await RegisterAsync();
        // Phone reset takes a state issued for action way 10, the opposite way from e-mail reset.
        var state = await GetStateByEmailAsync(dto.Id, 10);
        await Service.SendResetPhoneNumberCodeAsync(new SendResetPhoneNumberCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", UserId = dto.Id, PhoneNumber = "13900000002" });
        Assert.Equal("13900000002", Sent.Sms[^1].PhoneNumber);
        // The code was texted to 13900000002, so asking for 13900000003 with it is refused.
        await Assert.ThrowsAsync<UserFriendlyException>(() => Service.ResetPhoneNumberAsync(new ResetPhoneNumberDto
            { UserId = dto.Id, PhoneNumber = "13900000003", Code = LastSmsCode, State = state }));

        await Service.ResetPhoneNumberAsync(new ResetPhoneNumberDto
            { UserId = dto.Id, PhoneNumber = "13900000002", Code = LastSmsCode, State = state });

        var user = await FindUserAsync(dto.Id);
        // The user name changes along with the phone number.
        Assert.Equal(("13900000002", "13900000002"), (user.PhoneNumber, user.UserName));
        Assert.True(user.PhoneNumberConfirmed);
    }

    /// <summary>
    /// Texts a fresh code on every call, so each sign-in-or-register uses its own code.
    /// </summary>
    private async Task<IdentityUserDto> SigninOrRegisterAsync()
    {
        await Service.SendPhoneSigninOrRegisterCodeAsync(new SendPhoneSigninOrRegisterCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone });
        return await Service.SigninOrRegisterAsync(new PhoneSigninOrRegisterDto { PhoneNumber = Phone, Code = LastSmsCode });
    }

    /// <summary>
    /// Sends a verify-email code to the user's current address and trades the code from the last
    /// e-mail for a state tied to actionWay.
    /// </summary>
    private async Task<string> GetStateByEmailAsync(Guid userId, int actionWay)
    {
        await Service.SendVerifyEmailCodeAsync(new SendVerifyEmailCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", UserId = userId });
        return await Service.VerifyEmailCodeAsync(new VerifyEmailCodeDto
            { UserId = userId, Code = LastEmailCode, ActionWay = actionWay });
    }
}
