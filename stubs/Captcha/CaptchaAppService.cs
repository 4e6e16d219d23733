// Stand-in for the captcha service of IxvoLio.Abp.Captcha (not served here): no picture is shown, so
// a token passes with any points given until it is removed.
using System.Collections.Concurrent;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.Captcha;

public class CaptchaAppService : ICaptchaAppService, ISingletonDependency
{
    private readonly ConcurrentDictionary<Guid, bool> _removedTokens = new();

    public Task<bool> VerifyCaptcha(CheckCaptchaDto input)
    {
        return Task.FromResult(!string.IsNullOrEmpty(input.Points) && !_removedTokens.ContainsKey(input.Token));
    }

    public Task RemoveCaptcha(Guid token)
    {
        _removedTokens[token] = true;
        return Task.CompletedTask;
    }
}
