// Stand-in for Volo.Abp.Validation's ValidationHelper (not served here).
using System.ComponentModel.DataAnnotations;

namespace Volo.Abp.Validation;

public static class ValidationHelper
{
    public static bool IsValidEmailAddress(string email)
    {
        return new EmailAddressAttribute().IsValid(email);
    }
}
