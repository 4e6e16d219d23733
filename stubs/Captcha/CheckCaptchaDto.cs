// Stand-in for IxvoLio.Abp.Captcha's CheckCaptchaDto (not served here).
namespace IxvoLio.Abp.Captcha;

public class CheckCaptchaDto
{
    public Guid Token { get; set; }

    public string Points { get; set; }
}
