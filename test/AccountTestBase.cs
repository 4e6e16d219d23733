/*
 * Builds and starts an AbpAccountApplicationModule application for each test from an in-memory
 * configuration, then swaps the SMS, e-mail and distributed event services for one SentMessages
 * instance so everything the module sends lands in lists the tests read. StartAsync must run
 * before Service, Get or any helper, since they resolve from that application. Dispose tears the
 * application down after each test.
 */
using System.Text.RegularExpressions;
using IxvoLio.Abp.Account.Dtos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp;
using Volo.Abp.Emailing;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.Sms;

namespace IxvoLio.Abp.Account.Tests;

/// <summary>
/// Starts the module as a host does, with the host's SMS settings and its own senders.
/// </summary>
public abstract class AccountTestBase : IDisposable
{
    protected const string Phone = "13800000001";
    protected const string Password = "Passw0rd!";

    private IAbpApplicationWithInternalServiceProvider _application;

    protected SentMessages Sent { get; } = new();

    protected IAccountAppService Service => Get<IAccountAppService>();

    /// <summary>
    /// The code property of the last SMS; indexing throws if none has been sent.
    /// </summary>
    protected string LastSmsCode => (string)Sent.Sms[^1].Properties["code"];

    /// <summary>
    /// The first run of six digits in the last e-mail body, such as "123456" from "Hello bob, ...
    /// 123456.".
    /// </summary>
    protected string LastEmailCode => Regex.Match(Sent.Emails[^1].Body, @"\d{6}").Value;

    protected async Task StartAsync(params (string Name, string Value)[] settings)
    {
        // Keys under the "Settings:" prefix give setting values; the template names here are what
        // the tests assert on the sent SMS.
        var configuration = new Dictionary<string, string>
        {
            ["Abp:Telemetry:IsEnabled"] = "false",
            ["Settings:Abp.Identity.SmsSignName"] = "IxvoLio",
            ["Settings:Abp.Identity.User.SmsUserSigninOrRegister"] = "SIGNIN_OR_REGISTER",
            ["Settings:Abp.Identity.User.SmsNewUserRegister"] = "NEW_USER_REGISTER",
            ["Settings:Abp.Identity.User.SmsUserSignin"] = "USER_SIGNIN",
            ["Settings:Abp.Identity.User.SmsResetPassword"] = "RESET_PASSWORD",
            ["Settings:Abp.Identity.User.VerifyPhoneNumberCode"] = "VERIFY_PHONE_NUMBER"
        };
        foreach (var setting in settings)
        {
            // A passed setting overrides or adds to the defaults above.
            configuration["Settings:" + setting.Name] = setting.Value;
        }
        _application = await AbpApplicationFactory.CreateAsync<AbpAccountApplicationModule>(options =>
            options.Services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(configuration).Build()));
        // The swaps must happen before InitializeAsync, which builds the service provider from
        // this collection.
        _application.Services.Replace(ServiceDescriptor.Singleton<ISmsSender>(Sent));
        _application.Services.Replace(ServiceDescriptor.Singleton<IEmailSender>(Sent));
        _application.Services.Replace(ServiceDescriptor.Singleton<IDistributedEventBus>(Sent));
        await _application.InitializeAsync();
    }

    protected T Get<T>()
    {
        return _application.ServiceProvider.GetRequiredService<T>();
    }

    protected Task SendRegisterCodeAsync(string phoneNumber = Phone)
    {
        return Service.SendPhoneRegisterCodeAsync(new SendPhoneRegisterCodeDto
            { Token = Guid.NewGuid(), Checker = "1,2", PhoneNumber = phoneNumber });
    }

    protected async Task<IdentityUserDto> RegisterAsync(string phoneNumber = Phone)
    {
        await SendRegisterCodeAsync(phoneNumber);
        return await Service.RegisterAsync(new PhoneRegisterDto
            { PhoneNumber = phoneNumber, Code = LastSmsCode, Password = Password });
    }

    /// <summary>
    /// FindByIdAsync takes the id as a string.
    /// </summary>
    protected Task<IdentityUser> FindUserAsync(Guid id)
    {
        return Get<IdentityUserManager>().FindByIdAsync(id.ToString());
    }

    public void Dispose()
    {
        // _application stays null when StartAsync never ran, as in the TOTP test.
        _application?.Dispose();
    }
}
