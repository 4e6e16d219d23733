/*
 * Checks the refusals and rules the account operations rest on, comparing each
 * UserFriendlyException message text exactly through AssertRefusedAsync. Single tests turn captcha
 * or self-registration off by passing settings to StartAsync; the rest run with the configuration
 * StartAsync builds by default. The TOTP test uses TotpService directly without starting the
 * application, and the last test drives IAccountSmsSender to check the SmsMessage it builds.
 */
using IxvoLio.Abp.Account.Dtos;
using IxvoLio.Abp.Account.Smsing;
using Volo.Abp;
using Volo.Abp.Identity;
using Volo.Abp.Identity.Security;

namespace IxvoLio.Abp.Account.Tests;

/// <summary>
/// The rules and error paths that the operations rest on, answered with the module's texts.
/// </summary>
public class AccountRuleTests : AccountTestBase
{
    [Fact]
    public void Totp_code_holds_only_for_its_security_token_and_modifier()
    {
        // Built directly, so this test needs no StartAsync.
        var totp = new TotpService();
        var token = new byte[] { 1, 2, 3 };
        // GenerateCode returns a string while ValidateCode takes an int, hence the parse.
        var code = int.Parse(totp.GenerateCode(token, "p:13800000001"));

        Assert.True(totp.ValidateCode(token, code, "p:13800000001"));
        // Same token with another modifier fails, so a code made for one number does not hold for
        // another.
        Assert.False(totp.ValidateCode(token, code, "p:13800000002"));
        // Same modifier with another security token fails too.
        Assert.False(totp.ValidateCode(new byte[] { 1, 2, 4 }, code, "p:13800000001"));
    }

    [Fact]
    public async Task Captcha_refuses_a_missing_or_used_token()
    {
        await StartAsync();
        var token = Guid.NewGuid();
        await Service.SendPhoneSigninOrRegisterCodeAsync(new SendPhoneSigninOrRegisterCodeDto
            { Token = token, Checker = "1,2", PhoneNumber = Phone });

        // The token was consumed by the call above, so reusing it is refused even for a different
        // number.
        await AssertRefusedAsync("The captcha is wrong or has expired.", () => Service.SendPhoneRegisterCodeAsync(
            new SendPhoneRegisterCodeDto { Token = token, Checker = "1,2", PhoneNumber = "13900000002" }));
        // No Token at all is refused with the same text.
        await AssertRefusedAsync("The captcha is wrong or has expired.", () => Service.SendPhoneRegisterCodeAsync(
            new SendPhoneRegisterCodeDto { Checker = "1,2", PhoneNumber = "13900000002" }));
    }

    [Fact]
    public async Task Captcha_is_not_asked_for_when_the_setting_turns_it_off()
    {
        await StartAsync(("Abp.Identity.SignIn.VerifyCaptcha", "false"));

        // Neither Token nor Checker is given, yet the SMS is sent.
        await Service.SendPhoneRegisterCodeAsync(new SendPhoneRegisterCodeDto { PhoneNumber = Phone });

        Assert.Single(Sent.Sms);
    }

    [Fact]
    public async Task New_numbers_are_refused_when_self_registration_is_off()
    {
        await StartAsync(("Abp.Account.IsSelfRegistrationEnabled", "false"));
        const string text = "Self-registration is disabled for this application. Please contact the application administrator to register a new user.";

        // Both the register-code path and the sign-in-or-register path are refused; no user has
        // Phone yet, so the latter would register.
        await AssertRefusedAsync(text, () => SendRegisterCodeAsync());
        await AssertRefusedAsync(text, () => Service.SendPhoneSigninOrRegisterCodeAsync(
            new SendPhoneSigninOrRegisterCodeDto { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone }));
    }

    [Fact]
    public async Task A_second_code_within_the_interval_is_refused()
    {
        await StartAsync();
        await SendRegisterCodeAsync();

        // The second request comes within the one-minute interval, so it is refused.
        await AssertRefusedAsync("A code has been sent already; you can ask for another after 1 minute(s).",
            () => SendRegisterCodeAsync());
        // Only the first SMS went out; the refused request sent nothing.
        Assert.Single(Sent.Sms);
    }

