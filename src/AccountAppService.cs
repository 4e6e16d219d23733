/*
 * Implements phone and e-mail based account flows on top of the stock account service: sending
 * one-time codes by SMS or e-mail, phone sign-in or registration, password reset, and changing a
 * user's e-mail or phone number. Every code lives in one distributed cache as an
 * SmsSecurityTokenCacheItem under a key built from a subject (a phone number, a user id, or a user
 * id plus a new address) and a purpose string. Each send method checks the captcha, creates a code
 * and stores it; the matching verify or consume method rebuilds the same key, checks the code and
 * removes the entry when it is used. Changing an e-mail or phone number takes two steps: first
 * verify the current e-mail or phone to get a short-lived state token, then present that state
 * together with a code sent to the new address.
 */
using System;
using System.Threading.Tasks;
using IxvoLio.Abp.Captcha;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.Caching;
using Volo.Abp.Account;
using Volo.Abp.Account.Settings;
using Volo.Abp.Identity.Security;
using IxvoLio.Abp.Account.Dtos;
using IxvoLio.Abp.Account.Smsing;
using Volo.Abp.Uow;
using Volo.Abp.Settings;
using Volo.Abp.Validation;
using IxvoLio.Abp.Account.Emailing;

namespace IxvoLio.Abp.Account
{
    /// <summary>
    /// Extends the ABP account service with SMS and e-mail code flows; the "InvalidSmsVerifyCode"
    /// error covers every failed code check, whether the entry is missing, the code does not match,
    /// or validation fails.
    /// </summary>
    public class AccountAppService : Volo.Abp.Account.AccountAppService,IAccountAppService
    {
        private readonly ICaptchaAppService _captchaAppService;
        private readonly IDistributedEventBus _distributedEventBus;
        private readonly IAccountEmailer _accountEmailer;

        private ITotpService TotpService { get; }
        private IdentityUserStore UserStore { get; }
        private IdentityUserManager UserManager { get; }
        private IIdentityUserRepository UserRepository { get; }
        private IAccountSmsSender _smsSender { get; }
        private IOptions<IdentityOptions> IdentityOptions { get; }
        /// <summary>
        /// Holds one entry per key; Token is the code that was sent to the user, and SecurityToken
        /// is either a GUID-derived TOTP secret or, for the sign-in and reset-password sends, the
        /// user's security stamp.
        /// </summary>
        private IDistributedCache<SmsSecurityTokenCacheItem> SecurityTokenCache { get; }

        public AccountAppService(
            ICaptchaAppService captchaAppService,
            ITotpService totpService,
            IdentityUserStore userStore,
            IDistributedEventBus distributedEventBus,
            IIdentityUserRepository userRepository,
            IAccountSmsSender smsSender,
            IDistributedCache<SmsSecurityTokenCacheItem> securityTokenCache,
            IdentityUserManager userManager, 
            IIdentityRoleRepository roleRepository, 
            IAccountEmailer accountEmailer, 
            IdentitySecurityLogManager identitySecurityLogManager,
            IOptions<Microsoft.AspNetCore.Identity.IdentityOptions> identityOptions)
            : base(userManager, roleRepository, accountEmailer, identitySecurityLogManager, identityOptions)
        {
            _captchaAppService = captchaAppService;
            _distributedEventBus = distributedEventBus;
            _accountEmailer = accountEmailer;
            TotpService = totpService;
            UserStore = userStore;
            UserManager = userManager;
            UserRepository = userRepository;
            _smsSender = smsSender;
            SecurityTokenCache = securityTokenCache;
            IdentityOptions = identityOptions;
            // Makes L[...] resolve keys such as "InvalidSmsVerifyCode" against the account
            // localization resource.
            LocalizationResource = typeof(Volo.Abp.Account.Localization.AccountResource);
        }

