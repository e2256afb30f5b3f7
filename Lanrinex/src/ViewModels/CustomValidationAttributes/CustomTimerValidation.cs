/*
 * Checks the service on a timer. A zero value fails whenever the current company requires a time
 * entry service, with no subscription check. The error is tied to the ProjectItemId member.
 */
using Lanrinex.Resources;
using Lanrinex.Support;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Lanrinex.ViewModels.CustomValidationAttributes
{
    public class CustomTimerValidation
    {
        public static ValidationResult ServiceValidation(int value)
        {
            ValidationResult isValid = ValidationResult.Success;

            if (value == 0 && LanrinexHelper.GetCurrentCompany().IsTimeEntryServiceRequired)
            {
                isValid = new ValidationResult(AppStrings.Time_Entry_Service_Required_Validation_Message, new List<string> { "ProjectItemId" });
            }

            return isValid;
        }
    }
}