    [Fact]
    public async Task A_number_or_address_already_used_is_refused()
    {
        await StartAsync();
        var dto = await RegisterAsync();

        // Phone now belongs to the registered user, so a register code is refused.
        await AssertRefusedAsync("This phone number is already used.", () => SendRegisterCodeAsync());
        // The upper-cased form of the user's own address is still found as used, so the comparison
        // ignores case.
        await AssertRefusedAsync("This e-mail address is already used.", () => Service.SendResetEmailCodeAsync(
            new SendResetEmailCodeDto { Token = Guid.NewGuid(), Checker = "1,2", UserId = dto.Id, Email = dto.Email.ToUpperInvariant() }));
    }

    [Fact]
    public async Task An_unknown_number_is_refused()
    {
        await StartAsync();

        // No user is registered in this test, so both calls find no one with Phone.
        await AssertRefusedAsync("No user has this phone number.", () => Service.SendPhoneSigninCodeAsync(
            new SendPhoneSigninCodeDto { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone }));
        await AssertRefusedAsync("No user has this phone number.", () => Service.SendPhoneResetPasswordCodeAsync(
            new SendPhoneResetPasswordCodeDto { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = Phone }));
    }

    [Fact]
    public async Task A_wrong_or_unsent_code_is_refused()
    {
        await StartAsync();
        var register = new PhoneRegisterDto { PhoneNumber = Phone, Code = "000000", Password = Password };

        // No code has been sent yet, so any code is refused.
        await AssertRefusedAsync("The verification code is wrong or has expired.", () => Service.RegisterAsync(register));
        await SendRegisterCodeAsync();
        // The conditional picks a value sure to differ from the real code.
        register.Code = LastSmsCode == "000000" ? "000001" : "000000";
        await AssertRefusedAsync("The verification code is wrong or has expired.", () => Service.RegisterAsync(register));
    }

    [Fact]
    public async Task A_password_that_the_identity_rules_refuse_registers_no_user()
    {
        await StartAsync();
        await SendRegisterCodeAsync();

        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => Service.RegisterAsync(
            new PhoneRegisterDto { PhoneNumber = Phone, Code = LastSmsCode, Password = "short" }));

        // The text comes from the identity password rules, which refuse "short" as under 6
        // characters.
        Assert.Contains("at least 6 characters", error.Message);
        // The refused password leaves no user behind with Phone.
        Assert.Null(await Get<IIdentityUserRepository>().FindByPhoneNumberAsync(Phone));
    }

    [Fact]
    public async Task A_state_for_the_other_action_way_does_not_change_the_address()
    {
        await StartAsync();
        var dto = await RegisterAsync();
        await Service.SendVerifyEmailCodeAsync(new SendVerifyEmailCodeDto { Token = Guid.NewGuid(), Checker = "1,2", UserId = dto.Id });
        // This state is issued for action way 10, while ResetEmailAsync accepts one for 20.
        var state = await Service.VerifyEmailCodeAsync(new VerifyEmailCodeDto { UserId = dto.Id, Code = LastEmailCode, ActionWay = 10 });
        await Service.SendResetEmailCodeAsync(new SendResetEmailCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", UserId = dto.Id, Email = "new@example.com" });

        await AssertRefusedAsync("The verification code is wrong or has expired.", () => Service.ResetEmailAsync(
            new ResetEmailDto { UserId = dto.Id, Email = "new@example.com", Code = LastEmailCode, State = state }));
        // The refusal leaves the user's address unchanged.
        Assert.Equal(dto.Email, (await FindUserAsync(dto.Id)).Email);
    }

    [Fact]
    public async Task The_sms_carries_number_code_template_and_sign_name_and_needs_a_template()
    {
        await StartAsync();
        var smsSender = Get<IAccountSmsSender>();

        await smsSender.SendPhoneConfirmedCodeAsync(Phone, "123456", "TEMPLATE", "SIGN");

        var sms = Sent.Sms.Single();
        // The message text is the code as JSON, and the properties carry the code, template and
        // sign name.
        Assert.Equal((Phone, "{\"code\":\"123456\"}"), (sms.PhoneNumber, sms.Text));
        Assert.Equal(new Dictionary<string, object> { ["code"] = "123456", ["TemplateCode"] = "TEMPLATE", ["SignName"] = "SIGN" },
            sms.Properties);
        // An empty template code is refused with an ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => smsSender.SendPhoneConfirmedCodeAsync(Phone, "123456", "", "SIGN"));
    }

    private static async Task AssertRefusedAsync(string text, Func<Task> call)
    {
        // Compares the whole message, not just a part of it.
        Assert.Equal(text, (await Assert.ThrowsAsync<UserFriendlyException>(call)).Message);
    }
}
