// Stand-in for IxvoLio.Abp.Captcha's ICaptchaAppService (not served here).
namespace IxvoLio.Abp.Captcha;

public interface ICaptchaAppService
{
    Task<bool> VerifyCaptcha(CheckCaptchaDto input);

    Task RemoveCaptcha(Guid token);
}
