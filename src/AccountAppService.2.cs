/*
 * Implements phone and email account flows on top of the ABP account service: sign-in,
 * registration, password reset, and changing a user's email or phone number, each gated by
 * one-time codes. Send methods check a captcha, build a cache key from a phone number or user id
 * plus a purpose string, create a code, deliver it by SMS or email, and store it in
 * SecurityTokenCache with an absolute expiry. The matching consume methods rebuild the same key,
 * check the submitted code against the cached item, then create or update the user and save the
 * unit of work. Changing an email or phone is a two-stage flow. VerifyEmailCodeAsync or
 * VerifyPhoneNumberCodeAsync first returns a state code, and ResetEmailAsync or
 * ResetPhoneNumberAsync then requires both that state and a code sent to the new address or
 * number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Uow;
using Volo.Abp.Account;
using Volo.Abp.Account.Localization;
using Volo.Abp.Account.Settings;
using Volo.Abp.Emailing;
using Volo.Abp.Guids;
using Volo.Abp.Settings;
using Volo.Abp.Identity;
using Volo.Abp.Caching;
using Volo.Abp.Identity.Security;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Validation;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxvoLio.Abp.Account.Dtos;
using IxvoLio.Abp.Captcha;
using IxvoLio.Abp.Account.Smsing;
using Microsoft.Extensions.Logging.Abstractions;
using IxvoLio.Abp.Account.Emailing;

namespace IxvoLio.Abp.Account
{
    /// <summary>
    /// 账户服务
    /// </summary>
    public class AccountAppService : Volo.Abp.Account.AccountAppService, IAccountAppService
    {
        /// <summary>
        /// Checks the caller's captcha answer before any code is sent, and removes the captcha
        /// token after some send flows succeed.
        /// </summary>
        private readonly ICaptchaAppService _captchaAppService;
        /// <summary>
        /// Also handed to the base class; kept here so the email-code methods can call the
        /// emailer's verify and reset sends.
        /// </summary>
        private readonly IAccountEmailer _accountEmailer;
        /// <summary>
        /// 验证码
        /// </summary>
        private ITotpService TotpService { get; }
        /// <summary>
        /// 用户仓储
        /// </summary>
        private IdentityUserStore UserStore { get; }
        /// <summary>
        /// 用户管理器
        /// </summary>
        private IdentityUserManager UserManager { get; }
        /// <summary>
        /// 用户仓储
        /// </summary>
        private IIdentityUserRepository UserRepository { get; }
        /// <summary>
        /// 短信服务
        /// </summary>
        private IAccountSmsSender _smsSender { get; }
        /// <summary>
        /// 标识选项
        /// </summary>
        private IOptions<IdentityOptions> IdentityOptions { get; }
        /// <summary>
        /// A single cache holds every code this class issues, separated only by key. The keys are
        /// phone plus "SmsVerifyCode", user id plus a verify purpose, user id plus the new email or
        /// phone for reset codes, and user id plus "ResetState" and an action number for state
        /// codes. Each item pairs the code that was sent (Token) with the secret it was checked
        /// against (SecurityToken).
        /// </summary>
        private IDistributedCache<SmsSecurityTokenCacheItem> SecurityTokenCache { get; }

        /// <summary>
        /// The base class receives the user manager, role repository, emailer, security log manager
        /// and identity options; the members assigned below keep the references this class uses
        /// directly.
        /// </summary>
        public AccountAppService(ICaptchaAppService captchaAppService,
            ITotpService totpService,
            IdentityUserStore userStore,
            IIdentityUserRepository userRepository,
            IAccountSmsSender smsSender,
            IDistributedCache<SmsSecurityTokenCacheItem> securityTokenCache,
            IdentityUserManager userManager,
            IIdentityRoleRepository roleRepository,
            IAccountEmailer accountEmailer,
            IdentitySecurityLogManager identitySecurityLogManager,
            IOptions<IdentityOptions> identityOptions
            ) : base(userManager, roleRepository, accountEmailer, identitySecurityLogManager, identityOptions)
        {
            _captchaAppService = captchaAppService;
            _accountEmailer = accountEmailer;
            TotpService = totpService;
            UserStore = userStore;
            UserManager = userManager;
            UserRepository = userRepository;
            _smsSender = smsSender;
            SecurityTokenCache = securityTokenCache;
            IdentityOptions = identityOptions;
            // Makes the L[...] lookups in this class, such as "InvalidSmsVerifyCode" and
            // "DuplicatePhoneNumber", resolve against AccountResource.
            LocalizationResource = typeof(AccountResource);
        }
        /// <summary>
        /// 发送手机登录或者注册验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task SendPhoneSigninOrRegisterCodeAsync(SendPhoneSigninOrRegisterCodeDto input)
        {
            // The captcha is checked first, so a failed captcha stops the call before any lookup,
            // throttle check or SMS.
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            // Self-registration is only required when the number is not yet in use, because an
            // unknown number will become a new account in SigninOrRegisterAsync.
            if (!await UserRepository.IsPhoneNumberUsedAsync(input.PhoneNumber).ConfigureAwait(false))
            {
                await CheckSelfRegistrationAsync().ConfigureAwait(false);
            }
            // All phone-number SMS flows share this "SmsVerifyCode" key, so a pending code from
            // any of them blocks a new send to the same number until it expires.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            // This setting, defaulting to 1, is used twice: as the number of minutes in the
            // repeat-send message and as the cache expiry below. With the default, a second
            // request within one minute is refused.
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            // While a code for this number is still cached, the request is rejected rather than
            // replacing the code.
            if (securityTokenCacheItem is not null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval], logLevel: LogLevel.Warning);
            }
            string template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsUserSigninOrRegister").ConfigureAwait(false);
            string signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName").ConfigureAwait(false);
            // A fresh GUID in "N" format, 32 hex digits with no hyphens, serves as the per-code
            // secret. Its Unicode bytes seed the TOTP code, and the same bytes must be rebuilt
            // from the cached item when the code is checked.
            string securityToken = GuidGenerator.Create().ToString("N");
            // The cache key is passed as the TOTP modifier, so validation only succeeds when it is
            // repeated with exactly the same key.
            string code = TotpService.GenerateCode(Encoding.Unicode.GetBytes(securityToken), securityTokenCacheKey);

            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, securityToken);
            // The SMS is sent before the item is cached. If sending throws, nothing is stored, and
            // the number is not throttled on the next try.
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, securityTokenCacheItem.Token, template, signName).ConfigureAwait(false);
            // Absolute expiry makes the code valid for exactly interval minutes from now, whether
            // or not it is read in the meantime.
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem, new DistributedCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
            }).ConfigureAwait(false);
            // The captcha token is removed only after the SMS has been sent and the code cached.
            await _captchaAppService.RemoveCaptcha(input.Token).ConfigureAwait(false);
        }
        /// <summary>
        /// 手机登录或者注册
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task<IdentityUserDto> SigninOrRegisterAsync(PhoneSigninOrRegisterDto input)
        {
            // Whether this call registers or signs in is decided solely by whether a user already
            // has this phone number.
            var user = await UserRepository.FindByPhoneNumberAsync(input.PhoneNumber).ConfigureAwait(false);
            bool register = false;
            if (user is null)
            {
                register = true;
                // Registration is refused before the code is examined when self-registration is
                // disabled, so the code stays cached.
                await CheckSelfRegistrationAsync().ConfigureAwait(false);
            }
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            // A missing item means no code was sent or it has already expired; both give the same
            // message as a wrong code.
            if (securityTokenCacheItem is null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // The submitted text must equal the cached Token exactly and also parse as an int,
            // because the TOTP check below takes the numeric value.
            if (input.Code.Equals(securityTokenCacheItem.Token) && int.TryParse(input.Code, out int token))
            {
                byte[] securityToken = Encoding.Unicode.GetBytes(securityTokenCacheItem.SecurityToken);
                // Rebuilds the secret bytes from the cached GUID string and repeats the TOTP check
                // with the same key used by SendPhoneSigninOrRegisterCodeAsync.
                if (TotpService.ValidateCode(securityToken, token, securityTokenCacheKey))
                {
                    if (register)
                    {
                        string userEmail = input.EmailAddress ?? input.PhoneNumber + "@" + (CurrentTenant.Name ?? "default") + ".io";
                        string userName = input.UserName ?? input.PhoneNumber;
                        user = new Volo.Abp.Identity.IdentityUser(GuidGenerator.Create(), userName, userEmail, CurrentTenant.Id)
                        {
                            Name = input.Name ?? input.PhoneNumber
                        };
                        // The number is marked confirmed because the SMS code just proved
                        // possession of it.
                        await UserStore.SetPhoneNumberAsync(user, input.PhoneNumber).ConfigureAwait(false);
                        await UserStore.SetPhoneNumberConfirmedAsync(user, true).ConfigureAwait(false);
                        // An empty password creates a user with no password, so that account can
                        // only sign in through SMS codes.
                        if (input.Password.IsNullOrEmpty())
                        {
                            (await UserManager.CreateAsync(user).ConfigureAwait(false)).CheckErrors();
                        }
                        else
                        {
                            (await UserManager.CreateAsync(user, input.Password).ConfigureAwait(false)).CheckErrors();
                        }
                        // Saves inside this call, so the new user is persisted before it is mapped
                        // to the returned DTO.
                        await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
                    }
                    // Removing the item makes the code single-use; a second call with the same
                    // code finds no item and fails.
                    await SecurityTokenCache.RemoveAsync(securityTokenCacheKey).ConfigureAwait(false);
                    return ObjectMapper.Map<Volo.Abp.Identity.IdentityUser, IdentityUserDto>(user);
                }
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
        }
        /// <summary>
        /// 注册账户
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task<IdentityUserDto> RegisterAsync(PhoneRegisterDto input)
        {
            // Unlike SigninOrRegisterAsync, this method always requires self-registration to be
            // enabled.
            await CheckSelfRegistrationAsync().ConfigureAwait(false);
            // Applies the current identity settings to the options before the user manager
            // validates the new user and password.
            await IdentityOptions.SetAsync().ConfigureAwait(false);
            // Rejects a number that already belongs to a user, even when a valid code for it is
            // cached.
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber).ConfigureAwait(false);
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            if (securityTokenCacheItem is null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // The same two-step check as in SigninOrRegisterAsync: exact string match with the
            // cached Token, then TOTP validation of the parsed number.
            if (input.Code.Equals(securityTokenCacheItem.Token) && int.TryParse(input.Code, out int token))
            {
                byte[] securityToken = Encoding.Unicode.GetBytes(securityTokenCacheItem.SecurityToken);
                if (TotpService.ValidateCode(securityToken, token, securityTokenCacheKey))
                {
                    // The same fallback rules as in SigninOrRegisterAsync: the derived email uses
                    // the tenant name or "default", and the phone number stands in for a missing
                    // user name and name.
                    string userEmail = input.EmailAddress ?? input.PhoneNumber + "@" + (CurrentTenant.Name ?? "default") + ".io";
                    string userName = input.UserName ?? input.PhoneNumber;
                    Volo.Abp.Identity.IdentityUser user = new Volo.Abp.Identity.IdentityUser(
                        GuidGenerator.Create(),
                        userName,
                        userEmail,
                        CurrentTenant.Id)
                    {
                        Name = input.Name ?? input.PhoneNumber
                    };
                    await UserStore.SetPhoneNumberAsync(user, input.PhoneNumber).ConfigureAwait(false);
                    await UserStore.SetPhoneNumberConfirmedAsync(user, true).ConfigureAwait(false);
                    if (input.Password.IsNullOrEmpty())
                    {
                        (await UserManager.CreateAsync(user).ConfigureAwait(false)).CheckErrors();
                    }
                    else
                    {
                        (await UserManager.CreateAsync(user, input.Password).ConfigureAwait(false)).CheckErrors();
                    }
                    // The code is removed before the save, so a failure while saving still
                    // consumes it.
                    await SecurityTokenCache.RemoveAsync(securityTokenCacheKey).ConfigureAwait(false);
                    await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
                    return ObjectMapper.Map<Volo.Abp.Identity.IdentityUser, IdentityUserDto>(user);
                }
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
        }
        /// <summary>
        /// 更新密码 IdentityOptions.Tokens.PasswordResetTokenProvider
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task ResetPasswordAsync(PhoneResetPasswordDto input)
        {
            // The reset uses the same "SmsVerifyCode" key as the send methods, so a reset is only
            // possible while a code for this number is cached.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            if (securityTokenCacheItem is null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // Applies the current identity settings so the new password is checked against the
            // configured password rules.
            await IdentityOptions.SetAsync().ConfigureAwait(false);
            var user = await GetUserByPhoneNumberAsync(input.PhoneNumber).ConfigureAwait(false);
            // The code is checked with the Identity phone token provider against the user, not
            // against the cached Token. It must therefore be one produced by
            // GenerateTwoFactorTokenAsync, as in SendPhoneResetPasswordCodeAsync.
            if (!await UserManager.VerifyTwoFactorTokenAsync(user, TokenOptions.DefaultPhoneProvider, input.Code).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // A reset token is generated and spent immediately, which lets the already proven SMS
            // code drive the standard Identity password reset.
            string resetPwdToken = await UserManager.GeneratePasswordResetTokenAsync(user).ConfigureAwait(false);
            (await UserManager.ResetPasswordAsync(user, resetPwdToken, input.NewPassword).ConfigureAwait(false)).CheckErrors();

            // Clears the cached item so the same SMS code cannot reset the password again.
            await SecurityTokenCache.RemoveAsync(securityTokenCacheKey).ConfigureAwait(false);
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// 发送手机注册验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task SendPhoneRegisterCodeAsync(SendPhoneRegisterCodeDto input)
        {
            // The order is captcha, then self-registration, then number availability; the first
            // failing check decides the error returned.
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            await CheckSelfRegistrationAsync().ConfigureAwait(false);
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber).ConfigureAwait(false);
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            if (securityTokenCacheItem is not null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval], logLevel: LogLevel.Warning);
            }
            // Uses the new-user-register template, while the code is built the same way as in
            // SendPhoneSigninOrRegisterCodeAsync so RegisterAsync can validate it.
            string template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsNewUserRegister").ConfigureAwait(false);
            string signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName").ConfigureAwait(false);

            string securityToken = GuidGenerator.Create().ToString("N");
            string code = TotpService.GenerateCode(Encoding.Unicode.GetBytes(securityToken), securityTokenCacheKey);

            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, securityToken);
            // As in the other SMS sends, the item is cached only after the SMS succeeds.
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, securityTokenCacheItem.Token, template, signName).ConfigureAwait(false);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem, new DistributedCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 发送登陆验证手机验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task SendPhoneSigninCodeAsync(SendPhoneSigninCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            // Shares the "SmsVerifyCode" key with the other phone flows, so the throttle below
            // counts codes sent by any of them.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            if (securityTokenCacheItem is not null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval], logLevel: LogLevel.Warning);
            }
            // Throws PhoneNumberNotRegisterd when no user matches, so sign-in codes are only sent
            // to known numbers.
            var user = await GetUserByPhoneNumberAsync(input.PhoneNumber).ConfigureAwait(false);
            // The code comes from the Identity phone token provider for this user, so it can be
            // checked later with VerifyTwoFactorTokenAsync.
            string code = await UserManager.GenerateTwoFactorTokenAsync(user, TokenOptions.DefaultPhoneProvider).ConfigureAwait(false);

            string template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsUserSignin").ConfigureAwait(false);
            string signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName").ConfigureAwait(false);

            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, code, template, signName).ConfigureAwait(false);
            // The user's security stamp is stored alongside the code. The cached item here marks
            // the pending code and drives the resend throttle.
            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, user.SecurityStamp);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem, new DistributedCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 发送重置密码验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task SendPhoneResetPasswordCodeAsync(SendPhoneResetPasswordCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey).ConfigureAwait(false);
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            // The user is looked up before the throttle check, so an unregistered number gets
            // PhoneNumberNotRegisterd even when a code for it is pending.
            var user = await GetUserByPhoneNumberAsync(input.PhoneNumber).ConfigureAwait(false);
            if (securityTokenCacheItem is not null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval], logLevel: LogLevel.Warning);
            }
            string template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsResetPassword").ConfigureAwait(false);
            string signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName").ConfigureAwait(false);
            // The code is generated with the phone token provider, which is what
            // ResetPasswordAsync verifies with VerifyTwoFactorTokenAsync.
            string code = await UserManager.GenerateTwoFactorTokenAsync(user, TokenOptions.DefaultPhoneProvider).ConfigureAwait(false);

            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, code, template, signName).ConfigureAwait(false);
            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, user.SecurityStamp);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem, new DistributedCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
            }).ConfigureAwait(false);

        }
        /// <summary>
        /// 设置小写规范化用户名
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task SetNormalizedUserNameAsync(Guid id, string name)
        {
            // Loads the user by id.
            var user = await UserManager.GetByIdAsync(id).ConfigureAwait(false);
            if (user is null)
            {
                throw new UserFriendlyException("user is null", logLevel: LogLevel.Warning);
            }
            // The name is stored exactly as passed; no case change happens here, so the caller
            // supplies the normalized form.
            await UserStore.SetNormalizedUserNameAsync(user, name).ConfigureAwait(false);
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// 发送验证邮箱验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task SendVerifyEmailCodeAsync(SendVerifyEmailCodeDto input)
        {
            // The captcha is checked before the user is loaded.
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            // This key uses the user id in "N" format plus "VerifyEmailCode", so it is tied to the
            // account and not to an address.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyEmailCode");
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            // GeneratorCodeAsync overwrites any code already cached under this key, so a repeat
            // request replaces the earlier code instead of being refused.
            string code = await GeneratorCodeAsync(securityTokenCacheKey, interval).ConfigureAwait(false);
            await _accountEmailer.SendVerifyEmailCodeAsync(user, code).ConfigureAwait(false);
            await _captchaAppService.RemoveCaptcha(input.Token).ConfigureAwait(false);
        }
        /// <summary>
        /// 验证邮箱验证码，并返回修改邮箱、手机验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<string> VerifyEmailCodeAsync(VerifyEmailCodeDto input)
        {
            // The key must be rebuilt exactly as in SendVerifyEmailCodeAsync for the TOTP check to
            // pass.
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyEmailCode");
            if (await VerifyCodeAsync(securityTokenCacheKey, input.Code).ConfigureAwait(false))
            {
                // The verify code is removed so it cannot be used again to obtain another state
                // code.
                await SecurityTokenCache.RemoveAsync(securityTokenCacheKey).ConfigureAwait(false);
                // The state key includes ActionWay, so the returned state is only accepted by the
                // flow that checks that same action number. ResetPhoneNumberAsync checks
                // "ResetState10" and ResetEmailAsync checks "ResetState20".
                securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), $"ResetState{input.ActionWay}");
                // The state code is returned to the caller rather than sent anywhere, and it stays
                // valid for a fixed 20 minutes.
                return await GeneratorCodeAsync(securityTokenCacheKey, 20).ConfigureAwait(false);
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
        }
        /// <summary>
        /// 发送验证手机号码验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task SendVerifyPhoneNumberCodeAsync(SendVerifyPhoneNumberCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            // This key is tied to the user id with the "VerifyPhoneNumberCode" purpose, separate
            // from the email verify key.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyPhoneNumberCode");
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            string code = await GeneratorCodeAsync(securityTokenCacheKey, interval).ConfigureAwait(false);
            string template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.VerifyPhoneNumberCode").ConfigureAwait(false);
            string signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName").ConfigureAwait(false);
            // The SMS goes to the number already stored on the user, which proves access to the
            // current number.
            await _smsSender.SendPhoneConfirmedCodeAsync(user.PhoneNumber, code, template, signName).ConfigureAwait(false);
            await _captchaAppService.RemoveCaptcha(input.Token).ConfigureAwait(false);
        }
        /// <summary>
        /// 验证手机验证码，并返回修改邮箱、手机验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task<string> VerifyPhoneNumberCodeAsync(VerifyPhoneNumberCodeDto input)
        {
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            // Rebuilds the key used by SendVerifyPhoneNumberCodeAsync.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyPhoneNumberCode");
            if (await VerifyCodeAsync(securityTokenCacheKey, input.Code).ConfigureAwait(false))
            {
                await SecurityTokenCache.RemoveAsync(securityTokenCacheKey).ConfigureAwait(false);
                securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), $"ResetState{input.ActionWay}");
                // As in VerifyEmailCodeAsync, a 20-minute state code is cached under "ResetState"
                // plus ActionWay and returned.
                return await GeneratorCodeAsync(securityTokenCacheKey, 20).ConfigureAwait(false);
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
        }
        /// <summary>
        /// 发送修改邮箱验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task SendResetEmailCodeAsync(SendResetEmailCodeDto input)
        {
            // The new address is checked for an existing owner before a code is generated or sent.
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            await CheckNewUserEmailNotBeUsedAsync(input.Email).ConfigureAwait(false);
            // Concatenating the user id and the new email means the code only works for this user
            // changing to this exact address.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.Email, "ResetEmailCode");
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            // Any earlier reset code for the same user and email is overwritten.
            string code = await GeneratorCodeAsync(securityTokenCacheKey, interval).ConfigureAwait(false);
            await _accountEmailer.SendResetEmailCodeAsync(input.Email, code).ConfigureAwait(false);
            await _captchaAppService.RemoveCaptcha(input.Token).ConfigureAwait(false);
        }
        /// <summary>
        /// 发送修改手机号码验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task SendResetPhoneNumberCodeAsync(SendResetPhoneNumberCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker).ConfigureAwait(false);
            // The new number is checked for an existing owner before the user is loaded or an SMS
            // is sent.
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber).ConfigureAwait(false);
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            // Concatenating the user id and the new number means ResetPhoneNumberAsync must be
            // called with the same number the code was sent to.
            string securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.PhoneNumber, "ResetPhoneNumberCode");
            int interval = await SettingProvider.GetAsync("Abp.Identity.User.SmsResetInterval", 1).ConfigureAwait(false);
            string code = await GeneratorCodeAsync(securityTokenCacheKey, interval).ConfigureAwait(false);
            string template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.VerifyPhoneNumberCode").ConfigureAwait(false);
            string signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName").ConfigureAwait(false);
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, code, template, signName).ConfigureAwait(false);
            await _captchaAppService.RemoveCaptcha(input.Token).ConfigureAwait(false);
        }
        /// <summary>
        /// 变更邮箱
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task ResetEmailAsync(ResetEmailDto input)
        {
            // Availability is checked again at change time, so an address taken after the code was
            // sent is still refused.
            await CheckNewUserEmailNotBeUsedAsync(input.Email).ConfigureAwait(false);
            // Rebuilds the SendResetEmailCodeAsync key; a missing item makes VerifyCodeAsync
            // throw, and a mismatch returns false.
            string codeCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.Email, "ResetEmailCode");
            if (!await VerifyCodeAsync(codeCacheKey, input.Code).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // The state must come from a verify call made with ActionWay 20, because
            // "ResetState20" is fixed here.
            string stateCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N"), "ResetState20");
            if (!await VerifyCodeAsync(stateCacheKey, input.State).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // The user is only loaded after both codes have been accepted.
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            await UserStore.SetEmailAsync(user, input.Email).ConfigureAwait(false);
            // The email is marked confirmed because the code sent to it was just verified.
            await UserStore.SetEmailConfirmedAsync(user, true).ConfigureAwait(false);
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// 变更手机号码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task ResetPhoneNumberAsync(ResetPhoneNumberDto input)
        {
            // The new number is rechecked for an existing owner at change time.
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber).ConfigureAwait(false);
            string codeCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.PhoneNumber, "ResetPhoneNumberCode");
            if (!await VerifyCodeAsync(codeCacheKey, input.Code).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // The state must come from a verify call made with ActionWay 10.
            string stateCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N"), "ResetState10");
            if (!await VerifyCodeAsync(stateCacheKey, input.State).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            var user = await UserManager.GetByIdAsync(input.UserId).ConfigureAwait(false);
            //手机号码和用户名相同时设置
            if (user.UserName.Equals(user.PhoneNumber))
            {
                // Accounts whose user name was the old number, the default when registering by
                // phone, get their user name moved to the new number as well.
                await UserStore.SetUserNameAsync(user, input.PhoneNumber).ConfigureAwait(false);
            }
            await UserStore.SetPhoneNumberAsync(user, input.PhoneNumber).ConfigureAwait(false);
            // The number is marked confirmed because the code sent to it was just verified.
            await UserStore.SetPhoneNumberConfirmedAsync(user, true).ConfigureAwait(false);
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// 验证操作方式
        /// </summary>
        /// <param name="state"></param>
        /// <param name="actionWay"></param>
        /// <returns></returns>
        public async Task<bool> VerifyStateAsync(Guid userId, string state, int actionWay)
        {
            // Checks a state code for any action number without removing it, so the same state can
            // still be used by the following reset call.
            string stateCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(userId.ToString("N"), "ResetState" + actionWay);
            return await VerifyCodeAsync(stateCacheKey, state).ConfigureAwait(false);
        }
        #region Private

        /// <summary>
        /// A read-only lookup, so it runs in a non-transactional unit of work.
        /// </summary>
        [UnitOfWork(isTransactional: false)]
        protected virtual async Task<Volo.Abp.Identity.IdentityUser> GetUserByPhoneNumberAsync(string phoneNumber, bool isConfirmed = true)
        {
            // Passes isConfirmed, which defaults to true, through to the repository lookup.
            var user = await UserRepository.FindByPhoneNumberAsync(phoneNumber, isConfirmed, true).ConfigureAwait(false);
            if (user is null)
            {
                throw new UserFriendlyException(L["PhoneNumberNotRegisterd"]);
            }

            return user;
        }
        /// <summary>
        /// 检查自动登录注册状态
        /// </summary>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        protected virtual async Task CheckSelfRegistrationAsync()
        {
            // Reads the account setting on every call, so changes to it take effect without a
            // restart.
            if (!await SettingProvider.IsTrueAsync(AccountSettingNames.IsSelfRegistrationEnabled).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["SelfRegistrationDisabledMessage"], logLevel: LogLevel.Warning);
            }
        }
        /// <summary>
        /// 验证Checker码
        /// </summary>
        /// <param name="token"></param>
        /// <param name="checker"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        protected virtual async Task CheckCaptchaAsync(Guid token, string checker)
        {
            // The captcha token and the submitted points are passed to the captcha service
            // together; a false result becomes InvalidCaptchaVerifyCode.
            if (!await _captchaAppService.VerifyCaptcha(new CheckCaptchaDto { Token = token, Points = checker }).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["InvalidCaptchaVerifyCode"], logLevel: LogLevel.Warning);
            }
        }
        /// <summary>
        /// 检查新账户手机号码是否可使用
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        [UnitOfWork(isTransactional: false)]
        protected virtual async Task CheckNewUserPhoneNumberNotBeUsedAsync(string phoneNumber)
        {
            // Used by registration and phone-change flows; any existing use of the number raises
            // DuplicatePhoneNumber.
            if (await UserRepository.IsPhoneNumberUsedAsync(phoneNumber).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["DuplicatePhoneNumber"], logLevel: LogLevel.Warning);
            }
        }
        /// <summary>
        /// 检查新账户邮箱是否可使用
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        [UnitOfWork(isTransactional: false)]
        protected virtual async Task CheckNewUserEmailNotBeUsedAsync(string email)
        {
            // Used by both email-change steps; any existing use of the address raises
            // DuplicateEmail.
            if (await UserRepository.IsEmailUsedAsync(email).ConfigureAwait(false))
            {
                throw new UserFriendlyException(L["DuplicateEmail"], logLevel: LogLevel.Warning);
            }
        }

        /// <summary>
        /// Validates an optional email: null, empty or whitespace passes, while any other text must
        /// be a valid address.
        /// </summary>
        private void ThrowIfInvalidEmailAddress(string inputEmail)
        {
            if (!inputEmail.IsNullOrWhiteSpace() && !ValidationHelper.IsValidEmailAddress(inputEmail))
            {
                // The validation error names the "EmailAddress" member, so it attaches to that
                // field of the input.
                throw new AbpValidationException(
                     new[]{
                         new ValidationResult(
                             L["The {0} field is not a valid e-mail address.", L["DisplayName:EmailAddress"]],
                             new[] {"EmailAddress"}
                         )
                     }
                 );
            }
        }
        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <param name="key"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        private async Task<string> GeneratorCodeAsync(string key, int interval)
        {
            // Builds a code the same way as the SMS sends: a new GUID secret, Unicode bytes, and
            // the cache key as modifier.
            string securityToken = GuidGenerator.Create().ToString("N");
            string code = TotpService.GenerateCode(Encoding.Unicode.GetBytes(securityToken), key);

            var securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, securityToken);
            // Unlike the SMS send methods, there is no check for an existing item, so any earlier
            // code under this key is replaced. The interval is in minutes, for example 20 for
            // state codes.
            await SecurityTokenCache.SetAsync(key, securityTokenCacheItem, new DistributedCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
            }).ConfigureAwait(false);
            // Returns the code so the caller can send it, or, for state codes, hand it back to the
            // client.
            return code;
        }
        /// <summary>
        /// 验证校验码
        /// </summary>
        /// <param name="key"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        /// <exception cref="UserFriendlyException"></exception>
        private async Task<bool> VerifyCodeAsync(string key, string code)
        {
            // Shared by every code check that uses GeneratorCodeAsync keys.
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(key).ConfigureAwait(false);
            // A missing or expired item throws, so callers only see false for a wrong code, never
            // for an expired one.
            if (securityTokenCacheItem is null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"], logLevel: LogLevel.Warning);
            }
            // A value that differs from the cached Token, or that is not an int, returns false
            // without running the TOTP check.
            if (code.Equals(securityTokenCacheItem.Token) && int.TryParse(code, out int token))
            {
                byte[] securityToken = Encoding.Unicode.GetBytes(securityTokenCacheItem.SecurityToken);
                // The same key must be supplied here as at generation, because it is the TOTP
                // modifier.
                return TotpService.ValidateCode(securityToken, token, key);
            }
            // Reached only when the string comparison or the int parse fails; the cached item is
            // left in place.
            return false;
        }
        #endregion
    }
}
