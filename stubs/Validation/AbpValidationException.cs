// Stand-in for Volo.Abp.Validation's AbpValidationException (not served here).
using System.ComponentModel.DataAnnotations;

namespace Volo.Abp.Validation;

public class AbpValidationException : AbpException
{
    /// <summary>
    /// Here the message joins the error texts, while ABP's uses one fixed sentence.
    /// </summary>
    public AbpValidationException(IList<ValidationResult> validationErrors)
        : base(string.Join(" ", validationErrors.Select(e => e.ErrorMessage)))
    {
        ValidationErrors = validationErrors;
    }

    public IList<ValidationResult> ValidationErrors { get; }
}