        /// <summary>
        /// Sends a code that SigninOrRegisterAsync later consumes. Existing phone numbers always
        /// get a code; an unused number gets one only when self-registration is enabled.
        /// </summary>
        public async Task SendPhoneSigninOrRegisterCodeAsync(SendPhoneSigninOrRegisterCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            if (!await UserRepository.IsPhoneNumberUsedAsync(input.PhoneNumber)) 
                await CheckSelfRegistrationAsync();
            // All phone-number flows share the "SmsVerifyCode" purpose, so a phone has at most one
            // pending code, whichever flow created it.
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            // The interval, in minutes (default 1), is both the code lifetime and the resend
            // throttle: while the entry exists, any new request throws SendRepeatSmsVerifyCode.
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            if (securityTokenCacheItem != null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval]);
            }
            var template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsUserSigninOrRegister");
            var signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName");
            // A fresh GUID string in "N" format acts as the TOTP secret; the cache key is passed
            // as the modifier, so the same secret gives a different code under a different key.
            var securityToken = GuidGenerator.Create().ToString("N");
            var code = TotpService.GenerateCode(System.Text.Encoding.Unicode.GetBytes(securityToken), securityTokenCacheKey);
            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, securityToken);
            // The SMS goes out before the entry is cached, so if sending throws, nothing is stored
            // and the user can ask again at once.
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, securityTokenCacheItem.Token, template, signName);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem,
                new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
                });
            // The captcha token is removed only after the code has been sent and cached.
            if (input.Token.HasValue) await _captchaAppService.RemoveCaptcha(input.Token.Value);
        }

        /// <summary>
        /// Signs in an existing user by code, or registers a new one when no user has this number.
        /// The code must come from the GUID-secret flows, because it is checked with TotpService
        /// against the stored secret.
        /// </summary>
        public async Task<IdentityUserDto> SigninOrRegisterAsync(PhoneSigninOrRegisterDto input)
        {
            // The second argument is the isConfirmed flag, in the same position
            // GetUserByPhoneNumberAsync passes it.
            var user = await UserRepository.FindByPhoneNumberAsync(input.PhoneNumber, true, false) ;
            var register = false;
            if (user == null)
            {
                register=true;
                await CheckSelfRegistrationAsync();
            }
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            if (securityTokenCacheItem == null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            // The code must equal the stored string exactly and must parse as an int before TOTP
            // validation runs; a non-numeric or different code goes straight to the final throw.
            if (input.Code.Equals(securityTokenCacheItem.Token) && int.TryParse(input.Code, out var token))
            {
                var securityToken = System.Text.Encoding.Unicode.GetBytes(securityTokenCacheItem.SecurityToken);
                if (TotpService.ValidateCode(securityToken, token, securityTokenCacheKey)) 
                {
                    if (register) 
                    {
                        user = new IdentityUser(GuidGenerator.Create(), input.UserName ?? input.PhoneNumber, 
                            input.EmailAddress ?? $"{input.PhoneNumber}@{CurrentTenant.Name ?? "default"}.io", CurrentTenant.Id)
                        {
                            Name = input.Name ?? input.PhoneNumber
                        };
                        await UserStore.SetPhoneNumberAsync(user, input.PhoneNumber);
                        await UserStore.SetPhoneNumberConfirmedAsync(user, true);
                        // With no password, the user is created without a password hash; otherwise
                        // CreateAsync also applies the password rules, and CheckErrors throws on
                        // any identity error.
                        if (input.Password.IsNullOrEmpty())
                        {
                            (await UserManager.CreateAsync(user)).CheckErrors();
                        }
                        else 
                        {
                            (await UserManager.CreateAsync(user, input.Password)).CheckErrors();
                        }
                        // The registration event is published before SaveChangesAsync so it is
                        // part of the same unit of work as the new user.
                        await _distributedEventBus.PublishAsync(new IdentityUserRegisterEto { Id = user.Id });
                        await CurrentUnitOfWork.SaveChangesAsync();
                    }
                    // Consuming the entry stops the same code from being used again, and it also
                    // clears the resend throttle for this number.
                    await SecurityTokenCache.RemoveAsync(securityTokenCacheKey);
                    return ObjectMapper.Map<IdentityUser, IdentityUserDto>(user);
                }
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
        }

        /// <summary>
        /// Registers a new user with a code from SendPhoneRegisterCodeAsync. The duplicate-number
        /// check is repeated here because the number could have been taken between sending and
        /// registering.
        /// </summary>
        public async Task<IdentityUserDto> RegisterAsync(PhoneRegisterDto input)
        {
            await CheckSelfRegistrationAsync();
            // Loads the identity options from the current settings, so that the password rules
            // enforced by CreateAsync below follow the configured values.
            await IdentityOptions.SetAsync();
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            if (securityTokenCacheItem == null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            if (input.Code.Equals(securityTokenCacheItem.Token) && int.TryParse(input.Code, out var token))
            {
                var securityToken = System.Text.Encoding.Unicode.GetBytes(securityTokenCacheItem.SecurityToken);
                if (TotpService.ValidateCode(securityToken, token, securityTokenCacheKey))
                {
                    var user = new IdentityUser(GuidGenerator.Create(), input.UserName ?? input.PhoneNumber,
                        input.EmailAddress ?? $"{input.PhoneNumber}@{CurrentTenant.Name ?? "default"}.io", CurrentTenant.Id)
                    {
                        Name = input.Name ?? input.PhoneNumber
                    };
                    await UserStore.SetPhoneNumberAsync(user, input.PhoneNumber);
                    await UserStore.SetPhoneNumberConfirmedAsync(user, true);
                    if (input.Password.IsNullOrEmpty())
                    {
                        (await UserManager.CreateAsync(user)).CheckErrors();
                    }
                    else
                    {
                        (await UserManager.CreateAsync(user, input.Password)).CheckErrors();
                    }
                    // The cache entry is removed before saving; if SaveChangesAsync then fails,
                    // the user must request a new code.
                    await SecurityTokenCache.RemoveAsync(securityTokenCacheKey);
                    await CurrentUnitOfWork.SaveChangesAsync();
                    return ObjectMapper.Map<IdentityUser, IdentityUserDto>(user);
                }
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
        }

        /// <summary>
        /// Resets a password using a code from SendPhoneResetPasswordCodeAsync (or
        /// SendPhoneSigninCodeAsync, which uses the same key). The cache entry is only checked for
        /// presence; the code itself is validated by the identity phone token provider.
        /// </summary>
        public async Task ResetPasswordAsync(PhoneResetPasswordDto input)
        {
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            if (securityTokenCacheItem == null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            await IdentityOptions.SetAsync();
            // Only users with a confirmed phone number are found, because isConfirmed defaults to
            // true.
            var user = await GetUserByPhoneNumberAsync(input.PhoneNumber);
            if (!await UserManager.VerifyTwoFactorTokenAsync(user, TokenOptions.DefaultPhoneProvider, input.Code))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }

            // A reset token is generated and used at once, so the new password still passes
            // through the normal reset path, including the password rules; CheckErrors throws on
            // failure.
            var resetPwdToken = await UserManager.GeneratePasswordResetTokenAsync(user); 
            (await UserManager.ResetPasswordAsync(user, resetPwdToken, input.NewPassword)).CheckErrors();
            await SecurityTokenCache.RemoveAsync(securityTokenCacheKey);
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Sends a registration code and fails early, before any SMS, if self-registration is off
        /// or the number is already in use.
        /// </summary>
        public async Task SendPhoneRegisterCodeAsync(SendPhoneRegisterCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            await CheckSelfRegistrationAsync();
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            if (securityTokenCacheItem != null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval]);
            }
            var template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsNewUserRegister");
            var signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName");

            var securityToken = GuidGenerator.Create().ToString("N");
            var code = TotpService.GenerateCode(System.Text.Encoding.Unicode.GetBytes(securityToken), securityTokenCacheKey);
            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, securityToken);
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, securityTokenCacheItem.Token, template, signName);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem,
                new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
                });
        }

        /// <summary>
        /// Sends a sign-in code to an existing, confirmed number. Unlike the GUID-secret flows, the
        /// code comes from UserManager's phone token provider, so it is tied to the user's security
        /// stamp.
        /// </summary>
        public async Task SendPhoneSigninCodeAsync(SendPhoneSigninCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            if (securityTokenCacheItem != null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval]);
            }
            // The throttle check runs before the user lookup, so a pending entry reports
            // SendRepeatSmsVerifyCode even for an unregistered number.
            var user = await GetUserByPhoneNumberAsync(input.PhoneNumber);
            var code = await UserManager.GenerateTwoFactorTokenAsync(user, TokenOptions.DefaultPhoneProvider);
            var template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsUserSignin");
            var signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName");
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, code, template, signName);
            // The security stamp is stored only to fill the item; validation of this code goes
            // through UserManager and does not use this value.
            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, user.SecurityStamp);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem,
                new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
                });
        }

        /// <summary>
        /// Sends a reset-password code. Here the user lookup comes before the throttle check, so an
        /// unknown number reports PhoneNumberNotRegisterd first.
        /// </summary>
        public async Task SendPhoneResetPasswordCodeAsync(SendPhoneResetPasswordCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.PhoneNumber, "SmsVerifyCode");
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(securityTokenCacheKey);
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            var user = await GetUserByPhoneNumberAsync(input.PhoneNumber);
            if (securityTokenCacheItem != null)
            {
                throw new UserFriendlyException(L["SendRepeatSmsVerifyCode", interval]);
            }
            var template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.SmsResetPassword");
            var signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName");
            var code = await UserManager.GenerateTwoFactorTokenAsync(user, TokenOptions.DefaultPhoneProvider);
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, code, template, signName);
            securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, user.SecurityStamp);
            await SecurityTokenCache.SetAsync(securityTokenCacheKey, securityTokenCacheItem,
                new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
                });
        }

        /// <summary>
        /// Writes the given value straight into the user's normalized user name through the store;
        /// no normalization is applied to the value.
        /// </summary>
        public async Task SetNormalizedUserNameAsync(Guid id,string name)
        {
            var user = await UserManager.GetByIdAsync(id);
            if (user == null)
            {
                throw new UserFriendlyException("user is null");
            }
            await UserStore.SetNormalizedUserNameAsync(user, name);
            await CurrentUnitOfWork.SaveChangesAsync();
        }
        
        /// <summary>
        /// Sends a code to the user's current e-mail. Each call overwrites the entry through
        /// GeneratorCodeAsync with no throttle check, so only the most recent code validates.
        /// </summary>
        public async Task SendVerifyEmailCodeAsync(SendVerifyEmailCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            var user = await UserManager.GetByIdAsync(input.UserId);
            // The key subject is the user id in "N" format, so the code is tied to the user rather
            // than to an address.
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyEmailCode");
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            var code = await GeneratorCodeAsync(securityTokenCacheKey, interval);
            await _accountEmailer.SendVerifyEmailCodeAsync(user, code);
            await _captchaAppService.RemoveCaptcha(input.Token);
        }

        /// <summary>
        /// Exchanges a valid e-mail code for a state token. The code entry is removed, and a new
        /// code is cached under "ResetState{ActionWay}" for 20 minutes and returned to the caller.
        /// </summary>
        public async Task<string> VerifyEmailCodeAsync(VerifyEmailCodeDto input)
        {
            var user = await UserManager.GetByIdAsync(input.UserId);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyEmailCode");
            if (await VerifyCodeAsync(securityTokenCacheKey, input.Code))
            {
                await SecurityTokenCache.RemoveAsync(securityTokenCacheKey);
                // ActionWay picks which later step accepts the state: ResetEmailAsync reads
                // "ResetState20" and ResetPhoneNumberAsync reads "ResetState10". For example,
                // ActionWay 10 allows a phone change.
                securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), $"ResetState{input.ActionWay}");
                return await GeneratorCodeAsync(securityTokenCacheKey, 20);
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
        }

        /// <summary>
        /// Sends a code by SMS to the phone number already stored on the user, keyed by user id; as
        /// with the e-mail variant, a new call replaces any earlier code.
        /// </summary>
        public async Task SendVerifyPhoneNumberCodeAsync(SendVerifyPhoneNumberCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            var user = await UserManager.GetByIdAsync(input.UserId);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyPhoneNumberCode");
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            var code = await GeneratorCodeAsync(securityTokenCacheKey, interval);
            var template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.VerifyPhoneNumberCode");
            var signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName");
            await _smsSender.SendPhoneConfirmedCodeAsync(user.PhoneNumber, code, template, signName);
            if (input.Token.HasValue) await _captchaAppService.RemoveCaptcha(input.Token.Value);
        }

        /// <summary>
        /// Mirrors VerifyEmailCodeAsync for the current phone, so proving control of either the
        /// current phone or the current e-mail gives the same per-user state token.
        /// </summary>
        public async Task<string> VerifyPhoneNumberCodeAsync(VerifyPhoneNumberCodeDto input)
        {
            var user = await UserManager.GetByIdAsync(input.UserId);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), "VerifyPhoneNumberCode");
            if (await VerifyCodeAsync(securityTokenCacheKey, input.Code))
            {
                await SecurityTokenCache.RemoveAsync(securityTokenCacheKey);
                securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(user.Id.ToString("N"), $"ResetState{input.ActionWay}");
                return await GeneratorCodeAsync(securityTokenCacheKey, 20);
            }
            throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
        }
        
        /// <summary>
        /// Sends a code to a new e-mail address, after rejecting addresses already used by any
        /// user.
        /// </summary>
        public async Task SendResetEmailCodeAsync(SendResetEmailCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            await CheckNewUserEmailNotBeUsedAsync(input.Email);
            // The key joins the user id and the new address, so the code only works for that exact
            // address; ResetEmailAsync rebuilds the same key.
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.Email, "ResetEmailCode");
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            var code = await GeneratorCodeAsync(securityTokenCacheKey, interval);
            await _accountEmailer.SendResetEmailCodeAsync(input.Email, code);
            await _captchaAppService.RemoveCaptcha(input.Token);
        }

        /// <summary>
        /// Sends a code by SMS to a new phone number, rejecting numbers already in use; the key
        /// joins the user id and the new number.
        /// </summary>
        public async Task SendResetPhoneNumberCodeAsync(SendResetPhoneNumberCodeDto input)
        {
            await CheckCaptchaAsync(input.Token, input.Checker);
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber);
            var user = await UserManager.GetByIdAsync(input.UserId);
            var securityTokenCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.PhoneNumber, "ResetPhoneNumberCode");
            var interval = await SettingProvider.GetAsync<int>("Abp.Identity.User.SmsResetInterval", 1);
            var code = await GeneratorCodeAsync(securityTokenCacheKey, interval);
            var template = await SettingProvider.GetOrNullAsync("Abp.Identity.User.VerifyPhoneNumberCode");
            var signName = await SettingProvider.GetOrNullAsync("Abp.Identity.SmsSignName");
            await _smsSender.SendPhoneConfirmedCodeAsync(input.PhoneNumber, code, template, signName);
            if (input.Token.HasValue) await _captchaAppService.RemoveCaptcha(input.Token.Value);
        }

        /// <summary>
        /// Changes the e-mail only when both checks pass: the code for this user and new address,
        /// and a state token issued with ActionWay 20. The new address is then stored as confirmed.
        /// </summary>
        public async Task ResetEmailAsync(ResetEmailDto input)
        {
            // Uniqueness is checked again because another user may have taken the address since
            // the code was sent.
            await CheckNewUserEmailNotBeUsedAsync(input.Email);
            var codeCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.Email, "ResetEmailCode");
            if (!await VerifyCodeAsync(codeCacheKey, input.Code))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }

            // The purpose string is fixed, so a state issued for ActionWay 10 is rejected here.
            var stateCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N"), "ResetState20");
            if(!await VerifyCodeAsync(stateCacheKey,input.State))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            var user = await UserManager.GetByIdAsync(input.UserId);
            await UserStore.SetEmailAsync(user, input.Email);
            await UserStore.SetEmailConfirmedAsync(user, true);
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Changes the phone number using a code sent to the new number plus a state token issued
        /// with ActionWay 10, then marks the new number as confirmed.
        /// </summary>
        public async Task ResetPhoneNumberAsync(ResetPhoneNumberDto input)
        {
            await CheckNewUserPhoneNumberNotBeUsedAsync(input.PhoneNumber);
            var codeCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N") + input.PhoneNumber, "ResetPhoneNumberCode");
            if (!await VerifyCodeAsync(codeCacheKey, input.Code))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            var stateCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(input.UserId.ToString("N"), "ResetState10");
            if (!await VerifyCodeAsync(stateCacheKey, input.State))
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            var user = await UserManager.GetByIdAsync(input.UserId);
            // When the user name currently equals the old phone number, it is changed to the new
            // number so the two stay in step; otherwise the user name is left unchanged.
            if (user.UserName.Equals(user.PhoneNumber)) 
            {
                await UserStore.SetUserNameAsync(user, input.PhoneNumber);
            }
            await UserStore.SetPhoneNumberAsync(user, input.PhoneNumber);
            await UserStore.SetPhoneNumberConfirmedAsync(user, true);
            await CurrentUnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Checks a state token without consuming it, using the same key layout as the reset
        /// methods.
        /// </summary>
        public async Task<bool> VerifyStateAsync(Guid userId, string state, int actionWay)
        {
            var stateCacheKey = SmsSecurityTokenCacheItem.CalculateCacheKey(userId.ToString("N"), $"ResetState{actionWay}");
            return await VerifyCodeAsync(stateCacheKey, state);
        }

        /// <summary>
        /// Throws PhoneNumberNotRegisterd instead of returning null, so callers can use the result
        /// directly.
        /// </summary>
        protected async virtual Task<IdentityUser> GetUserByPhoneNumberAsync(string phoneNumber, bool isConfirmed = true)
        {
            var user = await UserRepository.FindByPhoneNumberAsync(phoneNumber, isConfirmed, true);
            if (user == null)
            {
                throw new UserFriendlyException(L["PhoneNumberNotRegisterd"]);
            }
            return user;
        }

        protected async virtual Task CheckSelfRegistrationAsync()
        {
            if (!await SettingProvider.IsTrueAsync(AccountSettingNames.IsSelfRegistrationEnabled))
            {
                throw new UserFriendlyException(L["SelfRegistrationDisabledMessage"]);
            }
        }

        /// <summary>
        /// Captcha checking is skipped only when the setting parses as a bool and is false ("false"
        /// or "False"); a missing or unparsable value still requires a valid captcha.
        /// </summary>
        protected async virtual Task CheckCaptchaAsync(Guid? token, string checker)
        {
            var verifyCaptcha = await SettingProvider.GetOrNullAsync("Abp.Identity.SignIn.VerifyCaptcha");
            if (bool.TryParse(verifyCaptcha, out var ok))
            {
                if (!ok) {
                    return;
                }
            }
            // A null token fails immediately, and the captcha service is not called.
            if (token == null || !await _captchaAppService.VerifyCaptcha(new CheckCaptchaDto { Token = token.Value, Points = checker }))
            {
                throw new UserFriendlyException(L["InvalidCaptchaVerifyCode"]);
            }
        }

        protected async virtual Task CheckNewUserPhoneNumberNotBeUsedAsync(string phoneNumber)
        {
            if (await UserRepository.IsPhoneNumberUsedAsync(phoneNumber))
            {
                throw new UserFriendlyException(L["DuplicatePhoneNumber"]);
            }
        }
        protected async virtual Task CheckNewUserEmailNotBeUsedAsync(string email)
        {
            if (await UserRepository.IsEmailUsedAsync(email))
            {
                throw new UserFriendlyException(L["DuplicateEmail"]);
            }
        }

        /// <summary>
        /// Throws a validation error on the EmailAddress member only for a non-blank value that is
        /// not a valid address; null or whitespace passes.
        /// </summary>
        private void ThrowIfInvalidEmailAddress(string inputEmail)
        {
            if (!inputEmail.IsNullOrWhiteSpace() &&
                !Volo.Abp.Validation.ValidationHelper.IsValidEmailAddress(inputEmail))
            {
                throw new AbpValidationException(new[]{
                    new System.ComponentModel.DataAnnotations.ValidationResult(
                        L["The {0} field is not a valid e-mail address.",L["DisplayName:EmailAddress"]],
                        new []{"EmailAddress"})
                });
            }
        }

        /// <summary>
        /// Creates a GUID-based TOTP code, caches it together with its secret under the key for
        /// interval minutes, and returns it. Any existing entry under that key is replaced.
        /// </summary>
        private async Task<string> GeneratorCodeAsync(string key, int interval)
        {
            var securityToken = GuidGenerator.Create().ToString("N");
            var code = TotpService.GenerateCode(System.Text.Encoding.Unicode.GetBytes(securityToken), key);
            var securityTokenCacheItem = new SmsSecurityTokenCacheItem(code, securityToken);
            await SecurityTokenCache.SetAsync(key, securityTokenCacheItem,
                new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(interval)
                });
            return code;
        }

        /// <summary>
        /// Throws when no entry exists, so a false result always means the entry was present but
        /// the code did not match or failed validation. The entry is not removed here; callers
        /// remove it.
        /// </summary>
        private async Task<bool> VerifyCodeAsync(string key, string code)
        {
            var securityTokenCacheItem = await SecurityTokenCache.GetAsync(key);
            if (securityTokenCacheItem == null)
            {
                throw new UserFriendlyException(L["InvalidSmsVerifyCode"]);
            }
            if (code.Equals(securityTokenCacheItem.Token) && int.TryParse(code, out var token))
            {
                var securityToken = System.Text.Encoding.Unicode.GetBytes(securityTokenCacheItem.SecurityToken);
                // The key must be the same modifier that was used in GeneratorCodeAsync, or
                // validation fails even when the code string matches.
                return TotpService.ValidateCode(securityToken, token, key);
            }
            return false;
        }
    }
}
